/*
 * Gives the report classes two helpers. The first copies the distinct values of chosen DataView
 * columns into a freshly created database table. The second merges customer-group members with
 * single customers into one id list. All public CreateTempTable overloads end in the private
 * five-argument form, which drops any table of that name, creates it with Long or Text(255)
 * columns chosen from the view's column types, and inserts each distinct row through positional @p
 * parameters. GetGroupMembersTable queries UCGrouDeta over the connection of the DataLib given to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.AccessDAL
{
    /// <summary>
    /// Helpers shared by the reports: filter lists written to temp tables, and the members of the
    /// chosen customer groups.
    /// </summary>
    public class CommonLib
    {
        /// <summary>
        /// Supplies the connection for GetGroupMembersTable; CreateTempTable uses the connection
        /// its caller passes instead.
        /// </summary>
        private DataLib dataLib = null;

        public CommonLib(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        /// <summary>
        /// Writes the distinct values of one column of the view to a new table with the single
        /// column IDFld, dropping the table first if it is there. Returns the table name.
        /// </summary>
        public string CreateTempTable(IDbConnection conn, string tableName, DataView view, string column)
        {
            return CreateTempTable(conn, tableName, view, new string[] { column }, new string[] { "IDFld" });
        }

        /// <summary>
        /// As above, for several columns, each kept under its own name.
        /// </summary>
        public string CreateTempTable(IDbConnection conn, string tableName, DataView view, string[] columns)
        {
            return CreateTempTable(conn, tableName, view, columns, columns);
        }

        public string CreateTempTable(IDbConnection conn, string tableName, DataTable table, string column)
        {
            // Goes through the table's DefaultView, so any RowFilter or Sort set on that view
            // applies to what is written.
            return CreateTempTable(conn, tableName, table.DefaultView, column);
        }

        /// <summary>
        /// Returns one column MembId with the members of the groups in groupView's GrouID column
        /// and the customers in customerView's LookUpID column, each once.
        /// </summary>
        public DataTable GetGroupMembersTable(DataView groupView, DataView customerView)
        {
            // The HashSet remembers the ids already written, so an id that comes from two groups,
            // or from a group and the customer list, appears once; rows keep first-seen order,
            // group members before customers.
            DataTable members = new DataTable("GroupMembers");
            members.Columns.Add("MembId", typeof(long));
            HashSet<long> added = new HashSet<long>();
            // A null or empty group view skips the query entirely, leaving only the customers.
            if (groupView != null && groupView.Count > 0)
            {
                // Each group id gets its own parameter, so three groups give the text IN
                // (@p0,@p1,@p2).
                using (IDbCommand command = dataLib.GetConnection().CreateCommand())
                {
                    StringBuilder list = new StringBuilder();
                    for (int i = 0; i < groupView.Count; i++)
                    {
                        list.Append(i == 0 ? "@p" : ",@p").Append(i);
                        AddParameter(command, i, groupView[i]["GrouID"]);
                    }
                    command.CommandText = "SELECT MembID FROM UCGrouDeta WHERE GrouID IN (" + list + ")";
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            AddMember(members, added, reader.GetValue(0));
                        }
                    }
                }
            }
            if (customerView != null)
            {
                for (int i = 0; i < customerView.Count; i++)
                {
                    AddMember(members, added, customerView[i]["LookUpID"]);
                }
            }
            return members;
        }

        private static void AddMember(DataTable members, HashSet<long> added, object value)
        {
            // Values become long whatever numeric type the reader or the view holds, so an int 11
            // from a view and a long 11 from the reader count as the same member.
            long memberId = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (added.Add(memberId))
            {
                members.Rows.Add(memberId);
            }
        }

        private string CreateTempTable(IDbConnection conn, string tableName, DataView view, string[] columns, string[] names)
        {
            // Builds the CREATE statement and the placeholder list in one pass: columns
            // Application (string) and LookUpID (int) give CREATE TABLE t ([Application]
            // Text(255), [LookUpID] Long) and @p0,@p1.
            StringBuilder create = new StringBuilder("CREATE TABLE " + tableName + " (");
            StringBuilder values = new StringBuilder();
            for (int i = 0; i < columns.Length; i++)
            {
                create.Append(i == 0 ? "[" : ", [").Append(names[i]).Append("] ");
                // The type comes from the source column named in columns, while the new column
                // takes the matching entry of names, so both arrays must have the same length.
                create.Append(IsWholeNumber(view.Table.Columns[columns[i]].DataType) ? "Long" : "Text(255)");
                values.Append(i == 0 ? "@p" : ",@p").Append(i);
            }
            create.Append(")");
            try
            {
                // DROP runs first so that a table left by an earlier call is replaced; any failure
                // here is taken to mean the table was absent.
                Execute(conn, "DROP TABLE " + tableName, null);
            }
            catch
            {
                // The table was not there.
            }
            Execute(conn, create.ToString(), null);
            // ToTable(true, columns) keeps only the chosen columns and removes duplicate rows, so
            // each distinct combination is inserted once.
            foreach (DataRow row in view.ToTable(true, columns).Rows)
            {
                // The item array lines up with @p0 to @pN because ToTable keeps the columns in the
                // order given.
                Execute(conn, "INSERT INTO " + tableName + " VALUES (" + values + ")", row.ItemArray);
            }
            return tableName;
        }

        private static bool IsWholeNumber(Type type)
        {
            // Only integer types map to Long; every other type, including decimal, double and
            // DateTime, becomes Text(255).
            return type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(byte)
                || type == typeof(ulong) || type == typeof(uint) || type == typeof(ushort) || type == typeof(sbyte);
        }

        private static void Execute(IDbConnection conn, string commandText, object[] values)
        {
            using (IDbCommand command = conn.CreateCommand())
            {
                command.CommandText = commandText;
                // A null values array means the statement has no parameters.
                for (int i = 0; values != null && i < values.Length; i++)
                {
                    AddParameter(command, i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        private static void AddParameter(IDbCommand command, int index, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            // Names follow the @p0, @p1 pattern that both the IN list and the VALUES list are
            // built from.
            parameter.ParameterName = "@p" + index.ToString(CultureInfo.InvariantCulture);
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
