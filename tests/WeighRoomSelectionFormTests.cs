/*
 * Tests the weigh room selection form. It is reached only through the room button of the weigh
 * order form for order 1. The constructor seeds rooms in two tables, with R4 marked 'N', plus one
 * link each for orders 1 and 2. Rooms reads every matrix row as code:flag, and Toggle clicks a
 * room's flag cell, so tests can check what OK saves, what Cancel and an unchanged OK leave alone,
 * and how a failed load looks.
 */
using System.Linq;
using Fensanix.Foundation.SboGui;
using Fensanix.Foundation.SboGui.Controls.Matrix;
using Fensanix.Foundation.SboGui.Utilities;
using Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Forms;
using Xunit;

namespace Dordavan.Tests
{
    /// <summary>
    /// The weigh room selection of weigh order 1, opened from its weigh order form: rooms R1, R2 and R3
    /// of active storage locations (R1 linked to the order) and R4 of an inactive one.
    /// </summary>
    public class WeighRoomSelectionFormTests : PluginTest
    {
        /// <summary>
        /// Sorting the codes gives a stable sequence to compare against.
        /// </summary>
        private const string LinksOfOrder1 = "SELECT WeighRoomCode FROM PMX_DORDAVAN_LWOWR WHERE WeighOrderDocEntry = 1 ORDER BY WeighRoomCode";

        public WeighRoomSelectionFormTests()
        {
            // The link of order 2 to R2 must not tick R2 for order 1.
            m_db.Execute("INSERT INTO PMX_WOHE (DocEntry, BaseEntry, PmxWhsCode, DueDate, DocStatus) VALUES (1, 10, 'PW1', '2027-01-15', 'O');"
                + "INSERT INTO PMX_OSEL VALUES ('R1', 'Room A', 'PW1', 'Y'), ('R2', 'Room B', 'PW1', 'Y'), ('R3', 'Room C', 'PW1', 'Y'), ('R4', 'Room D', 'PW1', 'N');"
                + "INSERT INTO PMX_OSWR VALUES ('R1', 'Room A', 'S1'), ('R2', 'Room B', 'S1'), ('R3', 'Room C', 'S1'), ('R4', 'Room D', 'S1');"
                + "INSERT INTO PMX_DORDAVAN_LWOWR (WeighOrderDocEntry, WeighRoomCode) VALUES (1, 'R1'), (2, 'R2')");
        }

        private string Open()
        {
            var weighOrderForm = new PmxDordavanWeighOrderForm(m_addOn, SboApplicationHelper.GetUniqueID(), null) { WeighOrderEntry = 1 };
            m_addOn.AddUserForm(weighOrderForm);
            Client.ClickItem(weighOrderForm.InternalSboFormObject.UniqueID, "PMX_T_001");
            // Last is used because a second Open in the same test adds another selection form.
            return Forms<PmxDordavanWeighRoomSelectionForm>().Last().InternalSboFormObject.UniqueID;
        }

        private SboMatrix Matrix(string formUID)
        {
            return (SboMatrix)Client.Forms[formUID].Items["PMX_0013"];
        }

        /// <summary>
        /// The listed rooms in matrix order, each as code and selected flag.
        /// </summary>
        private string[] Rooms(string formUID)
        {
            SboMatrix matrix = Matrix(formUID);
            // Rows run from 1 to RowCount, giving values such as "R1:Y".
            return Enumerable.Range(1, matrix.RowCount)
                .Select(row => matrix.GetCell<SboMatrixCell>("PMX_0015", row).Value + ":" + matrix.GetCell<SboMatrixCell>("PMX_0017", row).Value).ToArray();
        }

        private void Toggle(string formUID, string code)
        {
            // FindIndex is 0-based, so 1 is added to get the matrix row. An unlisted code gives
            // row 0. The trailing colon keeps "R1" from matching a longer code with the same
            // start.
            int row = Rooms(formUID).ToList().FindIndex(r => r.StartsWith(code + ":")) + 1;
            Client.ClickMatrixCell(formUID, "PMX_0013", "PMX_0017", row);
        }

        [Fact]
        public void TickedRoomsAreLinkedAndUntickedOnesUnlinkedOnOk()
        {
            string form = Open();
            // The rows are sorted before comparing because matrix order is not asserted. R4,
            // marked 'N', is not listed, and R2 shows as not ticked although order 2 links to it.
            Assert.Equal(new[] { "R1:Y", "R2:N", "R3:N", "WR1:N" }, Rooms(form).OrderBy(r => r));
            // R3 and R2 become ticked and R1 unticked. Saving then adds two links, removes one,
            // and the change shows when the form is opened again.
            Toggle(form, "R3");
            Toggle(form, "R2");
            Toggle(form, "R1");
            Assert.Equal(SboFormMode.Update, Client.Forms[form].Mode);
            Client.ClickItem(form, "1");

            Assert.Equal(new[] { "R2", "R3" }, m_db.Rows(LinksOfOrder1));
            Assert.Equal(new[] { "R1:N", "R2:Y", "R3:Y", "WR1:N" }, Rooms(Open()).OrderBy(r => r));
        }

        [Fact]
        public void OkOutsideUpdateModeCancelAndALoadFailureSaveNothing()
        {
            string form = Open();
            // Pressing OK in Ok mode saves nothing and leaves the form open, so the following
            // toggle still works. Cancel then closes it, and the links stay as seeded.
            Client.ClickItem(form, "1");
            Toggle(form, "R2");
            Client.ClickItem(form, "2");
            Assert.False(Client.Forms.ContainsKey(form));
            Assert.Equal(new[] { "R1" }, m_db.Rows(LinksOfOrder1));

            // With the link table gone, loading fails. The matrix stays empty and the status bar
            // names the table.
            m_db.Execute("DROP TABLE PMX_DORDAVAN_LWOWR");
            Assert.Empty(Rooms(Open()));
            Assert.Contains("PMX_DORDAVAN_LWOWR", Client.StatusBar);
        }

        [Fact]
        public void TickingALinkedRoomAgainAddsNoSecondLink()
        {
            string form = Open();
            // Two clicks leave R1 ticked again, and OK keeps exactly one link for it.
            Toggle(form, "R1");
            Toggle(form, "R1");
            Client.ClickItem(form, "1");
            Assert.Equal(new[] { "R1" }, m_db.Rows(LinksOfOrder1));
        }
    }
}
