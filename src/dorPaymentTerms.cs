/*
 * Serializable payment terms lookup record. Its grace period and minimum payment are never stored
 * below zero.
 */
using System;
using MELDADEX.APP.DB;


namespace MELDADEX.AR.DB
{
	[Serializable]
	public class dorPaymentTerms:dorBaseLookup
	{
		private int _gracePeriod;
		private decimal _minimumPayment;
		
		public byte[] TimeStamp
		{
			get;
			set;
			
		}
		
		public bool Inactive
		{
			get;
			set;
		}
		
		public PaymentTermsDateDue DateDueType
		{
			get;
			set;
		}
		
		public int GracePeriod
		{
			get{return _gracePeriod;}
			// Negative values are clamped, so -5 is stored as 0.
			set{_gracePeriod = value < 0 ? 0 : value;}
		}
		
		public decimal MinimumPayment
		{
			get{return _minimumPayment;}
			// Negative amounts are stored as 0, for example -12.50 becomes 0.
			set{_minimumPayment = value < 0 ? 0 : value;}
		}
		
		public string MLText
		{
			get;
			set;
		}
		

	}
}
