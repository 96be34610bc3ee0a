/*
 * Types that make up an account statement. recStatementBase carries the header dates and balances.
 * recStatementItem is the item line that doStatementBase.GetRmsItems returns. roaStatementBase
 * bundles a header and an account, both fixed at construction and read-only. Its public arrays
 * hold the ledger, overdue, detail and item lines, which callers assign after construction.
 */
namespace MELDADEX.AR.DB
{
	using System;
	using System.Data.SqlClient;
	using System.Diagnostics.CodeAnalysis;

	using MELDADEX.APP.Common;
	using MELDADEX.APP.DB;

	[Serializable]
	public class recStatementBase : recObject
	{
		/// <summary>
		/// Nullable, so a statement may carry no number.
		/// </summary>
		public int? Number { get; set; }
		/// <summary>
		/// Nullable, unlike ClosingDate, so a statement may have no starting date.
		/// </summary>
		public DateTime? StartingDate { get; set; }
		public DateTime ClosingDate { get; set; }
		public decimal PreviousBalance { get; set; }
		public decimal ClosingBalance { get; set; }
		public decimal BalanceDue { get; set; }
	}

	[Serializable]
	public class recStatementItem : recBase
	{ 
		public int TransactionNumber { get; set; }
		public int ItemID { get; set; }
		public string ItemLookupCode { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Double to match the GetDouble read in GetRmsItems.
		/// </summary>
		public Double Quantity { get; set; }
		public decimal Price { get; set; }
		public decimal SalesTax { get; set; }
	}

	[Serializable]
	public class roaStatementBase
	{
		private recStatementBase _header;
		private dorAccount _account;
		public dorAccountLedgerBase[] Ledger;
		public dorAccountLedgerBase[] Ovedue;
		public dorAccountLedgerDetail[] Detail;
		public recStatementItem[] Item;
		public recStatementItem[] ItemOverdue;

		/// <summary>
		/// Header and account can only be set here, because both properties are get-only.
		/// </summary>
		public roaStatementBase(recStatementBase header, dorAccount account)
		{
			_header = header;
			_account = account;
		}

		public recStatementBase Header
		{
			get { return _header; }
		}

		public dorAccount Account
		{
			get { return _account; }
		}
	}
}
