/*
 * Reads and maintains rows of AR_AccountLink, each of which ties an AR account to a linked record
 * by LinkID and LinkType. GetList joins the links of type 1 for one account to Customer rows for
 * display. GetID finds the account for a link, Insert sets or creates a link, and Delete removes
 * one. These three cache a prepared command in a field of the instance and rebuild it whenever the
 * ID's kind (int or Guid) differs from the one the command was built for. A Guid ID is resolved in
 * SQL to the highest Customer AutoID carrying that SyncGuid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.DB
{
    /// <summary>
    /// The cached commands belong to the instance, so they are reused only by later calls on the
    /// same object.
    /// </summary>
    public class doAccountLink : doBase
    {
        /// <summary>
        /// Passed to every SmartDataReader created in this class.
        /// </summary>
        public const string TABLE_NAME = "AR_AccountLink";
        public const int TABLE_ID = 101101018;

        /// <summary>
        /// Null until the first GetID call builds it.
        /// </summary>
        private SqlCommand _getIDCommand;
        /// <summary>
        /// Null until the first Insert call builds it.
        /// </summary>
        private SqlCommand _insertCommand;
        /// <summary>
        /// Null until the first Delete call builds it.
        /// </summary>
        private SqlCommand _deleteCommand;

        public doAccountLink()
        {
        }

        /// <summary>
        /// Returns the account's links of type 1 with the joined customer's number, name, address
        /// and store, sorted by account number. Because the join is LEFT OUTER, a link whose LinkID
        /// matches no customer still yields a row.
        /// </summary>
        public dolRecord<dorAccountLinkExt> GetList(SqlDatabaseScope scope, int ID, bool optical)
        {
            dorAccountLinkExt link;
            int counter;
            StringBuilder sql;
            SqlCommand command;
            bool isSqlServer;
            recAddress address;

            List<dorAccountLinkExt> links = new List<dorAccountLinkExt>();
            counter = 0;
            // On SQL Server the link points at Customer.AutoID, otherwise at Customer.ID; the
            // choice is spliced into the join text below.
            isSqlServer = (AppSettings.Database.DatabaseType == DatabaseType.SQLServer);

            string customerKey;
            customerKey = (isSqlServer ? "C.AutoID" : "C.ID");

            sql = new StringBuilder("SELECT L.AccountID, L.LinkType, L.LinkID, "
                                          + "\r\n                C.AccountNumber AS Number, C.Title, C.FirstName, C.LastName, C.Company, C.Address, C.Address2, C.City, C.State, C.Zip, C.Country, C.PhoneNumber, C.EmailAddress AS EMail,C.StoreID "
                                          + "\r\n                FROM AR_AccountLink AS L "
                                          + "\r\n                LEFT OUTER JOIN Customer AS C ON L.LinkID = " + customerKey + " "
                                          + "\r\n                WHERE (L.AccountID = @ID) AND (L.LinkType = 1) ");
            // Number is the alias of C.AccountNumber, so rows come out in customer account-number
            // order, and the counter below follows that order.
            sql.Append("ORDER BY Number");
            command = scope.Database.GetSqlStringCommand(sql.ToString());
            scope.Database.AddParameter(command, "@ID", ID);
            using (SmartDataReader reader = new SmartDataReader(scope.Database.ExecuteReader(command), TABLE_NAME))
            {
                while (reader.Read())
                {
                    link = new dorAccountLinkExt();
                    // ID is the row's 1-based position in this result, not a database key: three
                    // rows get 1, 2 and 3.
                    link.ID = (counter += 1);
                    link.LinkID = reader.GetInt32("LinkID");
                    link.Type = reader.GetEnum<AccountLinkType>("LinkType");
                    link.AccountID = reader.GetInt32("AccountID");
                    link.Number = reader.GetString("Number");
                    link.Title = reader.GetString("Title");
                    link.FirstName = reader.GetString("FirstName");
                    link.LastName = reader.GetString("LastName");
                    link.Company = reader.GetString("Company");
                    // Address has no setter, so its fields are set through the value the getter
                    // returns.
                    address = link.Address;
                    address.Address1 = reader.GetString("Address");
                    address.Address2 = reader.GetString("Address2");
                    address.City = reader.GetString("City");
                    address.State = reader.GetString("State");
                    address.Zip = reader.GetString("Zip");
                    address.Country = reader.GetString("Country");
                    address.Phone = reader.GetString("PhoneNumber");
                    address.EMail = reader.GetString("EMail");
                    link.StoreID = reader.GetInt32("StoreID");
                    links.Add(link);
                }
            }
            return new dolRecord<dorAccountLinkExt>(links.ToArray());
        }

        /// <summary>
        /// Returns the AccountID stored for the link, or 0 when none is found. With no row,
        /// ExecuteScalar gives null, and Convert.ToInt32(null) is 0; a database null is caught by
        /// IsDBNull.
        /// </summary>
        public int GetID(SqlDatabaseScope scope, object ID, AccountLinkType type)
        {
            SmartCommand command;
            object result;

            // Built once per instance, and again when the ID passed is of the other kind (int or
            // Guid); its SQL text and parameter type follow that ID.
            if (_getIDCommand == null || _getIDCommand.Parameters["@ID"].SqlDbType != (ID is Int32 ? SqlDbType.Int : SqlDbType.UniqueIdentifier))
            {
                string sql;
                sql = "SELECT AccountID FROM AR_AccountLink WHERE (LinkID = @ID) AND (LinkType = @LT)";
                // With no customer for the SyncGuid, the subquery yields 0, and LinkID<>0 keeps
                // that 0 from matching any link.
                if (ID is Guid)
                    sql = "SELECT AccountID FROM AR_AccountLink WHERE (LinkID<>0 AND LinkID =(select isnull(Max(AutoID),0) From Customer where SyncGuid= @ID)\r\n                         ) AND (LinkType = @LT)";
                _getIDCommand = scope.Database.GetSqlStringCommand(sql);
                _getIDCommand.Parameters.AddRange(
                    new SqlParameter[] {
                        new SqlParameter("@ID", (ID is Int32 ? SqlDbType.Int : SqlDbType.UniqueIdentifier)),
                        new SqlParameter("@LT", SqlDbType.TinyInt)});
            }

            // The values are set through a SmartCommand wrapper, but the cached command itself is
            // what gets executed.
            command = new SmartCommand(_getIDCommand);
            command.SetParamValue("@ID", (dynamic)ID);
            command.SetParamEnumValue("@LT", type);
               
            result = scope.ExecuteScalar(_getIDCommand);
            // For example, a stored AccountID of 57 returns 57, and an unmatched link returns 0.
            return (Convert.IsDBNull(result) ? 0 : Convert.ToInt32(result));
        }

        /// <summary>
        /// Acts as an upsert on (LinkID, LinkType). If the pair exists, its AccountID is updated;
        /// otherwise a row is inserted. A resolved LinkID of 0, from an int 0 or an unmatched Guid,
        /// inserts nothing.
        /// </summary>
        public void Insert(SqlDatabaseScope scope, object ID, AccountLinkType type, int accountID)
        {
            SmartCommand command;
            // Built again when the ID passed is of the other kind (int or Guid) than the last one.
            if (_insertCommand == null || _insertCommand.Parameters["@LinkID"].SqlDbType != (ID is Guid ? SqlDbType.UniqueIdentifier : SqlDbType.Int))
            {
                string linkValue;
                string sql;
                // A GUID is resolved to the highest AutoID carrying that SyncGuid. With no match
                // it becomes 0, and no link is inserted for it.
                linkValue = (ID is int ? "@LinkID" : "(SELECT Isnull(Max(AUTOID),0) FROM CUSTOMER WHERE SYNCGUID=@LinkID)");

                // Both branches run in one SQL batch, so existence is checked and the write is
                // done in a single round trip.
                sql = "if exists (SELECT * FROM AR_AccountLink WHERE (LinkID = " + linkValue + ") AND (LinkType = @LinkType))" +
                    "\r\n                UPDATE AR_AccountLink SET AccountID = @AccountID WHERE (LinkID = " + linkValue + ") AND (LinkType = @LinkType)" +
                    "\r\n                else " +
                    "\r\n                INSERT INTO AR_AccountLink (LinkID, LinkType, AccountID)" +
                    "\r\n                 SELECT " + linkValue + ",  @LinkType, @AccountID WHERE " + linkValue + " <> 0";
                SqlDbType linkType;
                linkType = SqlDbType.Int;
                if (ID is Guid)
                    linkType = SqlDbType.UniqueIdentifier;
                _insertCommand = scope.Database.GetSqlStringCommand(sql);
                _insertCommand.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@LinkID", linkType), new SqlParameter("@LinkType", SqlDbType.TinyInt), new SqlParameter("@AccountID", SqlDbType.Int) });
            }
            command = new SmartCommand(_insertCommand);
            command.SetParamValue("@LinkID", (dynamic)ID);
            command.SetParamEnumValue("@LinkType", type);
            command.SetParamValue("@AccountID", accountID);
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(_insertCommand), TABLE_NAME))
            {
                reader.TestConcurrency(false);
            }
        }

        /// <summary>
        /// Removes every row with the given LinkID and LinkType, whatever its AccountID.
        /// </summary>
        public void Delete(SqlDatabaseScope scope, object ID, AccountLinkType type)
        {
            SmartCommand command;
            if (_deleteCommand == null || _deleteCommand.Parameters["@LinkID"].SqlDbType != (ID is Guid ? SqlDbType.UniqueIdentifier : SqlDbType.Int))
            {
                string linkValue;
                SqlDbType linkType;
                // As in Insert, a Guid is resolved to the highest AutoID carrying that SyncGuid,
                // or 0 when there is none.
                linkValue = (ID is int ? "@LinkID" : "(SELECT Isnull(Max(AUTOID),0) FROM CUSTOMER WHERE SYNCGUID=@LinkID)");
                _deleteCommand = scope.Database.GetSqlStringCommand("DELETE FROM AR_AccountLink WHERE (LinkID = " + linkValue + ") AND (LinkType = @LinkType) ");
                linkType = SqlDbType.Int;
                if (ID is Guid)
                    linkType = SqlDbType.UniqueIdentifier;
                _deleteCommand.Parameters.AddRange(
                    new SqlParameter[] { new SqlParameter("@LinkID", linkType), new SqlParameter("@LinkType", SqlDbType.TinyInt) });
            }
            command = new SmartCommand(_deleteCommand);
            command.SetParamValue("@LinkID", (dynamic)ID);
            command.SetParamEnumValue("@LinkType", type);
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(_deleteCommand), TABLE_NAME))
            {
                reader.TestConcurrency(false);
            }
        }
    }
}
