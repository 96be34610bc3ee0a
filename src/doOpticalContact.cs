/*
 * Reads optical contact rows, each joined to the address row of its active address type and the
 * email row of its active email type. Select builds a paged list through TableSelectBuilder, while
 * Get fetches one undeleted contact by ID with a command built once and kept on the instance. Both
 * hand each row to Fill, so the column lists in A_Select and in Get's SQL must stay in step with
 * the columns Fill reads. GetAccount looks up only the account number for an ID.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;

using MELDADEX.APP.DB;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.DB
{
    public class doOpticalContact : doBase
    {
        #region Members

        public const string TABLE_NAME = "RROPT_ContactDetail";
        public const string TABLE_KEY = "AccountNumber";
        public const int TABLE_ID = 101111010;

        private SqlCommand _SelectWitheContactAddressCommand = null;

        /// <summary>
        /// Column list used by Select; Get repeats the same columns inline, so a column added here
        /// for Fill must also be added to Get's query.
        /// </summary>
        const string A_Select = "A.ID, A.AccountNumber, A.ContactDetailType, A.DisplayAs, A.Title, A.FirstName, A.Middle, A.LastName, A.Suffix, A.Company, A.JobTitle, A.WebPageAddress, A.IMAddress, A.LastUpdated, CA.Street, CA.City, CA.State, CA.Zip, CA.Country, E.Email ";
        /// <summary>
        /// Both joins are outer, so a contact with no matching address or email row still comes
        /// back, with those columns NULL.
        /// </summary>
        const string A_Join = "LEFT OUTER JOIN RROPT_ContactAddress CA ON CA.ContactDetailID = A.ID AND CA.AddressType = A.ActiveAddress LEFT OUTER JOIN RROPT_ContactEmail E ON E.ContactDetailID = A.ID AND E.ContactEmailType = A.ActiveEmail";
        #endregion

        /// <summary>
        /// Returns null when BuildPaging fails. The builder's third argument is true only for an ID
        /// of zero or less; the rows, page number and page size go back together in one dolRecord.
        /// </summary>
        public static dolRecord<dorOpticalContactBase> Select(SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
        {
            List<dorOpticalContactBase> list = new List<dorOpticalContactBase>();

            rrSelectQuery rrSelect = new rrSelectQuery(A_Select);
            rrSelect.Join = A_Join;
            int pageNumber;
            int pageSize;

            TableSelectBuilder builder = new TableSelectBuilder(scope, query, ID <= 0);
            if (!builder.BuildPaging(rrSelect, ID, param, out pageNumber, out pageSize))
                return null;

            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(builder.Command), TABLE_NAME))
            {
                while (reader.Read())
                {
                    dorOpticalContactBase dor = new dorOpticalContactBase();
                    doOpticalContact.Fill(reader, dor); 
                    list.Add(dor);
                }
            }

            // With paging on, the page number gives way to the page count, worked out from the
            // number of rows actually read.
            if (pageNumber > 0)
                pageNumber = builder.CountPages(rrSelect, list.Count);

            return new dolRecord<dorOpticalContactBase>(list.ToArray(), pageNumber, pageSize);
        }
        
        public dorOpticalContact Get(SqlDatabaseScope scope, int ID)
        {
            #region Command

            // The command is prepared on the first call and reused by later calls on the same
            // instance, so only the @ID value changes between calls.
            if (_SelectWitheContactAddressCommand == null)
            {
                _SelectWitheContactAddressCommand = scope.Database.GetSqlStringCommand(
"SELECT A.ID, A.AccountNumber, A.ContactDetailType, A.DisplayAs, A.Title, A.FirstName, A.Middle, A.LastName, A.Suffix, A.Company, A.JobTitle, " +
    "A.WebPageAddress, A.IMAddress, A.LastUpdated, " +
    "CA.Street, CA.City, CA.State, CA.Zip, CA.Country, E.Email " + " " +
"FROM RROPT_ContactDetail AS A " +
    "LEFT OUTER JOIN RROPT_ContactAddress CA ON CA.ContactDetailID = A.ID AND CA.AddressType = A.ActiveAddress " +
    "LEFT OUTER JOIN RROPT_ContactEmail E ON E.ContactDetailID = A.ID AND E.ContactEmailType = A.ActiveEmail " +
"WHERE (A.ID = @ID) AND (A.Deleted = 0)");
                _SelectWitheContactAddressCommand.Parameters.AddRange(new SqlParameter[]{
                    new SqlParameter("@ID", System.Data.SqlDbType.Int),
                });
            }

            SmartCommand cmd = new SmartCommand(_SelectWitheContactAddressCommand);
            cmd.SetParamValue("@ID", ID);

            #endregion

            dorOpticalContact dor = null;
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(_SelectWitheContactAddressCommand), TABLE_NAME))
            {
                // Only the first row is read; when no undeleted contact has this ID, the method
                // returns null.
                if (reader.Read())
                {
                    dor = new dorOpticalContact();
                    Fill(reader, dor);
                }
            }
            return dor;
        }

        /// <summary>
        /// Writes into the DetailName and Address objects the record already owns, since those
        /// properties have no setters; the address and email fields take whatever the outer joins
        /// produced.
        /// </summary>
        static void Fill(SmartDataReader dr, dorOpticalContactBase dor)
        {
            dor.ID = dr.GetInt32("ID");
            dor.LastUpdated = dr.GetDateTime("LastUpdated");
            dor.AccountNumber = dr.GetString(TABLE_KEY);

            dor.Type = dr.GetEnum<OpticalContactType>("ContactDetailType");

            dor.Name = dr.GetString("DisplayAs");
            dor.JobTitle = dr.GetString("JobTitle");
            dor.Company = dr.GetString("Company");

            recContactName name = dor.DetailName;
            name.Title = dr.GetString("Title");
            name.First = dr.GetString("FirstName");
            name.Middle = dr.GetString("Middle");
            name.Last = dr.GetString("LastName");
            name.Suffix = dr.GetString("Suffix");

            recAddress address = dor.Address;
            address.Address1 = dr.GetString("Street");
            address.City = dr.GetString("City");
            address.State = dr.GetString("State");
            address.Zip = dr.GetString("Zip");
            address.Country = dr.GetString("Country");
            address.EMail = dr.GetString("Email");
            address.HomePage = dr.GetString("WebPageAddress");
            address.IM = dr.GetString("IMAddress");   
        }

        /// <summary>
        /// Convert.ToString turns a null or DBNull result into an empty string, so an unknown ID
        /// gives an empty account number rather than an exception. Unlike Get, this query does not
        /// test Deleted.
        /// </summary>
        public static string GetAccount(SqlDatabaseScope scope, int ID)
        {
            SqlCommand cmd = scope.Database.GetSqlStringCommand("SELECT AccountNumber FROM RROPT_ContactDetail WHERE (ID = @ID)");
            scope.Database.AddParameter(cmd, "@ID", ID);
            return Convert.ToString(scope.ExecuteScalar(cmd));
        }
    }
}
