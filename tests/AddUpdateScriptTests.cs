/*
 * Runs the update program as a child process and checks what it leaves in the database, through
 * information_schema and the metadata tables. Run starts the program under mono with the server
 * passed in SBO_DB_SERVER, asserts a zero exit code and returns the program's standard output.
 * CreateBoth runs the same two table updates inside the test process. The first test reads back
 * the named database that it keeps after the program's runs, while the others each use a fresh
 * database that is dropped afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Fensanix.Foundation.Data.DbClient;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions;
using Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions.Tables;
using Xunit;

namespace Dordavan.Tests
{
    public class AddUpdateScriptTests
    {
        /// <summary>
        /// Lists a table's columns in ordinal order in the current database, with {0} as the table
        /// name; through Rows each column reads as name|type|key|extra, with PRI marking the
        /// primary key and extra holding auto_increment.
        /// </summary>
        private const string ColumnsQuery = "SELECT COLUMN_NAME, COLUMN_TYPE, COLUMN_KEY, EXTRA FROM information_schema.COLUMNS"
            + " WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{0}' ORDER BY ORDINAL_POSITION";

        private static string Run(string server)
        {
            // UseShellExecute must be false for the output redirection and the environment
            // variable below to take effect.
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddUpdateScript.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["SBO_DB_SERVER"] = server;
            using (Process process = Process.Start(start))
            {
                // Reads all output before waiting, because waiting first could block once the
                // child fills the pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Every run must exit with 0, including the failed connection in the no-database
                // test.
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        private static void CreateBoth(TestDatabase db)
        {
            // One connection serves both updates, and calling CreateBoth twice on one database is
            // how the update path is tested.
            using (var conn = new SboConnection(db.ConnectionString))
            {
                conn.Open();
                new PmxDbVersionUpdaterProvider(conn).AddUpdateUserDefinedTable(typeof(PmxBlockChangeQualityStatusDordavan));
                conn.DbTool.CreateUpdateTableNotInTransaction(typeof(PmxDordavanLinkWeighOrderWeighRoomTable), DbTool.TableParts.VIEWS);
            }
        }

        [Fact]
        public void TwoRunsCreateThenUpdateTheTablesAndTheObject()
        {
            using (var db = new TestDatabase("SBODemo_US_64", true))
            {
                Assert.Contains("Done ...", Run(TestDatabase.Server));
                // The second run must find everything already in place and still finish.
                Assert.Contains("Done ...", Run(TestDatabase.Server));
                // After two runs there is still exactly one table row and one object row, and six
                // field rows, so the second run added no duplicates.
                Assert.Equal(new[] { "@PMX_DORDAVAN_BCQS|Dordavan block change quality status|MasterData" }, db.Rows("SELECT * FROM OUTB"));
                Assert.Equal(new[] { "6" }, db.Rows("SELECT COUNT(*) FROM CUFD WHERE TableID = '@PMX_DORDAVAN_BCQS'"));
                Assert.Equal(new[] { "PMX_DORDAVAN_BCQS|Dordavan block change quality status|@PMX_DORDAVAN_BCQS|Y|Y|N" }, db.Rows("SELECT * FROM OUDO"));
                // Code is a form column but not a find column, while every U_ field is both.
                Assert.Equal(new[] { "Code|N|Y", "U_Action|Y|Y", "U_Attribute|Y|Y", "U_CheckBatchAttribute|Y|Y", "U_DestQualityStatusCode|Y|Y",
                    "U_SrcQualityStatusCode|Y|Y", "U_Type|Y|Y" }, db.Rows("SELECT ColAlias, FindCol, FormCol FROM UDO1 ORDER BY ColAlias"));
                // 8 columns: the six inherited ones (InternalKey to Version) plus the two from the
                // definition.
                Assert.Equal(8, db.Rows(string.Format(ColumnsQuery, "PMX_DORDAVAN_LWOWR")).Count);
            }
        }

        [Fact]
        public void WithoutADatabaseTheErrorIsLoggedAndTheProgramEnds()
        {
            // The connection to this server fails; the error must be logged and the run must stop
            // before it reports done.
            string output = Run("nodb.invalid");
            Assert.Contains("ERROR AddUpdateScript.Program", output);
            Assert.DoesNotContain("Done ...", output);
        }

        [Fact]
        public void UserTableTakesKeyTypesAndSizesFromTheAttributes()
        {
            using (var db = new TestDatabase())
            {
                CreateBoth(db);
                // Code is the varchar(50) primary key and Name is varchar(100); the U_ sizes come
                // from the attributes, for example 8 for the status codes, 1 for the flag and 254
                // for text.
                Assert.Equal(new[] { "Code|varchar(50)|PRI|", "Name|varchar(100)||", "U_SrcQualityStatusCode|varchar(8)||",
                    "U_DestQualityStatusCode|varchar(8)||", "U_CheckBatchAttribute|varchar(1)||", "U_Attribute|varchar(254)||",
                    "U_Type|varchar(254)||", "U_Action|varchar(254)||" }, db.Rows(string.Format(ColumnsQuery, "@PMX_DORDAVAN_BCQS")));
            }
        }

        [Fact]
        public void LinkTableTakesTheInheritedColumnsAndTheColumnDefsOfTheXml()
        {
            using (var db = new TestDatabase())
            {
                CreateBoth(db);
                // Only InternalKey is a key and auto-increments.
                Assert.Equal(new[] { "InternalKey|int(11)|PRI|auto_increment", "Canceled|char(1)||", "UserSign|int(11)||",
                    "CreateDateTime|datetime||", "UpdateDateTime|datetime||", "Version|int(11)||", "WeighOrderDocEntry|int(11)||",
                    "WeighRoomCode|varchar(50)||" }, db.Rows(string.Format(ColumnsQuery, "PMX_DORDAVAN_LWOWR")));
            }
        }

        [Fact]
        public void AnUpdateAddsMissingColumnsAndDuplicatesNothing()
        {
            using (var db = new TestDatabase())
            {
                CreateBoth(db);
                // Drops one column from each table so that the second CreateBoth has something to
                // add back.
                db.Execute("ALTER TABLE `@PMX_DORDAVAN_BCQS` DROP COLUMN U_Type; ALTER TABLE PMX_DORDAVAN_LWOWR DROP COLUMN WeighRoomCode");
                CreateBoth(db);
                Assert.Contains("U_Type|varchar(254)||", db.Rows(string.Format(ColumnsQuery, "@PMX_DORDAVAN_BCQS")));
                Assert.Contains("WeighRoomCode|varchar(50)||", db.Rows(string.Format(ColumnsQuery, "PMX_DORDAVAN_LWOWR")));
                // Re-adding U_Type left one table row and six field rows, so no field record was
                // duplicated.
                Assert.Equal(new[] { "1|6" }, db.Rows("SELECT (SELECT COUNT(*) FROM OUTB), (SELECT COUNT(*) FROM CUFD)"));
            }
        }
    }
}
