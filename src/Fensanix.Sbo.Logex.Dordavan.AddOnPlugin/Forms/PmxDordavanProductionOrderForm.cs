/*
 * Adds a "Create weigh order" button to the production order form and opens a weigh order for the
 * order being shown. Initialize hides the PMX_B_02 button and places the new one in the button
 * row. Where it goes depends on whether the TNT module is licensed. On click, the handler first
 * asks the weigh order provider for weigh orders of the order's DocEntry and opens the first one
 * it finds. Only when there are none does it check the order status, the item's weigh strategy and
 * an active weighing room for the warehouse in the edit text. It then generates a new weigh order
 * inside a transaction and opens it.
 */
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.SboGui;
using Fensanix.Foundation.SboGui.Attributes;
using Fensanix.Foundation.SboGui.Controls;
using Fensanix.Foundation.SboGui.Forms;
using Fensanix.Foundation.SboGui.Utilities;
using Fensanix.Foundation.Utilities;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.BusinessObjects.Convertors;
using Fensanix.Sbo.Logex.Data.Providers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Forms
{
  [SboForm(SboFormLoadType.Auto, "65211")]
  public class PmxDordavanProductionOrderForm : SboForm
  {
    /// <summary>
    /// Item UIDs of the controls this form reads, hides or adds.
    /// </summary>
    internal static class Definitions
    {
      public const string WAREHOUSE_EDIT_TEXT_ID = "78";      
      public const string BTN_PRE_PRINT_ITEM_LABELS = "PMX_B_06";
      public const string BTN_CREATE_WEIGH_ORDER = "DORDAVAN_B_01";
      public const string BTN_GEN_WEIGH_ORDER = "PMX_B_02";
      public const string OK_BUTTON_ID = "1";
    }

    #region Logger

    private static readonly ILog s_log =
        LogProvider.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    #endregion Logger

    #region SboControls

    /// <summary>
    /// Created in Initialize; its Click is the only event this form handles.
    /// </summary>
    private SboButton m_btnCreateWeighOrderDordavan;    
    #endregion

    /// <summary>
    /// Read when the button is clicked, so the warehouse used is whatever the field holds at that
    /// moment.
    /// </summary>
    private SboEditText m_warehouseEditText;
    #region Constructors

    public PmxDordavanProductionOrderForm(SboAddOn parent, string formUID, SboForm parentForm)
        : base(parent, formUID, parentForm)
    { }

    #endregion Constructors

    #region PublicMethods

    public override void Initialize()
    {
      m_warehouseEditText = Controls.Get<SboEditText>(Definitions.WAREHOUSE_EDIT_TEXT_ID);

      List<KeyValuePair<int, string[]>> conflyctingItemsList;
      // Only the licence result is used here, to pick the existing button that the new one is
      // placed beside.
      bool TNTLicensed = Parent.LicenseClient.ClientIsLicensed("Mod_TNT", out conflyctingItemsList);
      SboControl neighborButton = null;
      if (TNTLicensed)
      {
        neighborButton = Controls.Get<SboButton>(Definitions.BTN_PRE_PRINT_ITEM_LABELS);
      }
      else
      {
        neighborButton = Controls.Get<SboButton>(Definitions.OK_BUTTON_ID);
      }


      SboButton genWeighOrderButton = Controls.Get<SboButton>(Definitions.BTN_GEN_WEIGH_ORDER);
      SboButton okButton = Controls.Get<SboButton>(Definitions.OK_BUTTON_ID);

      // The old generate button PMX_B_02 is hidden and replaced by the Dordavan button, which gets
      // the caption below.
      genWeighOrderButton.Visible = false;
      m_btnCreateWeighOrderDordavan = Controls.Add<SboButton>(Definitions.BTN_CREATE_WEIGH_ORDER);
      // Fixed width of 120, with the height taken from the OK button so the row lines up.
      m_btnCreateWeighOrderDordavan.Size = new Size(120, okButton.Height);
      // With TNT, the button sits 5 pixels left of the neighbour: a neighbour at (400, 300) gives
      // x = 400 - (120 + 5) = 275, so (275, 300). Without TNT, x = form width - 125, e.g. 600 -
      // 125 = 475, at the OK button's Y.
      m_btnCreateWeighOrderDordavan.Location = 
        TNTLicensed ? 
        neighborButton.Location + new Size(-(m_btnCreateWeighOrderDordavan.Width + 5), 0) :
        new Point(this.Width - 125, okButton.Location.Y);
      m_btnCreateWeighOrderDordavan.LinkTo = Definitions.OK_BUTTON_ID;
      m_btnCreateWeighOrderDordavan.Caption = "Create weigh order";
      m_btnCreateWeighOrderDordavan.LocalizationKey = "Logex.AddOn.ProductionOrderForm.BtnCreateWeighOrder";
      // In the UI API, -1 covers all form modes and 1 is the OK mode. The first call hides the
      // button everywhere, and the second then shows it again in OK mode only, so these two calls
      // must stay in this order.
      m_btnCreateWeighOrderDordavan.InternalSboItemObject.SetAutoManagedAttribute(SAPbouiCOM.BoAutoManagedAttr.ama_Visible, -1, SAPbouiCOM.BoModeVisualBehavior.mvb_False);
      m_btnCreateWeighOrderDordavan.InternalSboItemObject.SetAutoManagedAttribute(SAPbouiCOM.BoAutoManagedAttr.ama_Visible, 1, SAPbouiCOM.BoModeVisualBehavior.mvb_True);
      m_btnCreateWeighOrderDordavan.Click += this.m_btnCreateWeighOrder_Click;
    }

    protected void m_btnCreateWeighOrder_Click(object sender, SboButtonEventArgs e)
    {
      // OWOR is the production order header; row 0 is the order currently shown.
      SboDBDataSource dataSource = DBDataSources.Get("OWOR");
      int productionOrderEntry = Convert.ToInt32(dataSource.GetValue("DocEntry", 0));
      List<PmxWeighOrder> weighOrders = GetOpenWeighOrders(productionOrderEntry);

      // An existing weigh order is reused rather than generating another one; when several come
      // back, only the first is opened.
      if (weighOrders.Count > 0)
      {
        PmxDordavanWeighOrderForm weighOrderForm = new PmxDordavanWeighOrderForm(
                                          Parent, SboApplicationHelper.GetUniqueID(), this);
        weighOrderForm.WeighOrderEntry = weighOrders[0].DocEntry;
        Parent.AddUserForm(weighOrderForm);
      }
      else
      {
        // A new weigh order is only generated for an order with status "R"; other statuses stop
        // here with a message.
        if (dataSource.GetValue("Status", 0) != "R")
        {
          Parent.ShowMessageBoxLocalized("Logex.AddOn.Errors.ProductionOrderNotInReleasedState", MessageBoxButtons.OK);
          return;
        }

        string prodItem = dataSource.GetValue("ItemCode", 0);

        int? weighOrderEntry;

        // The lookups and the generation share one transaction scope. The early returns below
        // leave it before Complete is reached.
        using (var transactionScope = PmxDbConnection.GetNewTransactionScope())
        {
          using (var dbConn = PmxDbConnectionMgr.GI.GetOpenSboConnection())
          {
            //Check for wait strategy on product            
            PmxItem item = new PmxItemProvider(dbConn).GetBO(prodItem);
            // An item whose U_PMX_WOST value is null or only whitespace has no weigh strategy and
            // cannot get a weigh order.
            if ((item["U_PMX_WOST"] == null) || string.IsNullOrWhiteSpace(item["U_PMX_WOST"].ToString()))
            {
              Parent.ShowMessageBoxLocalized("Logex.AddOn.Errors.ProductionOrderItemHasNoWeighStrategy", MessageBoxButtons.OK);
              return;
            }

            //check if the whs have a wait room and the wait room has a wait strategy

            PmxOseWeighingRoomProvider pmxOseWeighingRoomProvider = new PmxOseWeighingRoomProvider(dbConn);

            PmxOseWarehouseProvider warehouseProvider = new PmxOseWarehouseProvider(dbConn);

            string selectedWarehouseSboCode = m_warehouseEditText.Value;
            // The SBO warehouse code is mapped to the PMX code, which is used both for the room
            // lookup and for the generation.
            string pmxWarehouseTypeCode = warehouseProvider.GetPmxWarehouseCodeForSboWarehouse(selectedWarehouseSboCode);

            PmxWeighStrategyConvertor weighStrategyConvertor = new PmxWeighStrategyConvertor();
            // The item's strategy property is turned into its stored column value, so it can be
            // matched against weighing rooms.
            string strategyCode = (string)weighStrategyConvertor.ConvertBOPropertyToColumn(item.WeighOrderStrategy);

            PmxOseWeighingRoom wroom = pmxOseWeighingRoomProvider.GetFirstActiveWeighingRoomByName(pmxWarehouseTypeCode, strategyCode);

            if (wroom == null)
            {
              Parent.ShowMessageBoxLocalized("Logex.AddOn.Errors.ProductionOrderItemHasNoActiveWeighRooms", MessageBoxButtons.OK);
              return;
            }

            var weighOrderProvider = new PmxWeighOrderProvider(dbConn);            
            // Returns null when nothing was generated, which leads to the "no weighable lines"
            // message below.
            weighOrderEntry = weighOrderProvider.GenerateWeighOrderForProductionOrder(productionOrderEntry, pmxWarehouseTypeCode);
          }
          transactionScope.Complete();
        }

        if (weighOrderEntry.HasValue)
        {
          var weighOrderForm = new PmxDordavanWeighOrderForm(
                                      Parent,
                                      SboApplicationHelper.GetUniqueID(),
                                      this);

          weighOrderForm.WeighOrderEntry = weighOrderEntry.Value;
          Parent.AddUserForm(weighOrderForm);
        }        
        else
        {
          Parent.ShowMessageBoxLocalized("Logex.AddOn.Errors.ThereAreNoWeighableLinesInTheProdOrder", MessageBoxButtons.OK);                 
        }    
      }
    }

    /// <summary>
    /// Runs its own short transaction, separate from the one used for generation. The true argument
    /// is passed on to the provider as it stands, and an empty list is what makes the click handler
    /// try to generate.
    /// </summary>
    private static List<PmxWeighOrder> GetOpenWeighOrders(int productionOrderDocEntry)
    {
      List<PmxWeighOrder> weighOrders;
      using (var transactionScope = PmxDbConnection.GetNewTransactionScope())
      {
        using (var dbConn = PmxDbConnectionMgr.GI.GetOpenSboConnection())
        {
          weighOrders = new PmxWeighOrderProvider(dbConn).GetBOByProductionOrderDocEntry(
                          productionOrderDocEntry, true);
        }
        transactionScope.Complete();
      }
      return weighOrders;
    }

    #endregion

  }
}
