// Stand-in for the add-on framework's forms (Fensanix.Foundation.SboGui.SboForm): a form class of
// the add-on wraps a form of the stand-in client, and receives its events.
using System;
using System.Collections.Generic;
using System.Drawing;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.SboGui.Controls;
using Fensanix.Foundation.SboGui.Data;

namespace Fensanix.Foundation.SboGui
{
    public class SboForm
    {
        /// <summary>
        /// Wraps the client form with the unique ID when it is open (a system form to attach to),
        /// otherwise a new client form of the class's first form type, opened by AddUserForm.
        /// </summary>
        public SboForm(SboAddOn parent, string formUID, SboForm parentForm)
        {
            Parent = parent;
            ParentForm = parentForm;
            SAPbouiCOM.Form form;
            if (!parent.Application.Forms.TryGetValue(formUID, out form))
            {
                form = new SAPbouiCOM.Form(parent.Application, formUID, SboAddOn.FormTypes(GetType())[0]);
            }
            InternalSboFormObject = form;
            form.Owner = this;
        }

        public SboAddOn Parent { get; }
        public SboForm ParentForm { get; }
        public SAPbouiCOM.Form InternalSboFormObject { get; }
        public ItemCollection Controls { get { return InternalSboFormObject.Items; } }
        public DBDataSourceCollection DBDataSources { get { return InternalSboFormObject.DBDataSources; } }
        public DataTableCollection DataTables { get { return InternalSboFormObject.DataTables; } }
        public UserDataSourceCollection UserDataSources { get { return InternalSboFormObject.UserDataSources; } }
        public string LocalizationKey { get; set; }
        public string DefButton { get; set; }

        public string Title
        {
            get { return InternalSboFormObject.Title; }
            set { InternalSboFormObject.Title = value; }
        }

        public Size Size
        {
            get { return InternalSboFormObject.Size; }
            set { InternalSboFormObject.Size = value; }
        }

        public Point Location
        {
            get { return InternalSboFormObject.Location; }
            set { InternalSboFormObject.Location = value; }
        }

        public int Width
        {
            get { return Size.Width; }
        }

        public SboFormMode FormMode
        {
            get { return InternalSboFormObject.Mode; }
            set { InternalSboFormObject.Mode = value; }
        }

        /// <summary>
        /// Builds the form; a new form starts in Ok mode.
        /// </summary>
        public virtual void Initialize()
        {
            FormMode = SboFormMode.Ok;
        }

        public void DisableMenu(string menuUID)
        {
            InternalSboFormObject.DisabledMenus.Add(menuUID);
        }

        public void EnableMenu(string menuUID)
        {
            InternalSboFormObject.DisabledMenus.Remove(menuUID);
        }

        public void SetActiveControl(SboControl control)
        {
            InternalSboFormObject.ActiveItem = control.UniqueID;
        }

        public void Close()
        {
            Parent.Application.CloseForm(InternalSboFormObject);
        }

        /// <summary>Hook: the form got the focus.</summary>
        protected virtual void OnFormActivated(SboForm sender) { }

        /// <summary>Hook: menu 1288, before and after its action.</summary>
        protected virtual void OnFirstRecordPressed(bool beforeAction) { }

        /// <summary>Hook: menu 1289, before and after its action.</summary>
        protected virtual void OnPreviousRecordPressed(bool beforeAction) { }

        /// <summary>Hook: menu 1290, before and after its action.</summary>
        protected virtual void OnNextRecordPressed(bool beforeAction) { }

        /// <summary>Hook: menu 1291, before and after its action.</summary>
        protected virtual void OnLastRecordPressed(bool beforeAction) { }

        /// <summary>Hook: the Find menu 1281, before and after the form goes to Find mode.</summary>
        protected virtual void OnFindPressed(bool beforeAction) { }

        /// <summary>Hook: the refresh menu 1304; cancelling before the action stops it.</summary>
        protected virtual void OnRefreshPressed(MenuEventArgs e) { }

        internal void RaiseFormActivated()
        {
            OnFormActivated(this);
        }

        internal void RaiseMenuEvent(MenuEventArgs e)
        {
            switch (e.MenuUID)
            {
                case "1288": OnFirstRecordPressed(e.BeforeAction); break;
                case "1289": OnPreviousRecordPressed(e.BeforeAction); break;
                case "1290": OnNextRecordPressed(e.BeforeAction); break;
                case "1291": OnLastRecordPressed(e.BeforeAction); break;
                case "1281": OnFindPressed(e.BeforeAction); break;
                case "1304": OnRefreshPressed(e); break;
            }
        }

        /// <summary>
        /// Keeps the client from repainting the form until disposed.
        /// </summary>
        public class Freezer : IDisposable
        {
            private readonly SAPbouiCOM.Form m_form;

            public Freezer(SboForm form)
            {
                m_form = form.InternalSboFormObject;
                m_form.Frozen++;
            }

            public void Dispose()
            {
                m_form.Frozen--;
            }
        }
    }

    /// <summary>
    /// The items of a form by unique ID.
    /// </summary>
    public class ItemCollection : Dictionary<string, SboControl>
    {
        private readonly SAPbouiCOM.Form m_form;

        public ItemCollection(SAPbouiCOM.Form form)
        {
            m_form = form;
        }

        /// <summary>
        /// An item that the form has.
        /// </summary>
        public T Get<T>(string uid) where T : SboControl
        {
            return (T)this[uid];
        }

        public T Add<T>(string uid) where T : SboControl, new()
        {
            var control = new T();
            control.Attach(m_form, uid);
            this[uid] = control;
            return control;
        }
    }

    public class DataTableCollection : Dictionary<string, SboDataTable>
    {
        private readonly PmxDbConnection m_connection;

        public DataTableCollection(PmxDbConnection connection)
        {
            m_connection = connection;
        }

        public SboDataTable Add(string uid)
        {
            var table = new SboDataTable(uid, m_connection);
            this[uid] = table;
            return table;
        }
    }

    public class UserDataSourceCollection : Dictionary<string, SboUserDataSource>
    {
        public SboUserDataSource Add(string uid, SboUserDataSourceDataType dataType)
        {
            var dataSource = new SboUserDataSource(dataType);
            this[uid] = dataSource;
            return dataSource;
        }
    }

    public class DBDataSourceCollection : Dictionary<string, SboDBDataSource>
    {
        public SboDBDataSource Get(string tableName)
        {
            return this[tableName];
        }
    }
}
