/*
 * Records an audit entry holding user and store IDs. doAuditEntry.Insert builds a new command on
 * every call and inserts the row with the server's GETDATE() as TimeStamp. In the same batch it
 * selects the row back by SCOPE_IDENTITY(), writes the new ID and TimeStamp into dor, and returns
 * the ID.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
    [Serializable]
    public class dorAuditEntry : dorBase
    {
        public DateTime TimeStamp { get; set; }
        public int UserID { get; set; }
        public int StoreID { get; set; }
        public int StoreUserID { get; set; }
    }
    public class doAuditEntry : doBase
    {
        // 101101022 : AR_AuditEntry
        public const string TABLE_NAME = "AR_AuditEntry";
        public const int TABLE_ID = 101101022;

        
        public static int Insert(SqlDatabaseScope scope, dorAuditEntry dor)
        {
            // generate commands
            System.Data.SqlClient.SqlCommand insertCommand = scope.Database.GetSqlStringCommand("INSERT INTO AR_AuditEntry (TimeStamp, UserID, StoreID, StoreUserID) VALUES (GETDATE(), @UserID, @StoreID, @StoreUserID); SELECT ID, TimeStamp FROM AR_AuditEntry WHERE (ID = SCOPE_IDENTITY())");

            // set command parameters
            scope.Database.AddParameter(insertCommand, "@UserID", dor.UserID);
            scope.Database.AddParameter(insertCommand, "@StoreID", dor.StoreID);
            scope.Database.AddParameter(insertCommand, "@StoreUserID", dor.StoreUserID);
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(insertCommand), TABLE_NAME))
            {
                reader.TestConcurrency(true);
                dor.ID = reader.GetInt32("ID");
                // TimeStamp is taken from the stored row, so any value set on dor before the call
                // is replaced.
                dor.TimeStamp = reader.GetDateTime("TimeStamp");
            }
            return dor.ID;
        }
    }
}
