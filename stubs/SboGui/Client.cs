// Stand-in for the SBO client (SAPbouiCOM), a host program that is not rebuilt: an in-memory client
// that keeps its menus and forms, with their items and values, and draws nothing. Besides what the
// add-on calls, it offers the user's side for the host program, tests and tries: open the production
// order form, click an item, enter a value, click a matrix cell, press a menu, answer the next message
// box; every action, message box and status bar message is printed to the console.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.SboGui;
using Fensanix.Foundation.SboGui.Controls;
using Fensanix.Foundation.SboGui.Controls.ComboBox;
using Fensanix.Foundation.SboGui.Controls.Matrix;

namespace SAPbouiCOM
{
    public enum BoMenuType
    {
        mt_STRING,
        mt_POPUP
    }

    public enum BoAutoManagedAttr
    {
        ama_Visible
    }

    public enum BoModeVisualBehavior
    {
        mvb_False,
        mvb_True
    }

    /// <summary>
    /// An item of a form.
    /// </summary>
    public interface Item
    {
        /// <summary>
        /// Sets the attribute for the form modes in the mask (1 Ok and Update, 4 Find, -1 all).
        /// </summary>
        void SetAutoManagedAttribute(BoAutoManagedAttr attribute, int autoManagedModes, BoModeVisualBehavior value);
    }

    /// <summary>
    /// A matrix item.
    /// </summary>
    public interface Matrix
    {
        void FlushToDataSource();
    }

    /// <summary>
    /// The user's saved layout settings of a form, applied to one matrix.
    /// </summary>
    public class FormSettings
    {
        public bool Enabled { get; set; }
        public string MatrixUID { get; set; }
    }

    public class MenuItem
    {
        private string m_image;

        public MenuItem(string uid, string caption, BoMenuType type)
        {
            UID = uid;
            String = caption;
            Type = type;
        }

        public string UID { get; }
        public string String { get; }
        public BoMenuType Type { get; }
        public List<MenuItem> SubMenus { get; } = new List<MenuItem>();

        /// <summary>
        /// The icon file; it must exist.
        /// </summary>
        public string Image
        {
            get { return m_image; }
            set
            {
                if (!File.Exists(value)) throw new FileNotFoundException("Menu image not found", value);
                m_image = value;
            }
        }
    }

    /// <summary>
    /// A form of the client: its items, data sources, mode and menu states.
    /// </summary>
    public class Form
    {
        public Form(Application application, string uniqueID, string typeEx)
        {
            Application = application;
            UniqueID = uniqueID;
            TypeEx = typeEx;
            Items = new ItemCollection(this);
            DataTables = new DataTableCollection(application.Connection);
        }

        public Application Application { get; }
        public string UniqueID { get; }
        public string TypeEx { get; }
        public string Title { get; set; }
        public Size Size { get; set; } = new Size(600, 450);
        public Point Location { get; set; }
        public SboFormMode Mode { get; set; } = SboFormMode.Ok;
        public string ActiveItem { get; set; }
        public int Frozen { get; set; }
        public FormSettings Settings { get; } = new FormSettings();
        public ItemCollection Items { get; }
        public DataTableCollection DataTables { get; }
        public UserDataSourceCollection UserDataSources { get; } = new UserDataSourceCollection();
        public DBDataSourceCollection DBDataSources { get; } = new DBDataSourceCollection();

        /// <summary>
        /// Record browsing and refresh start disabled; a form enables them itself.
        /// </summary>
        public HashSet<string> DisabledMenus { get; } = new HashSet<string> { "1288", "1289", "1290", "1291", "1304" };

        /// <summary>
        /// The add-on form that handles this form's events.
        /// </summary>
        public SboForm Owner { get; set; }
    }

    /// <summary>
    /// The client application.
    /// </summary>
    public class Application
    {
        private static readonly ILog s_log = LogProvider.GetLogger(typeof(Application));
        private int m_formCount;

