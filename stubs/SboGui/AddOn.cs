// Stand-in for the add-on framework's application layer (Fensanix.Foundation.SboGui and its
// .Attributes, .Utilities, .Forms, and Fensanix.Foundation.Globalization): the add-on with its client,
// connection, localizer and licence client; plug-ins; form registration; menus and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Globalization;
using Fensanix.Foundation.SboGui.Attributes;
using Fensanix.Foundation.SboGui.Utilities;

namespace Fensanix.Foundation.SboGui
{
    public enum SboFormMode
    {
        Find,
        Ok,
        Update,
        UPDATE = Update
    }

    /// <summary>
    /// How long a status bar message stays; the stand-in client keeps the last one.
    /// </summary>
    public enum SboStatusBarMessageTime
    {
        Short,
        Medium
    }

    public enum SboStatusBarMessageType
    {
        Information,
        Error
    }

    /// <summary>
    /// The object that a linked button opens.
    /// </summary>
    public enum SboBusinessObjectType
    {
        boItems,
        oProductionOrder
    }

    public class MenuEventArgs : EventArgs
    {
        public MenuEventArgs(string menuUID, bool beforeAction)
        {
            MenuUID = menuUID;
            BeforeAction = beforeAction;
        }

        public string MenuUID { get; }
        public bool BeforeAction { get; }

        /// <summary>
        /// Set before the action, stops it.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Stand-in for the licence server's client: it reaches no licence server and grants nothing.
    /// </summary>
    public class LicenseClient
    {
        public bool ClientIsLicensed(string module, out List<KeyValuePair<int, string[]>> conflictingItems)
        {
            conflictingItems = new List<KeyValuePair<int, string[]>>();
            return false;
        }
    }

    /// <summary>
    /// The add-on: its client, its shared SBO connection, and the forms that plug-ins register.
    /// </summary>
    public class SboAddOn
    {
        public SboAddOn(string connectionString)
        {
            PmxDbConnectionMgr.GI.ConnectionString = connectionString;
            SboConnection = PmxDbConnectionMgr.GI.GetOpenSboConnection();
            Application = new SAPbouiCOM.Application(SboConnection);
            Application.FormOpened += AttachRegisteredForms;
        }

        public SAPbouiCOM.Application Application { get; }
        public SboConnection SboConnection { get; }
        public Localizer ScreenLocalizer { get; } = new Localizer();
        public LicenseClient LicenseClient { get; } = new LicenseClient();

        /// <summary>
        /// Each registered form class with the licence types of which one must be granted.
        /// </summary>
        public Dictionary<Type, string[]> RegisteredForms { get; } = new Dictionary<Type, string[]>();

        /// <summary>
        /// The form class is attached to every client form of its form types once one of the licence
        /// types is granted.
        /// </summary>
        public void RegisterSboForm(Type formType, string[] licenseTypes)
        {
            RegisteredForms[formType] = licenseTypes;
        }

        /// <summary>
        /// Shows the form: the client form is opened if it is not yet, then the form initializes and
        /// is activated.
        /// </summary>
        public void AddUserForm(SboForm form)
        {
            Application.AddForm(form.InternalSboFormObject);
            form.Initialize();
            form.RaiseFormActivated();
        }

        public DialogResult ShowMessageBoxLocalized(string key, MessageBoxButtons buttons)
        {
            return Application.ShowMessageBox(LocalizerHelper.GetMessage(ScreenLocalizer, key), buttons);
        }

        public void SetStatusBarMessage(string text, SboStatusBarMessageTime time, SboStatusBarMessageType type)
        {
            Application.SetStatusBar(text, type);
        }

        public void SetStatusBarMessageLocalized(string key, SboStatusBarMessageTime time, SboStatusBarMessageType type)
        {
            SetStatusBarMessage(LocalizerHelper.GetMessage(ScreenLocalizer, key), time, type);
        }

        internal static string[] FormTypes(Type formClass)
        {
            SboFormAttribute attribute = formClass.GetCustomAttribute<SboFormAttribute>();
            return attribute == null ? new[] { formClass.Name } : attribute.FormTypes;
        }

