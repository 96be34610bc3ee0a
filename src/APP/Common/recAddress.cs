using System;

namespace MELDADEX.APP.Common
{
	/// <summary>
	/// A postal address with its phone, mail and web contacts. A class, so holders can expose it
	/// read-only and callers edit it in place.
	/// </summary>
	[Serializable]
	public class recAddress
	{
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
	}
}