        public Application(PmxDbConnection connection)
        {
            Connection = connection;
            Menus.Add(new MenuItem("43520", "Modules", BoMenuType.mt_POPUP));
        }

        /// <summary>
        /// The connection through which the client reads the company's documents.
        /// </summary>
        public PmxDbConnection Connection { get; }
        public List<MenuItem> Menus { get; } = new List<MenuItem>();
        public Dictionary<string, Form> Forms { get; } = new Dictionary<string, Form>();
        public string StatusBar { get; private set; }
        public Fensanix.Foundation.SboGui.SboStatusBarMessageType StatusBarType { get; private set; }
        public List<string> MessageBoxes { get; } = new List<string>();
        public Queue<DialogResult> MessageBoxAnswers { get; } = new Queue<DialogResult>();

        public event Action<MenuEventArgs> MenuEvent;
        public event Action<Form> FormOpened;

        public MenuItem FindMenu(string uid)
        {
            var pending = new Stack<MenuItem>(Menus);
            while (pending.Count > 0)
            {
                MenuItem menu = pending.Pop();
                if (menu.UID == uid) return menu;
                foreach (MenuItem sub in menu.SubMenus) pending.Push(sub);
            }
            return null;
        }

        /// <summary>
        /// The user opens a production order: system form 65211 with its buttons 1 and 2, the
        /// warehouse (78), Logex's buttons PMX_B_02 and PMX_B_06, and the order's row in OWOR.
        /// </summary>
        public Form OpenProductionOrder(int docEntry)
        {
            var form = new Form(this, "F_" + ++m_formCount, "65211") { Title = "Production Order" };
            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (DbDataReader reader = Connection.Command("SELECT * FROM OWOR WHERE DocEntry = @p0", docEntry).ExecuteReader())
            {
                if (!reader.Read()) throw new ArgumentException("No production order " + docEntry);
                for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = Convert.ToString(reader.GetValue(i));
            }
            form.DBDataSources.Add("OWOR", new SboDBDataSource(row));
            AddButton(form, "1", "OK", 5);
            AddButton(form, "2", "Cancel", 75);
            AddButton(form, "PMX_B_06", "Print item labels", 345);
            AddButton(form, "PMX_B_02", "Generate weigh order", 470);
            SboEditText warehouse = form.Items.Add<SboEditText>("78");
            warehouse.Value = row["Warehouse"];
            warehouse.Location = new Point(120, 50);
            warehouse.Size = new Size(80, 14);
            AddForm(form);
            return form;
        }

        public void ClickItem(string formUID, string itemUID)
        {
            Form form = Forms[formUID];
            var button = Input<SboButton>(form, itemUID);
            Print("click " + itemUID + " on " + formUID);
            var e = new SboButtonEventArgs();
            Raise(() => button.OnClick(e));
            if (e.Cancel) return;
            if (itemUID == "1" && form.Mode == SboFormMode.Update) form.Mode = SboFormMode.Ok;
            if (itemUID == "2") CloseForm(form);
        }

        /// <summary>
        /// The user types into an edit text or picks a combo box value.
        /// </summary>
        public void EnterValue(string formUID, string itemUID, string value)
        {
            Form form = Forms[formUID];
            var control = Input<SboControl>(form, itemUID);
            Print("enter '" + value + "' in " + itemUID + " on " + formUID);
            var comboBox = control as SboComboBox;
            if (comboBox != null) comboBox.SetSelection(value);
            else ((SboEditText)control).Value = value;
            UserChanged(form, control);
        }

