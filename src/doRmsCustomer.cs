/*
 * Reads and writes the retail customer, receivable and payment tables: fetching an account number,
 * storing a linked number in one of five custom text fields, closing or adjusting a balance,
 * deleting receivables and payments, tagging a payment, and inserting a customer once per sync
 * GUID. Each method builds and runs its own parameterised command through the given scope and
 * keeps no state between calls.
 */
using System;

using System.Data.SqlClient;
using MELDADEX.APP.DB;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.AR.DB
{
    public class doRmsCustomer : doBase
    {
        /// <summary>
        /// An unknown ID yields an empty string, since Convert.ToString maps null and DBNull to
        /// empty.
        /// </summary>
        public static string GetAccount(SqlDatabaseScope scope, int ID)
        {
            SqlCommand cmd = scope.Database.GetSqlStringCommand("SELECT AccountNumber FROM Customer WHERE (ID = @ID)");
            scope.Database.AddParameter(cmd, "@ID", ID);
            return Convert.ToString(scope.ExecuteScalar(cmd));
        }

        /// <summary>
        /// ID may be a Guid, matched against SyncGuid, or any other value, matched against ID. The
        /// cast to dynamic lets the AddParameter overload be chosen from the run-time type of ID.
        /// </summary>
        public static void LinkAccount(SqlDatabaseScope scope, object ID, string number, int index)
        {
            // Only CustomText1 to CustomText5 are targets; any other index returns without
            // writing, and this guard is what limits the index pasted into the SQL to a single
            // digit.
            if (index < 1 || index > 5) return;

            string where;
            if (ID is Guid)
                where = "SyncGuid=@ID";
            else
                where = "ID=@ID";

            var cmd = scope.Database.GetSqlStringCommand("UPDATE Customer SET CustomText" + index.ToString() + " = @Number, LastUpdated = @LastUpdated WHERE (" + where + ")");
            scope.Database.AddParameter(cmd, "@ID", (dynamic)ID);
            scope.Database.AddParameter(cmd, "@Number", number);

            scope.Database.AddParameter(cmd, "@LastUpdated", DateTime.Now);

            scope.ExecuteNonQuery(cmd);
        }

        public static void CloseBalance(SqlDatabaseScope scope, int ID, DateTime postingDate)
        {
            // If the posting date is on or before the last closing date, the open balance is also
            // taken off LastClosingBalance; e.g. balance 40 with LastClosingBalance 100 ends as 0
            // and 60. The key column is AutoID on Azure and ID otherwise.
            SqlCommand cmd = scope.Database.GetSqlStringCommand(
                @"UPDATE Customer SET 
                    LastClosingBalance = LastClosingBalance - (CASE WHEN @PostingDate <= LastClosingDate THEN AccountBalance ELSE 0 END), 
                    AccountBalance = 0, LastUpdated = @LastUpdated WHERE (
                " + (AppSettings.Database.DatabaseType == DatabaseType.Azure ? "AutoID" : "ID") + @" 
= @ID)"
            );
            scope.Database.AddParameter(cmd, "@ID", ID);
            scope.Database.AddParameter(cmd, "@PostingDate", postingDate);
            scope.Database.AddParameter(cmd, "@LastUpdated", DateTime.Now);

            scope.ExecuteNonQuery(cmd);
        }

        public static void AdjustBalance(SqlDatabaseScope scope, int ID, decimal amount, DateTime postingDate)
        {
            // Amount is added to AccountBalance, and also to LastClosingBalance when the posting
            // date is on or before LastClosingDate; a negative amount lowers both. E.g. 25 posted
            // after the closing date changes only AccountBalance.
            SqlCommand cmd = scope.Database.GetSqlStringCommand("UPDATE Customer SET LastClosingBalance = LastClosingBalance + (CASE WHEN @PostingDate <= LastClosingDate THEN @Amount ELSE 0 END), AccountBalance = AccountBalance + @Amount WHERE (ID = @ID)");
            scope.Database.AddParameter(cmd, "@ID", ID);
            scope.Database.AddParameter(cmd, "@Amount", amount);
            scope.Database.AddParameter(cmd, "@PostingDate", postingDate);

            scope.ExecuteNonQuery(cmd);
        }

        public static void DeleteReceivable(SqlDatabaseScope scope, int ID)
        {
            // History rows are deleted before the receivable itself, in one batch, so none are
            // left naming a removed receivable.
            SqlCommand cmd = scope.Database.GetSqlStringCommand("DELETE FROM AccountReceivableHistory WHERE (AccountReceivableID = @ID); DELETE FROM AccountReceivable WHERE (ID = @ID)");
            scope.Database.AddParameter(cmd, "@ID", ID);

            scope.ExecuteNonQuery(cmd);
        }

        public static void MarkPayment(SqlDatabaseScope scope, int ID)
        {
            SqlCommand cmd = scope.Database.GetSqlStringCommand("UPDATE Payment SET Comment = N'A/R' WHERE (ID = @ID)");
            scope.Database.AddParameter(cmd, "@ID", ID);

            scope.ExecuteNonQuery(cmd);
        }

        public static void DeletePayment(SqlDatabaseScope scope, int ID, decimal amount)
        {
            // Removes one payment row whose transaction and amount both match; when several match,
            // only one goes, and when none match nothing is deleted.
            SqlCommand cmd = scope.Database.GetSqlStringCommand("DELETE CustomerAccountPayment WHERE ID = (SELECT TOP 1 ID FROM CustomerAccountPayment WHERE TransactionID = @ID AND Amount = @Amount)");
            scope.Database.AddParameter(cmd, "@ID", ID);
            scope.Database.AddParameter(cmd, "@Amount", amount);

            scope.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Inserts only when no customer has this SyncGuid: the customer is stored as global,
        /// registered in GlobalCatalog for the store unless already listed, and the new AutoID is
        /// returned. When the customer exists no row comes back and Convert.ToInt32(null) returns
        /// 0.
        /// </summary>
        public static int InsertIfNotExistCustomer(SqlDatabaseScope scope,Guid customerSyncGuid, int StoreID, dorAccount account)
        {
            var cmd = scope.Database.GetSqlStringCommand(@"IF NOT EXISTS(SELECT SYNCGUID FROM CUSTOMER WHERE SYNCGUID=@SyncGuid)
                BEGIN
                INSERT INTO CUSTOMER([AccountNumber],[Address],[Address2],[FirstName],[LastName],
                [Company],[Country],[GlobalCustomer],
                [State],[StoreID],[City],[Zip],[AccountOpened],[Title],[EmailAddress],[PhoneNumber],[SyncGuid],ID)
                Values
                (@AccountNumber,@Address,@Address2,@FirstName,@LastName,@Company,@Country,1,
                @State,@StoreID,@City,@Zip,@AccountOpened,@Title,@EmailAddress,@PhoneNumber,@SyncGuid,@ID);
                IF NOT EXISTS(SELECT SyncGuid from GlobalCatalog GC Where TableName='Customer' And StoreId=@StoreID And
                SyncGuid=@SyncGuid)
                BEGIN
                Insert Into GlobalCatalog([TableName],StoreID,[SyncGuid],[CreatedOn],[IsActive])
                VALUES('Customer',@StoreID,@SyncGuid,GetDate(),1)
                END
                SELECT AutoID FROM Customer WHERE (AutoID = SCOPE_IDENTITY())
                END");

            scope.Database.AddParameter(cmd, "@AccountNumber", account.Number);
            scope.Database.AddParameter(cmd, "@Address", account.Address.Address1);
            scope.Database.AddParameter(cmd, "@Address2", account.Address.Address2);
            scope.Database.AddParameter(cmd, "@FirstName", account.DetailName.First);
            scope.Database.AddParameter(cmd, "@LastName", account.DetailName.Last);
            scope.Database.AddParameter(cmd, "@Company", account.Company);
            scope.Database.AddParameter(cmd, "@Country", account.Address.Country);
            scope.Database.AddParameter(cmd, "@State", account.Address.State);
            scope.Database.AddParameter(cmd, "@StoreID", StoreID);
            scope.Database.AddParameter(cmd, "@City", account.Address.City);
            scope.Database.AddParameter(cmd, "@Zip", account.Address.Zip);
            // AccountOpened is set to the local time of the insert, not taken from the account.
            scope.Database.AddParameter(cmd, "@AccountOpened", DateTime.Now);
            scope.Database.AddParameter(cmd, "@Title", account.DetailName.Title);
            scope.Database.AddParameter(cmd, "@EmailAddress", account.Address.EMail);
            scope.Database.AddParameter(cmd, "@PhoneNumber", account.Address.Phone);
            scope.Database.AddParameter(cmd, "@SyncGuid", customerSyncGuid);
            scope.Database.AddParameter(cmd, "@ID", account.ID);

            return Convert.ToInt32(scope.ExecuteScalar(cmd));
        }
    }
}
