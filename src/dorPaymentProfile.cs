/*
 * Holds one payment profile record, with defaults set in the constructor and setters that replace
 * out-of-range values instead of throwing. The fractional rates accept 0 through 1, and any value
 * outside that range becomes 0 rather than the nearest bound.
 */
using System;
using System.Data.SqlTypes;
using MELDADEX.APP.DB;


namespace MELDADEX.AR.DB {
    /// <summary>
    /// Table object representing a single selected payment profile record.
    /// </summary>
    [Serializable()]
    public class dorPaymentProfile : dorBaseLookup {
        /// <summary>
        /// A new profile starts with a period of one month.
        /// </summary>
        public dorPaymentProfile() {
            this.PeriodType = PaymentPeriodType.Month;
            this.PaymentPeriod = 1;
        }

        public byte[] TimeStamp { get; set; }
        public bool Inactive { get; set; }
        public string MLText { get; set; }
        public int MasterAccount { get; set; }
        private double _masterPayRate;
        public double MasterPayRate {
            get { return _masterPayRate; }
            // Out-of-range values reset to 0, not to the limit: 1.5 stores 0.00, while 0.75 is
            // kept.
            set { _masterPayRate = (value < 0 || value > 1) ? 0.00 : value; }
        }
        public PaymentPeriodType PeriodType { get; set; }
        private byte _paymentPeriod;
        public byte PaymentPeriod {
            get { return _paymentPeriod; }
            // A byte can only fall below 1 at 0, so 0 is stored as 1, keeping the period at least
            // one unit of PeriodType.
            set { _paymentPeriod = (value < 1) ? (byte)1 : value; }
        }
        public byte NoOfPayments { get; set; }
        public byte PaymentDelay { get; set; }
        private double _initialPayment;
        public double InitialPayment {
            get { return _initialPayment; }
            // Same 0-to-1 rule as MasterPayRate; -0.2 stores 0.00.
            set { _initialPayment = (value < 0 || value > 1) ? 0.00 : value; }
        }
        public PaymentInterestMethod InterestMethod { get; set; }
        public byte InterestDelay { get; set; }
        private double _interestRate;
        public double InterestRate {
            get { return _interestRate; }
            // Only negatives are replaced, with 0; there is no upper limit, unlike MasterPayRate
            // and InitialPayment.
            set { _interestRate = (value < 0) ? 0d : value; }
        }
    }
}