        /// <summary>
        /// The user clicks a matrix cell (row 0 is the title row): the matrix hears of it before and
        /// after the action, and a check box cell of an editable column toggles in between.
        /// </summary>
        public void ClickMatrixCell(string formUID, string matrixUID, string columnUID, int row)
        {
            Form form = Forms[formUID];
            var matrix = Input<SboMatrix>(form, matrixUID);
            Print("click " + matrixUID + " cell " + columnUID + "/" + row + " on " + formUID);
            var before = new SboMatrixEventArgs(columnUID, row, true);
            Raise(() => matrix.OnClick(before));
            if (before.Cancel) return;
            SboMatrixColumn column = matrix.Columns.First(c => c.UniqueID == columnUID);
            if (row > 0 && column is SboMatrixCheckBoxColumn && column.Editable)
            {
                matrix.Rows[row - 1][columnUID] = matrix.Rows[row - 1][columnUID] == "Y" ? "N" : "Y";
                UserChanged(form, matrix);
            }
            Raise(() => matrix.OnClick(new SboMatrixEventArgs(columnUID, row, false)));
        }

        /// <summary>
        /// The user presses a menu, on a form or (formUID null) on none; a disabled menu does nothing.
        /// The Find menu (1281) puts the form in Find mode.
        /// </summary>
        public void PressMenu(string formUID, string menuUID)
        {
            Form form = formUID == null ? null : Forms[formUID];
            if (form != null && form.DisabledMenus.Contains(menuUID))
            {
                Print("menu " + menuUID + " is disabled on " + formUID);
                return;
            }
            Print("menu " + menuUID + (form == null ? "" : " on " + formUID));
            var before = new MenuEventArgs(menuUID, true);
            Raise(() => RaiseMenuEvent(form, before));
            if (before.Cancel) return;
            if (menuUID == "1281" && form != null) form.Mode = SboFormMode.Find;
            Raise(() => RaiseMenuEvent(form, new MenuEventArgs(menuUID, false)));
        }

        public void AnswerNextMessageBox(DialogResult answer)
        {
            MessageBoxAnswers.Enqueue(answer);
        }

        public void AddForm(Form form)
        {
            if (Forms.ContainsKey(form.UniqueID)) return;
            Forms.Add(form.UniqueID, form);
            Print("form " + form.UniqueID + " (" + form.TypeEx + ") opened");
            FormOpened?.Invoke(form);
        }

        public void CloseForm(Form form)
        {
            Forms.Remove(form.UniqueID);
            Print("form " + form.UniqueID + " closed");
        }

        public DialogResult ShowMessageBox(string text, MessageBoxButtons buttons)
        {
            DialogResult answer = MessageBoxAnswers.Count > 0 ? MessageBoxAnswers.Dequeue() : DialogResult.OK;
            MessageBoxes.Add(text);
            Print("message box '" + text + "' (" + buttons + "): " + answer);
            return answer;
        }

        public void SetStatusBar(string text, Fensanix.Foundation.SboGui.SboStatusBarMessageType type)
        {
            StatusBar = text;
            StatusBarType = type;
            Print("status bar " + type + ": " + text);
        }

        private static void AddButton(Form form, string uid, string caption, int left)
        {
            SboButton button = form.Items.Add<SboButton>(uid);
            button.Caption = caption;
            button.Location = new Point(left, 400);
            button.Size = new Size(uid.Length == 1 ? 65 : 120, 19);
        }

        private static T Input<T>(Form form, string itemUID) where T : SboControl
        {
            var control = (T)form.Items[itemUID];
            if (!control.Enabled || !control.Visible) throw new InvalidOperationException("Item " + itemUID + " is disabled or hidden");
            return control;
        }

        private static void UserChanged(Form form, SboControl control)
        {
            if (control.AffectsFormMode && form.Mode == SboFormMode.Ok) form.Mode = SboFormMode.Update;
        }

        private void RaiseMenuEvent(Form form, MenuEventArgs e)
        {
            MenuEvent?.Invoke(e);
            form?.Owner?.RaiseMenuEvent(e);
        }

        /// <summary>
        /// Runs an add-on's event handler; an exception is logged and shown in the status bar.
        /// </summary>
        private void Raise(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                s_log.Error("Event handler failed", ex);
                SetStatusBar(ex.Message, Fensanix.Foundation.SboGui.SboStatusBarMessageType.Error);
            }
        }

        private static void Print(string text)
        {
            Console.WriteLine("[SBO] " + text);
        }
    }
}
