/*
 * Drives production order 10, built from the base class's data, through the client. OpenAndClick
 * opens the order, attaches the add-on's form to that open client form and clicks its button. The
 * tests then read back the weigh-order tables, the client's message boxes and the open forms. Each
 * test gets a new database, so the weigh-order numbers start at 1.
 */
using System.Linq;
using Fensanix.Foundation.SboGui;
using Fensanix.Sbo.Logex.Dordavan.AddOnPlugin;
using Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Forms;
using Fensanix.Foundation.SboGui.Controls;
using Xunit;

namespace Dordavan.Tests
{
    /// <summary>
    /// The plug-in's start and the "Create weigh order" button on production order 10.
    /// </summary>
    public class ProductionOrderFormTests : PluginTest
    {
        private SAPbouiCOM.Form OpenAndClick()
        {
            SAPbouiCOM.Form form = m_addOn.Application.OpenProductionOrder(10);
            // The form is built on the client form's unique ID, so it wraps that open form instead
            // of making a new one.
            m_addOn.AddUserForm(new PmxDordavanProductionOrderForm(m_addOn, form.UniqueID, null));
            m_addOn.Application.ClickItem(form.UniqueID, "DORDAVAN_B_01");
            return form;
        }

        [Fact]
        public void PluginStartRegistersTheFormAndAddsItsMenusWithTheIcon()
        {
            var plugin = new PmxDordavanAddOnPlugin(m_addOn);
            plugin.InitializePlugin();
            SAPbouiCOM.MenuItem modules = m_addOn.Application.FindMenu("43520");
            // The modules menu is passed as both menu arguments.
            plugin.AddMenuItems(m_addOn.Application, modules, modules);

            Assert.Equal(new[] { "AddOnUser" }, m_addOn.RegisteredForms[typeof(PmxDordavanProductionOrderForm)]);
            SAPbouiCOM.MenuItem root = modules.SubMenus.Single(m => m.UID == "PMX_ROOT");
            Assert.Equal("PMX_0031", root.SubMenus.Single().UID);
            Assert.EndsWith("Fensanix.jpg", root.Image);
            // Starting the plug-in alone attaches nothing to a newly opened order form.
            Assert.Null(m_addOn.Application.OpenProductionOrder(10).Owner);
        }

        [Fact]
        public void ClickCreatesTheWeighOrderWithItsOpenLinesAndOpensIt()
        {
            SAPbouiCOM.Form form = OpenAndClick();

            var button = (SboButton)form.Items["DORDAVAN_B_01"];
            Assert.Equal("Create weigh order", button.Caption);
            Assert.False(form.Items["PMX_B_02"].Visible);
            // The weigh order takes the order's entry and due date, with PMX warehouse PW1 mapped
            // from W01, priority 0 and status O.
            Assert.Equal(new[] { "1|10|PW1|2027-01-15 00:00:00|0|O" },
                m_db.Rows("SELECT DocEntry, BaseEntry, PmxWhsCode, CAST(DueDate AS CHAR), Priority, DocStatus FROM PMX_WOHE"));
            Assert.Equal(new[] { "1|0|0|C1|5.000000|0.000000|kg", "1|1|1|C2|2.000000|0.000000|g" }, m_db.Rows("SELECT * FROM PMX_WOLI"));
            Assert.Equal(1, Forms<PmxDordavanWeighOrderForm>().Single().WeighOrderEntry);
            // Switching the order form to Find mode hides the button.
            form.Mode = SboFormMode.Find;
            Assert.False(button.Visible);
        }

        /// <summary>
        /// Each change breaks one condition; W02 has no PMX warehouse and S2 does not match the
        /// product's strategy S1, so both end as "no active weigh rooms".
        /// </summary>
        [Theory]
        [InlineData("UPDATE OWOR SET Status = 'P'", "Logex.AddOn.Errors.ProductionOrderNotInReleasedState")]
        [InlineData("UPDATE OITM SET U_PMX_WOST = ' '", "Logex.AddOn.Errors.ProductionOrderItemHasNoWeighStrategy")]
        [InlineData("UPDATE PMX_OSEL SET IsActive = 'N'", "Logex.AddOn.Errors.ProductionOrderItemHasNoActiveWeighRooms")]
        [InlineData("UPDATE OWOR SET Warehouse = 'W02'", "Logex.AddOn.Errors.ProductionOrderItemHasNoActiveWeighRooms")]
        [InlineData("UPDATE PMX_OSWR SET WeighStrategy = 'S2'", "Logex.AddOn.Errors.ProductionOrderItemHasNoActiveWeighRooms")]
        [InlineData("UPDATE WOR1 SET IssuedQty = PlannedQty", "Logex.AddOn.Errors.ThereAreNoWeighableLinesInTheProdOrder")]
        public void EachRefusalShowsItsMessageAndWritesNothing(string change, string message)
        {
            m_db.Execute(change);
            OpenAndClick();
            Assert.Equal(new[] { message }, m_addOn.Application.MessageBoxes);
            // A refusal writes no header and opens no weigh order form.
            Assert.Empty(m_db.Rows("SELECT * FROM PMX_WOHE"));
            Assert.Empty(Forms<PmxDordavanWeighOrderForm>());
        }

        [Fact]
        public void AnOpenWeighOrderIsReopenedAndAClosedOneIsNot()
        {
            OpenAndClick();
            OpenAndClick();
            Assert.Equal(new[] { "1" }, m_db.Rows("SELECT DocEntry FROM PMX_WOHE"));
            // The second click creates nothing new and opens a second form on open weigh order 1.
            Assert.Equal(new int?[] { 1, 1 }, Forms<PmxDordavanWeighOrderForm>().Select(f => f.WeighOrderEntry));
            m_db.Execute("UPDATE PMX_WOHE SET DocStatus = 'C'");
            OpenAndClick();
            // Once order 1 is closed, a click creates order 2.
            Assert.Equal(new[] { "1", "2" }, m_db.Rows("SELECT DocEntry FROM PMX_WOHE"));
        }
    }
}
