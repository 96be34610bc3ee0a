/*
 * Reads Category rows into dorCategoryBase records in four ways. Get pages by ID through
 * TableSelectBuilder. Find builds its own WHERE clause from the query's system filters as LIKE
 * parameters. GetIndexes returns only IDs. Select applies a caller-supplied filter string and
 * parameters. Every loop that reads full rows fills each record through doCategory.Set. Find's two
 * helpers turn a filter operator into a LIKE pattern and a field list into OR-joined LIKE tests.
 */
using MELDADEX.APP.DB;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace MELDADEX.AR.DB
{
    public static class doCategoryList
    {
        /// <summary>
        /// Every column carries the A. prefix, so each query must alias the table as A.
        /// </summary>
        public const string LIST_SELECT = "A.HQID, A.ID, A.DepartmentID, A.Name, A.Code ";
        private const string LIST_JOIN = " ";
        private const string TABLE_NAME = "Category";

        public static dolRecord<dorCategoryBase> Get(SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
        {
            dorCategoryBase d;
            int pageNumber, pageSize;

            rrSelectQuery select = new rrSelectQuery(LIST_SELECT, LIST_JOIN, TABLE_NAME);
            // The last argument is true only when no positive ID is given: ID 0 gives true, ID 5
            // gives false.
            TableSelectBuilder builder = new TableSelectBuilder(scope, query, (ID <= 0));
            // If paging cannot be built, the caller gets null rather than an empty record set.
            if (builder.BuildPaging(select, ID, param, out pageNumber, out pageSize) == false)
                return null;

            List<dorCategoryBase> list = new List<dorCategoryBase>();
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(builder.Command), TABLE_NAME))
            {
                while (reader.Read())
                {
                    d = new dorCategoryBase();
                    doCategory.Set(reader, d);
                    list.Add(d);
                }
            }

            // The page count replaces the page number only when paging reported one. A zero is
            // returned unchanged.
            if (pageNumber > 0)
                pageNumber = builder.CountPages(select, list.Count);
            // Unlike Find's result, this one carries the page number and page size along with the
            // rows.
            return new dolRecord<dorCategoryBase>(list.ToArray(), pageNumber, pageSize);
        }


        public static dolRecord<dorCategoryBase> Find(SqlDatabaseScope scope, rrTableQuery query)
        {
            // A null query is rejected before use, because its filters, name, key, sort order and
            // row limit are all read.
            if (query == null)
                throw new ArgumentNullException("query");

            List<dorCategoryBase> list = new List<dorCategoryBase>();
            dorCategoryBase d;
            SqlCommand cmd = scope.Database.GetSqlStringCommand();
            StringBuilder wQuery = new StringBuilder();

            if (query.SystFilters != null)
            {
                rrFilterConditionSql[] filters = query.SystFilters;
                for (int i = 0; i < filters.Length; i++)
                {
                    rrFilterConditionSql item = filters[i];
                    // Each filter's parameter is named after its field and position, e.g. Name
                    // first gives @Name0.
                    string param = "@" + item.Field + i;
                    // The pattern is built even for fields the switch ignores; it is used only
                    // when a condition results.
                    string value = _PrepareFilterValue(item);
                    string filter = null;

                    // Only HQID, DepartmentID, Name and Code yield a condition. Any other field is
                    // skipped and gets no parameter. The index i still counts skipped filters, so
                    // a Code filter in second place is named @Code1.
                    switch (item.Field)
                    {
                        case "HQID": filter = _MakeFilterCondition(item, param, "A.HQID"); break;
                        case "DepartmentID": filter = _MakeFilterCondition(item, param, "A.DepartmentID"); break;
                        case "Name": filter = _MakeFilterCondition(item, param, "A.Name"); break;
                        case "Code": filter = _MakeFilterCondition(item, param, "A.Code"); break;
                        default: break;
                    }

                    // The first condition opens the WHERE clause and later ones join with AND. For
                    // example, Name then Code gives "WHERE (A.Name LIKE @Name0) AND (A.Code LIKE
                    // @Code1)".
                    if (string.IsNullOrEmpty(filter) == false)
                    {
                        if (wQuery.Length > 0)
                            wQuery.AppendFormat(" AND ({0})", filter);
                        else
                            wQuery.AppendFormat("WHERE ({0})", filter);

                        scope.Database.AddParameter(cmd, param, value);
                    }
                }
            }

            StringBuilder qry = new StringBuilder();
            // SET ROWCOUNT is a session setting in SQL Server, so the limit is reset to 0 after
            // the SELECT. Otherwise it would cap later statements on the same connection.
            if (query.MaxRecords > 0)
                qry.AppendFormat("SET ROWCOUNT {0} ; ", query.MaxRecords);

            qry.AppendFormat("SELECT {0} ", LIST_SELECT);
            // The table comes from query.Name, not TABLE_NAME, and is aliased A to match
            // LIST_SELECT.
            qry.AppendFormat("FROM {0} AS A ", SQLQuery.WrapTableName(query.Name));
            qry.AppendFormat("{0} {1} ", LIST_JOIN, wQuery.ToString());
            // Without a sort order, query.Key is used as the ORDER BY text unchanged.
            qry.AppendFormat("ORDER BY {0} ", (query.SortOrder == null) ? query.Key : SQLQuery.BuildOrder(query.SortOrder));

            if (query.MaxRecords > 0)
                qry.Append("; SET ROWCOUNT 0");

            cmd.CommandText = qry.ToString();
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(cmd), TABLE_NAME))
            {
                while (reader.Read())
                {
                    d = new dorCategoryBase();
                    doCategory.Set(reader, d);
                    list.Add(d);
                }
            }

            return new dolRecord<dorCategoryBase>(list.ToArray());
        }


        //*** Local Module Functions ***//

        private static string _PrepareFilterValue(rrFilterConditionSql item)
        {
            string value;
            // Contains gives "%ab%" for "ab" and EndsWith gives "%ab". Every other operator falls
            // to the default starts-with pattern "ab%".
            switch (item.Operator)
            {
                case rrFilterComparisionOperator.Contains: value = string.Format("%{0}%", item.Value); break;
                case rrFilterComparisionOperator.EndsWith: value = string.Format("%{0}", item.Value); break;
                default: value = string.Format("{0}%", item.Value); break;
            }
            return value;
        }

        private static string _MakeFilterCondition(rrFilterConditionSql item, string param, params string[] fields)
        {
            string strWhere = null;

            // With no fields the result is null, which Find treats as no condition. Several fields
            // share one parameter, e.g. "A.Name LIKE @p OR A.Code LIKE @p"; Find passes one field.
            if (fields != null && fields.Length > 0)
            {
                StringBuilder sQuery = new StringBuilder();
                for (int i = 0; i < fields.Length; i++)
                {
                    if (i > 0)
                        sQuery.Append(" OR ");

                    sQuery.AppendFormat("{0} LIKE {1}", fields[i], param);
                }
                strWhere = sQuery.ToString();
            }

            return strWhere;
        }


        //*** Custom Module Functions ***//

        public static List<int> GetIndexes(SqlDatabaseScope scope, rrTableQuery query, string filter, params SqlParamValue[] parameters)
        {
            // Only the ID column is selected, and it is read by ordinal 0 as an int.
            rrSelectQuery select = new rrSelectQuery("A.ID");
            select.Filter = filter;
            select.Parameters = parameters;

            TableSelectBuilder builder = new TableSelectBuilder(scope, query, true);
            builder.BuildSelect(select);

            List <int> list = new List<int>();
            using (SqlDataReader reader = scope.ExecuteReader(builder.Command))
            {
                while (reader.Read())
                    list.Add(reader.GetInt32(0));
            }
            return list;
        }


        /// <summary>
        /// Unlike the other reads, this one takes an ISqlDatabaseScope and opens its reader without
        /// a table name.
        /// </summary>
        public static List<dorCategoryBase> Select(ISqlDatabaseScope scope, rrTableQuery query, string filter, params SqlParamValue[] parameters)
        {
            dorCategoryBase d;
            rrSelectQuery select = new rrSelectQuery(LIST_SELECT, LIST_JOIN, TABLE_NAME);
            select.Filter = filter;
            select.Parameters = parameters;

            TableSelectBuilder builder = new TableSelectBuilder(scope, query, true);
            builder.BuildSelect(select);

            List<dorCategoryBase> list = new List<dorCategoryBase>();
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(builder.Command)))
            {
                while (reader.Read())
                {
                    d = new dorCategoryBase();
                    doCategory.Set(reader, d);
                    list.Add(d);
                }
            }
            return list;
        }
    }
}
