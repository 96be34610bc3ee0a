/*
 * Loads, inserts and posts rows of AR_Transaction as dorTransaction records. Get and Insert build
 * their SqlCommand on first use and keep it in _getQuery or _insertCommand. Later calls on the
 * same instance reuse that text and those parameter definitions, setting only the values, so the
 * command comes from the first call's scope. Read maps one result row onto a record. Post is
 * static and builds a new command each call.
 */
#region Libraries

using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using MELDADEX.APP.DB;
using MELDADEX.APP.Common;

#endregion

namespace MELDADEX.AR.DB
{
    public class doTransaction : doBase
    {
        #region Constants
        // 101101023 : AR_Transaction
        public const string TABLE_NAME = "AR_Transaction";
        public const int TABLE_ID = 101101023;
        #endregion

        #region Cacheable
        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        public override bool Cacheable
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Get
        /// <summary>
        /// Reads at most one row and returns null when no row has the given ID.
        /// </summary>
        public dorTransaction Get(SqlDatabaseScope scope, int ID)
        {
            if (this._getQuery == null) // 1st time
            {
                this._getQuery = scope.Database.GetSqlStringCommand("SELECT ID, UserID, PostingDate, CustomerID, OrderID, DocumentType, DocumentID, Amount, Balance, BatchNumber, CashierID, TenderID, ReceivableID, Reference, Status, PostedDate FROM AR_Transaction WHERE (ID = @ID)");
                // @ID is declared once as Int. Each call only sets its value through SmartCommand.
                this._getQuery.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@ID", SqlDbType.Int) });
            }
            SmartCommand com = new SmartCommand(this._getQuery);
            com.SetParamValue("@ID", ID);

            dorTransaction dor = null;
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(this._getQuery), TABLE_NAME))
                if (reader.Read())
                {
                    dor = new dorTransaction();
                    Read(reader, dor);
                }

