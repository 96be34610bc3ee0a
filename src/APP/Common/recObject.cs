using System;

namespace MELDADEX.APP.Common
{
	/// <summary>
	/// Root of the plain record types that travel outside the data objects.
	/// </summary>
	[Serializable]
	public class recObject
	{
	}

	/// <summary>
	/// A plain record with a row ID.
	/// </summary>
	[Serializable]
	public class recBase : recObject
	{
		public int ID { get; set; }
	}
}
