using System;
using MELDADEX.APP.Common;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
	/// <summary>
	/// One AR_AccountManager row: the person who looks after accounts.
	/// </summary>
	[Serializable]
	public class dorAccountManager : dorBaseLookup
	{
		private recContactName _detailName = new recContactName();

		/// <summary>
		/// The row version read with the record; updates compare it with the stored one.
		/// </summary>
		public byte[] TimeStamp { get; set; }
		public bool Inactive { get; set; }

		/// <summary>
		/// Created with the record and never null; edited in place, not replaced.
		/// </summary>
		public recContactName DetailName
		{
			get { return _detailName; }
		}

		public string PhoneNumber { get; set; }
		public string MobileNumber { get; set; }
		public string EMail { get; set; }
		/// <summary>
		/// Null when the manager has no login.
		/// </summary>
		public int? LoginID { get; set; }
	}
}
