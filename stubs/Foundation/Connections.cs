// Stand-in for the framework's connections to the company database (Fensanix.Foundation.Data.Sbo):
// the SBO connection string is read here and the connection goes to MariaDB through MySqlConnector.
// SBO_DB_SERVER, when set, replaces the connection string's Server.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Transactions;
using Fensanix.Foundation.Data.DbClient;
using Fensanix.Foundation.Diagnostics;
using MySqlConnector;

namespace Fensanix.Foundation.Data.Sbo
{
    public enum SboServerType
    {
        dst_MSSQL,
        dst_HANADB
    }

    /// <summary>
    /// Which database a connection of the connection manager opens.
    /// </summary>
    public enum PmxDbConnectionType
    {
        /// <summary>
        /// The Logex tables; here they live in the company database.
        /// </summary>
        dctLogex
    }

    /// <summary>
    /// The parsed SBO connection string ("Key=Value;...").
    /// </summary>
    public class ConnectionStringObject
    {
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ConnectionStringObject(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int pos = part.IndexOf('=');
                if (pos > 0) m_values[part.Substring(0, pos).Trim()] = part.Substring(pos + 1).Trim();
            }
        }

        public string this[string key]
        {
            get { string value; return m_values.TryGetValue(key, out value) ? value : null; }
        }

        public SboServerType ServerType
        {
            get { return this["ServerType"] == "HANADB" ? SboServerType.dst_HANADB : SboServerType.dst_MSSQL; }
        }

