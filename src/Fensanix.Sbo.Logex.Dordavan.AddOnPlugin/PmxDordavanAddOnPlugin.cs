/*
 * Plugin that registers the production order form under the "AddOnUser" licence type and builds
 * its menu entries. It adds a PMX_ROOT popup with one child popup, PMX_0031, and both use the same
 * localized caption. It then tries to set an icon on the root menu and logs any failure instead of
 * throwing it. Menu events go to the base class; the switch has no cases of its own.
 */
using Fensanix.Foundation.Globalization;
using Fensanix.Foundation.SboGui;
using Fensanix.Foundation.SboGui.Forms;
using Fensanix.Foundation.SboGui.Utilities;
using Fensanix.Foundation.Utilities;
using Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Forms;
using SAPbouiCOM;
using System;
using System.IO;
using System.Reflection;

namespace Fensanix.Sbo.Logex.Dordavan.AddOnPlugin
{
  public class PmxDordavanAddOnPlugin : SboAddOnPlugin
  {
    #region Private Member

    private FormHelper m_formHelper = null;

    #endregion Private Member

    /// <summary>
    /// Licence type passed when the form is registered.
    /// </summary>
    private string m_mainLicenseType = "AddOnUser";

    #region Logger

    private static readonly Fensanix.Foundation.Diagnostics.ILog s_log =
        Fensanix.Foundation.Diagnostics.LogProvider.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    #endregion Logger

    #region Constructors

    public PmxDordavanAddOnPlugin(SboAddOn addOn)
        : base(addOn)
    { }

    #endregion Constructors

    #region Public Methods

    public override void InitializePlugin()
    {
      RegisterForms();

      base.InitializePlugin();
    }

    private void RegisterForms()
    {
      // Only the production order form is registered here.
      AddOn.RegisterSboForm(typeof(PmxDordavanProductionOrderForm), new string[] { this.m_mainLicenseType });
    }

    #endregion Public Methods

    #region Internal Event Handlers

    public override void OnMenuEvent(MenuEventArgs e)
    {
      base.OnMenuEvent(e);

      if (!e.BeforeAction)
      {
        switch (e.MenuUID)
        {
          default:
            break;
        }
      }
    }

    public override void AddMenuItems(SAPbouiCOM.Application application, MenuItem rootMenuItem, MenuItem addOnMenuItem)
    {
      base.AddMenuItems(application, rootMenuItem, addOnMenuItem);

      MenuItem pmxRootMenuItem = SboApplicationHelper.AddMenuItem(
          application,
          rootMenuItem, "PMX_ROOT",
          LocalizerHelper.GetMessage(
              AddOn.ScreenLocalizer,
              "Logex.AddOn.Menu.Root"),
          BoMenuType.mt_POPUP, false);

      // The child popup uses the same caption key as the root, so both show the same text.
      SboApplicationHelper.AddMenuItem(
          application,
          pmxRootMenuItem, "PMX_0031",
          LocalizerHelper.GetMessage(
              AddOn.ScreenLocalizer,
              "Logex.AddOn.Menu.Root"),
          BoMenuType.mt_POPUP, false);

      //set root menu image
      try
      {
        // The icon path is resolved next to the executing assembly, so Resources\Fensanix.jpg has
        // to be deployed beside the plugin DLL.
        string iconpath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources\\Fensanix.jpg");

        // Setting the image can throw; the menu entries are already added, so a failure only costs
        // the icon.
        pmxRootMenuItem.Image = iconpath;
      }
      catch (Exception ex)
      {
        // The exception and the attempted path are logged as two separate entries.
        s_log.Error("", ex);
        s_log.ErrorFormat("Load image failed. Path: '{0}'", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources\\Fensanix.jpg"));
      }
    }

    #endregion Eventhandler
  }
}
