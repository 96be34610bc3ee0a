/*
 * A serializable plain record of one account, with its row ID from recBase. The contact name and
 * address come as separate strings that mirror recContactName and recAddress field for field, so
 * no part of it is a nested object.
 */
using System;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.AddIn
{
	/// <summary>
	/// An account flattened into plain fields (dorAccount.GetRecord): name and address parts are
	/// separate fields here.
	/// </summary>
	[Serializable]
	public class recAccount : recBase
	{
		public string Number { get; set; }
		public string Name { get; set; }
		public DateTime LastUpdated { get; set; }
		/// <summary>
		/// Both enums name no values, so these carry the stored number as is; test them by casting
		/// to int.
		/// </summary>
		public AccountType Type { get; set; }
		public AccountStatus Status { get; set; }
		public string JobTitle { get; set; }
		public string Company { get; set; }

		public string Title { get; set; }
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public string Suffix { get; set; }

		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Zip { get; set; }
		public string Country { get; set; }
		public string Phone { get; set; }
		public string Mobile { get; set; }
		public string Fax { get; set; }
		public string EMail { get; set; }
		public string HomePage { get; set; }
		public string IM { get; set; }

		/// <summary>
		/// Keys of related rows; an unset key stays 0.
		/// </summary>
		public int GroupID { get; set; }
		public int PayTermsID { get; set; }
		public int FinChargeID { get; set; }
		public int ManagerID { get; set; }
		public int CurrencyID { get; set; }
		public decimal CreditLimit { get; set; }
		public AccountCreditLimitCheck CreditLimitCheck { get; set; }
		/// <summary>
		/// Nullable, so a missing balance stays null instead of reading as zero.
		/// </summary>
		public decimal? Balance { get; set; }
		public decimal? BalanceDue { get; set; }
		public DateTime? ClosingDate { get; set; }
		public decimal ClosingBalance { get; set; }
		/// <summary>
		/// The billing account's key, with its code and name carried beside it as text.
		/// </summary>
		public int BillingAccount { get; set; }
		public string BillingAccountCode { get; set; }
		public string BillingAccountName { get; set; }

		public string CustomText1 { get; set; }
		public string CustomText2 { get; set; }
		public string CustomText3 { get; set; }
		public string CustomText4 { get; set; }
		public string CustomText5 { get; set; }
		/// <summary>
		/// Custom numbers are double, unlike the decimal money fields above.
		/// </summary>
		public double CustomNumber1 { get; set; }
		public double CustomNumber2 { get; set; }
		public double CustomNumber3 { get; set; }
		public double CustomNumber4 { get; set; }
		public double CustomNumber5 { get; set; }
		public DateTime? CustomDate1 { get; set; }
		public DateTime? CustomDate2 { get; set; }
		public DateTime? CustomDate3 { get; set; }
		public DateTime? CustomDate4 { get; set; }
		public DateTime? CustomDate5 { get; set; }

		public string Notes { get; set; }
		/// <summary>
		/// DateOpened is not nullable, while LastActivity may be null.
		/// </summary>
		public DateTime DateOpened { get; set; }
		public DateTime? LastActivity { get; set; }
	}
}
