// Stand-in for the add-on framework's controls and data (Fensanix.Foundation.SboGui.Controls[.ComboBox,
// .Matrix], .Data): the items of a stand-in client form keep their values, captions, sizes, positions and
// states here; data tables are filled from the company database.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.SboGui.Data;

namespace Fensanix.Foundation.SboGui.Controls
{
    /// <summary>
    /// An item of a form.
    /// </summary>
    public class SboControl : SAPbouiCOM.Item
    {
        private bool m_visible = true;
        private int m_visibleModes = -1;

        public SAPbouiCOM.Form Form { get; private set; }
        public string UniqueID { get; private set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public int Width { get { return Size.Width; } }
        public int Height { get { return Size.Height; } }
        public bool Enabled { get; set; } = true;
        public string LinkTo { get; set; }
        public string LocalizationKey { get; set; }

        /// <summary>
        /// Whether a user's change switches the form from Ok to Update mode.
        /// </summary>
        public bool AffectsFormMode { get; set; } = true;

        /// <summary>
        /// Shown when set visible and auto-managed visible in the form's mode.
        /// </summary>
        public bool Visible
        {
            get { return m_visible && (m_visibleModes & (Form.Mode == SboFormMode.Find ? 4 : 1)) != 0; }
            set { m_visible = value; }
        }

        public SAPbouiCOM.Item InternalSboItemObject { get { return this; } }

        void SAPbouiCOM.Item.SetAutoManagedAttribute(SAPbouiCOM.BoAutoManagedAttr attribute, int autoManagedModes, SAPbouiCOM.BoModeVisualBehavior value)
        {
            m_visibleModes = value == SAPbouiCOM.BoModeVisualBehavior.mvb_True ? m_visibleModes | autoManagedModes : m_visibleModes & ~autoManagedModes;
        }

        internal void Attach(SAPbouiCOM.Form form, string uid)
        {
            Form = form;
            UniqueID = uid;
        }
    }

    public class SboButtonEventArgs : EventArgs
    {
        /// <summary>
        /// Stops the client's own action of the click.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class SboButton : SboControl
    {
        public string Caption { get; set; }

        public event EventHandler<SboButtonEventArgs> Click;

        internal void OnClick(SboButtonEventArgs e)
        {
            Click?.Invoke(this, e);
        }
    }

    public class SboStaticText : SboControl
    {
        public string Caption { get; set; }
    }

    public class SboLinkedButton : SboControl
    {
        public SboBusinessObjectType LinkedBusinessObject { get; set; }
    }

    public class SboEditText : SboControl
    {
        private string m_value;
        private SboUserDataSource m_dataSource;

        /// <summary>
        /// The text; a bound edit text shows and writes its data source.
        /// </summary>
        public string Value
        {
            get { return m_dataSource != null ? m_dataSource.Value : m_value; }
            set { if (m_dataSource != null) m_dataSource.Value = value; else m_value = value; }
        }

        /// <summary>
        /// Binds to the user data source alias; with a table name it would be a DB data source field,
        /// which the stand-in does not have.
        /// </summary>
        public void BindToDataSource(string tableName, string alias)
        {
            if (!string.IsNullOrEmpty(tableName)) throw new NotSupportedException("Only user data sources can be bound");
            m_dataSource = Form.UserDataSources[alias];
        }
    }
}

namespace Fensanix.Foundation.SboGui.Controls.ComboBox
{
    public class SboValidValue
    {
        public SboValidValue(string value, string description)
        {
            Value = value;
            Description = description;
        }

        public string Value { get; }
        public string Description { get; }
    }

    public class SboValidValues : List<SboValidValue>
    {
        public void Add(string value, string description)
        {
            Add(new SboValidValue(value, description));
        }
    }

    public class SboComboBox : SboControl
    {
        public SboValidValues ValidValues { get; } = new SboValidValues();
        public bool DisplayValidValueDescription { get; set; }

        /// <summary>
        /// The selected valid value, or null.
        /// </summary>
        public SboValidValue Selected { get; private set; }

        public string SelectedValue { get { return Selected?.Value; } }

        public void Clear()
        {
            ValidValues.Clear();
            Selected = null;
        }

        /// <summary>
        /// Selects the valid value; a value that is not valid leaves nothing selected.
        /// </summary>
        public void SetSelection(string value)
        {
            Selected = ValidValues.FirstOrDefault(v => v.Value == value);
        }
    }
}

namespace Fensanix.Foundation.SboGui.Controls.Matrix
{
    public enum SboMatrixSelectionMode
    {
        msmNone,
        MULTI_SELECTION
    }

    public class SboMatrixEventArgs : EventArgs
    {
        public SboMatrixEventArgs(string columnID, int row, bool beforeAction)
        {
            ColumnID = columnID;
            Row = row;
            BeforeAction = beforeAction;
        }

        public string ColumnID { get; }

        /// <summary>
        /// The matrix row, from 1; 0 is the title row.
        /// </summary>
        public int Row { get; }
        public bool BeforeAction { get; }
        public bool Cancel { get; set; }
    }

    public class SboMatrixColumn
    {
        public string UniqueID { get; internal set; }
        public string Title { get; set; }
        public int Width { get; set; }
        public bool Editable { get; set; }
        internal string DataTableUID { get; private set; }
        internal string DataColumnUID { get; private set; }

        public void BindDataTable(SboDataTableColumn column)
        {
            BindDataTable(column.Table.UniqueID, column.UniqueID);
        }

        public void BindDataTable(string dataTableUid, string columnUid)
        {
            DataTableUID = dataTableUid;
            DataColumnUID = columnUid;
        }
    }

    public class SboMatrixEditTextColumn : SboMatrixColumn
    {
    }

