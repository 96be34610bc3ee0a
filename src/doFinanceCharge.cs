/*
 * Reads and writes rows of the AR_FinanceCharge table as dorFinanceCharge records. Get loads one
 * row by ID, and GetList loads a list through a TableSelectBuilder; both copy the columns onto new
 * records. Update sends a record to an insert or an update based on its RecState, and Delete
 * removes a row. Update and delete match on both ID and DBTimeStamp, so they only affect the row
 * as it was read. The four SQL commands are built the first time they are needed and kept in
 * fields for later calls on the same instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{

	public class doFinanceCharge:doBase
	{
		public const string TABLE_NAME = "AR_FinanceCharge";
		public const int TABLE_ID = 101101001;
		
		/// <summary>
		/// Each command is created once from the scope's database, with its parameter list defined
		/// at creation, and is reused by every later call on this instance.
		/// </summary>
		private SqlCommand cmdGet=null;
		private SqlCommand cmdInsert=null;
		private SqlCommand cmdUpdate=null;
		private SqlCommand cmdDelete=null;
		
		/// <summary>
		/// Column list given to rrSelectQuery in GetList; it must include every column the GetList
		/// loop reads.
		/// </summary>
		private const string SELECT_FIELDS = "A.ID, A.DBTimeStamp, A.Code, A.Name, A.ExtCode, A.Inactive, A.MinimumCharge, A.AnnualInterestRate, A.ApplyToFinCharge, A.MLText";
		
		/// <summary>
		/// Turns true once Create or Modify has built its command on this instance; before any
		/// write it stays false.
		/// </summary>
		public override bool Cacheable
		{
			get{return (cmdInsert != null) || (cmdUpdate != null);}
		}
		
		public dorFinanceCharge Get(SqlDatabaseScope scope, int ID)
		{
			 			if (cmdGet == null)
			{
				// The column order here does not matter, because fill reads every column by name.
				cmdGet = scope.Database.GetSqlStringCommand(
					"SELECT ID,DBTimeStamp,Code,Name,ExtCode,Inactive,MLText,MinimumCharge,  AnnualInterestRate,ApplyToFinCharge FROM AR_FinanceCharge A WHERE (A.ID = @ID)");
				cmdGet.Parameters.AddRange(new SqlParameter[]{new SqlParameter("@ID", SqlDbType.Int)});
			}
			
			SmartCommand command = new SmartCommand(cmdGet);
			command.SetParamValue("@ID", ID);
			
			dorFinanceCharge record =null;
			// Only the first row is used; if no row has the given ID, the method returns null.
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(cmdGet), TABLE_NAME))
			{
				if (reader.Read())
				{
					record = new dorFinanceCharge();
					fill(reader,record);
				}
			}
			return record;
			
		}
		
		
		/// <summary>
		/// Copies the reader's current row into the record, so that row must contain all ten
		/// columns. MLText alone is read with GetNullString, unlike the other text columns.
		/// </summary>
		internal static void fill(SmartDataReader reader, dorFinanceCharge objRecord)
		{
			objRecord.ID = reader.GetInt32("ID");
			objRecord.TimeStamp = reader.GetTimeStamp("DBTimeStamp");
			objRecord.Code = reader.GetString("Code");
			objRecord.Name = reader.GetString("Name");
			objRecord.ExtCode = reader.GetString("ExtCode");
			objRecord.Inactive = reader.GetBoolean("Inactive");
						objRecord.ApplyToFinCharge = reader.GetBoolean("ApplyToFinCharge");
			objRecord.MLText = reader.GetNullString("MLText");
			objRecord.MinimumCharge = reader.GetDecimal("MinimumCharge");
			objRecord.AnnualInterestRate = reader.GetDouble("AnnualInterestRate");
		}
		
		
		
		
		
		public dolRecord<dorFinanceCharge> GetList(SqlDatabaseScope scope, rrTableQuery query,int ID, string param)
		{
			
			// A null query is replaced by a default rrTableQuery on this table, naming ID and
			// Code.
			if (query == null)
				query = new rrTableQuery (TABLE_NAME, "ID", "Code");
			
			System.Collections.Generic.List<dorFinanceCharge> records = new System.Collections.Generic.List<dorFinanceCharge>();
			
			rrSelectQuery selectQuery = new rrSelectQuery(SELECT_FIELDS);
						
			TableSelectBuilder builder = new TableSelectBuilder(scope, query, ID);
						// A positive ID narrows the select to that single row; zero or a negative
						// ID builds the general select from the query.
						if (ID > 0) builder.BuildSingle(selectQuery, ID);
			else builder.BuildSelect(selectQuery);			
			
			using (SmartDataReader reader = new SmartDataReader(scope.Database.ExecuteReader(builder.Command), TABLE_NAME))
			{
				while(reader.Read())
				{
					// Maps the same columns as fill, in a different order.
					dorFinanceCharge rec = new dorFinanceCharge();
					rec.ID = reader.GetInt32("ID");
					rec.TimeStamp = reader.GetTimeStamp("DBTimeStamp");
					rec.Code = reader.GetString("Code");
					rec.Name = reader.GetString("Name");
					rec.ExtCode = reader.GetString("ExtCode");
					rec.Inactive = reader.GetBoolean("Inactive");
					rec.MinimumCharge = reader.GetDecimal("MinimumCharge");
					rec.AnnualInterestRate = reader.GetDouble("AnnualInterestRate");
					rec.ApplyToFinCharge = reader.GetBoolean("ApplyToFinCharge");
					rec.MLText = reader.GetNullString("MLText");
					records.Add(rec);
				}
			}
			
			// An empty result gives an empty array, not null.
			return new dolRecord<dorFinanceCharge>(records.ToArray());
		}
		

		
		public void Update(SqlDatabaseScope scope,dorFinanceCharge dor)
		{
			if (dor == null) throw new ArgumentNullException("record");
			
			// Records in any other state are skipped without error and without touching the
			// database.
			switch(dor.RecState)
			{
				case DataRecState.New:
				case DataRecState.NewModified: Create(scope, dor); break;
				case DataRecState.Modified: Modify(scope, dor); break;
			}
		}
		
		
		
		private void Create(SqlDatabaseScope scope, dorFinanceCharge dor)
		{
			if (cmdInsert == null)
			{
				// The insert and a follow-up SELECT run as one batch. SCOPE_IDENTITY returns the
				// identity created by this insert, so the new ID and the server-set DBTimeStamp
				// come back in the same call.
				cmdInsert = scope.Database.GetSqlStringCommand(
					"INSERT INTO AR_FinanceCharge (Code, Name, ExtCode, Inactive, MLText, MinimumCharge, AnnualInterestRate, ApplyToFinCharge) Values (@Code, @Name, @ExtCode, @Inactive, @MLText, @MinimumCharge, @AnnualInterestRate, @ApplyToFinCharge);"
					+ "SELECT ID, DBTimeStamp FROM AR_FinanceCharge WHERE (ID = SCOPE_IDENTITY())");
				// Code and ExtCode are capped at 20 characters, Name at 50, and MLText has no
				// fixed limit.
				cmdInsert.Parameters.AddRange(new SqlParameter[] 
				                              {new SqlParameter("@Code", SqlDbType.NVarChar, 20),
				                              	new SqlParameter("@Name", SqlDbType.NVarChar, 50),
				                              	new SqlParameter("@ExtCode", SqlDbType.NVarChar, 20),
				                              	new SqlParameter("@Inactive", SqlDbType.Bit),
				                              	new SqlParameter("@MinimumCharge", SqlDbType.Decimal),
				                              	new SqlParameter("@AnnualInterestRate", SqlDbType.Float),
				                              	new SqlParameter("@ApplyToFinCharge", SqlDbType.Bit),
				                              	new SqlParameter("@MLText", SqlDbType.NVarChar, Int32.MaxValue)});
			}
			
			SmartCommand command = new SmartCommand(cmdInsert);
			command.SetParamValue("@Code", dor.Code);
			command.SetParamValue("@Name", dor.Name);
			command.SetParamValue("@ExtCode", dor.ExtCode);
			command.SetParamValue("@Inactive", dor.Inactive);
			command.SetParamValue("@MinimumCharge", dor.MinimumCharge);
			command.SetParamValue("@AnnualInterestRate", dor.AnnualInterestRate);
			command.SetParamValue("@ApplyToFinCharge", dor.ApplyToFinCharge);
			command.SetParamNullValue("@MLText", dor.MLText);
			
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(cmdInsert), TABLE_NAME))
			{
				// The reader is checked before the returned ID and DBTimeStamp are copied onto the
				// record.
				reader.TestConcurrency(true);
				dor.ID = reader.GetInt32("ID");
				dor.TimeStamp = reader.GetTimeStamp("DBTimeStamp");
			}
			
		}
		
		private void Modify(SqlDatabaseScope scope, dorFinanceCharge dor)
		{
			if (cmdUpdate == null)
			{
				// The UPDATE matches only while DBTimeStamp still equals the value the record
				// holds. If another writer changed the row first, no row is updated, but the
				// trailing SELECT still returns that row's current timestamp.
				cmdUpdate = scope.Database.GetSqlStringCommand(
					"UPDATE AR_FinanceCharge SET Code = @Code, Name = @Name, ExtCode = @ExtCode, Inactive = @Inactive, MLText = @MLText, MinimumCharge = @MinimumCharge, AnnualInterestRate = @AnnualInterestRate, ApplyToFinCharge = @ApplyToFinCharge WHERE (ID = @ID) AND (DBTimeStamp = @TimeStamp); SELECT DBTimeStamp FROM AR_FinanceCharge WHERE (ID = @ID)");
				cmdUpdate.Parameters.AddRange(new SqlParameter[]{new SqlParameter("@ID", SqlDbType.Int),
				                              	new SqlParameter("@TimeStamp", SqlDbType.Timestamp),
				                              	new SqlParameter("@Code", SqlDbType.NVarChar, 20),
				                              	new SqlParameter("@Name", SqlDbType.NVarChar, 50),
				                              	new SqlParameter("@ExtCode", SqlDbType.NVarChar, 20),
				                              	new SqlParameter("@Inactive", SqlDbType.Bit),
				                              	new SqlParameter("@MinimumCharge", SqlDbType.Decimal),
				                              	new SqlParameter("@AnnualInterestRate", SqlDbType.Float),
				                              	new SqlParameter("@ApplyToFinCharge", SqlDbType.Bit),
				                              	new SqlParameter("@MLText", SqlDbType.NVarChar, Int32.MaxValue)});
			}
			
			SmartCommand command = new SmartCommand(cmdUpdate);
			command.SetParamValue("@ID", dor.ID);
			// The timestamp is the one loaded by Get, GetList or an earlier write; it goes through
			// SetParamNullValue, so it may be null.
			command.SetParamNullValue("@TimeStamp", dor.TimeStamp);
			command.SetParamValue("@Code", dor.Code);
			command.SetParamValue("@Name", dor.Name);
			command.SetParamValue("@ExtCode", dor.ExtCode);
			command.SetParamValue("@Inactive", dor.Inactive);
			command.SetParamValue("@MinimumCharge", dor.MinimumCharge);
			command.SetParamValue("@AnnualInterestRate", dor.AnnualInterestRate);
			command.SetParamValue("@ApplyToFinCharge", dor.ApplyToFinCharge);
			command.SetParamNullValue("@MLText", dor.MLText);
			
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(cmdUpdate), TABLE_NAME))
			{
				reader.TestConcurrency(true);
				// Storing the new timestamp lets the next Modify or Delete of this record pass the
				// timestamp match.
				dor.TimeStamp = reader.GetTimeStamp("DBTimeStamp");
			}
			
		}
		
		
		public void Delete(SqlDatabaseScope scope, dorFinanceCharge dor)
		{
			if (dor == null) throw new ArgumentNullException("record");
			
			if (cmdDelete == null)
			{
				// As with the update, the row is deleted only if its DBTimeStamp still matches the
				// record's.
				cmdDelete = scope.Database.GetSqlStringCommand(
					"DELETE FROM AR_FinanceCharge WHERE (ID = @ID) AND (DBTimeStamp = @TimeStamp)");
				cmdDelete.Parameters.AddRange(new SqlParameter[]{new SqlParameter("@ID", SqlDbType.Int),
				                              	new SqlParameter("@TimeStamp", SqlDbType.Timestamp)});
			}
			
			SmartCommand command = new SmartCommand(cmdDelete);
			command.SetParamValue("@ID", dor.ID);
			command.SetParamNullValue("@TimeStamp", dor.TimeStamp);
			
			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(cmdDelete), TABLE_NAME))
			{
				// The DELETE returns no row, so the check is called with false, unlike the insert
				// and update.
				reader.TestConcurrency(false);
			}
			
		}
		
	}
	
}
