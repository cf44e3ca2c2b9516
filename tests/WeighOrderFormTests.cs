/*
 * Tests the weigh order form by driving a simulated client. The constructor seeds headers, lines
 * and one archived header into the test database. Open builds the form for a given entry and
 * registers it with the add-on. Enter, Click and Menu send input to the client by the form's
 * unique ID, so each step runs as a user's action would. Each test then checks control values,
 * form mode, status bar text, message boxes, database rows or the forms that opened.
 */
using System.Linq;
using System.Windows.Forms;
using Fensanix.Foundation.SboGui;
using Fensanix.Foundation.SboGui.Controls;
using Fensanix.Foundation.SboGui.Controls.ComboBox;
using Fensanix.Foundation.SboGui.Controls.Matrix;
using Fensanix.Foundation.SboGui.Utilities;
using Fensanix.Sbo.Logex.AddOn.Forms;
using Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Forms;
using Xunit;

namespace Dordavan.Tests
{
    /// <summary>
    /// The weigh order form on the open orders 1 (two lines, priority 1) and 2, the closed order 3, and
    /// order 7 in the archive only.
    /// </summary>
    public class WeighOrderFormTests : PluginTest
    {
        public WeighOrderFormTests()
        {
            // Orders 2 and 3 share the due date 2027-01-20 and differ in status, so a find by date
            // and status 'O' matches only order 2, while a find by priority 2 matches both. Order
            // 7 exists only in PMX_WOHE_ARCH. The PMX_WOLI rows have no column list, so their
            // values follow the table's column order.
            m_db.Execute("INSERT INTO PMX_WOHE (DocEntry, BaseEntry, PmxWhsCode, DueDate, Priority, DocStatus) VALUES"
                + " (1, 10, 'PW1', '2027-01-15', 1, 'O'), (2, 10, 'PW1', '2027-01-20', 2, 'O'), (3, 10, 'PW1', '2027-01-20', 2, 'C');"
                + "INSERT INTO PMX_WOLI VALUES (1, 0, 0, 'C1', 5, 1, 'kg'), (1, 1, 1, 'C2', 2, 0, 'g');"
                + "INSERT INTO PMX_WOHE_ARCH (DocEntry, BaseEntry, PmxWhsCode, DueDate, Priority, DocStatus) VALUES (7, 10, 'PW1', '2026-12-01', 1, 'C')");
        }

        /// <summary>
        /// A null entry opens the form in Find mode with empty fields, as the find test checks.
        /// </summary>
        private PmxDordavanWeighOrderForm Open(int? weighOrderEntry)
        {
            var form = new PmxDordavanWeighOrderForm(m_addOn, SboApplicationHelper.GetUniqueID(), null) { WeighOrderEntry = weighOrderEntry };
            m_addOn.AddUserForm(form);
            return form;
        }

        private static T Item<T>(PmxDordavanWeighOrderForm form, string uid) where T : SboControl
        {
            return form.Controls.Get<T>(uid);
        }

        private static string Value(PmxDordavanWeighOrderForm form, string uid)
        {
            return Item<SboEditText>(form, uid).Value;
        }

        /// <summary>
        /// Input goes through the client rather than into the control, and the tests rely on the
        /// form reacting to it, for example by switching from Ok to Update mode.
        /// </summary>
        private void Enter(PmxDordavanWeighOrderForm form, string uid, string value)
        {
            Client.EnterValue(form.InternalSboFormObject.UniqueID, uid, value);
        }

        private void Click(PmxDordavanWeighOrderForm form, string uid)
        {
            Client.ClickItem(form.InternalSboFormObject.UniqueID, uid);
        }

        private void Menu(PmxDordavanWeighOrderForm form, string menuUID)
        {
            Client.PressMenu(form.InternalSboFormObject.UniqueID, menuUID);
        }

