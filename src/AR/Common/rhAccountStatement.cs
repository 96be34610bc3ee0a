namespace MELDADEX.AR.Common
{
	/// <summary>
	/// Labels of the account statement (AR_Statement) and its columns, for the table schema.
	/// </summary>
	public static class rhAccountStatement
	{
		public const string TableName = "Account statement";

		public static class Field
		{
			public const string Number = "Number";
			public const string ClosingDate = "Closing date";
			public const string ClosingBalance = "Closing balance";
			public const string PreviousDate = "Previous date";
			public const string PrintCount = "Print count";
			public const string Voided = "Voided";
			public const string FinChargeID = "Finance charge";
		}
	}
}
