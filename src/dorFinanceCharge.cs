/*
 * Holds a customer finance charge as a serializable lookup record, storing any negative minimum
 * charge or annual interest rate as zero.
 */
using System;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
	/// <summary>
	/// This class encapsulates a Data Object Record that 
	/// represents a Customer-FinanceCharge.
	/// </summary>
	[Serializable]
	public class dorFinanceCharge: dorBaseLookup
	{
		public byte[] TimeStamp { get; set; }

		public bool Inactive { get; set; }
		
		public decimal MinimumCharge
        {
            get
            {
                return _minimumCharge;
            }
            set
            {
                // A negative value such as -5m is stored as 0m; zero and positive amounts are kept
                // as given.
                _minimumCharge = value < 0m ? 0m : value;
            }
        }
        private decimal _minimumCharge;

        public double AnnualInterestRate
        {
            get
            {
                return _annualInterestRate;
            }
            set
            {
                // A negative rate such as -1.5 is stored as 0.0, so readers never see a negative
                // rate.
                _annualInterestRate = value < 0.0 ? 0.0 : value;
            }
        }
        private double _annualInterestRate;

        public bool ApplyToFinCharge { get; set; }

        /// <summary>
		/// Multi-Lingual Text
		/// </summary>
		public string MLText { get; set; }
	}
}
