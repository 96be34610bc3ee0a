namespace MELDADEX.AR.AddIn
{
	/// <summary>
	/// What an account link points at (AR_AccountLink.LinkType, tinyint).
	/// </summary>
	public enum AccountLinkType
	{
		/// <summary>
		/// LinkID holds the key of a store customer (the queries join it to Customer).
		/// </summary>
		Customer = 1
	}

	/// <summary>
	/// AR_Account.Type (tinyint). No value is named by the library; it stores and reads the number.
	/// </summary>
	public enum AccountType
	{
	}

	/// <summary>
	/// AR_Account.Status (tinyint). No value is named by the library; it stores and reads the
	/// number.
	/// </summary>
	public enum AccountStatus
	{
	}

	/// <summary>
	/// AR_Account.CreditLimitCheck (tinyint). No value is named by the library; it stores and reads
	/// the number.
	/// </summary>
	public enum AccountCreditLimitCheck
	{
	}

	/// <summary>
	/// AR_Account.ApplicationMethod (tinyint): how payments are applied to open entries. No value is
	/// named by the library; it stores and reads the number.
	/// </summary>
	public enum AccountApplicationMethod
	{
	}

	/// <summary>
	/// Kind of a ledger entry (AR_LedgerEntry.LedgerType, tinyint). Only the two kinds that carry
	/// sold items (the statement's item lists select them) are named.
	/// </summary>
	public enum AccountLedgerType
	{
		Invoice = 3,
		CreditMemo = 4
	}

	/// <summary>
	/// Item.ItemType of the store's item table. The comments give the short label the item queries
	/// show (ItemTypeList).
	/// </summary>
	public enum ItemTypeEnum
	{
		/// <summary>No label.</summary>
		Standard = 0,
		/// <summary>"S/N"</summary>
		Serialized = 1,
		/// <summary>"K"</summary>
		Kit = 3,
		/// <summary>"G"</summary>
		GiftCard = 5,
		/// <summary>"W"</summary>
		Weighed = 6,
		/// <summary>"NI"</summary>
		NonInventory = 7,
		/// <summary>"V"</summary>
		Voucher = 9
	}
}
