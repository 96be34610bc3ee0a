using System;

namespace MELDADEX.APP.Common
{
	/// <summary>
	/// The parts of a person's name. A class, so holders can expose it read-only and callers edit
	/// it in place.
	/// </summary>
	[Serializable]
	public class recContactName
	{
		public string Title { get; set; }
		public string First { get; set; }
		public string Middle { get; set; }
		public string Last { get; set; }
		public string Suffix { get; set; }
	}
}