        [Fact]
        public void ShowsTheHeaderCombosAndLinesOfTheOrder()
        {
            PmxDordavanWeighOrderForm form = Open(1);

            // Each expected value pairs with the item UID at the same position in the second
            // array.
            Assert.Equal(new[] { "110", "10", "FG", "Product", "PmxWeighStrategy.S1", "1", "20270115" },
                new[] { "PMX_0037", "PMX_0040", "PMX_0022", "PMX_0023", "PMX_0032", "PMX_0030", "PMX_0034" }.Select(uid => Value(form, uid)));
            var priority = Item<SboComboBox>(form, "PMX_0026");
            Assert.Equal(new[] { "1 High", "2 Low" }, priority.ValidValues.Select(v => v.Value + " " + v.Description));
            Assert.Equal("1", priority.SelectedValue);
            var status = Item<SboComboBox>(form, "PMX_0028");
            Assert.Equal(new[] { "O PmxDocumentStatus.O", "C PmxDocumentStatus.C" }, status.ValidValues.Select(v => v.Value + " " + v.Description));
            Assert.Equal("O", status.SelectedValue);
            var matrix = Item<SboMatrix>(form, "PMX_0011");
            Assert.Equal(2, matrix.RowCount);
            // Matrix rows are 1-based, and each expected value pairs with the column UID at the
            // same position.
            Assert.Equal(new[] { "0", "C1", "Flour", "5.000000", "1.000000", "4.000000", "kg" },
                new[] { "PMX_0012", "PMX_0013", "PMX_0014", "PMX_1015", "PMX_0016", "PMX_0017", "PMX_0018" }.Select(c => matrix.GetCell<SboMatrixCell>(c, 1).Value));
            Assert.Equal("C2", matrix.GetCell<SboMatrixCell>("PMX_0013", 2).Value);
            Assert.True(Item<SboButton>(form, "PMX_BTN_CL").Enabled);
            Assert.Equal("Weigh order", form.Title);
            Assert.Equal(SboFormMode.Ok, form.FormMode);
        }

        [Fact]
        public void BrowsingMovesByDocEntryAndStaysAtBothEnds()
        {
            PmxDordavanWeighOrderForm form = Open(2);
            // Select is lazy, so no menu is pressed until ToArray enumerates the steps, one at a
            // time in order. Starting at order 2, the entries go 1, then 1 again at the lower end,
            // 2, 3, then 3 again at the upper end, then 1. Archived order 7 is never reached, but
            // closed order 3 is.
            var steps = new[] { "1289", "1289", "1290", "1291", "1290", "1288" }.Select(menu =>
            {
                Menu(form, menu);
                return form.WeighOrderEntry;
            });
            Assert.Equal(new int?[] { 1, 1, 2, 3, 3, 1 }, steps.ToArray());
        }

        [Fact]
        public void FindShowsNoMatchOpensTheOneMatchOrListsSeveral()
        {
            // In Find mode the room button is disabled.
            PmxDordavanWeighOrderForm find = Open(null);
            Assert.Equal(SboFormMode.Find, find.FormMode);
            Assert.Equal("", Value(find, "PMX_0030"));
            Assert.Equal("", Item<SboComboBox>(find, "PMX_0026").SelectedValue);
            Assert.False(Item<SboButton>(find, "PMX_T_001").Enabled);

            // No order has entry 9, so pressing item "1" leaves the status bar showing the
            // not-found message key.
            Enter(find, "PMX_0030", "9");
            Click(find, "1");
            Assert.Equal("Logex.AddOn.Errors.NoWeighOrderFound", Client.StatusBar);

            Enter(find, "PMX_0030", "x");
            Enter(find, "PMX_0034", "20270120");
            Enter(find, "PMX_0028", "O");
            Click(find, "1");
            // Only one weigh order form is open afterwards, and it shows entry 2.
            Assert.Equal(new int?[] { 2 }, Forms<PmxDordavanWeighOrderForm>().Select(f => f.WeighOrderEntry));

            // Menu 1281 puts the shown form back into find mode, and the form is fetched again
            // from the open forms list.
            Menu(Forms<PmxDordavanWeighOrderForm>()[0], "1281");
            find = Forms<PmxDordavanWeighOrderForm>()[0];
            Enter(find, "PMX_0026", "2");
            // Priority 2 matches orders 2 and 3, so the weigh order form closes and one list form
            // opens with both entries. Archived order 7 is not listed.
            Click(find, "1");
            Assert.Empty(Forms<PmxDordavanWeighOrderForm>());
            Assert.Equal(new[] { 2, 3 }, Forms<PmxWeighOrdersForm>().Single().DocEntries);
        }

