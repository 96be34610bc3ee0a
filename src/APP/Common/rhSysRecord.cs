namespace MELDADEX.APP.Common
{
	/// <summary>
	/// Labels of the columns every system record carries.
	/// </summary>
	public static class rhSysRecord
	{
		public static class Field
		{
			public const string LastUpdated = "Last updated";
		}
	}
}
