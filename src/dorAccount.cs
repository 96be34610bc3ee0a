/*
 * Holds one account's data as a serializable in-memory object and copies it into a recAccount
 * record on request. dorAccountBase keeps the identifying and financial fields plus a nested name
 * and address, and dorAccount adds location, statement, closing and custom fields. Code, name and
 * external code pass through inherited helpers on each set, while the other settable properties
 * store whatever they are given.
 */
namespace MELDADEX.AR.DB
{
    using MELDADEX.APP.Common;
    using MELDADEX.APP.DB;
    using MELDADEX.AR.AddIn;
    using System;

    /// <summary>
    /// Marked serializable, so formatters that honour the attribute write every field, including
    /// the nested address and contact name objects; those types must be serializable too for that
    /// to succeed.
    /// </summary>
    [Serializable]
    public class dorAccountBase : dorBase
    {
        /// <summary>
        /// Starts as an empty string rather than null, so Number reads as empty on a fresh object
        /// before any value is set; Name and ExtCode start the same way.
        /// </summary>
        private string _number = string.Empty;
        private string _name = string.Empty;
        private string _extcode = string.Empty;
        /// <summary>
        /// The address and contact-name objects are created with this object and nothing here
        /// replaces them, so Address and DetailName always return these same instances and callers
        /// set their parts in place.
        /// </summary>
        private recAddress _adrress = new recAddress();
        private recContactName _detailName = new recContactName();

        public string Number
        {
            get =>
                _number;


            // Each assignment goes through the inherited NotNullCode helper, while Name and
            // ExtCode use NotNullText; the stored value is whatever that helper returns, not
            // necessarily the raw input.
            set =>
                _number = base.NotNullCode(value);
        }

        public string Name
        {
            get =>
                _name;


            set =>
                _name = base.NotNullText(value);
        }

        public string ExtCode
        {
            get =>
                _extcode;


            set =>
                _extcode = base.NotNullText(value);
        }

        /// <summary>
        /// A non-nullable DateTime, so it reads DateTime.MinValue until set, unlike the nullable
        /// dates in dorAccount, which read null.
        /// </summary>
        public DateTime LastUpdated
        {
            get;
            set;
        }

        public AccountType Type
        {
            get;
            set;
        }

        public AccountStatus Status
        {
            get;
            set;
        }

        public int GroupID
        {
            get;
            set;
        }

        public int PayTermsID
        {
            get;
            set;
        }

        public int FinChargeID
        {
            get;
            set;
        }

        public int ManagerID
        {
            get;
            set;
        }

        public int CurrencyID
        {
            get;
            set;
        }

        public decimal CreditLimit
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, unlike CreditLimit: null stays distinct from a zero balance, while an unset
        /// CreditLimit simply reads 0.
        /// </summary>
        public decimal? Balance
        {
            get;
            set;
        }

        public int BillingAccount
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike Number, Name and ExtCode, these string auto-properties have no initializer and no
        /// helper, so they read null until set and keep null if null is assigned.
        /// </summary>
        public string BillingAccountCode
        {
            get;
            set;
        }

        public string JobTitle
        {
            get;
            set;
        }

        public string Company
        {
            get;
            set;
        }

        public recContactName DetailName =>
            _detailName;

        public recAddress Address =>
            _adrress;

        public int StoreID
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Adds location, credit-check, statement, closing and five sets of custom fields to the base
    /// account, and turns the whole into a recAccount through GetRecord.
    /// </summary>
    [Serializable]
    public class dorAccount : dorAccountBase
    {
        public int CountryID
        {
            get;
            set;
        }

        public int RegionID
        {
            get;
            set;
        }

        public int LocationID
        {
            get;
            set;
        }

        public AccountCreditLimitCheck CreditLimitCheck
        {
            get;
            set;
        }

        public decimal? CustomerBalance
        {
            get;
            set;
        }

        public decimal? BalanceDue
        {
            get;
            set;
        }

        public string BillingAccountName
        {
            get;
            set;
        }

        public AccountApplicationMethod ApplicationMethod
        {
            get;
            set;
        }

        public int StatementType
        {
            get;
            set;
        }

        public StatementDeliveryMethod StatementDelivery
        {
            get;
            set;
        }

        public string StatementAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Null can mean no closing date, while ClosingBalance is a plain decimal that reads 0 when
        /// unset.
        /// </summary>
        public DateTime? ClosingDate
        {
            get;
            set;
        }

        public decimal ClosingBalance
        {
            get;
            set;
        }

        public int LastStatement
        {
            get;
            set;
        }

        public int CustomCode1
        {
            get;
            set;
        }

