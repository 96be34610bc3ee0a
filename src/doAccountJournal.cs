/*
 * Reads and changes how accounts-receivable ledger entries are applied to one another, through
 * AR_LedgerEntryDetail rows of detail type 5 whose UnapplyEntryID is zero. GetList lists the
 * entries a given entry is applied with, along with signed amounts. CommitApplication repoints
 * application links from one detail ID to another. The two List methods return IDs of open entries
 * that can be applied, and of entries linked to a detail. Only GetList keeps state: it builds its
 * command once per instance and then reuses it with a new @ID value.
 */
namespace MELDADEX.AR.DB
{
    using MELDADEX.APP.DB;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    public class doAccountJournal : doBase
    {
        private SqlCommand _sqlcmdgetlist = null;

        /// <summary>
        /// Returns the applications of ledger entry ID, each carrying the other entry's ledger
        /// fields plus the application date, reference and signed amounts; an entry with no live
        /// applications gives an empty record set.
        /// </summary>
        public dolRecord<dorAccountLedgerApplication> GetList(SqlDatabaseScope scope, int ID)
        {
            dorAccountLedgerApplication dor;
            decimal amount;
            List<dorAccountLedgerApplication> list = new List<dorAccountLedgerApplication>();
            if (this._sqlcmdgetlist == null)
            {
                // The first half takes details of ID that point at another entry's root detail
                // (AppliedEntryID zero); the second takes other entries' details that point at a
                // root detail of ID. In both halves L is the other entry, and rows are ordered by
                // application date, then by that entry's ID.
                this._sqlcmdgetlist = scope.Database.GetSqlStringCommand("SELECT L.ID AS LedgerEntryID, L.LastUpdated, L.AccountID, L.CustomerID, L.StoreID, L.DocumentType, L.DocumentID, L.PostingDate, L.DueDate, L.LedgerType, L.Reference, L.Description, L.CurrencyID, L.CurrencyFactor, L.Positive, L.ClosingDate, L.ReasonID, L.HoldReasonID, L.UndoReasonID, L.AuditEntryID, L.PayMethodID, L.TransactionID, L.ExtReference, D1.ID, D1.Amount, D1.AmountLCY, D1.AmountACY, D1.AppliedAmount, D1.PostingDate AS ApplicationDate, D1.Reference AS ApplicationReference, D1.AppliedEntryID FROM AR_LedgerEntryDetail AS D1 INNER JOIN AR_LedgerEntryDetail AS D2 ON D1.AppliedEntryID = D2.ID INNER JOIN AR_LedgerEntry AS L ON D2.LedgerEntryID = L.ID WHERE (D1.LedgerEntryID = @ID) AND (D1.DetailType = 5) AND (D1.UnapplyEntryID = 0) AND (D1.AppliedEntryID <> 0) AND (D2.DetailType = 5) AND (D2.UnapplyEntryID = 0) AND (D2.AppliedEntryID = 0) UNION ALL SELECT L.ID AS LedgerEntryID, L.LastUpdated, L.AccountID, L.CustomerID, L.StoreID, L.DocumentType, L.DocumentID, L.PostingDate, L.DueDate, L.LedgerType, L.Reference, L.Description, L.CurrencyID, L.CurrencyFactor, L.Positive, L.ClosingDate, L.ReasonID, L.HoldReasonID, L.UndoReasonID, L.AuditEntryID, L.PayMethodID, L.TransactionID, L.ExtReference, D1.ID, D1.Amount, D1.AmountLCY, D2.AmountACY, D2.AppliedAmount, D1.PostingDate AS ApplicationDate, D1.Reference AS ApplicationReference, D1.AppliedEntryID FROM AR_LedgerEntryDetail AS D1 INNER JOIN AR_LedgerEntryDetail AS D2 ON D1.ID = D2.AppliedEntryID INNER JOIN AR_LedgerEntry AS L ON D2.LedgerEntryID = L.ID WHERE (D1.LedgerEntryID = @ID) AND (D1.DetailType = 5) AND (D1.UnapplyEntryID = 0) AND (D1.AppliedEntryID = 0) AND (D2.DetailType = 5) AND (D2.UnapplyEntryID = 0) AND (D2.AppliedEntryID <> 0) ORDER BY ApplicationDate, LedgerEntryID");
                this._sqlcmdgetlist.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@ID", SqlDbType.Int) });
            }
            SmartCommand command = new SmartCommand(this._sqlcmdgetlist);
            command.SetParamValue("@ID", ID);
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(this._sqlcmdgetlist), "AR_LedgerEntry"))
            {
                while (reader.Read())
                {
                    dor = new dorAccountLedgerApplication();
                    // doAccountLedger.Field fills the shared ledger columns. LedgerEntryID is then
                    // set from the aliased L.ID, because the query's plain ID column is the detail
                    // ID D1.ID.
                    doAccountLedger.Field(reader, dor);
                    dor.LedgerEntryID = reader.GetInt32("LedgerEntryID");
                    dor.ApplicationDate = reader.GetDateTime("ApplicationDate");
                    dor.ApplicationReference = reader.GetString("ApplicationReference");
                    // The selected AppliedEntryID is D1's, so zero marks a second-half row, where
                    // ID holds the root detail and the other entry applied to it.
                    if (reader.GetInt32("AppliedEntryID") == 0)
                    {
                        dor.Amount = reader.GetDecimal("AppliedAmount");
                        dor.AmountACY = reader.GetDecimal("AmountACY");
                        amount = reader.GetDecimal("Amount");
                        if (amount != decimal.Zero)
                        {
                            // The local amount is prorated by the share applied. Example: D1
                            // Amount 200 and AmountLCY 180 with AppliedAmount 50 gives 180 * 50 /
                            // 200 = 45. A zero Amount skips the division and leaves AmountLCY as
                            // the new record had it.
                            dor.AmountLCY = (reader.GetDecimal("AmountLCY") * dor.Amount) / amount;
                        }
                    }
                    else
                    {
                        // In a first-half row ID's own detail is the applying side, and all three
                        // of its amounts are negated, so an Amount of 50 is reported as -50.
                        dor.Amount = -reader.GetDecimal("Amount");
                        dor.AmountACY = -reader.GetDecimal("AmountACY");
                        dor.AmountLCY = -reader.GetDecimal("AmountLCY");
                    }
                    list.Add(dor);
                }
            }
            return new dolRecord<dorAccountLedgerApplication>(list.ToArray());
        }

        /// <summary>
        /// Repoints every detail row whose AppliedEntryID equals xID to ID, whatever its detail
        /// type or unapply state; it does not report how many rows changed.
        /// </summary>
        public static void CommitApplication(SqlDatabaseScope scope, int xID, int ID)
        {
            SqlCommand sqlCmd = scope.Database.GetSqlStringCommand("UPDATE AR_LedgerEntryDetail SET AppliedEntryID = @ID WHERE (AppliedEntryID = @xID)");
            sqlCmd.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@ID", SqlDbType.Int), new SqlParameter("@xID", SqlDbType.Int) });
            SmartCommand command = new SmartCommand(sqlCmd);
            command.SetParamValue("@ID", ID);
            command.SetParamValue("@xID", xID);
            scope.ExecuteNonQuery(sqlCmd);
        }

        public static List<int> ListEntriesToApply(SqlDatabaseScope scope, int ID, bool positive, DateTime postingDate, int maxrec)
        {
            // maxrec is an int concatenated into TOP, so 0 yields no rows. Candidates are open (no
            // ClosingDate), not on hold, posted no later than postingDate and of the requested
            // sign, earliest due date first with ID breaking ties.
            SqlCommand sqlCmd = scope.Database.GetSqlStringCommand("SELECT TOP " + maxrec.ToString() + " ID FROM AR_LedgerEntry WHERE (AccountID = @ID) AND (ClosingDate IS NULL) AND (HoldReasonID = 0) AND (PostingDate <= @Date) AND (Positive = @Plus) ORDER BY DueDate, ID");
            sqlCmd.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@ID", SqlDbType.Int), new SqlParameter("@Date", SqlDbType.DateTime), new SqlParameter("@Plus", SqlDbType.Bit) });
            SmartCommand command = new SmartCommand(sqlCmd);
            command.SetParamValue("@ID", ID);
            command.SetParamValue("@Date", postingDate);
            command.SetParamValue("@Plus", positive);
            List<int> list = new List<int>();
            using (SqlDataReader reader = scope.ExecuteReader(sqlCmd))
            {
                while (reader.Read())
                {
                    list.Add(reader.GetInt32(0));
                }
            }
            return list;
        }

        public static List<int> ListEntriesToUnapply(SqlDatabaseScope scope, int ID)
        {
            // ID here is a detail ID, matched against AppliedEntryID as in GetList's join.
            // DISTINCT lists an entry once even when several of its live application details point
            // at that detail.
            SqlCommand sqlCmd = scope.Database.GetSqlStringCommand("SELECT DISTINCT LedgerEntryID FROM AR_LedgerEntryDetail WHERE (AppliedEntryID = @ID) AND (DetailType = 5) AND (UnapplyEntryID = 0) ");
            sqlCmd.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@ID", SqlDbType.Int) });
            SmartCommand command = new SmartCommand(sqlCmd);
            command.SetParamValue("@ID", ID);
            List<int> list = new List<int>();
            using (SqlDataReader reader = scope.ExecuteReader(sqlCmd))
            {
                while (reader.Read())
                {
                    list.Add(reader.GetInt32(0));
                }
            }
            return list;
        }
    }
}