        public CompanyDBSchema CompanyDBSchema
        {
            get { return new CompanyDBSchema(this["CompanyDB"]); }
        }
    }

    /// <summary>
    /// The schema that holds the company database's tables (on HANA).
    /// </summary>
    public class CompanyDBSchema
    {
        public CompanyDBSchema(string schemaName) { SchemaName = schemaName; }

        public string SchemaName { get; }
    }

    /// <summary>
    /// A connection to one database named by the SBO connection string.
    /// </summary>
    public class PmxDbConnection : IDisposable
    {
        private readonly string m_sboConnectionString;
        private readonly string m_databaseKey;
        private readonly MySqlConnection m_connection;
        private Transaction m_openedIn;

        protected PmxDbConnection(string connectionString, string databaseKey)
        {
            m_sboConnectionString = connectionString;
            m_databaseKey = databaseKey;
            ConnectionStringObject = new ConnectionStringObject(connectionString);
            var builder = new MySqlConnectionStringBuilder
            {
                Server = Environment.GetEnvironmentVariable("SBO_DB_SERVER") ?? ConnectionStringObject["Server"],
                Database = ConnectionStringObject[databaseKey],
                UserID = ConnectionStringObject["DbUserName"],
                Password = ConnectionStringObject["DbPassword"],
                AllowUserVariables = true
            };
            m_connection = new MySqlConnection(builder.ConnectionString);
            DbCultureInfo = CultureInfo.GetCultureInfo(ConnectionStringObject["DBCultureInfo"] ?? "en-US");
        }

        public ConnectionStringObject ConnectionStringObject { get; }

        public CultureInfo DbCultureInfo { get; }

        public DbTool DbTool
        {
            get { return new DbTool(this); }
        }

        public static TransactionScope GetNewTransactionScope()
        {
            return new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted });
        }

        /// <summary>
        /// Opens the connection; inside a transaction scope it takes part in that transaction.
        /// </summary>
        public void Open()
        {
            m_connection.Open();
            m_openedIn = Transaction.Current;
        }

        public DbCommand CreateCommand(string sql)
        {
            return Command(sql);
        }

        /// <summary>
        /// Runs the method in a transaction on this connection and commits it; a deadlock or another
        /// transient failure rolls back and runs it again, up to three times.
        /// </summary>
        public T InvokeMethodInTransactionWithRetries<T>(Func<PmxDbConnection, object[], T> method, params object[] args)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (TransactionScope scope = GetNewTransactionScope())
                    {
                        if (Transaction.Current != m_openedIn) m_connection.EnlistTransaction(Transaction.Current);
                        T result = method(this, args);
                        scope.Complete();
                        return result;
                    }
                }
                catch (MySqlException ex) when (ex.IsTransient && attempt < 3)
                {
                }
            }
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }

        /// <summary>
        /// A second connection to the same database that takes part in no transaction, as the DI API's
        /// metadata calls and table changes need.
        /// </summary>
        internal PmxDbConnection OpenNotInTransaction()
        {
            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                var connection = new PmxDbConnection(m_sboConnectionString, m_databaseKey);
                connection.Open();
                return connection;
            }
        }

        /// <summary>
        /// A command whose text names the arguments @p0, @p1, ...
        /// </summary>
        internal MySqlCommand Command(string sql, params object[] args)
        {
            MySqlCommand command = m_connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++) command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return command;
        }

        internal int Execute(string sql, params object[] args)
        {
            using (MySqlCommand command = Command(sql, args)) return command.ExecuteNonQuery();
        }

        internal object Scalar(string sql, params object[] args)
        {
            using (MySqlCommand command = Command(sql, args)) return command.ExecuteScalar();
        }
    }

    /// <summary>
    /// The connection of the SBO company, built from the combined connection string.
    /// </summary>
    public class SboConnection : PmxDbConnection
    {
        public SboConnection(string connectionString)
            : base(connectionString, "CompanyDB")
        { }
    }

    /// <summary>
    /// A plain SQL connection to the company database or, with useCompanyDb false, the extra database.
    /// </summary>
    public class PmxDbConnectionSql : PmxDbConnection
    {
        public PmxDbConnectionSql(string connectionString, bool useCompanyDb)
            : base(connectionString, useCompanyDb ? "CompanyDB" : "ExtraDb")
        { }
    }

    /// <summary>
    /// Opens connections with the connection string the add-on was started with.
    /// </summary>
    public class PmxDbConnectionMgr
    {
        public static PmxDbConnectionMgr GI { get; } = new PmxDbConnectionMgr();

        public string ConnectionString { get; set; }

        public SboConnection GetOpenSboConnection()
        {
            var connection = new SboConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        public PmxDbConnection GetOpenDbConnection(PmxDbConnectionType type = PmxDbConnectionType.dctLogex)
        {
            var connection = new PmxDbConnectionSql(ConnectionString, true);
            connection.Open();
            return connection;
        }
    }

    /// <summary>
    /// A forward-only result of a query.
    /// </summary>
    public interface ISboRecordset : IDisposable
    {
        bool EoF { get; }

        void MoveNext();

        T GetTypedValue<T>(string columnName);
    }
}

namespace Fensanix.Foundation.Data.Sbo.Utilities
{
    public static class SboRecordsetHelper
    {
        public static ISboRecordset RunQuery(ILog log, string query, PmxDbConnection conn)
        {
            log.Debug(query);
            return new Recordset(conn.CreateCommand(query).ExecuteReader());
        }

        public static void RunQueryNoReturn(ILog log, string query, PmxDbConnection conn)
        {
            log.Debug(query);
            using (DbCommand command = conn.CreateCommand(query)) command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs a script whose batches are separated by lines holding only GO.
        /// </summary>
        public static void RunSqlScript(ILog log, string script, PmxDbConnection conn)
        {
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(batch)) RunQueryNoReturn(log, batch, conn);
            }
        }

        private class Recordset : ISboRecordset
        {
            private readonly DbDataReader m_reader;

            public Recordset(DbDataReader reader)
            {
                m_reader = reader;
                EoF = !reader.Read();
            }

            public bool EoF { get; private set; }

            public void MoveNext()
            {
                EoF = !m_reader.Read();
            }

            public T GetTypedValue<T>(string columnName)
            {
                object value = m_reader[columnName];
                return value is DBNull ? default(T) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }

            public void Dispose()
            {
                m_reader.Dispose();
            }
        }
    }
}
