using System;
using System.Linq;
using Fensanix.Foundation.SboGui;
using Fensanix.Sbo.Logex.Dordavan.AddOnPlugin;
using Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Forms;
using Fensanix.Foundation.SboGui.Controls;
using Xunit;

namespace Dordavan.Tests
{
    /// <summary>
    /// The plug-in's start and the "Create weigh order" button on production order 10: product FG with
    /// weigh strategy S1, warehouse W01 (PMX warehouse PW1) with the active weighing room WR1, and three
    /// component lines of which two have quantity left to issue.
    /// </summary>
    public class ProductionOrderFormTests : IDisposable
    {
        private readonly TestDatabase m_db = new TestDatabase();
        private readonly SboAddOn m_addOn;

        public ProductionOrderFormTests()
        {
            m_db.Execute("INSERT INTO OITM VALUES ('FG', 'Product', 'pc', 'S1'), ('C1', 'Flour', 'kg', NULL), ('C2', 'Salt', 'g', NULL);"
                + "INSERT INTO OWOR VALUES (10, 110, 'FG', 'R', 'W01', '2027-01-15');"
                + "INSERT INTO WOR1 VALUES (10, 0, 'C1', 5, 0), (10, 1, 'C2', 3, 1), (10, 2, 'C1', 2, 2);"
                + "INSERT INTO PMX_OSWH VALUES ('PW1', 'Main', 'W01'); INSERT INTO PMX_OSEL VALUES ('WR1', 'Room 1', 'PW1', 'Y');"
                + "INSERT INTO PMX_OSWR VALUES ('WR1', 'Room 1', 'S1')");
            m_addOn = new SboAddOn(m_db.ConnectionString);
        }

        public void Dispose()
        {
            m_addOn.SboConnection.Dispose();
            m_db.Dispose();
        }

        private SAPbouiCOM.Form OpenAndClick()
        {
            SAPbouiCOM.Form form = m_addOn.Application.OpenProductionOrder(10);
            m_addOn.AddUserForm(new PmxDordavanProductionOrderForm(m_addOn, form.UniqueID, null));
            m_addOn.Application.ClickItem(form.UniqueID, "DORDAVAN_B_01");
            return form;
        }

        private PmxDordavanWeighOrderForm[] WeighOrderForms()
        {
            return m_addOn.Application.Forms.Values.Select(f => f.Owner).OfType<PmxDordavanWeighOrderForm>().ToArray();
        }

        [Fact]
        public void PluginStartRegistersTheFormAndAddsItsMenusWithTheIcon()
        {
            var plugin = new PmxDordavanAddOnPlugin(m_addOn);
            plugin.InitializePlugin();
            SAPbouiCOM.MenuItem modules = m_addOn.Application.FindMenu("43520");
            plugin.AddMenuItems(m_addOn.Application, modules, modules);

            Assert.Equal(new[] { "AddOnUser" }, m_addOn.RegisteredForms[typeof(PmxDordavanProductionOrderForm)]);
            SAPbouiCOM.MenuItem root = modules.SubMenus.Single(m => m.UID == "PMX_ROOT");
            Assert.Equal("PMX_0031", root.SubMenus.Single().UID);
            Assert.EndsWith("Fensanix.jpg", root.Image);
            Assert.Null(m_addOn.Application.OpenProductionOrder(10).Owner);
        }

        [Fact]
        public void ClickCreatesTheWeighOrderWithItsOpenLinesAndOpensIt()
        {
            SAPbouiCOM.Form form = OpenAndClick();

            var button = (SboButton)form.Items["DORDAVAN_B_01"];
            Assert.Equal("Create weigh order", button.Caption);
            Assert.False(form.Items["PMX_B_02"].Visible);
            Assert.Equal(new[] { "1|10|PW1|2027-01-15 00:00:00|0|O" },
                m_db.Rows("SELECT DocEntry, BaseEntry, PmxWhsCode, CAST(DueDate AS CHAR), Priority, DocStatus FROM PMX_WOHE"));
            Assert.Equal(new[] { "1|0|0|C1|5.000000|0.000000|kg", "1|1|1|C2|2.000000|0.000000|g" }, m_db.Rows("SELECT * FROM PMX_WOLI"));
            Assert.Equal(1, WeighOrderForms().Single().WeighOrderEntry);
            form.Mode = SboFormMode.Find;
            Assert.False(button.Visible);
        }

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
            Assert.Empty(m_db.Rows("SELECT * FROM PMX_WOHE"));
            Assert.Empty(WeighOrderForms());
        }

        [Fact]
        public void AnOpenWeighOrderIsReopenedAndAClosedOneIsNot()
        {
            OpenAndClick();
            OpenAndClick();
            Assert.Equal(new[] { "1" }, m_db.Rows("SELECT DocEntry FROM PMX_WOHE"));
            Assert.Equal(new int?[] { 1, 1 }, WeighOrderForms().Select(f => f.WeighOrderEntry));
            m_db.Execute("UPDATE PMX_WOHE SET DocStatus = 'C'");
            OpenAndClick();
            Assert.Equal(new[] { "1", "2" }, m_db.Rows("SELECT DocEntry FROM PMX_WOHE"));
        }
    }
}
