/*
 * Reads and writes rows of the AR_AccountManager table as dorAccountManager records. Get loads one
 * row by ID, and GetList loads many through TableSelectBuilder. Both map the same columns,
 * including the five name parts held in DetailName. Update sends a record to Insert or
 * UpdateExisting according to its RecState, and Delete removes it; these paths match on
 * DBTimeStamp or read it back, so the record carries the server's current row version. Each SQL
 * command is built on first use, stored in a field of this instance and reused on later calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using MELDADEX.APP.Common;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB {
	public class doAccountManager : doBase {
		
		public const string TABLE_NAME = "AR_AccountManager";
		public const int TABLE_ID = 101101006;
		
		/// <summary>
		/// Column list for GetList, qualified with alias A; it names the same fifteen columns as
		/// the inline query in Get, so both result sets carry every column the record mapping
		/// reads.
		/// </summary>
		private const string SELECT
		 = "A.ID, A.DBTimeStamp, A.Code, A.Name, A.ExtCode, A.Inactive, "
		 + "A.Title, A.FirstName, A.MiddleName, A.LastName, A.Suffix, A.PhoneNumber, "
		+ "A.MobileNumber, A.EMail, A.LoginID "; 
		
		/// <summary>
		/// Reports true only after Insert or UpdateExisting has run at least once on this instance,
		/// since those calls are what create the two commands; a fresh instance, or one used only
		/// for reads and deletes, is not cacheable.
		/// </summary>
		public override bool Cacheable { get { return _insertCmd != null || _updateCmd != null; } }
		
		/// <summary>
		/// Returns null when no row has the given ID; otherwise returns a new record filled by
		/// Fill.
		/// </summary>
		public dorAccountManager Get(SqlDatabaseScope scope, int ID) {
			
			// The command text and its @ID parameter are created once; later calls reuse the same
			// SqlCommand and only set a new value.
			if (_selectCmd == null) {
				_selectCmd = scope.Database.GetSqlStringCommand(
					"SELECT A.ID,A.DBTimeStamp,A.Code,A.Name,A.ExtCode,A.Inactive, A.Title,A.FirstName,A.MiddleName,A.LastName,A.Suffix,A.PhoneNumber,A.MobileNumber,A.EMail,A.LoginID from AR_AccountManager A WHERE (A.ID = @ID)"
				);
				_selectCmd.Parameters.AddRange(new SqlParameter[] {
					new SqlParameter("@ID", SqlDbType.Int),
				});
			}
			
			SmartCommand scmd = new SmartCommand(_selectCmd);
			scmd.SetParamValue("@ID", ID);
			
			dorAccountManager dor = null;
			// Read is called once, so at most one row is consumed even if the query were to return
			// more.
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(_selectCmd), TABLE_NAME)) {
				if (reader.Read()) {
					dor = new dorAccountManager();
					Fill(reader, dor);
				}
			}
			
			return dor;
		}
		
		/// <summary>
		/// Maps the current reader row onto dor, including the name parts under DetailName; LoginID
		/// uses GetNullInt32 because that column can hold NULL. GetList repeats this mapping
		/// inline, so a new column must be added in both places.
		/// </summary>
		internal static void Fill(SmartDataReader reader, dorAccountManager dor) {
			dor.ID = reader.GetInt32("ID");

			dor.TimeStamp = reader.GetTimeStamp("DBTimeStamp");

			dor.Code = reader.GetString("Code");
			dor.DetailName.Title = reader.GetString("Title");
			dor.DetailName.First = reader.GetString("FirstName");
			dor.DetailName.Middle = reader.GetString("MiddleName");
			dor.DetailName.Last = reader.GetString("LastName");
			dor.DetailName.Suffix = reader.GetString("Suffix");
			dor.Name = reader.GetString("Name");
			dor.ExtCode = reader.GetString("ExtCode");

			dor.Inactive = reader.GetBoolean("Inactive");
			dor.PhoneNumber = reader.GetString("PhoneNumber");
			dor.MobileNumber = reader.GetString("MobileNumber");
			dor.EMail = reader.GetString("EMail");
			dor.LoginID = reader.GetNullInt32("LoginID");
		}
		
		/// <summary>
		/// With an ID of zero or less, every row selected by query is returned; a positive ID asks
		/// the builder for that single row. The result is never null; with no matching rows it
		/// wraps an empty array.
		/// </summary>
		public dolRecord<dorAccountManager> GetList(SqlDatabaseScope scope, rrTableQuery query, int ID, string param) {
			// A null query falls back to one over this table, built with the ID and Code columns.
			if (query == null) query = new rrTableQuery(TABLE_NAME, "ID", "Code");

			List<dorAccountManager> list = new List<dorAccountManager>();
			rrSelectQuery select = new rrSelectQuery(SELECT);
			
			var builder = new TableSelectBuilder(scope, query, ID);
			if (ID <= 0) {
				builder.BuildSelect(select);
			} else {
				builder.BuildSingle(select, ID);
			}
			
			// The command comes from the builder, not from a cached field, so it is built afresh
			// on each call.
			using (SmartDataReader reader = new SmartDataReader(scope.Database.ExecuteReader(builder.Command), TABLE_NAME)) {
				while (reader.Read()) {
					dorAccountManager dor = new dorAccountManager();
					dor.ID = reader.GetInt32("ID");
					dor.TimeStamp = reader.GetTimeStamp("DBTimeStamp");
					dor.Code = reader.GetString("Code");
					dor.Name = reader.GetString("Name");
					dor.ExtCode = reader.GetString("ExtCode");
					dor.Inactive = reader.GetBoolean("Inactive");
					dor.PhoneNumber = reader.GetString("PhoneNumber");
					dor.MobileNumber = reader.GetString("MobileNumber");
					dor.EMail = reader.GetString("EMail");
					dor.LoginID = reader.GetNullInt32("LoginID");
					
					recContactName name = dor.DetailName;
					name.Title = reader.GetString("Title");
					name.First = reader.GetString("FirstName");
					name.Middle = reader.GetString("MiddleName");
					name.Last = reader.GetString("LastName");
					name.Suffix = reader.GetString("Suffix");
					
					list.Add(dor);
				}
			}
			
			// The list is copied to an array, and the dolRecord wraps that array rather than the
			// list.
			return new dolRecord<dorAccountManager>(list.ToArray());
		}

#region Update
		
		/// <summary>
		/// Routes by RecState: New and NewModified insert, Modified updates the existing row, and
		/// any other state returns without touching the database. A null record throws
		/// ArgumentNullException.
		/// </summary>
		public void Update(SqlDatabaseScope scope, dorAccountManager dor) {
			if (dor == null) throw new ArgumentNullException("record");
			
			// Both New and NewModified states insert a new row. Any other state does nothing.
			switch (dor.RecState) {
				case DataRecState.New:
				case DataRecState.NewModified:
					Insert(scope, dor);
					break;
				case DataRecState.Modified:
					UpdateExisting(scope, dor);
					break;
			}	
		}
		
		/// <summary>
		/// The batch inserts the row and then selects it back by SCOPE_IDENTITY(), so the ID and
		/// DBTimeStamp generated by the server are copied onto dor; later UpdateExisting or Delete
		/// calls depend on that timestamp.
		/// </summary>
		private void Insert(SqlDatabaseScope scope, dorAccountManager dor) {
			if (_insertCmd == null) {
				_insertCmd = scope.Database.GetSqlStringCommand("INSERT INTO AR_AccountManager "
					+ "(Code, Name, ExtCode, Inactive, Title, FirstName, MiddleName, LastName, Suffix, PhoneNumber, "
					+ "MobileNumber, EMail, LoginID) "
					+ "Values (@Code, @Name, @ExtCode, @Inactive, @Title, @FirstName, @MiddleName, @LastName, @Suffix, @PhoneNumber, "
					+ "@MobileNumber, @EMail, @LoginID);"
					+ "SELECT ID, DBTimeStamp FROM AR_AccountManager WHERE (ID = SCOPE_IDENTITY())"
				);
				// Parameter sizes set the NVarChar lengths sent to the server, for example 20 for
				// Code and 255 for EMail.
				_insertCmd.Parameters.AddRange(new SqlParameter[] {
					new SqlParameter("@Code", SqlDbType.NVarChar, 20),
					new SqlParameter("@Name", SqlDbType.NVarChar, 50),
					new SqlParameter("@ExtCode", SqlDbType.NVarChar, 20),
					new SqlParameter("@Inactive", SqlDbType.Bit),
					new SqlParameter("@Title", SqlDbType.NVarChar, 20),
					new SqlParameter("@FirstName", SqlDbType.NVarChar, 30),
					new SqlParameter("@MiddleName", SqlDbType.NVarChar, 30),
					new SqlParameter("@LastName", SqlDbType.NVarChar, 50),
					new SqlParameter("@Suffix", SqlDbType.NVarChar, 20),
					new SqlParameter("@PhoneNumber", SqlDbType.NVarChar, 30),
					new SqlParameter("@MobileNumber", SqlDbType.NVarChar, 30),
					new SqlParameter("@EMail", SqlDbType.NVarChar, 255),
					new SqlParameter("@LoginID", SqlDbType.Int),
				});
			}
			
			// Values are set through the wrapper each call, overwriting those left on the shared
			// command by the previous call.
			var scmd = new SmartCommand(_insertCmd);
			
			scmd.SetParamValue("@Code", dor.Code);
			scmd.SetParamValue("@Name", dor.Name);
			scmd.SetParamValue("@ExtCode", dor.ExtCode);
			scmd.SetParamValue("@Inactive", dor.Inactive);
			scmd.SetParamValue("@Title", dor.DetailName.Title);
			scmd.SetParamValue("@FirstName", dor.DetailName.First);
			scmd.SetParamValue("@MiddleName", dor.DetailName.Middle);
			scmd.SetParamValue("@LastName", dor.DetailName.Last);
			scmd.SetParamValue("@Suffix", dor.DetailName.Suffix);
			scmd.SetParamValue("@PhoneNumber", dor.PhoneNumber);
			scmd.SetParamValue("@MobileNumber", dor.MobileNumber);
			scmd.SetParamValue("@EMail", dor.EMail);
			// SetParamNullValue is used for LoginID, which is nullable on the record, unlike the
			// plain values set above.
			scmd.SetParamNullValue("@LoginID", dor.LoginID);
			
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(_insertCmd), TABLE_NAME)) {
				// TestConcurrency(true) runs before any column is read from the returned row.
				reader.TestConcurrency(true);
				dor.ID = reader.GetInt32("ID");
				dor.TimeStamp = reader.GetTimeStamp("DBTimeStamp");
			}
		}
		/// <summary>
		/// Uses optimistic concurrency: the WHERE clause also matches DBTimeStamp, so if another
		/// writer changed the row after dor was read, the timestamps differ and no row is updated.
		/// The trailing SELECT reads the row's timestamp back, and writing it into dor lets the
		/// next update or delete of the same record match again.
		/// </summary>
		private void UpdateExisting(SqlDatabaseScope scope, dorAccountManager dor) {
			if (_updateCmd == null) {
				_updateCmd = scope.Database.GetSqlStringCommand("UPDATE AR_AccountManager SET "
					+ "Code = @Code, Name = @Name, ExtCode = @ExtCode, Inactive = @Inactive, Title = @Title, FirstName = @FirstName, "
					+ "MiddleName = @MiddleName, LastName = @LastName, Suffix = @Suffix, PhoneNumber = @PhoneNumber, MobileNumber = @MobileNumber, EMail = @EMail, "
					+ "LoginID = @LoginID "
					+ "WHERE (ID = @ID) AND (DBTimeStamp = @TimeStamp); "
					+ "SELECT DBTimeStamp FROM AR_AccountManager WHERE (ID = @ID)"
				);
				_updateCmd.Parameters.AddRange(new SqlParameter[] {
					new SqlParameter("@ID", SqlDbType.Int),
					new SqlParameter("@TimeStamp", SqlDbType.Timestamp),
					new SqlParameter("@Code", SqlDbType.NVarChar, 20),
					new SqlParameter("@Name", SqlDbType.NVarChar, 50),
					new SqlParameter("@ExtCode", SqlDbType.NVarChar, 20),
					new SqlParameter("@Inactive", SqlDbType.Bit),
					new SqlParameter("@Title", SqlDbType.NVarChar, 20),
					new SqlParameter("@FirstName", SqlDbType.NVarChar, 30),
					new SqlParameter("@MiddleName", SqlDbType.NVarChar, 30),
					new SqlParameter("@LastName", SqlDbType.NVarChar, 50),
					new SqlParameter("@Suffix", SqlDbType.NVarChar, 20),
					new SqlParameter("@PhoneNumber", SqlDbType.NVarChar, 30),
					new SqlParameter("@MobileNumber", SqlDbType.NVarChar, 30),
					new SqlParameter("@EMail", SqlDbType.NVarChar, 255),
					new SqlParameter("@LoginID", SqlDbType.Int),
				});
			}
			
			var scmd = new SmartCommand(_updateCmd);
			
			scmd.SetParamValue("@ID", dor.ID);
			// The timestamp dor holds from its last read or save is what the WHERE clause compares
			// against.
			scmd.SetParamNullValue("@TimeStamp", dor.TimeStamp);
			scmd.SetParamValue("@Code", dor.Code);
			scmd.SetParamValue("@Name", dor.Name);
			scmd.SetParamValue("@ExtCode", dor.ExtCode);
			scmd.SetParamValue("@Inactive", dor.Inactive);
			scmd.SetParamValue("@Title", dor.DetailName.Title);
			scmd.SetParamValue("@FirstName", dor.DetailName.First);
			scmd.SetParamValue("@MiddleName", dor.DetailName.Middle);
			scmd.SetParamValue("@LastName", dor.DetailName.Last);
			scmd.SetParamValue("@Suffix", dor.DetailName.Suffix);
			scmd.SetParamValue("@PhoneNumber", dor.PhoneNumber);
			scmd.SetParamValue("@MobileNumber", dor.MobileNumber);
			scmd.SetParamValue("@EMail", dor.EMail);
			scmd.SetParamNullValue("@LoginID", dor.LoginID);
			
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(_updateCmd), TABLE_NAME)) {
				reader.TestConcurrency(true);
				dor.TimeStamp = reader.GetTimeStamp("DBTimeStamp");
			}
		}
		
#endregion
		
#region Delete
		
		/// <summary>
		/// Deletes only when both ID and DBTimeStamp still match, the same rule as UpdateExisting,
		/// so the record must have been loaded or saved first to hold a current TimeStamp. A null
		/// record throws ArgumentNullException.
		/// </summary>
		public void Delete(SqlDatabaseScope scope, dorAccountManager dor) {
			if (dor == null) throw new ArgumentNullException("record");
						
			if (_deleteCmd == null) {
				_deleteCmd = scope.Database.GetSqlStringCommand("DELETE FROM AR_AccountManager "
					+ "WHERE (ID = @ID) AND (DBTimeStamp = @TimeStamp)"
				);
				_deleteCmd.Parameters.AddRange(new SqlParameter[] {
					new SqlParameter("@ID", SqlDbType.Int),
					new SqlParameter("@TimeStamp", SqlDbType.Timestamp),
				});
			}
			
			var scmd = new SmartCommand(_deleteCmd);
			
			scmd.SetParamValue("@ID", dor.ID);
			scmd.SetParamNullValue("@TimeStamp", dor.TimeStamp);
			
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(_deleteCmd), TABLE_NAME)) {
				// The DELETE returns no result set, so TestConcurrency is called with false and no
				// columns are read.
				reader.TestConcurrency(false);
			}
		}
		
#endregion
		
		#region Cached SqlCommands
		
		/// <summary>
		/// Each command is null until its method first runs and then stays for the life of this
		/// instance; only parameter values change between calls, so the SQL text and parameter list
		/// are fixed after first use.
		/// </summary>
		private SqlCommand _selectCmd = null;
		private SqlCommand _insertCmd = null;
		private SqlCommand _updateCmd = null;
		private SqlCommand _deleteCmd = null;
		
		#endregion
	}
}
