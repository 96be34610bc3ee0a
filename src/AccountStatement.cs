/*
 * Reads and writes account statement rows in the AR_Statement table. Each SQL command is built on
 * first use, kept in a field and reused on later calls, which is what Cacheable reports on. The
 * single-row lookups ignore voided statements and share PopulateDOR to fill a dorAccountStatement,
 * while GetList pages rows through TableSelectBuilder. GetPrint joins accounts to their statements
 * to build the recAccountStatement print list, and MarkPrint then counts each print. A
 * central-aware store filter in the query parameter can narrow GetList and GetPrint to one store's
 * accounts and linked customers.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using MELDADEX.APP.Common;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
	#region Records

	/// <summary>
	/// One line of the print list. In this file it is built only by GetPrint, which fills it from
	/// the account and statement rows joined together.
	/// </summary>
	[Serializable]
	public class recAccountStatement : recBase
	{
		public int AccountID { get; set; }
		public string AccountNumber { get; set; }
		public string AccountName { get; set; }
		public int StatementType { get; set; }
		public StatementDeliveryMethod StatementDelivery { get; set; }
		/// <summary>
		/// Holds the account's StatementAddress, or its Email when that address is empty or null,
		/// as chosen in GetPrint.
		/// </summary>
		public string StatementAddress { get; set; }
        
        
        public int Number { get; set; }

		public DateTime ClosingDate { get; set; }
		public DateTime? PreviousDate { get; set; }

		public DateTime? StartingDate
		{
			// The statement period starts the day after the previous closing, so a previous
			// closing on the last day of a month gives a start on the first day of the next. With
			// no previous statement the result is null.
			get { return (PreviousDate.HasValue ? PreviousDate.Value.AddDays(1) : null); }
		}
	}
	#endregion

	public class doAccountStatement : doBase
	{
		public const string TABLE_NAME = "AR_Statement";
		public const int TABLE_ID = 101101030;

		private SqlCommand cmdSelect = null;
		private SqlCommand cmdSelectByNumber = null;
		private SqlCommand cmdSelectByClosingDate = null;
		private SqlCommand cmdInsert = null;
		private SqlCommand cmdMarkPrint = null;

		/// <summary>
		/// Column list shared by GetList and the three Get overloads; every column that PopulateDOR
		/// reads must appear here under the same name.
		/// </summary>
		private const String SELECT_FIELDS =
			"A.ID AS ID, A.AccountID, A.Number, A.ClosingDate, A.ClosingBalance, A.PreviousDate, A.Voided, " +
			"A.FinChargeID, A.AuditEntryID, A.PrintCount, A.UserID, A.LastUpdated ";

		public override bool Cacheable
		{
			get
			{
				// True once any of the five lazily built commands exists; a new instance that has
				// run nothing reports false.
				return ((cmdSelect != null) || (cmdSelectByNumber != null) || (cmdSelectByClosingDate != null) || (cmdInsert != null) || (cmdMarkPrint != null));
			}
		}

		public dolRecord<dorAccountStatement> GetList(SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
		{
			var dol = new List<dorAccountStatement>();

			var bbSelect = new rrSelectQuery(SELECT_FIELDS);
            

			// Adds a store condition that keeps a statement when its account belongs to the
			// requested store, or when the account is linked as a customer whose sync GUID is
			// active for that store in GlobalCatalog.
			if (StoreFilterHelper.HasCentralAwareStoreFilter(query.Parameter))
			{

				var hasFilter = !String.IsNullOrEmpty(bbSelect.Filter);
				if (hasFilter)
				{
	

					bbSelect.Filter += string.Format(
@" AND A.AccountID IN(Select ID From AR_Account Where StoreID={0}) OR
        A.AccountID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1))",
						StoreFilterHelper.GetRequestedStoreID(query.Parameter));
				}
				else
				{
					bbSelect.Filter = string.Format(
@" A.AccountID IN(Select ID From AR_Account Where StoreID={0}) OR
        A.AccountID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1))",
						StoreFilterHelper.GetRequestedStoreID(query.Parameter));
				}

			}

			// The third argument is true when ID is zero or negative, so a call with ID 0 passes
			// true and a positive ID passes false.
			var tsbScrollPaging = new TableSelectBuilder(scope, query, !(ID > 0));

			int pageNumber;
			int pageSize;

			// When paging cannot be built, the method returns null instead of an empty list, so
			// callers must handle both.
			if (!tsbScrollPaging.BuildPaging(bbSelect, ID, param, out pageNumber, out pageSize))
				return null;

			using (var sdr = new SmartDataReader(scope.ExecuteReader(tsbScrollPaging.Command), doAccountStatement.TABLE_NAME))
			{
				while (sdr.Read())
				{
					var dor = new dorAccountStatement();

					PopulateDOR(sdr, dor);

					dol.Add(dor);
				}
			}

			// A paged list (page number above 0) reports its number of pages, counted from the rows
			// just read.
			if (pageNumber > 0)
				pageNumber = tsbScrollPaging.CountPages(bbSelect, dol.Count);

			return new dolRecord<dorAccountStatement>(dol.ToArray(), pageNumber, pageSize);
		}

		public dorAccountStatement Get(SqlDatabaseScope scope, int accountID)
		{
			// The command and its parameter are created once per instance; later calls only set
			// the value and run it again.
			if (cmdSelect == null)
			{
				// TOP 1 with Number descending picks the highest-numbered statement that is not
				// voided. If an account's statements numbered 3 and 4 exist and 4 is voided,
				// number 3 is returned.
				cmdSelect = scope.Database.GetSqlStringCommand(
					"SELECT TOP 1 " + SELECT_FIELDS +
					" FROM AR_Statement AS A" +
					" WHERE A.AccountID = @AccountID AND A.Voided = 0" +
					" ORDER BY A.Number DESC");

				cmdSelect.Parameters.AddRange(new SqlParameter[]
				{
					new SqlParameter("@AccountID", System.Data.SqlDbType.Int)
				});
			}

			SmartCommand cmd = new SmartCommand(cmdSelect);

			cmd.SetParamValue("@AccountID", accountID);

			dorAccountStatement dor = null;

			using (SmartDataReader sdr = new SmartDataReader(scope.ExecuteReader(cmdSelect), doAccountStatement.TABLE_NAME))
			{
				if (sdr.Read())
				{
					dor = new dorAccountStatement();

					PopulateDOR(sdr, dor);
				}
			}

			// Null when the account has no statement that is not voided.
			return dor;
		}

		public dorAccountStatement Get(SqlDatabaseScope scope, int accountID, int number)
		{
			if (cmdSelectByNumber == null)
			{
				// Without TOP, a duplicate account and number pair can return several rows, but
				// only the first is read.
				cmdSelectByNumber = scope.Database.GetSqlStringCommand(
					"SELECT " + SELECT_FIELDS +
					" FROM AR_Statement AS A" +
					" WHERE A.AccountID = @AccountID AND A.Number = @Number AND A.Voided = 0");

				cmdSelectByNumber.Parameters.AddRange(new SqlParameter[]
				{
					new SqlParameter("@AccountID", System.Data.SqlDbType.Int),
					new SqlParameter("@Number", System.Data.SqlDbType.Int)
				});
			}

			SmartCommand cmd = new SmartCommand(cmdSelectByNumber);

			cmd.SetParamValue("@AccountID", accountID);
			cmd.SetParamValue("@Number", number);

			dorAccountStatement dor = null;

			using (SmartDataReader sdr = new SmartDataReader(scope.ExecuteReader(cmdSelectByNumber), doAccountStatement.TABLE_NAME))
			{
				if (sdr.Read())
				{
					dor = new dorAccountStatement();

					PopulateDOR(sdr, dor);
				}
			}

			return dor;
		}

		public dorAccountStatement Get(SqlDatabaseScope scope, int accountID, DateTime closingDate)
		{
			if (cmdSelectByClosingDate == null)
			{
				// The closing date must match exactly, time of day included; GetPrint, by
				// contrast, compares calendar days only.
				cmdSelectByClosingDate = scope.Database.GetSqlStringCommand(
					"SELECT " + SELECT_FIELDS +
					" FROM AR_Statement AS A" +
					" WHERE A.AccountID = @AccountID AND A.ClosingDate = @ClosingDate AND A.Voided = 0");

				cmdSelectByClosingDate.Parameters.AddRange(new SqlParameter[]
				{
					new SqlParameter("@AccountID", System.Data.SqlDbType.Int),
					new SqlParameter("@ClosingDate", System.Data.SqlDbType.DateTime)
				});
			}

			SmartCommand cmd = new SmartCommand(cmdSelectByClosingDate);

			cmd.SetParamValue("@AccountID", accountID);
			cmd.SetParamValue("@ClosingDate", closingDate);

			dorAccountStatement dor = null;

			using (SmartDataReader sdr = new SmartDataReader(scope.ExecuteReader(cmdSelectByClosingDate), doAccountStatement.TABLE_NAME))
			{
				if (sdr.Read())
				{
					dor = new dorAccountStatement();

					PopulateDOR(sdr, dor);
				}
			}

			return dor;
		}

		/// <summary>
		/// Maps one reader row to the record by column name. PreviousDate is the only value read as
		/// nullable, so the other columns are expected to hold values.
		/// </summary>
		private static void PopulateDOR(SmartDataReader sdr, dorAccountStatement dor)
		{
			dor.ID = sdr.GetInt32("ID");

			dor.AccountID = sdr.GetInt32("AccountID");
			dor.Number = sdr.GetInt32("Number");

			dor.ClosingDate = sdr.GetDateTime("ClosingDate");
			dor.ClosingBalance = sdr.GetDecimal("ClosingBalance");
			dor.PreviousDate = sdr.GetNullDateTime("PreviousDate");

			dor.Voided = sdr.GetBoolean("Voided");

			dor.FinChargeID = sdr.GetInt32("FinChargeID");
			dor.AuditEntryID = sdr.GetInt32("AuditEntryID");
			dor.PrintCount = sdr.GetInt32("PrintCount");

			dor.UserID = sdr.GetInt32("UserID");
			dor.LastUpdated = sdr.GetDateTime("LastUpdated");
		}

		public void Insert(SqlDatabaseScope scope, dorAccountStatement dor)
		{
			if (cmdInsert == null)
			{
				// The INSERT and the SELECT run as one batch, and the SELECT returns the new row's
				// ID through SCOPE_IDENTITY.
				cmdInsert = scope.Database.GetSqlStringCommand(
					"INSERT INTO AR_Statement (" +
					" AccountID, Number, ClosingDate, ClosingBalance, PreviousDate," +
					" Voided, FinChargeID, AuditEntryID, PrintCount, UserID, LastUpdated" +
					" ) VALUES (" +
					"@AccountID, @Number, @ClosingDate, @ClosingBalance, @PreviousDate," +
					" @Voided, @FinChargeID, @AuditEntryID, @PrintCount, @UserID, @LastUpdated" +
					" ); SELECT ID FROM AR_Statement WHERE (ID = SCOPE_IDENTITY())");

				cmdInsert.Parameters.AddRange(new SqlParameter[]
				{
					new SqlParameter("@AccountID", System.Data.SqlDbType.Int),
					new SqlParameter("@Number", System.Data.SqlDbType.Int),
					new SqlParameter("@ClosingDate", System.Data.SqlDbType.DateTime),
					new SqlParameter("@ClosingBalance", System.Data.SqlDbType.Money),
					new SqlParameter("@PreviousDate", System.Data.SqlDbType.DateTime),
					new SqlParameter("@Voided", System.Data.SqlDbType.Bit),
					new SqlParameter("@FinChargeID", System.Data.SqlDbType.Int),
					new SqlParameter("@AuditEntryID", System.Data.SqlDbType.Int),
					new SqlParameter("@PrintCount", System.Data.SqlDbType.Int),
					new SqlParameter("@UserID", System.Data.SqlDbType.Int),
					new SqlParameter("@LastUpdated", System.Data.SqlDbType.DateTime)
				});
			}

			SmartCommand cmd = new SmartCommand(cmdInsert);

			cmd.SetParamValue("@AccountID", dor.AccountID);
			cmd.SetParamValue("@Number", dor.Number);
			cmd.SetParamValue("@ClosingDate", dor.ClosingDate);
			cmd.SetParamValue("@ClosingBalance", dor.ClosingBalance);
			// Sets the value through the null-aware call, so a statement with no previous date can
			// be written.
			cmd.SetParamNullValue("@PreviousDate", dor.PreviousDate);
			cmd.SetParamValue("@Voided", dor.Voided);
			cmd.SetParamValue("@FinChargeID", dor.FinChargeID);
			cmd.SetParamValue("@AuditEntryID", dor.AuditEntryID);
			cmd.SetParamValue("@PrintCount", dor.PrintCount);
			cmd.SetParamValue("@UserID", dor.UserID);
			cmd.SetParamValue("@LastUpdated", dor.LastUpdated);

			// The reader's row comes from the SELECT after the INSERT; the ID it returns becomes
			// the record's key.
			using (SmartDataReader sdr = new SmartDataReader(scope.ExecuteReader(cmdInsert), doAccountStatement.TABLE_NAME))
			{
				sdr.TestConcurrency(true);
				dor.ID = sdr.GetInt32("ID");
			}

			// Runs only after the new ID has been copied in, so the record is accepted with its
			// database key.
			dor.AcceptChanges();
		}

		/// <summary>
		/// Lists non-voided statements that close on the given calendar day, of accounts with the
		/// given statement delivery method, ordered by account number.
		/// </summary>
		public recAccountStatement[] GetPrint(SqlDatabaseScope scope, rrTableQuery query, DateTime closingDate, int delivery, int? printCount)
		{
			var dol = new List<recAccountStatement>();

			//--------------------------------------------------
			// Select from:
			// AR_Statement S
			// INNER JOIN AR_ACCOUNT A ON A.ID = S.AccountID
			//
			// Where Statement closing date equals target date, and is not void,
			// and the account's statement delivery is the one asked for
			//--------------------------------------------------

			var bbSelect = new rrSelectQuery(
				"A.ID AS AccountID, A.Number AS AccountNumber, A.Name AS AccountName, A.StatementType, A.StatementDelivery,A.Email, A.StatementAddress, S.ID, " +
				"S.Number, S.ClosingDate, S.PreviousDate");
			// Accounts are the main table (alias A) and statements are joined in as S, so an
			// account appears once for each statement that matches.
			bbSelect.Join = "INNER JOIN AR_Statement AS S ON A.ID = S.AccountID ";
			bbSelect.Order = "A.Number";

            // Converting both sides to DATE drops the time of day, so a statement that closes at
            // any time on the requested day matches.
            bbSelect.Filter = @"(Convert(DATE, S.ClosingDate) =  Convert(DATE, @SD)) AND (S.Voided = 0) AND (A.StatementDelivery = @SM)";

            //for selecting customer accounts of current store in selected hq for day end
            if (StoreFilterHelper.HasCentralAwareStoreFilter(query.Parameter))
            {

                // The store condition is wrapped in parentheses so that its OR stays inside the
                // store test. Without them, it would loosen the date, void and delivery conditions
                // placed before it.
                var hasFilter = !String.IsNullOrEmpty(bbSelect.Filter);
                if (hasFilter)
                {
                    bbSelect.Filter += string.Format(
@" AND (A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1)))",
                        StoreFilterHelper.GetRequestedStoreID(query.Parameter));
                }
                else
                {
                    bbSelect.Filter = string.Format(
@" A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1))",
                        StoreFilterHelper.GetRequestedStoreID(query.Parameter));
                }

            }

			// @SD supplies the closing date that the day comparison uses, @SM the delivery method.
			bbSelect.Parameters = new [] 
			{
				new SqlParamValue("@SD", closingDate),
                new SqlParamValue("@SM", delivery)
			};

            // The select is built without a paging check, so every matching row is read.
            var tsbDirectPaging = new TableSelectBuilder(scope, query, true);

			tsbDirectPaging.BuildSelect(bbSelect);

			using (var sdr = new SmartDataReader(scope.ExecuteReader(tsbDirectPaging.Command), doAccountStatement.TABLE_NAME))
			{
				while (sdr.Read())
				{
					var rec = new recAccountStatement();

					rec.ID = sdr.GetInt32("ID");

					rec.AccountID = sdr.GetInt32("AccountID");
					rec.AccountNumber = sdr.GetString("AccountNumber");
					rec.AccountName = sdr.GetString("AccountName");
					rec.StatementType = sdr.GetInt32("StatementType");
					rec.StatementDelivery = sdr.GetEnum<StatementDeliveryMethod>("StatementDelivery");
                    //to get the statement details from ar account records
                    rec.StatementAddress = string.IsNullOrEmpty(sdr.GetString("StatementAddress"))?sdr.GetString("Email"):sdr.GetString("StatementAddress");

					rec.Number = sdr.GetInt32("Number");
                    
					rec.ClosingDate = sdr.GetDateTime("ClosingDate");
					rec.PreviousDate = sdr.GetNullDateTime("PreviousDate");

					dol.Add(rec);
				}
			}

			// Empty when no statement matches, never null.
			return dol.ToArray();
		}

		public void MarkPrint(SqlDatabaseScope scope, int ID)
		{
			if (cmdMarkPrint == null)
			{
				// The increment happens in the UPDATE itself, so the current count is never read
				// into memory first.
				cmdMarkPrint = scope.Database.GetSqlStringCommand(
					"UPDATE AR_Statement SET PrintCount = PrintCount + 1 WHERE (ID = @ID)");

				cmdMarkPrint.Parameters.AddRange(new SqlParameter[]
				{
					new SqlParameter("@ID", System.Data.SqlDbType.Int)
				});
			}

			SmartCommand cmd = new SmartCommand(cmdMarkPrint);

			cmd.SetParamValue("@ID", ID);

			// The affected row count is not checked, so an ID with no matching row changes nothing
			// and raises no error.
			scope.ExecuteNonQuery(cmdMarkPrint);
		}
	}
}
