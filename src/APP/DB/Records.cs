using System;

namespace MELDADEX.APP.DB
{
	public enum DataRecState
	{
		Unchanged,
		New,
		NewModified,
		Modified,
		Deleted
	}

	/// <summary>
	/// Base of the data objects.
	/// </summary>
	public class doBase
	{
		/// <summary>
		/// Whether the object may be kept between calls; false unless a data object says so.
		/// </summary>
		public virtual bool Cacheable
		{
			get { return false; }
		}
	}

	[Serializable]
	public class dorObject
	{
	}

	/// <summary>
	/// Base of the data records: a key and a change state. A new record starts New.
	/// </summary>
	[Serializable]
	public class dorBase
	{
		public int ID { get; set; }
		public DataRecState RecState { get; set; } = DataRecState.New;

		public void AcceptChanges()
		{
			RecState = DataRecState.Unchanged;
		}

		protected string NotNullText(string value)
		{
			return value ?? "";
		}

		protected string NotNullCode(string value)
		{
			return value ?? "";
		}
	}

	[Serializable]
	public class dorBaseLookup : dorBase
	{
		public string Code { get; set; }
		public string Name { get; set; }
		public string ExtCode { get; set; }
	}

	/// <summary>
	/// A record with the parts that go with it.
	/// </summary>
	[Serializable]
	public class doaBase<T>
	{
		public T REC { get; set; }

		public doaBase(T dor)
		{
			REC = dor;
		}
	}

	/// <summary>
	/// A list of records; a paged list also carries the number of pages and the page size.
	/// </summary>
	public class dolRecord<T>
	{
		public T[] Records { get; private set; }
		public int Pages { get; private set; }
		public int PageSize { get; private set; }

		public dolRecord(T[] records)
		{
			Records = records;
		}

		public dolRecord(T[] records, int pages, int pageSize) : this(records)
		{
			Pages = pages;
			PageSize = pageSize;
		}
	}
}
