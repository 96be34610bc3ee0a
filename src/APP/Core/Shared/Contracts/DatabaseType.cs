namespace MELDADEX.APP.Core.Shared.Contracts
{
	/// <summary>
	/// Kind of server the database runs on.
	/// </summary>
	public enum DatabaseType
	{
		SQLServer,
		Azure
	}
}
