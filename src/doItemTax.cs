/*
 * Reads rows of the ItemTax table into record objects. Select and GetList hand a table query and
 * an ID to TableSelectBuilder, run the built command and turn each row into a record, then wrap
 * all of them in a dolRecord. Get instead runs a fixed parameterized SQL statement for one ID. It
 * builds that command on its first call, keeps it on the instance, and later calls only change the
 * parameter value. Select fills HQID and TimeStamp as well, while GetList and Get fill only ID,
 * Code and Description.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
    /// <summary />
    public class doItemTax : doBase
    {
        /// <summary />
        public const string TABLE_NAME = "ItemTax";
        /// <summary />
        public const int TABLE_ID = 951001025;

        /// <summary>
        /// Column list used by Select; GetList and Get repeat the same columns in their own
        /// strings.
        /// </summary>
        const string SELECT = "A.ID, A.Code, A.Description, A.HQID, A.DBTimeStamp";
        /// <summary />
        public static dolRecord<dorItemTaxBase> Select(SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
        {
            // A null query is replaced by a default one on this table built with "ID" and "Code",
            // so callers may pass null.
            if (query == null) query = new rrTableQuery(TABLE_NAME, "ID", "Code");
            rrSelectQuery sel = new rrSelectQuery(SELECT);
            TableSelectBuilder builder = new TableSelectBuilder(scope, query, ID);
            // An ID of zero or less lets the query decide which rows come back, as with ID 0; a
            // positive ID such as 7 builds a single-row select for that ID.
            if (ID <= 0) builder.BuildSelect(sel);
            else builder.BuildSingle(sel, ID);
            List<dorItemTaxBase> dors = new List<dorItemTaxBase>();
            // The reader is disposed when the using block ends, before the collected records are
            // wrapped.
            using (SmartDataReader reader = new SmartDataReader(scope.Database.ExecuteReader(builder.Command), TABLE_NAME))
            {
                while (reader.Read())
                {
                    // Each row fills ID, Code, Description, HQID and the row timestamp from
                    // DBTimeStamp.
                    dorItemTaxBase dor = new dorItemTaxBase();
                    dor.ID = reader.GetInt32("ID");
                    dor.Code = reader.GetString("Code");
                    dor.Description = reader.GetString("Description");
                    dor.HQID = reader.GetInt32("HQID");
                    dor.TimeStamp = reader.GetTimeStamp("DBTimeStamp");
                    dors.Add(dor);
                }
            }
            // When no row matches, the wrapped array is empty rather than null.
            dolRecord<dorItemTaxBase> dol = new dolRecord<dorItemTaxBase>(dors.ToArray());
            return dol;
        }

        /// <summary>
        /// Builds the same query as Select, but its dorItemTax records keep HQID and TimeStamp at
        /// their defaults even though those columns are selected.
        /// </summary>
        public dolRecord<dorItemTax> GetList(SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
        {
            if (query == null) query = new rrTableQuery(TABLE_NAME, "ID", "Code");
            List<dorItemTax> dors = new List<dorItemTax>();
            rrSelectQuery sel = new rrSelectQuery("A.ID, A.Code, A.Description, A.HQID, A.DBTimeStamp");
            TableSelectBuilder builder = new TableSelectBuilder(scope, query, ID);
            if (ID <= 0) builder.BuildSelect(sel);
            else builder.BuildSingle(sel, ID);
            using (SmartDataReader reader = new SmartDataReader(scope.Database.ExecuteReader(builder.Command), TABLE_NAME))
            {
                while (reader.Read())
                {
                    dorItemTax dor = new dorItemTax();
                    dor.ID = reader.GetInt32("ID");
                    dor.Code = reader.GetString("Code");
                    dor.Description = reader.GetString("Description");
                    dors.Add(dor);
                }
            }
            dolRecord<dorItemTax> dol = new dolRecord<dorItemTax>(dors.ToArray());
            return dol;
        }

        #region get
        /// <summary />
        public dorItemTax Get(SqlDatabaseScope scope, int ID)
        {
            // The command is created once per doItemTax instance and reused by every later call on
            // that instance.
            if (this.get_cmd == null)
            {
                this.get_cmd = scope.Database.GetSqlStringCommand(
                    "SELECT A.ID, A.Code, A.Description, A.HQID, A.DBTimeStamp " +
                     "FROM ItemTax AS A " +
                     "WHERE (A.ID = @ID)");
                this.get_cmd.Parameters.AddRange(new SqlParameter[] {
                    new SqlParameter("@ID", SqlDbType.Int),
                });
            }

            // The ID is written into the cached command on each call, so a value from an earlier
            // call is never used.
            scope.Database.SetParamValue(this.get_cmd, "@ID", ID);

            dorItemTax dor = null;
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(this.get_cmd), TABLE_NAME))
            {
                // Only the first row is read, and null is returned when no row has that ID.
                if (reader.Read())
                {
                    dor = new dorItemTax();
                    dor.ID = reader.GetInt32("ID");
                    dor.Code = reader.GetString("Code");
                    dor.Description = reader.GetString("Description");
                }
            }
            return dor;
        }
        private SqlCommand get_cmd = null;
        #endregion
    }
}
