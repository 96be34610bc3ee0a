namespace MELDADEX.AR.Common
{
	/// <summary>
	/// Labels of the account ledger (AR_LedgerEntry) and its columns, for the table schema.
	/// </summary>
	public static class rhAccountLedger
	{
		public const string TableName = "Account ledger";

		public static class Field
		{
			public const string CustomerID = "Customer";
			public const string DocumentType = "Document type";
			public const string DocumentID = "Document";
			public const string PostingDate = "Posting date";
			public const string DueDate = "Due date";
			public const string LedgerType = "Ledger type";
			public const string Reference = "Reference";
			public const string Description = "Description";
			public const string Positive = "Positive";
			public const string Open = "Open";
			public const string ClosingDate = "Closing date";
			public const string ReasonID = "Reason";
			public const string HoldReasonID = "Hold reason";
			public const string UndoReasonID = "Undo reason";
		}

		/// <summary>
		/// Option lists of the enum columns: entries "value=label" separated by ";". With all, the
		/// list starts with "=All", an entry without a value that stands for every value.
		/// </summary>
		public static class Option
		{
			/// <summary>
			/// AccountDocumentType values.
			/// </summary>
			public static string DocumentType(bool all)
			{
				return (all ? "=All;" : "") + "3=Transaction;4=Order";
			}

			/// <summary>
			/// AccountLedgerType values.
			/// </summary>
			public static string LedgerType(bool all)
			{
				return (all ? "=All;" : "") + "3=Invoice;4=Credit memo";
			}
		}
	}
}
