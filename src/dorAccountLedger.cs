using System;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;

namespace MELDADEX.AR.DB
{
	/// <summary>
	/// The columns of an AR_LedgerEntry row that every ledger query reads (doAccountLedger.Field).
	/// </summary>
	[Serializable]
	public class dorAccountLedgerCore : dorBase
	{
		/// <summary>
		/// The row's stamp: updates and stamp checks compare it with the stored value.
		/// </summary>
		public DateTime LastUpdated { get; set; }
		public int AccountID { get; set; }
		public int CustomerID { get; set; }
		public int StoreID { get; set; }
		public AccountDocumentType DocumentType { get; set; }
		public int DocumentID { get; set; }
		public int AuditEntryID { get; set; }
		public DateTime PostingDate { get; set; }
		public DateTime DueDate { get; set; }
		public AccountLedgerType LedgerType { get; set; }
		public string Reference { get; set; }
		public string Description { get; set; }
		public int CurrencyID { get; set; }
		public double CurrencyFactor { get; set; }
		public bool Positive { get; set; }
		/// <summary>
		/// Null while the entry is open.
		/// </summary>
		public DateTime? ClosingDate { get; set; }
		public int ReasonID { get; set; }
		public int HoldReasonID { get; set; }
		public int UndoReasonID { get; set; }
		public int PayMethodID { get; set; }
		public int TransactionID { get; set; }
		public string ExtReference { get; set; }
	}

	/// <summary>
	/// A ledger entry with its amount and balance in the three currency forms, and the customer's
	/// code and name (set only when the customer differs from the account).
	/// </summary>
	[Serializable]
	public class dorAccountLedgerBase : dorAccountLedgerCore
	{
		public decimal Amount { get; set; }
		public decimal AmountLCY { get; set; }
		public decimal AmountACY { get; set; }
		public decimal Balance { get; set; }
		public decimal BalanceLCY { get; set; }
		public decimal BalanceACY { get; set; }
		public string CustomerCode { get; set; }
		public string CustomerName { get; set; }
	}

	/// <summary>
	/// One ledger entry as Get reads it, with its link, comment and account.
	/// </summary>
	[Serializable]
	public class dorAccountLedger : dorAccountLedgerBase
	{
		public string AccountCode { get; set; }
		public string AccountName { get; set; }
		public AccountLinkType LinkType { get; set; }
		public int LinkID { get; set; }
		public string Comment { get; set; }
	}

	/// <summary>
	/// A ledger entry with its detail lines. Detail is a public field and stays null until
	/// assigned.
	/// </summary>
	[Serializable]
	public class doaAccountLedger : doaBase<dorAccountLedger>
	{
		public dorAccountLedgerDetailBase[] Detail;

		public doaAccountLedger(dorAccountLedger dor) : base(dor) { }
	}

	/// <summary>
	/// The other entry of an application (doAccountJournal.GetList), with the application's date,
	/// reference and amounts. LedgerEntryID is that entry's ID; ID is the detail row of the entry
	/// asked for.
	/// </summary>
	[Serializable]
	public class dorAccountLedgerApplication : dorAccountLedgerCore
	{
		public int LedgerEntryID { get; set; }
		public DateTime ApplicationDate { get; set; }
		public string ApplicationReference { get; set; }
		public decimal Amount { get; set; }
		public decimal AmountLCY { get; set; }
		public decimal AmountACY { get; set; }
	}
}
