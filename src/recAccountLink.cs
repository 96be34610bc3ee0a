/*
 * Account link record with public fields for the linked key (kept as object), store, link type and
 * linked account.
 */
namespace MELDADEX.AR.DB
{
	using System;

	using MELDADEX.AR.AddIn;
	using MELDADEX.APP.Common;

	/// <summary>
	/// Summary description for recAccountLink.
	/// </summary>
	[Serializable]
	public class recAccountLink : recObject
	{
		public object LinkID;
		public int StoreID;
		public AccountLinkType Type;

		public doaAccount Account;
	}
}
