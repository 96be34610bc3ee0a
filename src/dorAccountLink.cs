/*
 * Record types for account links. dorAccountLink holds the linked key, link type, account and
 * store. dorAccountLinkExt adds the row position and the customer details that
 * doAccountLink.GetList fills.
 */
namespace MELDADEX.AR.DB
{
	using System;

	using MELDADEX.APP.DB;
	using MELDADEX.APP.Common;
	using MELDADEX.AR.AddIn;

	/// <summary>
	/// Summary description for dorAccountLink.
	/// </summary>
	[Serializable]
	public class dorAccountLink : dorObject
	{
		/// <summary>
		/// Typed as object; GetList stores the int it reads here.
		/// </summary>
		public object LinkID { get; set; }

		public AccountLinkType Type { get; set; }

		public int AccountID { get; set; }

        public int StoreID { get; set; }
    }

	[Serializable]
	public class dorAccountLinkExt : dorAccountLink
	{
		/// <summary>
		/// Created with the object; Address exposes it without a setter.
		/// </summary>
		private recAddress _adrress = new recAddress();

		public int ID { get; set; }
		public string Number { get; set; }
		public string Title { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Company { get; set; }
		public recAddress Address
		{
			get { return _adrress; }
		}
	}
}