        private void AttachRegisteredForms(SAPbouiCOM.Form form)
        {
            List<KeyValuePair<int, string[]>> conflicts;
            foreach (var registration in RegisteredForms.Where(r => FormTypes(r.Key).Contains(form.TypeEx)).ToList())
            {
                if (registration.Value.Any(licenseType => LicenseClient.ClientIsLicensed(licenseType, out conflicts)))
                {
                    ((SboForm)Activator.CreateInstance(registration.Key, this, form.UniqueID, null)).Initialize();
                }
            }
        }
    }

    /// <summary>
    /// The base of a plug-in that the add-on loads.
    /// </summary>
    public class SboAddOnPlugin
    {
        public SboAddOnPlugin(SboAddOn addOn)
        {
            AddOn = addOn;
        }

        public SboAddOn AddOn { get; }

        /// <summary>
        /// Hooks the plug-in into the add-on, so that menu events reach <see cref="OnMenuEvent"/>.
        /// </summary>
        public virtual void InitializePlugin()
        {
            AddOn.Application.MenuEvent += OnMenuEvent;
        }

        /// <summary>
        /// Hook for menu events, before and after their action.
        /// </summary>
        public virtual void OnMenuEvent(MenuEventArgs e)
        {
        }

        /// <summary>
        /// Hook for the plug-in's menu entries under the client's modules menu and the add-on's menu.
        /// </summary>
        public virtual void AddMenuItems(SAPbouiCOM.Application application, SAPbouiCOM.MenuItem rootMenuItem, SAPbouiCOM.MenuItem addOnMenuItem)
        {
        }
    }

    /// <summary>
    /// A DB data source of a form: rows of a table, values as text.
    /// </summary>
    public class SboDBDataSource
    {
        private readonly List<Dictionary<string, string>> m_rows = new List<Dictionary<string, string>>();

        public SboDBDataSource(params Dictionary<string, string>[] rows)
        {
            m_rows.AddRange(rows);
        }

        public string GetValue(string field, int row)
        {
            return m_rows[row][field];
        }
    }
}

namespace Fensanix.Foundation.SboGui.Attributes
{
    public enum SboFormLoadType
    {
        /// <summary>Attached to a client form of the form type.</summary>
        Auto,
        /// <summary>Modal.</summary>
        Blocking,
        /// <summary>A standard user form.</summary>
        WHOAmount
    }

    /// <summary>
    /// How a form class is loaded, and its form types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SboFormAttribute : Attribute
    {
        public SboFormAttribute(SboFormLoadType loadType, params string[] formTypes)
        {
            LoadType = loadType;
            FormTypes = formTypes;
        }

        public SboFormLoadType LoadType { get; }
        public string[] FormTypes { get; }
    }
}

namespace Fensanix.Foundation.SboGui.Forms
{
    /// <summary>
    /// The framework's helper for form handling.
    /// </summary>
    public class FormHelper
    {
    }
}

namespace Fensanix.Foundation.Globalization
{
    /// <summary>
    /// The UI's text catalogue; the stand-in has none, so a key is its own text.
    /// </summary>
    public class Localizer
    {
        public string GetMessage(string key)
        {
            return key;
        }
    }
}

namespace Fensanix.Foundation.SboGui.Utilities
{
    public static class SboApplicationHelper
    {
        private static int s_lastID;

        public static string GetUniqueID()
        {
            return "PMX_F" + Interlocked.Increment(ref s_lastID);
        }

        /// <summary>
        /// The menu with the unique ID, added under the parent (first when addFirst) unless the client has it.
        /// </summary>
        public static SAPbouiCOM.MenuItem AddMenuItem(SAPbouiCOM.Application application, SAPbouiCOM.MenuItem parent, string uniqueId, string caption,
            SAPbouiCOM.BoMenuType type, bool addFirst)
        {
            SAPbouiCOM.MenuItem menu = application.FindMenu(uniqueId);
            if (menu != null) return menu;
            menu = new SAPbouiCOM.MenuItem(uniqueId, caption, type);
            parent.SubMenus.Insert(addFirst ? 0 : parent.SubMenus.Count, menu);
            return menu;
        }
    }

    public static class LocalizerHelper
    {
        public static string GetMessage(Localizer localizer, string key)
        {
            return localizer.GetMessage(key);
        }

        public static string GetMessageWithParameterizedKey(Localizer localizer, string keyFormat, params object[] args)
        {
            return localizer.GetMessage(string.Format(keyFormat, args));
        }
    }
}
