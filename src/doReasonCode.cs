/*
 * Reads and writes rows of the AR_ReasonCode table as dorReasonCode records. Get loads one row by
 * ID and GetList loads many through a table query, both filling the same columns into the record.
 * Update sends a record to Insert_Record or Update_Record by its state, and Delete removes it.
 * Each SQL command is built on first use and kept in a field for later calls on the same instance.
 * Updates and deletes match on both ID and DBTimeStamp, and successful writes copy the server's ID
 * or new timestamp back into the record.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.DB;
using MELDADEX.AR.Common;

namespace MELDADEX.AR.DB
{
	public class doReasonCode : doBase
	{
		public const string TABLE_NAME = "AR_ReasonCode";
		public const int TABLE_ID = 101101003;
		/// <summary>
		/// Each command is created lazily on its first call and reused by this instance afterwards;
		/// only its parameter values change from call to call.
		/// </summary>
		private SqlCommand r_SelectCommand = null;
		private SqlCommand r_InsertCommand = null;
		private SqlCommand r_UpdateCommand = null;
		private SqlCommand r_DeleteCommand = null;

		private const string c_lookupColumns = "A.ID, A.DBTimeStamp, A.Code, A.Name, A.ExtCode, A.Inactive, A.Type, A.MLText";

		public override bool Cacheable
		{
			// Becomes true once an insert or update has run on this instance, since that is when
			// these command fields are first filled.
			get { return r_InsertCommand != null || r_UpdateCommand != null; }
		}

		public dorReasonCode Get(
			SqlDatabaseScope scope, int ID)
		{
			SmartCommand cmd;
			dorReasonCode record = null;

			// The statement and its @ID parameter are created only once; later calls just set the
			// parameter value.
			if (r_SelectCommand == null)
			{
				r_SelectCommand = scope.Database.GetSqlStringCommand(
					  "SELECT ID,DBTimeStamp,"
					+ "\tCode,"
					+ "\tName,"
					+ "\tExtCode,"
					+ " Inactive,MLText,Type"
					+ " FROM AR_ReasonCode A WHERE (A.ID = @ID)"
					);

				r_SelectCommand.Parameters.AddRange(new SqlParameter[] 
						{
							new SqlParameter("@ID", SqlDbType.Int),
						});
			}

			cmd = new SmartCommand(r_SelectCommand);
			cmd.SetParamValue("@ID", ID);

			// fill up the data-record
			using (SmartDataReader dr =
				new SmartDataReader(scope.ExecuteReader(r_SelectCommand), TABLE_NAME))
			{
				// When no row has the given ID, no record is created and the method returns null.
				if (dr.Read())
				{
					record = new dorReasonCode();
					LoadFromIDR(dr, record);
				}
			}
			return record;
		}

		/// <summary>
		/// Copies the current row of a positioned reader into the record. Type is read as a 16-bit
		/// integer and narrowed to a byte before the enum cast, so a stored value of 3 becomes
		/// (ReasonCodeTypeEnum)3.
		/// </summary>
		internal static void LoadFromIDR(SmartDataReader dr, dorReasonCode record)
		{
			record.ID = dr.GetInt32("ID");
			record.TimeStamp = dr.GetTimeStamp("DBTimeStamp");
			record.Code = dr.GetString("Code");
			record.Name = dr.GetString("Name");
			record.ExtCode = dr.GetString("ExtCode");
			record.Inactive = dr.GetBoolean("Inactive");
			record.MLText = dr.GetNullString("MLText");
            record.Type = (ReasonCodeTypeEnum)(byte)dr.GetInt16("Type");
		}

		public dolRecord<dorReasonCode> GetList(
			SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
		{
			// create a new data list
			List<dorReasonCode> recordList = new List<dorReasonCode>();

			// Without a caller-supplied query, a default query for this table is built from the ID
			// and Code column names.
			if (query == null) query = new rrTableQuery(
				TABLE_NAME, "ID", "Code");

			// initialize the SELECT query
			var select = new rrSelectQuery(c_lookupColumns);

			// initialize the SELECT command
			TableSelectBuilder tsb = new TableSelectBuilder(scope, query, ID);

			// An ID of zero or less selects the whole list, while a positive ID limits the result
			// to that single row.
			if (ID <= 0)
				tsb.BuildSelect(select);
			else
				tsb.BuildSingle(select, ID);

			// create a data-list
			//
			using (SmartDataReader dr = new SmartDataReader(
				scope.Database.ExecuteReader(tsb.Command), TABLE_NAME))
			{
				while (dr.Read())
				{
					// create a new data record
					dorReasonCode record = new dorReasonCode();
					record.ID = dr.GetInt32("ID");
					record.TimeStamp = dr.GetTimeStamp("DBTimeStamp");
					record.Code = dr.GetString("Code");
					record.Name = dr.GetString("Name");
					record.ExtCode = dr.GetString("ExtCode");
					record.Inactive = dr.GetBoolean("Inactive");
					// Unlike LoadFromIDR, this loop reads Type through GetEnum and repeats the
					// column mapping inline, so a new column must be added in both places.
					record.Type = dr.GetEnum<ReasonCodeTypeEnum>("Type");
					record.MLText = dr.GetNullString("MLText");

					// add this record to the list
					recordList.Add(record);
				}
			}
			// return the list
			return new dolRecord<dorReasonCode>(recordList.ToArray());
		}

		public void Update(
			SqlDatabaseScope scope, dorReasonCode dor)
		{
			if (dor == null) throw new ArgumentNullException("record");

			// Only New, NewModified and Modified records cause a database write; records in any
			// other state pass through without effect.
			switch (dor.RecState)
			{
				case DataRecState.New:
				case DataRecState.NewModified:
					Insert_Record(scope, dor);
					break;

				case DataRecState.Modified:
					Update_Record(scope, dor);
					break;
			}
		}

		private void Insert_Record(SqlDatabaseScope scope, dorReasonCode record)
		{
			if (r_InsertCommand == null)
			{
				// initialize the insert command
				r_InsertCommand = scope.Database.GetSqlStringCommand(
					  "INSERT INTO AR_ReasonCode ("
					  + "Code, "
					  + "Name, "
					  + "ExtCode, "
					  + "Inactive, "
					  + "MLText, "
					  + "Type"
					  + ") Values ("
					  + "@Code, "
					  + "@Name, "
					  + "@ExtCode, "
					  + "@Inactive, "
					  + "@MLText, "
					  + "@Type"
					  + ");"
					  + "SELECT ID, DBTimeStamp"
					  + " FROM AR_ReasonCode"
					  + " WHERE (ID = SCOPE_IDENTITY())"
					  );

				// Parameters are bound by name, so their order here need not follow the column
				// order in the SQL text.
				r_InsertCommand.Parameters.AddRange(new SqlParameter[]
						{
							new SqlParameter("@Code", SqlDbType.NVarChar, 20),
							new SqlParameter("@Name", SqlDbType.NVarChar, 50),
							new SqlParameter("@ExtCode", SqlDbType.NVarChar, 20),
							new SqlParameter("@Inactive", SqlDbType.Bit),
							new SqlParameter("@Type", SqlDbType.TinyInt),
							new SqlParameter("@MLText", SqlDbType.NVarChar,Int32.MaxValue)
						});
			}

			SmartCommand cmd = new SmartCommand(r_InsertCommand);
			cmd.SetParamValue("@Code", record.Code);
			cmd.SetParamValue("@Name", record.Name);
			cmd.SetParamValue("@ExtCode", record.ExtCode);
			cmd.SetParamValue("@Inactive", record.Inactive);
            cmd.SetParamEnumValue("@Type", record.Type);
			cmd.SetParamNullValue("@MLText", record.MLText);

			// Populate the ID after insertion
			//
			using (SmartDataReader dr = new SmartDataReader(
				scope.ExecuteReader(r_InsertCommand), TABLE_NAME))
			{
				// The batch's SELECT reads back the identity that SCOPE_IDENTITY reports for this
				// insert and the row's generated DBTimeStamp. Both go into the record so it can
				// later be updated or deleted.
				dr.TestConcurrency(true);
				record.ID = dr.GetInt32("ID");
				record.TimeStamp = dr.GetTimeStamp("DBTimeStamp");
			}
		}

		private void Update_Record(SqlDatabaseScope scope, dorReasonCode record)
		{
			// The UPDATE matches only while the stored DBTimeStamp still equals the record's, so a
			// row changed by another writer since it was read is not overwritten. The trailing
			// SELECT then returns that row's current timestamp.
			if (r_UpdateCommand == null)
			{
				// initialize the update command
				r_UpdateCommand = scope.Database.GetSqlStringCommand(
					"UPDATE AR_ReasonCode "
					+ "SET Code = @Code,"
					+ " Name = @Name,"
					+ " ExtCode = @ExtCode,"
					+ " Inactive = @Inactive,"
					+ " MLText = @MLText,"
                    + " Type = @Type"
					+ " WHERE (ID = @ID)"
					+ " AND (DBTimeStamp = @TimeStamp); "
					+ "SELECT DBTimeStamp FROM AR_ReasonCode"
					+ " WHERE (ID = @ID)");

				r_UpdateCommand.Parameters.AddRange(new SqlParameter[] 
						{
                            new SqlParameter("@ID", SqlDbType.Int),
                            new SqlParameter("@TimeStamp", SqlDbType.Timestamp),

							new SqlParameter("@Code", SqlDbType.NVarChar, 20),
							new SqlParameter("@Name", SqlDbType.NVarChar, 50),
							new SqlParameter("@ExtCode", SqlDbType.NVarChar, 20),
							new SqlParameter("@Inactive", SqlDbType.Bit),
							new SqlParameter("@Type", SqlDbType.TinyInt),
                            new SqlParameter("@MLText", SqlDbType.NVarChar,Int32.MaxValue)
						});
			}

			SmartCommand cmd = new SmartCommand(r_UpdateCommand);
			cmd.SetParamValue("@ID", record.ID);
			cmd.SetParamNullValue("@TimeStamp", record.TimeStamp);
			cmd.SetParamValue("@Code", record.Code);
			cmd.SetParamValue("@Name", record.Name);
			cmd.SetParamValue("@ExtCode", record.ExtCode);
			cmd.SetParamValue("@Inactive", record.Inactive);
			cmd.SetParamEnumValue("@Type", record.Type);
			cmd.SetParamNullValue("@MLText", record.MLText);

			using (SmartDataReader dr = new SmartDataReader(
				scope.ExecuteReader(r_UpdateCommand), TABLE_NAME))
			{
				// TestConcurrency runs before the new timestamp is copied. The record needs the
				// fresh timestamp after a save, or its next update or delete would no longer match
				// the row.
				dr.TestConcurrency(true);

				// Populate the new TimeStamp after saving
				//
				record.TimeStamp = dr.GetTimeStamp("DBTimeStamp");
			}
		}

		public void Delete(
			SqlDatabaseScope scope, dorReasonCode dor)
		{
			SmartCommand cmd;

			if (dor == null) throw new ArgumentNullException("record");

			if (r_DeleteCommand == null)
			{
				// Like the update, the delete only removes a row whose ID and timestamp both still
				// equal the record's values.
				r_DeleteCommand = scope.Database.GetSqlStringCommand(
					"DELETE FROM AR_ReasonCode"
					+ " WHERE (ID = @ID)"
					+ " AND (DBTimeStamp = @TimeStamp)");

				r_DeleteCommand.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[]{
					new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int),
					new System.Data.SqlClient.SqlParameter("@TimeStamp", System.Data.SqlDbType.Timestamp)});
			}

			cmd = new SmartCommand(r_DeleteCommand);
			cmd.SetParamValue("@ID", dor.ID);
			cmd.SetParamNullValue("@TimeStamp", dor.TimeStamp);

			// test concurrency & execute the delete command
			//
			using (SmartDataReader dr = new SmartDataReader(
				scope.ExecuteReader(r_DeleteCommand), TABLE_NAME))
			{
				// The DELETE returns no result set, so TestConcurrency gets false here, unlike the
				// true passed after insert and update, whose batches end with a SELECT.
				dr.TestConcurrency(false);
			}
		}
	}
}
