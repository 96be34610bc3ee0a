using System;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.AddIn
{
	/// <summary>
	/// A store item category as plain fields (dorCategory.GetRecord).
	/// </summary>
	[Serializable]
	public class recCategory : recBase
	{
		public int HQID { get; set; }
		public int DepartmentID { get; set; }
		public string Name { get; set; }
		public string Code { get; set; }
	}
}
