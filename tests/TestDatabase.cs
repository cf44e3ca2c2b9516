/*
 * Creates a database on the server, loads schema.sql into it, and lets tests run SQL and read rows
 * back as text. Each call opens and closes its own MySQL connection. Dispose drops the database
 * unless keep was set. Parallel tests are turned off for the assembly because the tests share one
 * server and the named database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dordavan.Tests
{
    /// <summary>
    /// A company database made from schema.sql for one test class and dropped afterwards; a named one
    /// (the programs' own) is made fresh and kept.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        private readonly bool m_keep;

        /// <summary>
        /// A random name of 12 hex digits keeps each instance's database apart, and it is dropped
        /// on dispose.
        /// </summary>
        public TestDatabase() : this("dordavan_" + Guid.NewGuid().ToString("N").Substring(0, 12), false) { }

        public TestDatabase(string name, bool keep)
        {
            Name = name;
            m_keep = keep;
            // Runs with no database selected because the database does not exist yet; dropping any
            // database of the same name first makes it start empty.
            Execute("DROP DATABASE IF EXISTS `" + name + "`; CREATE DATABASE `" + name + "`", null);
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        /// <summary>
        /// The database server: SBO_DB_SERVER, else this machine.
        /// </summary>
        public static string Server
        {
            get { return Environment.GetEnvironmentVariable("SBO_DB_SERVER") ?? "127.0.0.1"; }
        }

        public string Name { get; }

        public string ConnectionString
        {
            get { return "Server=127.0.0.1;CompanyDB=" + Name + ";DbUserName=sa;DbPassword=<db-password>;DBCultureInfo=en-US"; }
        }

        public void Execute(string sql)
        {
            Execute(sql, Name);
        }

        /// <summary>
        /// The rows of a query, each as its values joined by '|'.
        /// </summary>
        public List<string> Rows(string sql)
        {
            var rows = new List<string>();
            using (var connection = Open(Name))
            using (var command = new MySqlCommand(sql, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    // Null values join as empty text, which is why rows such as "|1|R'2|Room 2|Y"
                    // and "Code|varchar(50)|PRI|" have empty parts.
                    rows.Add(string.Join("|", values));
                }
            }
            return rows;
        }

        public void Dispose()
        {
            if (!m_keep) Execute("DROP DATABASE IF EXISTS `" + Name + "`", null);
        }

        private static void Execute(string sql, string database)
        {
            using (var connection = Open(database))
            using (var command = new MySqlCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        private static MySqlConnection Open(string database)
        {
            var connection = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = Server,
                Database = database ?? "",
                UserID = "sa",
                Password = "<db-password>",
                AllowUserVariables = true
            }.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