        public int CustomCode2
        {
            get;
            set;
        }

        public int CustomCode3
        {
            get;
            set;
        }

        public int CustomCode4
        {
            get;
            set;
        }

        public int CustomCode5
        {
            get;
            set;
        }

        public string CustomText1
        {
            get;
            set;
        }

        public string CustomText2
        {
            get;
            set;
        }

        public string CustomText3
        {
            get;
            set;
        }

        public string CustomText4
        {
            get;
            set;
        }

        public string CustomText5
        {
            get;
            set;
        }

        public double CustomNumber1
        {
            get;
            set;
        }

        public double CustomNumber2
        {
            get;
            set;
        }

        public double CustomNumber3
        {
            get;
            set;
        }

        public double CustomNumber4
        {
            get;
            set;
        }

        public double CustomNumber5
        {
            get;
            set;
        }

        public DateTime? CustomDate1
        {
            get;
            set;
        }

        public DateTime? CustomDate2
        {
            get;
            set;
        }

        public DateTime? CustomDate3
        {
            get;
            set;
        }

        public DateTime? CustomDate4
        {
            get;
            set;
        }

        public DateTime? CustomDate5
        {
            get;
            set;
        }

        public string Notes
        {
            get;
            set;
        }

        public string ExtData
        {
            get;
            set;
        }

        /// <summary>
        /// Reads DateTime.MinValue if never assigned, whereas LastActivity may stay null.
        /// </summary>
        public DateTime DateOpened
        {
            get;
            set;
        }

        public DateTime? LastActivity
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a new recAccount on each call from the values held at that moment; reassigning a
        /// property here afterwards does not change a record already returned.
        /// </summary>
        public recAccount GetRecord()
        {
            // The nested name and address are flattened into separate record fields, for example
            // DetailName.First becomes FirstName and Address.Address1 becomes Address1; ID comes
            // from the base class.
            recAccount account = new recAccount {
                ID = base.ID,
                Number = this.Number,
                Name = this.Name,
                LastUpdated = this.LastUpdated,
                Type = this.Type,
                Status = this.Status,
                JobTitle = this.JobTitle,
                Company = this.Company,
                Title = this.DetailName.Title,
                FirstName = this.DetailName.First,
                MiddleName = this.DetailName.Middle,
                LastName = this.DetailName.Last,
                Suffix = this.DetailName.Suffix,
                Address1 = this.Address.Address1,
                Address2 = this.Address.Address2,
                City = this.Address.City,
                State = this.Address.State,
                Zip = this.Address.Zip,
                Country = this.Address.Country,
                Phone = this.Address.Phone,
                Mobile = this.Address.Mobile,
                Fax = this.Address.Fax,
                EMail = this.Address.EMail,
                HomePage = this.Address.HomePage,
                IM = this.Address.IM,
                GroupID = this.GroupID,
                PayTermsID = this.PayTermsID,
                FinChargeID = this.FinChargeID,
                ManagerID = this.ManagerID,
                CurrencyID = this.CurrencyID,
                CreditLimit = this.CreditLimit,
                CreditLimitCheck = this.CreditLimitCheck,
                Balance = this.Balance,
                BalanceDue = this.BalanceDue,
                ClosingDate = this.ClosingDate,
                ClosingBalance = this.ClosingBalance,
                BillingAccount = this.BillingAccount,
                BillingAccountCode = this.BillingAccountCode,
                BillingAccountName = this.BillingAccountName,
                CustomText1 = this.CustomText1,
                CustomText2 = this.CustomText2,
                CustomText3 = this.CustomText3,
                CustomText4 = this.CustomText4,
                CustomText5 = this.CustomText5,
                CustomNumber1 = this.CustomNumber1,
                CustomNumber2 = this.CustomNumber2,
                CustomNumber3 = this.CustomNumber3,
                CustomNumber4 = this.CustomNumber4,
                CustomNumber5 = this.CustomNumber5,
                CustomDate1 = this.CustomDate1,
                CustomDate2 = this.CustomDate2,
                CustomDate3 = this.CustomDate3,
                CustomDate4 = this.CustomDate4,
                CustomDate5 = this.CustomDate5,
                Notes = this.Notes,
                DateOpened = this.DateOpened,
                LastActivity = this.LastActivity
            };
            // The record holds only the properties assigned above; ExtCode, StoreID, CountryID,
            // RegionID, LocationID, CustomerBalance, ApplicationMethod, StatementType,
            // StatementDelivery, StatementAddress, LastStatement, the custom codes and ExtData are
            // not carried into it.
            return account;
        }
    }
}