    /// <summary>
    /// A check box column; its cells hold "Y" or "N".
    /// </summary>
    public class SboMatrixCheckBoxColumn : SboMatrixColumn
    {
    }

    public class SboMatrixLinkedButtonColumn : SboMatrixColumn
    {
        public SboBusinessObjectType LinkedBusinessObject { get; set; }
    }

    public class SboMatrixColumns : List<SboMatrixColumn>
    {
        public T Add<T>(string uid) where T : SboMatrixColumn, new()
        {
            var column = new T { UniqueID = uid };
            Add(column);
            return column;
        }
    }

    /// <summary>
    /// A cell of the matrix.
    /// </summary>
    public class SboMatrixCell
    {
        internal SboMatrix Matrix { get; set; }
        internal string ColumnUID { get; set; }
        internal int Row { get; set; }

        public string Value { get { return Matrix.Rows[Row - 1][ColumnUID]; } }
    }

    public class SboMatrixCheckBoxCell : SboMatrixCell
    {
        public bool Checked { get { return Value == "Y"; } }
    }

    public class SboMatrix : SboControl, SAPbouiCOM.Matrix
    {
        public SboMatrixSelectionMode SelectionMode { get; set; }
        public SboMatrixColumns Columns { get; } = new SboMatrixColumns();
        public SortedSet<int> SelectedRows { get; } = new SortedSet<int>();
        public int RowCount { get { return Rows.Count; } }
        public SAPbouiCOM.Matrix InternalSboMatrixObject { get { return this; } }

        /// <summary>
        /// The cell values by column of each row (row 1 first).
        /// </summary>
        internal List<Dictionary<string, string>> Rows { get; } = new List<Dictionary<string, string>>();

        public event EventHandler<SboMatrixEventArgs> Click;

        public T GetCell<T>(string columnUid, int row) where T : SboMatrixCell, new()
        {
            return new T { Matrix = this, ColumnUID = columnUid, Row = row };
        }

        /// <summary>
        /// Selects the row; with multi-selection the rows selected before stay selected.
        /// </summary>
        public void SelectRow(int row)
        {
            if (SelectionMode == SboMatrixSelectionMode.msmNone) return;
            SelectedRows.Add(row);
        }

        /// <summary>
        /// Fills the rows from the data table columns that the columns are bound to.
        /// </summary>
        public void LoadFromDataSource()
        {
            Rows.Clear();
            SelectedRows.Clear();
            var bound = Columns.Where(c => c.DataTableUID != null).ToList();
            if (bound.Count == 0) return;
            for (int row = 0; row < Form.DataTables[bound[0].DataTableUID].Rows.Count; row++)
            {
                Rows.Add(bound.ToDictionary(c => c.UniqueID,
                    c => Convert.ToString(Form.DataTables[c.DataTableUID].Rows[row][c.DataColumnUID], CultureInfo.InvariantCulture)));
            }
        }

        void SAPbouiCOM.Matrix.FlushToDataSource()
        {
            foreach (SboMatrixColumn column in Columns.Where(c => c.DataTableUID != null))
            {
                for (int row = 0; row < Rows.Count; row++) Form.DataTables[column.DataTableUID].SetValue(column.DataColumnUID, row, Rows[row][column.UniqueID]);
            }
        }

        internal void OnClick(SboMatrixEventArgs e)
        {
            Click?.Invoke(this, e);
        }
    }
}

namespace Fensanix.Foundation.SboGui.Data
{
    public enum SboDataTableColumnType
    {
        Int,
        Text
    }

    public enum SboUserDataSourceDataType
    {
        ctDate
    }

    public class SboDataTableColumn
    {
        public SboDataTable Table { get; internal set; }
        public string UniqueID { get; internal set; }
        public SboDataTableColumnType Type { get; internal set; }
    }

    public class SboDataTableColumns : List<SboDataTableColumn>
    {
        private readonly SboDataTable m_table;

        public SboDataTableColumns(SboDataTable table)
        {
            m_table = table;
        }

        public SboDataTableColumn Add(string uid, SboDataTableColumnType type)
        {
            var column = new SboDataTableColumn { Table = m_table, UniqueID = uid, Type = type };
            Add(column);
            return column;
        }
    }

    /// <summary>
    /// A table of values held by a form.
    /// </summary>
    public class SboDataTable
    {
        private readonly PmxDbConnection m_connection;

        public SboDataTable(string uid, PmxDbConnection connection)
        {
            UniqueID = uid;
            m_connection = connection;
            Columns = new SboDataTableColumns(this);
        }

        public string UniqueID { get; }
        public SboDataTableColumns Columns { get; }
        public List<Dictionary<string, object>> Rows { get; } = new List<Dictionary<string, object>>();

        /// <summary>
        /// Replaces the columns and rows with the query's result; the columns take the result's aliases.
        /// </summary>
        public void ExecuteQuery(string sql)
        {
            Columns.Clear();
            Rows.Clear();
            using (DbDataReader reader = m_connection.CreateCommand(sql).ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    Type type = reader.GetFieldType(i);
                    Columns.Add(reader.GetName(i), type == typeof(int) || type == typeof(long) ? SboDataTableColumnType.Int : SboDataTableColumnType.Text);
                }
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    Rows.Add(row);
                }
            }
        }

        public void SetValue(string columnUid, int row, object value)
        {
            Rows[row][columnUid] = value;
        }
    }

    public class SboUserDataSource
    {
        public SboUserDataSource(SboUserDataSourceDataType dataType)
        {
            DataType = dataType;
        }

        public SboUserDataSourceDataType DataType { get; }
        public string Value { get; set; }
    }
}
