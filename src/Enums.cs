namespace MELDADEX.AR.DB
{
	/// <summary>
	/// The store document a ledger entry or journal batch comes from (AR_LedgerEntry.DocumentType,
	/// tinyint); DocumentID is that document's number.
	/// </summary>
	public enum AccountDocumentType
	{
		/// <summary>
		/// A store transaction (TransactionEntry lines).
		/// </summary>
		Transaction = 3,
		/// <summary>
		/// A store order (OrderEntry lines).
		/// </summary>
		Order = 4
	}

	/// <summary>
	/// Kind of a ledger detail line (AR_LedgerEntryDetail.DetailType, tinyint). The net-change
	/// queries count Entry lines and every type above 9, not Application lines.
	/// </summary>
	public enum AccountLedgerDetailType
	{
		/// <summary>
		/// The entry's own amount.
		/// </summary>
		Entry = 0,
		/// <summary>
		/// An application: with UnapplyEntryID 0 it is active; AppliedEntryID points at the other
		/// entry's application line, or is 0 on the line others point at.
		/// </summary>
		Application = 5
	}

	/// <summary>
	/// AR_Account.StatementDelivery (tinyint): how statements reach the account. No value is named
	/// by the library; it stores and reads the number.
	/// </summary>
	public enum StatementDeliveryMethod
	{
	}

	/// <summary>
	/// AR_Transaction.DocumentType (tinyint). No value is named by the library; it stores and reads
	/// the number.
	/// </summary>
	public enum TransactionDocType
	{
	}

	/// <summary>
	/// AR_Transaction.Status (tinyint).
	/// </summary>
	public enum TransactionStatus
	{
		/// <summary>
		/// Set by doTransaction.Post, with PostedDate.
		/// </summary>
		Posted = 2
	}

	/// <summary>
	/// AR_PaymentTerms.DateDueType: how the due date is worked out. No value is named by the
	/// library; it stores and reads the number.
	/// </summary>
	public enum PaymentTermsDateDue
	{
	}

	/// <summary>
	/// AR_PaymentProfile.PeriodType (tinyint): the unit of PaymentPeriod.
	/// </summary>
	public enum PaymentPeriodType
	{
		/// <summary>
		/// The unit a new profile starts with.
		/// </summary>
		Month = 0
	}

	/// <summary>
	/// AR_PaymentProfile.InterestMethod (tinyint). No value is named by the library; it stores and
	/// reads the number.
	/// </summary>
	public enum PaymentInterestMethod
	{
	}

	/// <summary>
	/// AR_ReasonCode.Type: what a reason code is used for. No value is named by the library; it
	/// stores and reads the number.
	/// </summary>
	public enum ReasonCodeTypeEnum
	{
	}

	/// <summary>
	/// RROPT_ContactDetail.ContactDetailType: the kind of optical contact.
	/// </summary>
	public enum OpticalContactType
	{
		Patient = 0,
		Insurer = 2
	}
}
