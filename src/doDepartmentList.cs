/*
 * Reads department rows into dorDepartmentBase records in four ways: a paged Get, a Find driven by
 * the query's system filters, GetIndexes that returns only IDs, and a Select with a
 * caller-supplied filter. Get, GetIndexes and Select hand SQL building to TableSelectBuilder
 * through an rrSelectQuery. Find writes its own statement text, turning filters on Name, Code and
 * HQID into LIKE conditions with AdjustField and AdjustValue. Every full row is mapped by
 * doDepartment.Read into a new record.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
    public static class doDepartmentList
    {
        /// <summary>
        /// Columns carry the alias A, which Find assigns in its FROM clause and which the A.Name,
        /// A.Code and A.HQID filter fields also use.
        /// </summary>
        public const string LIST_SELECT = "A.HQID, A.ID, A.Name, A.Code ";
        /// <summary>
        /// A single space, so the join slot adds nothing to the statement.
        /// </summary>
        private const string LIST_JOIN = " ";
        private const string TABLE_NAME = "Department";

        /// <summary>
        /// Returns null when BuildPaging declines the request. Otherwise it returns the rows with
        /// the page value and page size from BuildPaging.
        /// </summary>
        public static dolRecord<dorDepartmentBase> Get(SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
        {
            dorDepartmentBase dor;
            int pageNumber, pageSize;

            rrSelectQuery select = new rrSelectQuery(LIST_SELECT, LIST_JOIN, TABLE_NAME);
            // The builder's flag is true for an ID of zero or less.
            var builder = new TableSelectBuilder(scope, query, ID <= 0);

            // BuildPaging fills pageNumber and pageSize through its out parameters. A false result
            // returns null rather than an empty record, so callers must test for null.
            if (!builder.BuildPaging(select, ID, param, out pageNumber, out pageSize))
                return null;

            List<dorDepartmentBase> l = new List<dorDepartmentBase>();

            // The reader is disposed when the loop ends. Each row gets its own new record object.
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(builder.Command), TABLE_NAME))
                while (reader.Read())
                {
                    dor = new dorDepartmentBase();
                    doDepartment.Read(reader, dor);
                    l.Add(dor);
                }

            // The page count replaces the page number only when BuildPaging set it above zero.
            // Otherwise the record carries zero.
            if (pageNumber > 0)
                pageNumber = builder.CountPages(select, l.Count);

            // Rows are copied to an array for the record.
            return new dolRecord<dorDepartmentBase>(l.ToArray(), pageNumber, pageSize);
        }

        /// <summary>
        /// A null query throws ArgumentNullException. A null SystFilters gives a statement with no
        /// WHERE clause.
        /// </summary>
        public static dolRecord<dorDepartmentBase> Find(SqlDatabaseScope scope, rrTableQuery query)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            List<dorDepartmentBase> l = new List<dorDepartmentBase>();

            dorDepartmentBase dor;
            SqlCommand comm = scope.Database.GetSqlStringCommand();
            StringBuilder sbWhere = new StringBuilder();
            string paramName, paramValue;
            string filterSql;
            if (query.SystFilters != null)
                foreach (rrFilterConditionSql sf in query.SystFilters)
                {
                    // The parameter name comes from the field name and the parameters added so
                    // far, so two filters on the same field get two names.
                    paramName = "@" + sf.Field + comm.Parameters.Count;
                    paramValue = AdjustValue(sf);
                    filterSql = null;

                    // Fields other than Name, Code and HQID leave filterSql null, so that filter
                    // is dropped and gets no parameter. For example, a first filter Name Contains
                    // "ab" gives "WHERE (A.Name LIKE @Name0)" with value "%ab%". HQID is matched
                    // with LIKE as well.
                    switch (sf.Field)
                    {
                        case "Name":
                            filterSql = AdjustField(sf, paramName, "A.Name");
                            break;
                        case "Code":
                            filterSql = AdjustField(sf, paramName, "A.Code");
                            break;
                        case "HQID":
                            filterSql = AdjustField(sf, paramName, "A.HQID");
                            break;
                    }
                    if (!string.IsNullOrEmpty(filterSql))
                    {
                        // The first kept condition opens the WHERE, and later ones join with AND,
                        // each in parentheses. The parameter is added only for kept conditions, so
                        // the count used in the next name grows only then.
                        if (sbWhere.Length > 0)
                            sbWhere.AppendFormat(" AND ({0})", filterSql);
                        else
                            sbWhere.AppendFormat("WHERE ({0})", filterSql);

                        scope.Database.AddParameter(comm, paramName, paramValue);
                    }
                }
            StringBuilder sb = new StringBuilder();

            // A positive MaxRecords wraps the query, for example 50 gives "SET ROWCOUNT 50 ;
            // SELECT ... ; SET ROWCOUNT 0". The trailing reset clears the limit for later
            // statements on the connection.
            if (query.MaxRecords > 0)
                sb.AppendFormat("SET ROWCOUNT {0} ; ", query.MaxRecords);

            sb.AppendFormat("SELECT {0} ", LIST_SELECT);
            // The table comes from query.Name, wrapped by SQLQuery.WrapTableName, not from
            // TABLE_NAME.
            sb.AppendFormat("FROM {0} AS A ", SQLQuery.WrapTableName(query.Name));
            sb.AppendFormat("{0} {1} ", LIST_JOIN, sbWhere.ToString());
            // A null SortOrder sorts by query.Key as given. Otherwise the order is built by
            // SQLQuery.BuildOrder.
            sb.AppendFormat("ORDER BY {0} ", query.SortOrder == null ? query.Key : SQLQuery.BuildOrder(query.SortOrder));
            if (query.MaxRecords > 0)
                sb.Append("; SET ROWCOUNT 0");

            comm.CommandText = sb.ToString();

            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(comm), TABLE_NAME))
                while (reader.Read())
                {
                    dor = new dorDepartmentBase();
                    doDepartment.Read(reader, dor);
                    l.Add(dor);
                }
            // The record holds only the rows, with no page number or size.
            return new dolRecord<dorDepartmentBase>(l.ToArray());
        }

        /// <summary>
        /// Turns the value into a LIKE pattern. For "ab", Contains gives "%ab%" and EndsWith
        /// gives "%ab". Any other operator gets a prefix match, "ab%".
        /// </summary>
        private static string AdjustValue(rrFilterConditionSql field)
        {
            string paramValue;
            switch (field.Operator)
            {
                case rrFilterComparisionOperator.Contains:
                    paramValue = string.Format("%{0}%", field.Value);
                    break;
                case rrFilterComparisionOperator.EndsWith:
                    paramValue = string.Format("%{0}", field.Value);
                    break;
                default:
                    paramValue = string.Format("{0}%", field.Value);
                    break;
            }
            return paramValue;
        }
        private static string AdjustField(rrFilterConditionSql field, string param, params string[] fields)
        {
            StringBuilder sb;
            bool hasFields = !(fields == null || fields.Length < 1);
            string flds;

            if (hasFields)
            {
                sb = new StringBuilder();
                for (int i = 0; i < fields.Length; i++)
                {
                    if (i > 0) sb.Append(" OR ");
                    sb.AppendFormat("{0} LIKE {1}", fields[i], param);
                }
                flds = sb.ToString();
            }
            else
                flds = null;
            return flds;
        }

        /// <summary>
        /// Selects only A.ID, with the caller's filter and parameters applied by the builder, and
        /// returns the IDs in reader order.
        /// </summary>
        public static List<int> GetIndexes(SqlDatabaseScope scope, rrTableQuery query, string filter, params SqlParamValue[] parameters)
        {
            rrSelectQuery select = new rrSelectQuery("A.ID");
            select.Filter = filter;
            select.Parameters = parameters;

            TableSelectBuilder builder = new TableSelectBuilder(scope, query, true);
            builder.BuildSelect(select);

            List<int> IDs = new List<int>();

            // A plain SqlDataReader is enough here, since only the int in column 0 is read.
            using (SqlDataReader reader = scope.ExecuteReader(builder.Command))
            {
                while (reader.Read())
                    IDs.Add(reader.GetInt32(0));
            }
            return IDs;
        }

        /// <summary>
        /// Builds the same column list as Get, but with no paging, a caller filter and an
        /// ISqlDatabaseScope. The SmartDataReader here is created without the table name.
        /// </summary>
        public static List<dorDepartmentBase> Select(ISqlDatabaseScope scope, rrTableQuery query, string filter, params SqlParamValue[] parameters)
        {
            rrSelectQuery select = new rrSelectQuery(LIST_SELECT, LIST_JOIN, TABLE_NAME);
            select.Filter = filter;
            select.Parameters = parameters;

            TableSelectBuilder builder = new TableSelectBuilder(scope, query, true);
            builder.BuildSelect(select);

            List<dorDepartmentBase> l = new List<dorDepartmentBase>();

            dorDepartmentBase dor;
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(builder.Command)))
                while (reader.Read())
                {
                    dor = new dorDepartmentBase();
                    doDepartment.Read(reader, dor);
                    l.Add(dor);
                }

            return l;
        }
    }
}
