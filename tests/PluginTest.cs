using System;
using System.Linq;
using Fensanix.Foundation.Data.DbClient;
using Fensanix.Foundation.SboGui;
using Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions.Tables;

namespace Dordavan.Tests
{
    /// <summary>
    /// The add-on on a database with production order 10: product FG with weigh strategy S1, warehouse
    /// W01 (PMX warehouse PW1) with the active weighing room WR1, three component lines of which two
    /// have quantity left to issue; priorities 1 and 2; and the link table.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected readonly TestDatabase m_db = new TestDatabase();
        protected readonly SboAddOn m_addOn;

        protected PluginTest()
        {
            m_db.Execute("INSERT INTO OITM VALUES ('FG', 'Product', 'pc', 'S1'), ('C1', 'Flour', 'kg', NULL), ('C2', 'Salt', 'g', NULL);"
                + "INSERT INTO OWOR VALUES (10, 110, 'FG', 'R', 'W01', '2027-01-15');"
                + "INSERT INTO WOR1 VALUES (10, 0, 'C1', 5, 0), (10, 1, 'C2', 3, 1), (10, 2, 'C1', 2, 2);"
                + "INSERT INTO PMX_OSWH VALUES ('PW1', 'Main', 'W01'); INSERT INTO PMX_OSEL VALUES ('WR1', 'Room 1', 'PW1', 'Y');"
                + "INSERT INTO PMX_OSWR VALUES ('WR1', 'Room 1', 'S1'); INSERT INTO PMX_PRIO VALUES ('H', 'High', 1), ('L', 'Low', 2)");
            m_addOn = new SboAddOn(m_db.ConnectionString);
            m_addOn.SboConnection.DbTool.CreateUpdateTableNotInTransaction(typeof(PmxDordavanLinkWeighOrderWeighRoomTable), DbTool.TableParts.VIEWS);
        }

        protected SAPbouiCOM.Application Client
        {
            get { return m_addOn.Application; }
        }

        /// <summary>
        /// The open forms of the class.
        /// </summary>
        protected T[] Forms<T>()
        {
            return Client.Forms.Values.Select(f => f.Owner).OfType<T>().ToArray();
        }

        public void Dispose()
        {
            m_addOn.SboConnection.Dispose();
            m_db.Dispose();
        }
    }
}
