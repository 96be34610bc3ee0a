/*
 * Reads Supplier rows into supplier records. Select returns a paged list through
 * TableSelectBuilder, GetList returns all rows or a single one, and Get fetches one row by ID with
 * a command cached on the instance. All three map columns through LoadDor, so each query's column
 * list must include every column LoadDor reads.
 */
namespace MELDADEX.AR.DB
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;

	using MELDADEX.APP.Common;
	using MELDADEX.APP.DB;

	/// <summary>
	/// Works with data representation of the Supplier in the database.
	/// </summary>
	public class doSupplier : doBase
	{
		#region Table Definition

		/// <summary>
		/// Passed to each SmartDataReader in this class.
		/// </summary>
		public const string TABLE_NAME = "Supplier";
		public const int TABLE_ID = 951001050;

		#endregion

		/// <summary>
		/// Get data collection.
		/// </summary>
		public static dolRecord<dorSupplierBase> Select(SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
		{
			// Select List
			rrSelectQuery select = new rrSelectQuery("A.ID, A.HQID, A.LastUpdated, A.Code, A.SupplierName, A.ContactName, A.CurrencyID, A.Address1, A.Address2, A.City, A.State, A.Zip, A.Country, A.PhoneNumber, A.FaxNumber, A.EmailAddress");
			TableSelectBuilder tsb = new TableSelectBuilder(scope, query);
			// When BuildPaging fails, Select returns null rather than an empty list.
			int pageNumber, pageSize; if (tsb.BuildPaging(select, ID, param, out pageNumber, out pageSize) == false) return null;

			// Process
			dorSupplierBase dor;
			List<dorSupplierBase> list = new List<dorSupplierBase>();
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(tsb.Command), TABLE_NAME))
				while (reader.Read())
				{
					dor = new dorSupplierBase();
					LoadDor(reader, dor);
					list.Add(dor);
				}
			// The page count, from the rows actually read, replaces the page number only when that
			// is positive; zero is passed through unchanged.
			if (pageNumber > 0) pageNumber = tsb.CountPages(select, list.Count);

			return new dolRecord<dorSupplierBase>(list.ToArray(), pageNumber, pageSize);
		}

		/// <summary>
		/// Get data collection.
		/// </summary>
		public dolRecord<dorSupplier> GetList(SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
		{
			// With no query given, a default one on the Supplier table is used.
			if (query == null) query = new rrTableQuery(TABLE_NAME, "ID", "Code");

			List<dorSupplier> list = new List<dorSupplier>();

			// Select List
			rrSelectQuery select = new rrSelectQuery("A.ID, A.HQID, A.LastUpdated, A.Code, A.SupplierName, A.ContactName, A.CurrencyID, A.Address1, A.Address2, A.City, A.State, A.Zip, A.Country, A.PhoneNumber, A.FaxNumber, A.EmailAddress");

			TableSelectBuilder tsb = new TableSelectBuilder(scope, query, ID);

			// An ID of zero or less selects every row the query allows; a positive ID selects only
			// that supplier, for example ID 12 gives at most one row.
			if (ID <= 0)
				tsb.BuildSelect(select);
			else tsb.BuildSingle(select, ID);

			// Process
			dorSupplier dor;

			using (SmartDataReader reader = new SmartDataReader(scope.Database.ExecuteReader(tsb.Command), TABLE_NAME))
				while (reader.Read())
				{
					dor = new dorSupplier();
					LoadDor(reader, dor);
					list.Add(dor);
				}

			// Unlike Select, this result carries no page count or page size.
			return new dolRecord<dorSupplier>(list.ToArray());
		}

		/// <summary>
		/// Get one record.
		/// </summary>
		public dorSupplier Get(SqlDatabaseScope scope, int ID)
		{
			// The command is built on the first call and reused afterwards; only the @ID value
			// changes.
			if (sqlSelect == null)
			{
				sqlSelect = scope.Database.GetSqlStringCommand(
					"SELECT A.ID, A.HQID, A.LastUpdated, A.Code, A.SupplierName, A.ContactName, A.CurrencyID, A.Address1, A.Address2, A.City, A.State, A.Zip, A.Country, A.PhoneNumber, A.FaxNumber, A.EmailAddress FROM Supplier AS A WHERE (A.ID = @ID)");

				sqlSelect.Parameters.AddRange(new SqlParameter[]
				{
					new SqlParameter("@ID", SqlDbType.Int),
				});
			}

			scope.Database.SetParamValue(sqlSelect, "@ID", ID);

			// Stays null when no supplier has the given ID.
			dorSupplier dor = null;
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(sqlSelect), TABLE_NAME))
				if (reader.Read())
				{
					dor = new dorSupplier();
					LoadDor(reader, dor);
				}
			return dor;
		}

		#region Populate Object

		/// <summary>
		/// Shared by Select, GetList and Get. Inactive is not read here, so it keeps its default of
		/// false.
		/// </summary>
		static void LoadDor(SmartDataReader dr, dorSupplierBase dor)
		{
			dor.ID = dr.GetInt32("ID");
			dor.HQID = dr.GetInt32("HQID");
			dor.LastUpdated = dr.GetDateTime("LastUpdated");
			dor.Code = dr.GetString("Code");
			dor.Name = dr.GetString("SupplierName");
			dor.Contact = dr.GetString("ContactName");
			dor.CurrencyID = dr.GetInt32("CurrencyID");
			// Address has no setter; its fields are set through the value the getter returns.
			recAddress adr = dor.Address;
            adr.Address1 = dr.GetString("Address1");
            adr.Address2 = dr.GetString("Address2");
            adr.City = dr.GetString("City");
            adr.State = dr.GetString("State");
            adr.Zip = dr.GetString("Zip");
            adr.Country = dr.GetString("Country");
            adr.Phone = dr.GetString("PhoneNumber");
            adr.Fax = dr.GetString("FaxNumber");
            adr.EMail = dr.GetString("EmailAddress");
        }

		#endregion

		#region SQL

		/// <summary>
		/// Built lazily by Get, null until then.
		/// </summary>
		private SqlCommand sqlSelect = null;
		#endregion
	}
}
