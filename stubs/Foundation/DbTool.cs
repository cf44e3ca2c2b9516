// Stand-in for the framework's SQL helpers (Fensanix.Foundation.Data.DbClient and .SqlClient): the
// query builder, value formatting and table creation, for MariaDB: identifiers in backticks, string
// values quoted with ' doubled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.SqlClient;
using Fensanix.Foundation.Data.SqlClient.QueryBuilder;

namespace Fensanix.Foundation.Data.DbClient
{
    /// <summary>
    /// The database tool of one connection.
    /// </summary>
    public class DbTool
    {
        /// <summary>
        /// The extra parts that may come with a table definition.
        /// </summary>
        [Flags]
        public enum TableParts
        {
            VIEWS = 1,
            SPS = 2,
            PROCS = 4
        }

        private readonly PmxDbConnection m_connection;

        public DbTool(PmxDbConnection connection)
        {
            m_connection = connection;
        }

        public CultureInfo CultureInfo
        {
            get { return m_connection.DbCultureInfo; }
        }

        public PmxQueryBuilder GetQueryBuilder()
        {
            return new PmxQueryBuilder();
        }

        /// <summary>
        /// Creates the table that the definition class describes (its TableDefXml, with the columns of its
        /// InheritedType first), or adds the columns that an existing table lacks. The table definitions
        /// here carry no views or procedures, so the parts add nothing.
        /// </summary>
        public void CreateUpdateTableNotInTransaction(Type tableDefinition, TableParts parts)
        {
            XElement xml = XElement.Parse((string)tableDefinition.GetField("TableDefXml").GetValue(null));
            var columns = new List<KeyValuePair<string, string>>();
            var inheritedType = (Type)tableDefinition.GetField("InheritedType")?.GetValue(null);
            if (inheritedType != null)
            {
                columns.AddRange((IEnumerable<KeyValuePair<string, string>>)inheritedType.GetField("ColumnDefinitions").GetValue(null));
            }
            foreach (XElement columnDef in xml.Elements("columnDef"))
            {
                string type = (string)columnDef.Attribute("type");
                columns.Add(new KeyValuePair<string, string>((string)columnDef.Attribute("name"),
                    type == "NVARCHAR" ? "VARCHAR(" + (string)columnDef.Attribute("length") + ")" : type));
            }
            using (PmxDbConnection connection = m_connection.OpenNotInTransaction())
            {
                connection.DbTool.CreateOrAlterTable((string)xml.Attribute("name"), columns);
            }
        }

        /// <summary>
        /// Creates the table with the columns (name, SQL definition), or adds the missing ones.
        /// </summary>
        internal void CreateOrAlterTable(string table, IEnumerable<KeyValuePair<string, string>> columns)
        {
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var reader = m_connection.Command(
                "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0", table).ExecuteReader())
            {
                while (reader.Read()) existing.Add(reader.GetString(0));
            }
            if (existing.Count == 0)
            {
                m_connection.Execute("CREATE TABLE " + SqlCommandHelper.EscapeName(table) + " ("
                    + string.Join(", ", columns.Select(c => SqlCommandHelper.EscapeName(c.Key) + " " + c.Value)) + ")");
                return;
            }
            foreach (var column in columns.Where(c => !existing.Contains(c.Key)))
            {
                m_connection.Execute("ALTER TABLE " + SqlCommandHelper.EscapeName(table) + " ADD COLUMN "
                    + SqlCommandHelper.EscapeName(column.Key) + " " + column.Value);
            }
        }
    }
}

namespace Fensanix.Foundation.Data.SqlClient
{
    public static class SqlCommandHelper
    {
        public static string EscapeTableColumnName(string table, string column)
        {
            return EscapeName(table) + "." + EscapeName(column);
        }

        /// <summary>
        /// The value as a SQL literal: strings and dates quoted, numbers in the culture's format, null as NULL.
        /// </summary>
        public static string FormatColumnValue(object value, CultureInfo culture)
        {
            if (value == null) return "NULL";
            if (value is DateTime) return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            if (value is string || value is char) return "'" + value + "'";
            return Convert.ToString(value, culture);
        }

        /// <summary>
        /// As <see cref="FormatColumnValue"/>, with the quotes inside a string doubled.
        /// </summary>
        public static string FormatAndEscapeColumnValue(object value, CultureInfo culture)
        {
            return FormatColumnValue(value is string ? ((string)value).Replace("'", "''") : value, culture);
        }

        internal static string EscapeName(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }
    }
}

namespace Fensanix.Foundation.Data.SqlClient.QueryBuilder
{
    /// <summary>
    /// Builds SQL text from keywords, escaped names and values.
    /// </summary>
    public class PmxQueryBuilder
    {
        private readonly StringBuilder m_sql = new StringBuilder();

        public PmxQueryBuilder Select { get { return Append("SELECT "); } }
        public PmxQueryBuilder Comma { get { return Append(", "); } }
        public PmxQueryBuilder From { get { return Append(" FROM "); } }
        public PmxQueryBuilder Join { get { return Append(" INNER JOIN "); } }
        public PmxQueryBuilder LeftJoin { get { return Append(" LEFT JOIN "); } }
        public PmxQueryBuilder On { get { return Append(" ON "); } }
        public PmxQueryBuilder Eq { get { return Append(" = "); } }
        public PmxQueryBuilder And { get { return Append(" AND "); } }
        public PmxQueryBuilder Where { get { return Append(" WHERE "); } }
        public PmxQueryBuilder In { get { return Append(" IN "); } }
        public PmxQueryBuilder CRLF { get { return Append("\r\n"); } }
        public PmxQueryBuilder InsertInto { get { return Append("INSERT INTO "); } }
        public PmxQueryBuilder DeleteFrom { get { return Append("DELETE FROM "); } }

        /// <summary>
        /// MSSQL's WITH (NOLOCK); MariaDB reads without it, so nothing is added.
        /// </summary>
        public PmxQueryBuilder WithNoLock { get { return this; } }

        public PmxQueryBuilder EscTableColumnName(string table, string column)
        {
            return Append(SqlCommandHelper.EscapeTableColumnName(table, column));
        }

        public PmxQueryBuilder EscTableName(string table)
        {
            return Append(SqlCommandHelper.EscapeName(table));
        }

        public PmxQueryBuilder EscColumnName(string column)
        {
            return Append(SqlCommandHelper.EscapeName(column));
        }

        public PmxQueryBuilder Append(string text)
        {
            m_sql.Append(text);
            return this;
        }

        public PmxQueryBuilder AppendFormat(string format, params object[] args)
        {
            m_sql.AppendFormat(CultureInfo.InvariantCulture, format, args);
            return this;
        }

        /// <summary>
        /// A quoted string literal; null gives ''.
        /// </summary>
        public PmxQueryBuilder String_(string value)
        {
            return Append(SqlCommandHelper.FormatAndEscapeColumnValue(value ?? "", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The values as a comma-separated list of literals, for IN ( ... ).
        /// </summary>
        public string AsOwnType<T>(IEnumerable<T> values)
        {
            return string.Join(", ", values.Select(v => SqlCommandHelper.FormatAndEscapeColumnValue(v, CultureInfo.InvariantCulture)));
        }

        public static explicit operator string(PmxQueryBuilder builder)
        {
            return builder.ToString();
        }

        public override string ToString()
        {
            return m_sql.ToString();
        }
    }
}
