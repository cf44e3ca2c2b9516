/*
 * Blocking dialog that lists the weigh rooms for one document and lets the user tick or untick
 * them. Initialize builds the buttons, a data table and a matrix bound to it column by column,
 * then loads the rows for m_docEntry. Because that load reads m_docEntry inside Initialize,
 * docEntry has to be set before Initialize runs. Clicks on the check box column write "Y" or "N"
 * into the data table and record each room's latest state in listofChangedLinks. On OK in update
 * mode, ticked rooms that are not linked yet are inserted one by one, and all unticked rooms are
 * removed with a single delete query.
 */
using Fensanix.Foundation.Collections;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.SboGui;
using Fensanix.Foundation.SboGui.Attributes;
using Fensanix.Foundation.SboGui.Controls;
using Fensanix.Foundation.SboGui.Controls.Matrix;
using Fensanix.Foundation.SboGui.Data;
using Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Definitions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Forms
{
  [SboForm(SboFormLoadType.Blocking, PmxFormTypeDordavan.WEIGH_ROOM_SELECTION)]
  public class PmxDordavanWeighRoomSelectionForm : SboForm
  {
    #region Logger

    private static readonly ILog s_log = LogProvider.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    #endregion Logger

    #region Child Classes

    /// <summary>
    /// The matrix columns bind to data table columns by these IDs, and ExecuteQuery fills that
    /// table from the load query.
    /// </summary>
    private static class Definitions
    {
      public const string OK_BUTTON_ID = "1";

      public const string CANCEL_BUTTON_ID = "2";

      public const string DATA_TABLE_ID = "PMX_0002";
      public const string DATA_TABLE_LINE_NUM_COLUMN_ID = "LineNum";
      public const string DATA_TABLE_WEIGH_ROOM_CODE_COLUMN_ID = "Code";
      public const string DATA_TABLE_WEIGH_ROOM_NAME_COLUMN_ID = "Name";
      /// <summary>
      /// Holds "Y"/"N" text rather than a boolean, and the check box column is bound to it.
      /// </summary>
      public const string DATA_TABLE_SELECTED_COLUMN_ID = "IsActive";
      public const string DATA_TABLE_INTERNAL_KEY_COLUMN_ID = "InternalKey";

      public const string MATRIX_ID = "PMX_0013";
      public const string MATRIX_LINE_NUM_COLUMN_ID = "PMX_0014";
      public const string MATRIX_WEIGH_ROOM_CODE_COLUMN_ID = "PMX_0015";
      public const string MATRIX_WEIGH_ROOM_NAME_COLUMN_ID = "PMX_0016";
      public const string MATRIX_SELECTED_COLUMN_ID = "PMX_0017";
    }
    #endregion Child Classes

    #region Form Controls

    private SboButton m_okButton;

    private SboButton m_cancelButton;

    private SboDataTable m_DataTable;

    private SboDataTableColumn m_DataTableLineNumberColumn;

    private SboDataTableColumn m_DataTableWeighRoomCodeColumn;

    private SboDataTableColumn m_DataTableWeighRoomNameColumn;

    private SboDataTableColumn m_DataTableSelectedColumn;

    private SboMatrix m_Matrix;

    private SboMatrixEditTextColumn m_MatrixLineNumberColumn;

    private SboMatrixEditTextColumn m_MatrixWeighRoomCodeColumn;

    private SboMatrixEditTextColumn m_MatrixWeighRoomNameColumn;

    private SboMatrixCheckBoxColumn m_MatrixSelectedColumn;

    /// <summary>
    /// Used in every query this form runs, for loading, reading existing links, adding and
    /// deleting.
    /// </summary>
    private string m_docEntry;
    public string docEntry
    {
      get { return m_docEntry; }
      set { m_docEntry = value; }
    }
    #endregion Form Controls


    // WeighRoomCode ->IsActive
    private PmxDictionary<string, string> listofChangedLinks = new PmxDictionary<string, string>();

    #region Constructors

    public PmxDordavanWeighRoomSelectionForm(SboAddOn parent, string formUID, SboForm parentForm)
        : base(parent, formUID, parentForm)
    { }

    #endregion Constructors

    #region Public Methods

    public override void Initialize()
    {
      InternalSboFormObject.Settings.Enabled = true;
      
      base.Initialize();

      this.Title = "weigh room selection";
      this.Size = new Size(563, 340);
      this.Location = new Point(400, 100);

      m_okButton = Controls.Add<SboButton>(Definitions.OK_BUTTON_ID);
      m_okButton.Location = new Point(10, 275);
      m_okButton.Size = new Size(65, 19);
      m_okButton.Caption = "OK";
      m_okButton.Click += m_okButton_Click;

      m_cancelButton = Controls.Add<SboButton>(Definitions.CANCEL_BUTTON_ID);
      m_cancelButton.Location = new Point(80, 275);
      m_cancelButton.Size = new Size(65, 19);
      m_cancelButton.Caption = "Cancel";
      m_cancelButton.Click += m_cancelButton_Click;

      m_DataTable = DataTables.Add(Definitions.DATA_TABLE_ID);
      m_DataTable.Columns.Add(
          Definitions.DATA_TABLE_INTERNAL_KEY_COLUMN_ID,
          SboDataTableColumnType.Int);
      m_DataTableLineNumberColumn = m_DataTable.Columns.Add(
          Definitions.DATA_TABLE_LINE_NUM_COLUMN_ID,
          SboDataTableColumnType.Int);
      m_DataTableWeighRoomCodeColumn = m_DataTable.Columns.Add(
          Definitions.DATA_TABLE_WEIGH_ROOM_CODE_COLUMN_ID,
          SboDataTableColumnType.Text);
      m_DataTableWeighRoomNameColumn = m_DataTable.Columns.Add(
          Definitions.DATA_TABLE_WEIGH_ROOM_NAME_COLUMN_ID,
          SboDataTableColumnType.Text);
      m_DataTableSelectedColumn = m_DataTable.Columns.Add(
          Definitions.DATA_TABLE_SELECTED_COLUMN_ID,
          SboDataTableColumnType.Text);

      m_Matrix = Controls.Add<SboMatrix>(Definitions.MATRIX_ID);
      m_Matrix.Location = new Point(10, 10);
      m_Matrix.Size = new Size(515, 255);
      // Several rows can be selected at once, but a click records only the row that was clicked.
      m_Matrix.SelectionMode = SboMatrixSelectionMode.MULTI_SELECTION;
      m_Matrix.Click += m_Matrix_Click;


      m_MatrixLineNumberColumn = m_Matrix.Columns.Add<SboMatrixEditTextColumn>(Definitions.MATRIX_LINE_NUM_COLUMN_ID);
      m_MatrixLineNumberColumn.Title = "#";
      m_MatrixLineNumberColumn.Width = 30;
      m_MatrixLineNumberColumn.Editable = false;
      m_MatrixLineNumberColumn.BindDataTable(m_DataTableLineNumberColumn);

      m_MatrixWeighRoomCodeColumn = m_Matrix.Columns.Add<SboMatrixEditTextColumn>(Definitions.MATRIX_WEIGH_ROOM_CODE_COLUMN_ID);
      m_MatrixWeighRoomCodeColumn.Title = "Code";
      m_MatrixWeighRoomCodeColumn.Width = 80;
      m_MatrixWeighRoomCodeColumn.Editable = false;
      m_MatrixWeighRoomCodeColumn.BindDataTable(m_DataTableWeighRoomCodeColumn);

      m_MatrixWeighRoomNameColumn = m_Matrix.Columns.Add<SboMatrixEditTextColumn>(Definitions.MATRIX_WEIGH_ROOM_NAME_COLUMN_ID);
      m_MatrixWeighRoomNameColumn.Title = "Weigh room";
      m_MatrixWeighRoomNameColumn.Width = 300;
      m_MatrixWeighRoomNameColumn.Editable = false;
      m_MatrixWeighRoomNameColumn.BindDataTable(m_DataTableWeighRoomNameColumn);

      m_MatrixSelectedColumn = m_Matrix.Columns.Add<SboMatrixCheckBoxColumn>(Definitions.MATRIX_SELECTED_COLUMN_ID);
      m_MatrixSelectedColumn.Title = "Selected";
      m_MatrixSelectedColumn.Width = 80;
      // The only editable column, so the check box is the only change the user can make.
      m_MatrixSelectedColumn.Editable = true;
      m_MatrixSelectedColumn.BindDataTable(m_DataTableSelectedColumn);
     
      // Called last, once every matrix column is bound, so the loaded rows appear in all four
      // columns.
      LoadFormData();
    }

    private void m_Matrix_Click(object sender, SboMatrixEventArgs e)
    {
      // Row 0 is the header, and clicks on it are cancelled before any row index is worked out.
      if (e.Row == 0)
      {
        e.Cancel = true;
        return;
      }

      // Runs for both the before and the after event of the click.
      m_Matrix.SelectRow(e.Row);


      // Only the after event sees the new check state. Example: a click on matrix row 3 updates
      // data table row 2.
      if (!e.BeforeAction && e.ColumnID == Definitions.MATRIX_SELECTED_COLUMN_ID)
      {
        bool isSelected = m_Matrix.GetCell<SboMatrixCheckBoxCell>(Definitions.MATRIX_SELECTED_COLUMN_ID, e.Row).Checked;
        m_DataTable.SetValue(Definitions.DATA_TABLE_SELECTED_COLUMN_ID, e.Row - 1, isSelected ? "Y" : "N");

        // The changed room is taken from the clicked row, as a 0-based data table row like the one
        // written above; with multi-selection on, other selected rows are left out.
        int selectedRowIndex = e.Row - 1;
        string selectedRowWeighRoomCode = Convert.ToString(m_DataTable.Rows[selectedRowIndex][Definitions.DATA_TABLE_WEIGH_ROOM_CODE_COLUMN_ID]);
        string selectedRowIsActive = Convert.ToString(m_DataTable.Rows[selectedRowIndex][Definitions.DATA_TABLE_SELECTED_COLUMN_ID]);
        // Only the last state per room code is kept, so ticking and then unticking a room leaves
        // "N" for it.
        if (!listofChangedLinks.ContainsKey(selectedRowWeighRoomCode))
        {
          listofChangedLinks.Add(selectedRowWeighRoomCode, selectedRowIsActive);
        }
        else
        {
          listofChangedLinks[selectedRowWeighRoomCode] = selectedRowIsActive;
        }
      }
    }

    private void LoadFormData()
    {
      try
      {
        // The query text depends on the database tool of the connection as well as on m_docEntry.
        string query = SboCommands.GetQueryGetLinkedWeighRooms(m_docEntry, Parent.SboConnection.DbTool);
        m_DataTable.ExecuteQuery(query);
        RefreshFormData();
        m_Matrix.InternalSboMatrixObject.FlushToDataSource();
      }
      catch (Exception ex)
      {
        // A failed load is logged at debug level and shown on the status bar instead of being
        // thrown.
        s_log.Debug(ex.Message, ex);
        Parent.SetStatusBarMessage(ex.Message, SboStatusBarMessageTime.Medium, SboStatusBarMessageType.Error);
      }
    }

    private void RefreshFormData()
    {
      m_Matrix.LoadFromDataSource();
    }

    #endregion Public Methods

    #region Eventhandlers

     void m_okButton_Click(object sender, SboButtonEventArgs e)
    {
      List<string> listOfUnselected = new List<string>();
      List<string> listOfSelected = new List<string>();
      // Only UPDATE mode writes anything; in any other mode the OK click stores no changes.
      switch (FormMode)
      {
        case SboFormMode.UPDATE:
          foreach (string weighRoomCode in listofChangedLinks.Keys)
          {
            if (listofChangedLinks[weighRoomCode] == "Y")
            {
              listOfSelected.Add(weighRoomCode);
            }
            else
            {
              listOfUnselected.Add(weighRoomCode);
            }
          }

          // Reads the links already stored for this document, so that rooms already linked are not
          // inserted again.
          string query = SboCommands.GetQueryGetLinkedWeighRoomsForDocEntry(m_docEntry, Parent.SboConnection.DbTool);
          using (ISboRecordset existingLinks = SboRecordsetHelper.RunQuery(
                                                           s_log,
                                                           query, Parent.SboConnection))
          {
            while (!existingLinks.EoF)
            {
              string weighRoomCode = existingLinks.GetTypedValue<string>("WeighRoomCode");
              // Example: if rooms A and B were ticked and A is already linked, only B is left to
              // insert.
              if (listOfSelected.Contains(weighRoomCode))
              {
                listOfSelected.Remove(weighRoomCode);
              }

              existingLinks.MoveNext();
            }
          }
       


          // Each room gets its own connection and retried transaction rather than one transaction
          // for the whole list.
          foreach (string code in listOfSelected)
          {
            using (PmxDbConnection dbConn = PmxDbConnectionMgr.GI.GetOpenDbConnection())
            {
              dbConn.InvokeMethodInTransactionWithRetries<object>(
                     (dbConnection, args) =>
                     {
                       query = SboCommands.GetQueryAddWeighRoomLinks(m_docEntry, code, Parent.SboConnection.DbTool);
                       SboRecordsetHelper.RunQueryNoReturn(s_log, query, dbConn);
                       return null;
                     });
            }
          }

          // The delete is skipped when nothing was unticked; otherwise one query covers every
          // unticked code.
          if (listOfUnselected.Count > 0)
          {
            using (PmxDbConnection dbConn = PmxDbConnectionMgr.GI.GetOpenDbConnection())
            {
              dbConn.InvokeMethodInTransactionWithRetries<object>(
                     (dbConnection, args) =>
                     {
                       query = SboCommands.GetQueryDeleteWeighRoomLinks(m_docEntry, listOfUnselected, Parent.SboConnection.DbTool);
                       SboRecordsetHelper.RunQueryNoReturn(s_log, query, dbConn);
                       return null;
                     });
            }
          }

          break;
      }
    }
    #endregion Eventhandlers

    /// <summary>
    /// Does nothing itself, so changes recorded in listofChangedLinks are not written when Cancel
    /// is pressed.
    /// </summary>
    private void m_cancelButton_Click(object sender, SboButtonEventArgs e)
    {
      
    }
  }
}
