using System;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.AddIn
{
	/// <summary>
	/// A store department as plain fields (dorDepartment.GetRecord).
	/// </summary>
	[Serializable]
	public class recDepartment : recBase
	{
		public int HQID { get; set; }
		public string Name { get; set; }
		public string Code { get; set; }
	}
}
