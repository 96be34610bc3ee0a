/*
 * Maps the Category table, whose rows carry HQID, DepartmentID, Name and Code. doCategory gets,
 * inserts, updates and deletes one category by ID and counts them all. Each statement is built on
 * first use and kept on the instance, and Cacheable reports whether any has been built. Update
 * takes a doaCategory wrapper whose record state chooses between INSERT and UPDATE, and
 * AcceptChanges runs only after the write completes.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Data.SqlClient;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;

namespace MELDADEX.AR.DB
{
	[System.Serializable]
	public class dorCategoryBase : dorBase
	{
		public int HQID { get; set; }
		public int DepartmentID { get; set; }
		/// <summary>
		/// Name and Code start empty, and every assignment passes through NotNullText.
		/// </summary>
		private string _Name = string.Empty;
		public string Name { get { return _Name; } set { _Name = NotNullText(value); } }
		private string _Code = string.Empty;
		public string Code { get { return _Code; } set { _Code = NotNullText(value); } }
	}
	[System.Serializable]
	public class dorCategory : dorCategoryBase
	{
		/// <summary>
		/// Builds a new recCategory on each call from the current field values.
		/// </summary>
		public recCategory GetRecord()
		{
			recCategory rec_ = new recCategory();
			rec_.HQID = HQID;
			rec_.ID = ID;
			rec_.DepartmentID = DepartmentID;
			rec_.Name = Name;
			rec_.Code = Code;
			return rec_;
		}

	}
	[System.Serializable]
	public class doaCategory : doaBase<dorCategory>
	{
		public doaCategory(dorCategory dor) : base(dor) { }
	}
	public class doCategory : doBase
	{
		public const string TABLE_NAME = "Category";
		public const int TABLE_ID = 101101014;
		#region Get
		/// <summary>
		/// True once any cached command field has been built; Count never affects it, since its
		/// command is not stored.
		/// </summary>
		public override bool Cacheable { get { return GetCmd != null || InsertCmd != null || UpdateCmd != null || GetDiffCmd != null || DeleteCmd != null; } }

		/// <summary>
		/// Returns null when no category has this ID.
		/// </summary>
		public dorCategory Get(SqlDatabaseScope scope, int ID)
		{
			if (GetCmd == null) {GetCmd = scope.Database.GetSqlStringCommand("SELECT HQID, ID, DepartmentID, Name, Code From Category WHERE (ID = @ID)");GetCmd.Parameters.AddRange
				(new SqlParameter[]
			    {
					new SqlParameter("@ID", SqlDbType.Int)
			    });
			}


		    SmartCommand c = new SmartCommand(GetCmd);
		    c.SetParamValue("@ID", ID);
		    dorCategory rec_ = null;
		    using (SmartDataReader r = new SmartDataReader(scope.ExecuteReader(GetCmd), TABLE_NAME)) 
		    {
		        if (r.Read()) 
		        {
					rec_ = new dorCategory();
					Set(r, rec_);
				}
			}
			return rec_;
		}
		#endregion
		SqlCommand GetCmd = null;

		/// <summary>
		/// Maps the current reader row onto rec_, so the reader must already be on a row.
		/// </summary>
		internal static void Set(SmartDataReader r, dorCategoryBase rec_)
		{
			rec_.HQID = r.GetInt32("HQID");
			rec_.ID = r.GetInt32("ID");
			rec_.DepartmentID = r.GetInt32("DepartmentID");
			rec_.Name = r.GetNullString("Name");
			rec_.Code = r.GetNullString("Code");
		}

		#region Delete
		SqlCommand DeleteCmd = null;

		/// <summary>
		/// Deletes by dor.ID alone; the other fields of dor are not compared.
		/// TestConcurrency(false) applies the same no-row check as the update path.
		/// </summary>
		public void Delete(SqlDatabaseScope scope, dorCategoryBase dor)
		{
			if (DeleteCmd == null) {DeleteCmd = scope.Database.GetSqlStringCommand("DELETE FROM Category WHERE (ID = @ID)");DeleteCmd.Parameters.AddRange
				(new SqlParameter[]
			    {
					new SqlParameter("@ID", SqlDbType.Int)
			    });
			}


		    SmartCommand c = new SmartCommand(DeleteCmd);
		    c.SetParamValue("@ID", dor.ID);
			using (SmartDataReader r = new SmartDataReader(scope.ExecuteReader(DeleteCmd), TABLE_NAME))
			{
				r.TestConcurrency(false);
			}
		}
		#endregion
		#region Update
		SqlCommand UpdateCmd = null;
		SqlCommand InsertCmd = null;

		/// <summary>
		/// A new record is inserted and reads back its ID, a modified one is written by ID; any
		/// other state writes nothing.
		/// </summary>
		public void Update(SqlDatabaseScope scope, doaCategory doa)
		{
			dorCategory rec_ = doa.REC;
			// NewModified also counts as an insert: a record created and then edited has still
			// never been stored.
			bool insert_ = rec_.RecState == DataRecState.New || rec_.RecState == DataRecState.NewModified;
			if (!insert_ && rec_.RecState != DataRecState.Modified) return;
			if (insert_ && InsertCmd == null) {InsertCmd = scope.Database.GetSqlStringCommand("INSERT INTO Category (HQID, DepartmentID, Name, Code) VALUES (@HQID, @DepartmentID, @Name, @Code); SELECT ID FROM Category WHERE (ID = SCOPE_IDENTITY())");InsertCmd.Parameters.AddRange
				(new SqlParameter[]
			    {
					new SqlParameter("@HQID", SqlDbType.Int),
					new SqlParameter("@DepartmentID", SqlDbType.Int),
					new SqlParameter("@Name", SqlDbType.NVarChar, 30),
					new SqlParameter("@Code", SqlDbType.NVarChar, 20)
			    });
			}
			// Only the command the current path needs is built, so an instance that only inserts
			// never builds UpdateCmd.
			if (!insert_ && UpdateCmd == null) {UpdateCmd = scope.Database.GetSqlStringCommand("UPDATE Category SET HQID = @HQID, DepartmentID = @DepartmentID, Name = @Name, Code = @Code WHERE (ID = @ID)");UpdateCmd.Parameters.AddRange
				(new SqlParameter[]
			    {
					new SqlParameter("@ID", SqlDbType.Int),
					new SqlParameter("@HQID", SqlDbType.Int),
					new SqlParameter("@DepartmentID", SqlDbType.Int),
					new SqlParameter("@Name", SqlDbType.NVarChar, 30),
					new SqlParameter("@Code", SqlDbType.NVarChar, 20)
			    });
			}

			SqlCommand cmd_ = insert_ ? InsertCmd : UpdateCmd;
			SmartCommand c = new SmartCommand(cmd_);
			// The insert lets the database assign the ID, so only the update binds it.
			if (!insert_) c.SetParamValue("@ID", rec_.ID);
			c.SetParamValue("@HQID", rec_.HQID);
			c.SetParamValue("@DepartmentID", rec_.DepartmentID);
			c.SetParamValue("@Name", rec_.Name);
			c.SetParamValue("@Code", rec_.Code);
			using (SmartDataReader r = new SmartDataReader(scope.ExecuteReader(cmd_), TABLE_NAME))
			{
				// The update returns no row, and fails when no category has this ID.
				r.TestConcurrency(insert_);
				if (insert_) rec_.ID = r.GetInt32("ID");
			}
			rec_.AcceptChanges();
		}

		#endregion
		#region Count
		/// <summary>
		/// Static, so it builds a new command on every call rather than keeping one; returns the
		/// number of rows in Category.
		/// </summary>
		public static int Count(SqlDatabaseScope scope)
		{
			SqlCommand CountCmd_ = scope.Database.GetSqlStringCommand("SELECT COUNT(*) FROM Category");
			return Convert.ToInt32(scope.ExecuteScalar(CountCmd_));
		}
		#endregion
		#region GetDiff
		SqlCommand GetDiffCmd = null;
		#endregion
	}
}
