/*
 * Supplier records. doSupplier.LoadDor fills dorSupplierBase, dorSupplier adds no members, and
 * doaSupplier wraps a dorSupplier through doaBase.
 */
namespace MELDADEX.AR.DB
{
	using System;
	using System.Data.SqlClient;

	using MELDADEX.APP.Common;
	using MELDADEX.APP.DB;

	/// <summary>
	/// Info about Supplier.
	/// </summary>
	[Serializable]
	public class dorSupplierBase : dorBase
	{
		/// <summary>
		/// Starts as an empty string, and every assignment goes through NotNullText.
		/// </summary>
		private string _code = string.Empty;
		/// <summary>
		/// Created with the object and exposed by Address without a setter, so callers fill its
		/// fields in place.
		/// </summary>
		private recAddress _adrress = new recAddress();

		public string Code
		{
			get { return _code; }
			set { _code = NotNullText(value); }
		}

		public int HQID { get; set; }

		public DateTime LastUpdated { get; set; }

		public string Name { get; set; }

		public string Contact { get; set; }

		public int CurrencyID { get; set; }

		public recAddress Address
		{
			get { return _adrress; }
		}

		/// <summary>
		/// Not read by doSupplier.LoadDor.
		/// </summary>
		public bool Inactive { get; set; }
	}

	/// <summary>
	/// Info about Supplier.
	/// </summary>
	[Serializable]
	public class dorSupplier : dorSupplierBase
    {
    }

    [Serializable]
    public class doaSupplier : doaBase<dorSupplier>
    {
        public doaSupplier(dorSupplier dor) : base(dor) { }
    }
}
