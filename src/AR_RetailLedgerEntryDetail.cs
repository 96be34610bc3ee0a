/*
 * Reads and writes rows of the AR_LedgerEntryDetail table, each a dated amount recorded under a
 * ledger entry. The row classes hold the columns. doAccountLedgerDetail builds each SQL command
 * once on first use and sets argument values through a SmartCommand. It runs the command on the
 * caller's SqlDatabaseScope and maps result rows back with the shared Fill helper. Insert copies
 * account, ledger type and due date from the parent ledger into every detail row, and the net
 * change queries then filter on those copied AccountID and DueDate columns.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Data.SqlClient;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
	/// <summary>
	/// Columns shared by every detail read; ID itself is inherited from dorBase. xID is not a
	/// column: Insert and Update set it to the ID the record held before the write, so after Insert
	/// it keeps the old value while ID holds the new identity.
	/// </summary>
	[System.Serializable]
	public class dorAccountLedgerDetailBase : dorBase
	{
        public int xID { get; set; }
		public System.DateTime PostingDate { get; set; }
		public AccountLedgerDetailType DetailType { get; set; }
		public string Reference { get; set; }
		public decimal Amount { get; set; }
		public decimal AmountLCY { get; set; }
		public decimal AmountACY { get; set; }
        public int AuditEntryID { get; set; }
        public int AppliedEntryID { get; set; }
        public decimal AppliedAmount { get; set; }
        public int UnapplyEntryID { get; set; }
        public int UnapplyReasonID { get; set; }

    }
	/// <summary>
	/// Adds LedgerEntryID. doAccountLedgerDetail.Fill never sets it, so every method returning this
	/// type fills it itself.
	/// </summary>
	[System.Serializable]
	public class dorAccountLedgerDetail : dorAccountLedgerDetailBase
	{
		public int LedgerEntryID { get; set; }
    }
	/// <summary>
	/// Commands are kept in instance fields and prepared with the database of the first scope that
	/// uses them; later calls on the same instance reuse them and only change parameter values.
	/// </summary>
	public class doAccountLedgerDetail
	{
		public const string TABLE_NAME = "AR_LedgerEntryDetail";
		public const int TABLE_ID = 101101021;

		#region List
		/// <summary>
		/// Returns every detail row of ledger entry ID in ID order, or an empty array when it has
		/// none. Rows come back as the base type without LedgerEntryID, which equals the ID
		/// argument for all of them.
		/// </summary>
		public dorAccountLedgerDetailBase[] List(SqlDatabaseScope scope, int ID)
		{
			if (ListCmd == null) {ListCmd = scope.Database.GetSqlStringCommand("SELECT ID, LedgerEntryID, PostingDate, DetailType, Reference, Amount, AmountLCY, AmountACY, AuditEntryID, AppliedEntryID, AppliedAmount, UnapplyEntryID, UnapplyReasonID FROM AR_LedgerEntryDetail WHERE (LedgerEntryID = @ID) ORDER BY ID");ListCmd.Parameters.AddRange
				(new SqlParameter[]
				{
					new SqlParameter("@ID", SqlDbType.Int)
				});
			}

			
			SmartCommand c = new SmartCommand(ListCmd);
			c.SetParamValue("@ID", ID);
			List<dorAccountLedgerDetailBase> recs_ = new List<dorAccountLedgerDetailBase>();
			using (SmartDataReader r = new SmartDataReader(scope.ExecuteReader(ListCmd), TABLE_NAME)) 
			{
				while (r.Read()) 
				{
					var rec_ = new dorAccountLedgerDetailBase();
					Fill(r, rec_);
					recs_.Add(rec_);
				}
			}
			return recs_.ToArray();
		}
		#endregion
		#region Get
		/// <summary>
		/// Looks up one detail row by its own ID and returns null when none exists; LedgerEntryID
		/// is read here, before Fill.
		/// </summary>
		public dorAccountLedgerDetail Get(SqlDatabaseScope scope, int ID)
		{
			if (GetCmd == null) {GetCmd = scope.Database.GetSqlStringCommand("SELECT ID, LedgerEntryID, PostingDate, DetailType, Reference, Amount, AmountLCY, AmountACY, AuditEntryID, AppliedEntryID, AppliedAmount, UnapplyEntryID, UnapplyReasonID FROM AR_LedgerEntryDetail WHERE (ID = @ID)");GetCmd.Parameters.AddRange
				(new SqlParameter[]
				{
					new SqlParameter("@ID", SqlDbType.Int)
				});
			}

			
			SmartCommand c = new SmartCommand(GetCmd);
			c.SetParamValue("@ID", ID);
			dorAccountLedgerDetail rec_ = null;
			using (SmartDataReader r = new SmartDataReader(scope.ExecuteReader(GetCmd), TABLE_NAME)) {
				if (r.Read()) {
					rec_ = new dorAccountLedgerDetail();
					rec_.LedgerEntryID = r.GetInt32("LedgerEntryID");
					Fill(r, rec_);
				}
			}
			return rec_;
		}
		#endregion

		SqlCommand ListCmd = null;
		SqlCommand GetCmd = null;

		/// <summary>
		/// Copies the common columns of the current row into rec_, so the reader must already be
		/// positioned by Read. List, Get and GetNetChange all use it, so a column added to their
		/// SELECT lists also needs a line here.
		/// </summary>
		private static void Fill(SmartDataReader r, dorAccountLedgerDetailBase rec_)
		{
			rec_.ID = r.GetInt32("ID");
			rec_.PostingDate = r.GetDateTime("PostingDate");
			rec_.DetailType = r.GetEnum<AccountLedgerDetailType>("DetailType");
			rec_.Reference = r.GetString("Reference");
			rec_.Amount = r.GetDecimal("Amount");
			rec_.AmountLCY = r.GetDecimal("AmountLCY");
			rec_.AmountACY = r.GetDecimal("AmountACY");
            rec_.AuditEntryID = r.GetInt32("AuditEntryID");
            rec_.AppliedEntryID = r.GetInt32("AppliedEntryID");
            rec_.AppliedAmount = r.GetDecimal("AppliedAmount");
            rec_.UnapplyEntryID = r.GetInt32("UnapplyEntryID");
            rec_.UnapplyReasonID = r.GetInt32("UnapplyReasonID");
		}

		#region Insert
		SqlCommand InsertCmd = null;

		/// <summary>
		/// Adds a detail row under ledger led, which must already hold its stored ID. AccountID,
		/// LedgerType and DueDate come from led rather than rec. The batch ends with a SELECT on
		/// SCOPE_IDENTITY(), which returns the identity this insert generated in the current scope.
		/// </summary>
		internal void Insert(SqlDatabaseScope scope, dorAccountLedger led, dorAccountLedgerDetailBase rec)
		{
			if (InsertCmd == null) {InsertCmd = scope.Database.GetSqlStringCommand("INSERT INTO AR_LedgerEntryDetail ( LedgerEntryID, AccountID, LedgerType, DueDate, PostingDate, DetailType, Reference, Amount, AmountLCY, AmountACY, AuditEntryID, AppliedEntryID, AppliedAmount, UnapplyEntryID, UnapplyReasonID) VALUES (@LedgerEntryID, @AccountID, @LedgerType, @DueDate, @PostingDate, @DetailType, @Reference, @Amount, @AmountLCY, @AmountACY, @AuditEntryID, @AppliedEntryID, @AppliedAmount, @UnapplyEntryID, @UnapplyReasonID); SELECT ID FROM AR_LedgerEntryDetail WHERE (ID = SCOPE_IDENTITY())");InsertCmd.Parameters.AddRange
				(new SqlParameter[]
				{
					new SqlParameter("@LedgerEntryID", SqlDbType.Int),
					new SqlParameter("@AccountID", SqlDbType.Int),
					new SqlParameter("@LedgerType", SqlDbType.TinyInt),
					new SqlParameter("@DueDate", SqlDbType.DateTime),
					new SqlParameter("@PostingDate", SqlDbType.DateTime),
					new SqlParameter("@DetailType", SqlDbType.TinyInt),
					new SqlParameter("@Reference", SqlDbType.NVarChar, 20),
					new SqlParameter("@Amount", SqlDbType.Money),
					new SqlParameter("@AmountLCY", SqlDbType.Money),
					new SqlParameter("@AmountACY", SqlDbType.Money),
                    new SqlParameter("@AuditEntryID", SqlDbType.Int),
                    new SqlParameter("@AppliedEntryID", SqlDbType.Int),
                    new SqlParameter("@AppliedAmount", SqlDbType.Money),
					new SqlParameter("@UnapplyEntryID", SqlDbType.Int),
					new SqlParameter("@UnapplyReasonID", SqlDbType.Int)
				});
			}

		
			SmartCommand c = new SmartCommand(InsertCmd);
			c.SetParamValue("@LedgerEntryID", led.ID);
			c.SetParamValue("@AccountID", led.AccountID);
			c.SetParamEnumValue("@LedgerType", led.LedgerType);
			c.SetParamValue("@DueDate", led.DueDate);
			c.SetParamValue("@PostingDate", rec.PostingDate);
			c.SetParamEnumValue("@DetailType", rec.DetailType);
			c.SetParamValue("@Reference", rec.Reference);
			c.SetParamValue("@Amount", rec.Amount);
			c.SetParamValue("@AmountLCY", rec.AmountLCY);
			c.SetParamValue("@AmountACY", rec.AmountACY);
            c.SetParamValue("@AuditEntryID", rec.AuditEntryID);
            c.SetParamValue("@AppliedEntryID", rec.AppliedEntryID);
            c.SetParamValue("@AppliedAmount", rec.AppliedAmount);
            c.SetParamValue("@UnapplyEntryID", rec.UnapplyEntryID);
            c.SetParamValue("@UnapplyReasonID", rec.UnapplyReasonID);            using (SmartDataReader r = new SmartDataReader(scope.ExecuteReader(InsertCmd), TABLE_NAME))
			{
				// Called with true because the batch returns the new row, whose ID is read next.
				r.TestConcurrency(true);
                // The pre-insert ID is saved in xID before the database identity replaces it.
                rec.xID = rec.ID;
				rec.ID = r.GetInt32("ID");
			}
            rec.AcceptChanges();
		}
		#endregion

		#region Update

		SqlCommand UpdateCmd = null;

		/// <summary>
		/// Writes only UnapplyEntryID and UnapplyReasonID to the row with rec.ID; changes to
		/// amounts, dates or application fields on rec are not saved by this call.
		/// </summary>
		internal void Update(SqlDatabaseScope scope, dorAccountLedger led, dorAccountLedgerDetailBase rec)
		{
			if (UpdateCmd == null) {UpdateCmd = scope.Database.GetSqlStringCommand("UPDATE AR_LedgerEntryDetail SET UnapplyEntryID = @UnapplyEntryID, UnapplyReasonID = @UnapplyReasonID WHERE (ID = @ID) ");UpdateCmd.Parameters.AddRange
				(new SqlParameter[]
				{
					new SqlParameter("@ID", SqlDbType.Int),
					new SqlParameter("@UnapplyEntryID", SqlDbType.Int),
					new SqlParameter("@UnapplyReasonID", SqlDbType.Int)
				});
			}

		
			SmartCommand c = new SmartCommand(UpdateCmd);
			c.SetParamValue("@ID", rec.ID);
			c.SetParamValue("@UnapplyEntryID", rec.UnapplyEntryID);
			c.SetParamValue("@UnapplyReasonID", rec.UnapplyReasonID);
			using (SmartDataReader r = new SmartDataReader(scope.ExecuteReader(UpdateCmd), TABLE_NAME))
			{
				// False because the UPDATE returns no row.
				r.TestConcurrency(false);
                rec.xID = rec.ID;
			}
            rec.AcceptChanges();
		}
		#endregion

		#region Net Change
		SqlCommand TestNetChangeCmd = null;
		SqlCommand NetChangeCmd = null;
		/// <summary>
		/// Records which WHERE variant NetChangeCmd was built for, so a call with the other
		/// explicitDateRangeOnly value rebuilds it.
		/// </summary>
		bool NetChangeExplicit = false;

		/// <summary>
		/// True when account ID has a detail row with DetailType 0 or above 9 posted between From
		/// and To, both compared as dates only so the time of day is ignored. TOP 1 stops at the
		/// first match, and no match yields a null scalar.
		/// </summary>
		public bool TestNetChange(SqlDatabaseScope scope, int ID, DateTime? From, DateTime To)
		{
			if (TestNetChangeCmd == null) {TestNetChangeCmd = scope.Database.GetSqlStringCommand("SELECT TOP 1 ID FROM AR_LedgerEntryDetail WHERE (AccountID = @ID) AND (CONVERT(DATE,PostingDate) BETWEEN CONVERT(DATE, @From) AND CONVERT(DATE, @To)) AND (DetailType = 0 OR DetailType > 9)");
				TestNetChangeCmd.Parameters.AddRange(new SqlParameter[]
				{
					new SqlParameter("@ID", SqlDbType.Int),
					new SqlParameter("@From", SqlDbType.DateTime),
					new SqlParameter("@To", SqlDbType.DateTime)
				});
			}

			SmartCommand c = new SmartCommand(TestNetChangeCmd);
			c.SetParamValue("@ID", ID);
			// A null From, or DateTime.MinValue, becomes the smallest SQL datetime, because
			// DateTime.MinValue lies below that type's range; the search then has no lower bound.
			if (From.HasValue && From.Value != DateTime.MinValue)
				c.SetParamValue("@From", From.Value);
			else
				c.SetParamValue("@From", System.Data.SqlTypes.SqlDateTime.MinValue.Value);
			c.SetParamValue("@To", To);
			return scope.ExecuteScalar(TestNetChangeCmd) != null;
		}

        /// <summary>
        /// Returns account ID's rows with DetailType 0 or above 9, ordered by ledger entry then
        /// posting date. A row matches when posted within From..To, or, by default, when posted on
        /// or before To and due on or after From; with explicitDateRangeOnly that second test is
        /// just the due date. Example with From day 10 and To day 20: posted day 5, due day 15
        /// matches in both modes; posted day 25, due day 30 matches only with
        /// explicitDateRangeOnly.
        /// </summary>
        public List<dorAccountLedgerDetail> GetNetChange(SqlDatabaseScope scope, int ID, DateTime? From, DateTime To, bool explicitDateRangeOnly = false)
        {

            List<dorAccountLedgerDetail> recs = new List<dorAccountLedgerDetail>();
			// Calls that alternate between the two modes on one instance rebuild the command each
			// time.
			if (NetChangeCmd == null || NetChangeExplicit != explicitDateRangeOnly) {NetChangeCmd = scope.Database.GetSqlStringCommand(@"SELECT ID, LedgerEntryID, PostingDate, DetailType, Reference, Amount, AmountLCY, AmountACY, AuditEntryID, AppliedEntryID, AppliedAmount, UnapplyEntryID, UnapplyReasonID 
                    FROM AR_LedgerEntryDetail 
                    WHERE (AccountID = @ID) AND (CONVERT(DATE, PostingDate) BETWEEN CONVERT(DATE, @From) AND CONVERT(DATE, @To) OR 
                    (" + (explicitDateRangeOnly ? string.Empty : "CONVERT(DATE, PostingDate) <= CONVERT(DATE, @To) AND ") + " CONVERT(DATE, DueDate) >=CONVERT(DATE, @From))) AND (DetailType = 0 OR DetailType > 9) ORDER BY LedgerEntryID, PostingDate");
				NetChangeCmd.Parameters.AddRange(new SqlParameter[]
                {
					new SqlParameter("@ID", SqlDbType.Int),
					new SqlParameter("@From", SqlDbType.DateTime),
					new SqlParameter("@To", SqlDbType.DateTime)
                });
				NetChangeExplicit = explicitDateRangeOnly;
			}

			SmartCommand C = new SmartCommand(NetChangeCmd);
			C.SetParamValue("@ID", ID);
            // Same rule as TestNetChange: null or DateTime.MinValue means no lower bound.
            if (From.HasValue && From.Value != DateTime.MinValue)
                C.SetParamValue("@From", From.Value);
            else
				C.SetParamValue("@From", System.Data.SqlTypes.SqlDateTime.MinValue.Value);
			C.SetParamValue("@To", To);
			using (SmartDataReader r = new SmartDataReader(scope.ExecuteReader(NetChangeCmd), TABLE_NAME))
			{
				while (r.Read())
				{
					dorAccountLedgerDetail rec = new dorAccountLedgerDetail();
					rec.LedgerEntryID = r.GetInt32("LedgerEntryID");
                    Fill(r, rec);
					recs.Add(rec);
				}
			}
			return recs;
		}
		#endregion
	}
}
