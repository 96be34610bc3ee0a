/*
 * Defines item records: dorItemBase holds the item fields and passes each text value through
 * NotNullText before storing it. dorItem copies its fields into a recItem, and doaItem wraps a
 * dorItem through its base constructor.
 */
using System;
using MELDADEX.AR.AddIn;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
	[Serializable]
	public class dorItemBase : dorBase
	{
		private string _ItemTypeList = String.Empty;

		public int HQID { get; set; }
		public ItemTypeEnum ItemType { get; set; }

		public string ItemTypeList
		{
			get { return _ItemTypeList; }
			set { _ItemTypeList = NotNullText(value); }
		}

		private string _ItemLookupCode = String.Empty;

		public string ItemLookupCode
		{
			get { return _ItemLookupCode; }
			set { _ItemLookupCode = NotNullText(value); }
		}

		private string _Description = String.Empty;

		public string Description
		{
			get { return _Description; }
			set { _Description = NotNullText(value); }
		}

		public bool Inactive { get; set; }

		public decimal Quantity { get; set; }
		public decimal Price { get; set; }
	}

	[Serializable]
	public class dorItem : dorItemBase
	{
		/// <summary>
		/// Copies the ID, type, lookup code, description, inactive flag, quantity and price; HQID
		/// and ItemTypeList are not copied into the record.
		/// </summary>
		public recItem GetRecord()
		{
			recItem rec = new recItem();

			rec.ID = ID;
			rec.ItemType = ItemType;
			rec.ItemLookupCode = ItemLookupCode;
			rec.Description = Description;
			rec.Inactive = Inactive;
			rec.Quantity = Quantity;
			rec.Price = Price;

			return rec;
		}
	}

	[Serializable]
	public class doaItem : doaBase<dorItem>
	{
		public doaItem(dorItem dor) : base(dor)
		{
		}
	}
}
