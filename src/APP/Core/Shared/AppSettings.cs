using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.APP.Core.Shared
{
	/// <summary>
	/// Settings the host sets once at start-up and the data objects read.
	/// </summary>
	public static class AppSettings
	{
		public static DatabaseSettings Database { get; } = new DatabaseSettings();
	}

	/// <summary>
	/// Which kind of server the database runs on; SQL Server unless the host says otherwise.
	/// </summary>
	public class DatabaseSettings
	{
		public DatabaseType DatabaseType { get; set; } = DatabaseType.SQLServer;
	}
}
