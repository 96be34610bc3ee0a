/*
 * Serializable records for one accounts-receivable journal posting. dorAccountJournal holds the
 * entry's account, link, dates, amounts, balances and reasons. dorAccountJournalPayment is a
 * payment line with its own due date and amount, and recAccountJournalApplication is an amount
 * applied against an entry ID. doaAccountJournal carries one journal record with arrays of both.
 */
using System;
using System.Data.SqlClient;

using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.DB {
	[Serializable]
	public class dorAccountJournal : dorBase {
		// P R O P E R T I E S

		public int AccountID { get; set; }
		public int CustomerID { get; set; }
		public int StoreID { get; set; }
		public AccountLinkType LinkType { get; set; }
		public int LinkID { get; set; }

		public DateTime PostingDate { get; set; }
		public DateTime DueDate { get; set; }

		public AccountLedgerType LedgerType { get; set; }
		public string Reference { get; set; }
		public string Description { get; set; }

		public int CurrencyID { get; set; }
		double _currencyFactor = 1;
		/// <summary>
		/// The default is 1, and zero or negative values are stored as 1, so the factor read back
		/// is always positive. Example: setting 0 or -2.5 reads back as 1.
		/// </summary>
		public double CurrencyFactor { get { return _currencyFactor; } set { _currencyFactor = (value <= 0) ? 1 : value; } }
		public decimal Amount { get; set; }
		public decimal AmountLCY { get; set; }
		public decimal AmountACY { get; set; }
		public decimal Balance { get; set; }
		public decimal BalanceLCY { get; set; }
		public decimal BalanceACY { get; set; }

		public int ReasonID { get; set; }
		public int HoldReasonID { get; set; }
		public int UndoReasonID { get; set; }

		public int PayMethodID { get; set; }
		public string Comment { get; set; }

		public int UnapplyEntryID { get; set; }
		public AccountApplicationMethod ApplicationMethod { get; set; }
	}
	[Serializable]
	public class dorAccountJournalPayment : dorBase {
		// P R O P E R T I E S
		public DateTime DueDate { get; set; }
		public string Reference { get; set; }
		public string Description { get; set; }
		public decimal Amount { get; set; }
	}

	[Serializable]
	public class recAccountJournalApplication : recBase {
		// P R O P E R T I E S
		public decimal Amount { get; set; }
		public int EntryID { get; set; }
	}

	[Serializable]
	public class doaAccountJournal : doaBase<dorAccountJournal> {
		public dorAccountJournalPayment[] Payment;
		public recAccountJournalApplication[] Application;

		public doaAccountJournal(dorAccountJournal dor) : base(dor) { }
	}
}