            return dor;
        }
        
        /// <summary>
        /// The column names must match those selected in Get. Reference and PostedDate use
        /// null-aware getters because their properties accept null. DocumentType and Status are
        /// read through GetEnum.
        /// </summary>
        internal static void Read(SmartDataReader reader, dorTransaction dor)
        {
            dor.ID = reader.GetInt32("ID");
            dor.UserID = reader.GetInt32("UserID");
            dor.PostingDate = reader.GetDateTime("PostingDate");
            dor.CustomerID = reader.GetInt32("CustomerID");
            dor.OrderID = reader.GetInt32("OrderID");
            dor.DocumentType = reader.GetEnum<TransactionDocType>("DocumentType");
            dor.DocumentID = reader.GetInt32("DocumentID");
            dor.Amount = reader.GetDecimal("Amount");
            dor.Balance = reader.GetDecimal("Balance");
            dor.BatchNumber = reader.GetInt32("BatchNumber");
            dor.CashierID = reader.GetInt32("CashierID");
            dor.TenderID = reader.GetInt32("TenderID");
            dor.ReceivableID = reader.GetInt32("ReceivableID");
            dor.Reference = reader.GetNullString("Reference");
            dor.Status = reader.GetEnum<TransactionStatus>("Status");
            dor.PostedDate = reader.GetNullDateTime("PostedDate");
        }
        #endregion

        #region Insert
        /// <summary>
        /// The batch inserts the row and then selects it back by SCOPE_IDENTITY(), so the same
        /// reader yields the new ID, which is written into dor.ID.
        /// </summary>
        public void Insert(SqlDatabaseScope scope, dorTransaction dor)
        {
            if (this._insertCommand == null) // 1st time, generate command
            {
                this._insertCommand = scope.Database.GetSqlStringCommand("INSERT INTO AR_Transaction ( UserID, PostingDate, CustomerID, OrderID, DocumentType, DocumentID, Amount, Balance, BatchNumber, CashierID, TenderID, ReceivableID, Reference, Status, PostedDate ) VALUES (@UserID, @PostingDate, @CustomerID, @OrderID, @DocumentType, @DocumentID, @Amount, @Balance, @BatchNumber, @CashierID, @TenderID, @ReceivableID, @Reference, @Status, @PostedDate ); SELECT ID FROM AR_Transaction WHERE (ID = SCOPE_IDENTITY())");

                // DocumentType and Status go in as TinyInt, Amount and Balance as Money, and
                // Reference as NVarChar of 50.
                this._insertCommand.Parameters.AddRange(new SqlParameter[] {
                    new SqlParameter("@UserID", SqlDbType.Int),
                    new SqlParameter("@PostingDate", SqlDbType.DateTime),
                    new SqlParameter("@CustomerID", SqlDbType.Int),
                    new SqlParameter("@OrderID", SqlDbType.Int),
                    new SqlParameter("@DocumentType", SqlDbType.TinyInt),
                    new SqlParameter("@DocumentID", SqlDbType.Int),
                    new SqlParameter("@Amount", SqlDbType.Money),
                    new SqlParameter("@Balance", SqlDbType.Money),
                    new SqlParameter("@BatchNumber", SqlDbType.Int),
                    new SqlParameter("@CashierID", SqlDbType.Int),
                    new SqlParameter("@TenderID", SqlDbType.Int),
                    new SqlParameter("@ReceivableID", SqlDbType.Int),
                    new SqlParameter("@Reference", SqlDbType.NVarChar, 50),
                    new SqlParameter("@Status", SqlDbType.TinyInt),
                    new SqlParameter("@PostedDate", SqlDbType.DateTime)
                });
            }

            SmartCommand com = new SmartCommand(this._insertCommand);

            com.SetParamValue("@UserID", dor.UserID);
            com.SetParamValue("@PostingDate", dor.PostingDate);
            com.SetParamValue("@CustomerID", dor.CustomerID);
            com.SetParamValue("@OrderID", dor.OrderID);
            // Enum values go through SetParamEnumValue, and the nullable Reference and PostedDate
            // go through SetParamNullValue.
            com.SetParamEnumValue("@DocumentType", dor.DocumentType);
            com.SetParamValue("@DocumentID", dor.DocumentID);
            com.SetParamValue("@Amount", dor.Amount);
            com.SetParamValue("@Balance", dor.Balance);
            com.SetParamValue("@BatchNumber", dor.BatchNumber);
            com.SetParamValue("@CashierID", dor.CashierID);
            com.SetParamValue("@TenderID", dor.TenderID);
            com.SetParamValue("@ReceivableID", dor.ReceivableID);
            com.SetParamNullValue("@Reference", dor.Reference);
            com.SetParamEnumValue("@Status", dor.Status);
            com.SetParamNullValue("@PostedDate", dor.PostedDate);
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(this._insertCommand), TABLE_NAME))
            {
                reader.TestConcurrency(true);
                dor.ID = reader.GetInt32("ID");
            }
            // Runs only after the new ID has been read, so an exception from the insert or the
            // read skips it.
            dor.AcceptChanges();
        }
        #endregion

        /// <summary>
        /// Sets Status to 2 and PostedDate to the server's GETDATE() for one ID. The affected row
        /// count is not checked, so an unknown ID changes nothing and raises no error.
        /// </summary>
        public static void Post(SqlDatabaseScope scope, int ID)
        {
            System.Data.SqlClient.SqlCommand postCommand = scope.Database.GetSqlStringCommand("UPDATE AR_Transaction SET Status = 2, PostedDate = GETDATE() WHERE (ID = @ID)");
            scope.Database.AddParameter(postCommand, "@ID", ID);
            scope.ExecuteNonQuery(postCommand);
        }

        #region Set Members
        /// <summary>
        /// Null until the first Get or Insert on this instance, then reused by every later call.
        /// </summary>
        private SqlCommand _getQuery = null;
        private SqlCommand _insertCommand = null;
        #endregion
    }
}