        [Fact]
        public void UpdateSavesDueDateAndPriorityOrKeepsTheInputOnFailure()
        {
            PmxDordavanWeighOrderForm form = Open(1);
            Enter(form, "PMX_0034", "20270201");
            Assert.Equal(SboFormMode.Update, form.FormMode);
            Enter(form, "PMX_0026", "2");
            Click(form, "1");
            // CAST returns the stored date with a time part, joined to the priority by a bar.
            Assert.Equal(new[] { "2027-02-01 00:00:00|2" }, m_db.Rows("SELECT CAST(DueDate AS CHAR), Priority FROM PMX_WOHE WHERE DocEntry = 1"));
            Assert.Equal(SboFormMode.Ok, form.FormMode);
            Assert.Equal("20270201", Value(form, "PMX_0034"));

            // An unparseable date fails the save. The form stays in Update mode with the typed
            // text kept, and the status bar shows an error.
            Enter(form, "PMX_0034", "1 Feb");
            Click(form, "1");
            Assert.Equal(SboStatusBarMessageType.Error, Client.StatusBarType);
            Assert.Equal(SboFormMode.Update, form.FormMode);
            Assert.Equal("1 Feb", Value(form, "PMX_0034"));
        }

        [Fact]
        public void CloseClosesTheOrderAndDisablesItsInputs()
        {
            PmxDordavanWeighOrderForm form = Open(1);
            Click(form, "PMX_BTN_CL");
            Assert.Equal(new[] { "C" }, m_db.Rows("SELECT DocStatus FROM PMX_WOHE WHERE DocEntry = 1"));
            Assert.Equal("C", Item<SboComboBox>(form, "PMX_0028").SelectedValue);
            // After closing, the close button, the due date, the priority and the room button are
            // all disabled.
            Assert.All(new[] { "PMX_BTN_CL", "PMX_0034", "PMX_0026", "PMX_T_001" }, uid => Assert.False(form.Controls[uid].Enabled));
        }

        [Fact]
        public void PrintOpensTheReportSelectionForTheOrder()
        {
            Click(Open(2), "PMX_BTN_PR");
            PmxSelectReportForm report = Forms<PmxSelectReportForm>().Single();
            Assert.Equal(SelectReportType.WeighOrder, report.ReportType);
            Assert.Equal(2, report.Key);
        }

        [Fact]
        public void AnArchivedOrderHasTheArchivedTitleAndNoBrowsingOrFind()
        {
            PmxDordavanWeighOrderForm form = Open(7);
            Assert.Equal("Weigh order (archived)", form.Title);
            // The disabled menus are sorted as strings before comparing, so their order on the
            // form does not matter.
            Assert.Equal(new[] { "1281", "1282", "1288", "1289", "1290", "1291", "1304" }, form.InternalSboFormObject.DisabledMenus.OrderBy(m => m));
            // Loading an order that is not archived sets the plain title again, so the title is
            // worked out on each load.
            form.LoadFormData(1);
            Assert.Equal("Weigh order", form.Title);
        }

        [Fact]
        public void RefreshAsksFirstInUpdateModeAndReloadsOnOk()
        {
            PmxDordavanWeighOrderForm form = Open(1);
            Enter(form, "PMX_0034", "20270201");
            // The Cancel answer is queued before the refresh menu is pressed. It keeps the edited
            // date and leaves a single ChangesLost message box.
            Client.AnswerNextMessageBox(DialogResult.Cancel);
            Menu(form, "1304");
            Assert.Equal(new[] { "Logex.AddOn.Messages.ChangesLost" }, Client.MessageBoxes);
            Assert.Equal("20270201", Value(form, "PMX_0034"));

            // No Cancel is queued for this second press, so a second message box appears and the
            // form reloads the stored date and returns to Ok mode.
            Menu(form, "1304");
            Assert.Equal(2, Client.MessageBoxes.Count);
            Assert.Equal("20270115", Value(form, "PMX_0034"));
            Assert.Equal(SboFormMode.Ok, form.FormMode);
        }

        [Fact]
        public void TheRoomButtonOpensTheRoomSelectionOfTheOrder()
        {
            Click(Open(1), "PMX_T_001");
            // The room selection form holds the order's entry as the string "1".
            Assert.Equal("1", Forms<PmxDordavanWeighRoomSelectionForm>().Single().docEntry);
        }
    }
}
