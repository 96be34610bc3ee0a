using System;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.AddIn
{
	/// <summary>
	/// A store item as plain fields (dorItem.GetRecord).
	/// </summary>
	[Serializable]
	public class recItem : recBase
	{
		public ItemTypeEnum ItemType { get; set; }
		public string ItemLookupCode { get; set; }
		public string Description { get; set; }
		public bool Inactive { get; set; }
		public decimal Quantity { get; set; }
		public decimal Price { get; set; }
	}
}
