/*
 * Runs the link queries that SboCommands builds against a database holding the link table and
 * three rooms, one inactive and one with a quote in its code. The results are read back through
 * Rows. Link writes one link per call for an order entry and a room code.
 */
using System.Collections.Generic;
using Fensanix.Foundation.Data.DbClient;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Sbo.Logex.Dordavan;
using Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions.Tables;
using Xunit;

namespace Dordavan.Tests
{
    /// <summary>
    /// The project's weigh-room link queries, run as generated on the stand-in database.
    /// </summary>
    public class SboCommandsTests : System.IDisposable
    {
        private readonly TestDatabase m_db = new TestDatabase();
        private readonly PmxDbConnectionSql m_conn;

        public SboCommandsTests()
        {
            m_conn = new PmxDbConnectionSql(m_db.ConnectionString, true);
            m_conn.Open();
            m_conn.DbTool.CreateUpdateTableNotInTransaction(typeof(PmxDordavanLinkWeighOrderWeighRoomTable), DbTool.TableParts.VIEWS);
            // The doubled quote stores the code R'2, which checks that the generated queries quote
            // their values.
            m_db.Execute("INSERT INTO PMX_OSEL (Code, IsActive) VALUES ('R1', 'Y'), ('R''2', 'Y'), ('R3', 'N');"
                + "INSERT INTO PMX_OSWR (Code, Name) VALUES ('R1', 'Room 1'), ('R''2', 'Room 2'), ('R3', 'Room 3')");
        }

        public void Dispose()
        {
            m_conn.Dispose();
            m_db.Dispose();
        }

        private void Link(string docEntry, string code)
        {
            m_db.Execute(SboCommands.GetQueryAddWeighRoomLinks(docEntry, code, m_conn.DbTool));
        }

        [Fact]
        public void AddedLinkIsFlaggedAmongTheRoomsOfActiveLocations()
        {
            Link("5", "R'2");
            Link("6", "R1");
            // A new link gets Canceled N, UserSign 1 and Version 1.
            Assert.Equal(new[] { "N|1|1|5|R'2" }, m_db.Rows("SELECT Canceled, UserSign, Version, WeighOrderDocEntry, WeighRoomCode FROM PMX_DORDAVAN_LWOWR WHERE WeighOrderDocEntry = 5"));
            // Order 5 lists both active rooms, R'2 flagged Y for its own link and R1 flagged N
            // because its link belongs to order 6, while inactive R3 is left out; each row's first
            // value is cut off before comparing.
            Assert.Equal(new[] { "|1|R'2|Room 2|Y", "|2|R1|Room 1|N" },
                m_db.Rows(SboCommands.GetQueryGetLinkedWeighRooms("5", m_conn.DbTool)).ConvertAll(r => r.Substring(r.IndexOf('|'))));
        }

        [Fact]
        public void LinkedCodesAndDeletionAreLimitedToTheOrder()
        {
            Link("5", "R1");
            Link("5", "R'2");
            Link("6", "R1");
            Assert.Equal(new[] { "R1", "R'2" }, m_db.Rows(SboCommands.GetQueryGetLinkedWeighRoomsForDocEntry("5", m_conn.DbTool)));
            // Deleting R1 and R3 for order 5 removes only order 5's R1 link: R3 has no link and
            // order 6's R1 stays.
            m_db.Execute(SboCommands.GetQueryDeleteWeighRoomLinks("5", new List<string> { "R1", "R3" }, m_conn.DbTool));
            Assert.Equal(new[] { "5|R'2", "6|R1" }, m_db.Rows("SELECT WeighOrderDocEntry, WeighRoomCode FROM PMX_DORDAVAN_LWOWR ORDER BY WeighOrderDocEntry"));
        }
    }
}
