/*
 * Shows one weigh order on an SBO form: header fields from the order and its production order,
 * with the order lines in a read-only matrix. Initialize builds every control, then either loads
 * the order in WeighOrderEntry or puts the form in Find mode with blank, searchable fields. Every
 * load goes through LoadFormData. It picks the current or the archived order according to
 * ArchiveUse and records the source in m_loadedFrom, which the Title setter and the header and
 * line queries read. It then fills the controls in RefreshCurrentData and rebinds the matrix in
 * RefreshFormData. The record menu handlers step through orders by DocEntry. The OK button either
 * saves due date and priority or runs a search, and Close, Print and the weigh room button act on
 * the loaded WeighOrderEntry.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using Fensanix.Foundation.Collections;
using Fensanix.Foundation.Data;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Convertors;
using Fensanix.Foundation.Data.Sbo.Providers.Generics;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Data.SqlClient;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.SboGui;
using Fensanix.Foundation.SboGui.Attributes;
using Fensanix.Foundation.SboGui.Controls;
using Fensanix.Foundation.SboGui.Controls.ComboBox;
using Fensanix.Foundation.SboGui.Controls.Matrix;
using Fensanix.Foundation.SboGui.Data;
using Fensanix.Foundation.SboGui.Utilities;
using Fensanix.Foundation.Utilities;
using Fensanix.Sbo.Logex.AddOn;
using Fensanix.Sbo.Logex.AddOn.Forms;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.Providers;
using Fensanix.Sbo.Logex.Data.ViewObjects;
using System.Transactions;

namespace Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Forms
{
    /// <summary>
    /// Plugin of the Weigh order form
    /// </summary>
    [SboForm(SboFormLoadType.WHOAmount, "PMX_0068", "PMX_0060")]
    public class PmxDordavanWeighOrderForm : SboForm
    {
        #region Private and Protected members

        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILog s_log = LogProvider.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// the _ok button
        /// </summary>
        private SboButton m_okButton;

        /// <summary>
        /// cancel button
        /// </summary>
        private SboButton m_cancelButton;


        /// <summary>
        /// print button
        /// </summary>
        private SboButton m_printWeighOrderButton;

        /// <summary>
        /// the _ok button
        /// </summary>
        private SboButton m_closeButton;

        /// <summary>
        /// The weigh order status static text
        /// </summary>
        private SboStaticText m_statusStaticText;

        /// <summary>
        /// The weigh order status combo box
        /// </summary>
        private SboComboBox m_statusComboBox;

        /// <summary>
        /// The weigh order priority static text
        /// </summary>
        private SboStaticText m_priorityStaticText;

        /// <summary>
        /// The weigh order priority Combo box
        /// </summary>
        private SboComboBox m_priorityComboBox;

        /// <summary>
        /// The item code static text
        /// </summary>
        private SboStaticText m_itemCodeStaticText;

        /// <summary>
        /// The item name static text
        /// </summary>
        private SboStaticText m_itemNameStaticText;

        /// <summary>
        /// The item code edit text
        /// </summary>
        private SboEditText m_itemCodeEditText;

        /// <summary>
        /// the item name static text
        /// </summary>
        private SboEditText m_itemNameEditText;

        /// <summary>
        /// The item linked button
        /// </summary>
        private SboLinkedButton m_itemLinkedButton;

        /// <summary>
        /// The production order static text
        /// </summary>
        private SboStaticText m_productionOrderStaticText;

        /// <summary>
        /// The order linked button
        /// </summary>
        private SboLinkedButton m_productionOrderLink;

        /// <summary>
        /// The production order edit text
        /// </summary>
        private SboEditText m_productionOrderEditText;

        /// <summary>
        /// Holds the production order's DocEntry, while the visible field beside it shows the
        /// DocNum. It is 1 pixel wide and sits at the same position. The production order linked
        /// button is linked to this field, not to the DocNum field, so the link opens the order by
        /// its DocEntry.
        /// </summary>
        private SboEditText m_productionOrderDocEntryEditText;

        /// <summary>
        /// The weigh strategy edit text
        /// </summary>
        private SboEditText m_weighStrategyEditText;

        /// <summary>
        /// The weigh strategy static text
        /// </summary>
        private SboStaticText m_weighStrategyStaticText;

        /// <summary>
        /// The due date static text
        /// </summary>
        private SboStaticText m_duedateStaticText;

        /// <summary>
        /// Picklist due date edit text
        /// </summary>
        private SboEditText m_dueDateEditText;

        /// <summary>
        /// The weigh order static text
        /// </summary>
        private SboStaticText m_numberStaticText;

        /// <summary>
        /// The weigh order edit text
        /// </summary>
        private SboEditText m_numberEditText;

        /// <summary>
        /// The weigh room combo box
        /// </summary>
        private SboStaticText m_weighRoomStaticText;

        /// <summary>
        /// Button for linking weighrooms to a weighorder
        /// </summary>
        private SboButton m_btnLinkWeighRooms;

        /// <summary>
        /// The weigh items data table
        /// </summary>
        private SboDataTable m_itemsDataTable;

        /// <summary>
        /// The items matrix
        /// </summary>
        private SboMatrix m_itemsMatrix;

        /// <summary>
        /// The weigh items matrix line number column
        /// </summary>
        private SboMatrixEditTextColumn m_itemsMatrixLineNumberColumn;

        /// <summary>
        /// The weigh items matrix item code column
        /// </summary>
        private SboMatrixLinkedButtonColumn m_itemsMatrixItemCodeColumn;

        /// <summary>
        /// The weigh items matrix description column
        /// </summary>
        private SboMatrixEditTextColumn m_itemsMatrixDescriptionColumn;

        /// <summary>
        /// The weigh items matrix quantity to weigh column
        /// </summary>
        private SboMatrixEditTextColumn m_itemsMatrixQuantityToWeighColumn;

        /// <summary>
        /// The weigh items matrix weighed quantity column
        /// </summary>
        private SboMatrixEditTextColumn m_itemsMatrixWeighedQuantityColumn;

        /// <summary>
        /// The weigh items matrix open quantity column
        /// </summary>
        private SboMatrixEditTextColumn m_itemsMatrixOpenQuantityColumn;

        /// <summary>
        /// The weigh items matrix uom column
        /// </summary>
        private SboMatrixEditTextColumn m_itemsMatrixUomColumn;

        /// <summary>
        /// Suffix that marks the title while an archived order is shown. LoadFormData checks it
        /// with EndsWith before adding or removing it, so it appears at most once, no matter how
        /// often the form is reloaded.
        /// </summary>
        private string m_archivedTitlePostfix = " (archived)";

        /// <summary>
        /// The title of the form
        /// </summary>
        /// <value>The title</value>
        public new string Title
        {
            // Returns the base title as it is, including any archive suffix already applied.
            get { return base.Title; }
            set
            {
                // The setter depends on m_loadedFrom, so it only appends the suffix after an
                // archived load. Initialize assigns the title while m_loadedFrom still has its
                // default value, so the initial title gets no suffix. Assignments made directly to
                // base.Title skip this check.
                if (this.m_loadedFrom == ArchiveUse.Archive)
                {
                    // Example: after an archived load, assigning "Weigh order" stores "Weigh order
                    // (archived)".
                    base.Title = value + this.m_archivedTitlePostfix;
                }
                else
                {
                    // For a standard load, or before any load, the value is stored unchanged, so
                    // stripping the suffix in LoadFormData does not add it back.
                    base.Title = value;
                }
            }
        }

        /// <summary>
        /// Weighorder docentry to load
        /// </summary>
        /// <value>Weighorder docentry</value>
        public int? WeighOrderEntry { get; set; }

        /// <summary>
        /// The method the person who loaded the form wanted to look for the WO.
        /// </summary>
        /// <value>
        /// The ArchiveUse
        /// </value>
        public ArchiveUse ArchiveUse { get; set; }

        /// <summary>
        /// If the form was loaded from the archive or the current data.
        /// </summary>
        private ArchiveUse m_loadedFrom;

        /// <summary>
        /// The refresh on activation
        /// </summary>
        private bool m_refreshOnActivation;

        /// <summary>
        /// The weigh order status combo box
        /// </summary>
        private SboEditText m_txtDummy;


        #region Data sources

        /// <summary>
        /// the due date data source.
        /// </summary>
        private SboUserDataSource m_dueDateDataSource;

        #endregion

        /// <summary>
        /// the available weigh rooms
        /// </summary>
        private PmxDictionary<string, string> m_weighLocations;

        #endregion


        #region Constructor and initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="PmxDordavanWeighOrderForm"/> class.
        /// </summary>
        /// <param name="parent">The addOn context</param>
        /// <param name="formUID">The ID of the form</param>
        /// <param name="parentForm">The parent form</param>
        public PmxDordavanWeighOrderForm(SboAddOn parent, string formUID, SboForm parentForm) :
            base(parent, formUID, parentForm)
        {
            // Starts from the global archiving setting. A caller can overwrite ArchiveUse after
            // construction, and LoadFormData reads it on every load to decide which tables it may
            // search.
            this.ArchiveUse = ArchivingInfo.GI.Use;
        }

        /// <summary>
        /// Initializes the form.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Set through the property while m_loadedFrom has its default value, so no archive
            // suffix is added here.
            Title = "Weigh order";

            // The current size is kept and restored near the end of Initialize. Until then the
            // form is 530 by 400, and the Close and Print buttons are positioned from that width.
            var oldSize = Size;
            Size = new System.Drawing.Size(530, 400);
            Location = new System.Drawing.Point(400, 100);
            LocalizationKey = "Logex.AddOn.WeighOrderForm";

            // The due date edit text is bound to this user data source, and RefreshCurrentData
            // writes dates through the data source rather than through the edit text.
            this.m_dueDateDataSource = this.UserDataSources.Add(Definitions.USER_DATA_DUE_DATE, SboUserDataSourceDataType.ctDate); // dates always use 400

            // An off-screen 1x1 edit text that does not change the form mode. When a closed order
            // is shown, RefreshCurrentData moves focus here before disabling the editable fields,
            // so focus never rests on a field that is being disabled.
            this.m_txtDummy = this.Controls.Add<SboEditText>(Definitions.TXT_DUMMY_ID);
            this.m_txtDummy.Location = new System.Drawing.Point(-10, -10);
            this.m_txtDummy.Size = new System.Drawing.Size(1, 1);
            this.m_txtDummy.AffectsFormMode = false;
            // The header fields are display-only and start disabled. RefreshCurrentData fills them
            // from the order query, and in Find mode it enables only the search fields.
            this.m_itemCodeEditText = Controls.Add<SboEditText>(Definitions.ITEM_CODE_EDIT_TEXT_ID);
            this.m_itemCodeEditText.Location = new System.Drawing.Point(Definitions.X_LOCATION_LEFT_EDIT_TEXT, 5);
            this.m_itemCodeEditText.Size = new System.Drawing.Size(Definitions.WIDTH_LEFT_EDIT_TEXT, 14);
            this.m_itemCodeEditText.Enabled = false;

            this.m_itemCodeStaticText = Controls.Add<SboStaticText>(Definitions.ITEM_CODE_STATIC_TEXT_ID);
            this.m_itemCodeStaticText.Location = new System.Drawing.Point(5, 5);
            this.m_itemCodeStaticText.Size = new System.Drawing.Size(80, 14);
            this.m_itemCodeStaticText.LinkTo = Definitions.ITEM_CODE_EDIT_TEXT_ID;
            this.m_itemCodeStaticText.Caption = "Item code";
            this.m_itemCodeStaticText.LocalizationKey = "Logex.AddOn.WeighOrderForm.LblItemCode";

            this.m_itemLinkedButton = Controls.Add<SboLinkedButton>(Definitions.ITEM_CODE_LINKED_BUTTON_ID);
            // Placed 15 pixels left of the item code field: 120 - 15 gives x 105, between the
            // label and the field.
            this.m_itemLinkedButton.Location = new System.Drawing.Point(Definitions.X_LOCATION_LEFT_EDIT_TEXT - 15, 6);
            // Opens the item master record for the code shown in the item code field it is linked
            // to.
            this.m_itemLinkedButton.LinkedBusinessObject = SboBusinessObjectType.boItems;
            this.m_itemLinkedButton.LinkTo = Definitions.ITEM_CODE_EDIT_TEXT_ID;
            this.m_itemLinkedButton.Size = new System.Drawing.Size(9, 9);

            this.m_itemNameEditText = Controls.Add<SboEditText>(Definitions.ITEM_NAME_EDIT_TEXT_ID);
            this.m_itemNameEditText.Location = new System.Drawing.Point(Definitions.X_LOCATION_LEFT_EDIT_TEXT, 20);
            this.m_itemNameEditText.Size = new System.Drawing.Size(Definitions.WIDTH_LEFT_EDIT_TEXT, 14);
            this.m_itemNameEditText.LinkTo = Definitions.ITEM_NAME_STATIC_TEXT_ID;
            this.m_itemNameEditText.Enabled = false;

            this.m_itemNameStaticText = Controls.Add<SboStaticText>(Definitions.ITEM_NAME_STATIC_TEXT_ID);
            this.m_itemNameStaticText.Location = new System.Drawing.Point(5, 20);
            this.m_itemNameStaticText.Size = new System.Drawing.Size(80, 14);
            this.m_itemNameStaticText.LinkTo = Definitions.ITEM_NAME_EDIT_TEXT_ID;
            this.m_itemNameStaticText.Caption = "Item name";
            this.m_itemNameStaticText.LocalizationKey = "Logex.AddOn.WeighOrderForm.LblItemName";

            // Disabled here, but RefreshCurrentData enables it in Find mode, where the text is
            // parsed as the DocEntry to search for.
            this.m_numberEditText = Controls.Add<SboEditText>(Definitions.NUMBER_EDIT_TEXT_ID);
            this.m_numberEditText.Location = new System.Drawing.Point(Definitions.COLUMN_2_EDIT_LEFT, 5);
            this.m_numberEditText.Size = new System.Drawing.Size(100, 14);
            this.m_numberEditText.LinkTo = Definitions.NUMBER_STATIC_TEXT_ID;
            this.m_numberEditText.Enabled = false;

            this.m_numberStaticText = Controls.Add<SboStaticText>(Definitions.NUMBER_STATIC_TEXT_ID);
            this.m_numberStaticText.Location = new System.Drawing.Point(Definitions.COLUMN_2_LABEL_LEFT, 5);
            this.m_numberStaticText.Size = new System.Drawing.Size(55, 14);
            this.m_numberStaticText.LinkTo = Definitions.NUMBER_EDIT_TEXT_ID;
            this.m_numberStaticText.Caption = "Number";
            this.m_numberStaticText.LocalizationKey = "Logex.AddOn.WeighOrderForm.LblNumber";

            this.m_statusComboBox = Controls.Add<SboComboBox>(Definitions.STATUS_COMBO_ID);
            this.m_statusComboBox.Location = new System.Drawing.Point(Definitions.COLUMN_2_EDIT_LEFT, 20);
            this.m_statusComboBox.Size = new System.Drawing.Size(100, 14);
            this.m_statusComboBox.Enabled = false;
            // Shows the description of the chosen value instead of its key, so users see the
            // localized status text rather than "O" or "C".
            this.m_statusComboBox.DisplayValidValueDescription = true;

            this.m_statusStaticText = Controls.Add<SboStaticText>(Definitions.STATUS_STATIC_TEXT_ID);
            this.m_statusStaticText.Location = new System.Drawing.Point(Definitions.COLUMN_2_LABEL_LEFT, 20);
            this.m_statusStaticText.Size = new System.Drawing.Size(55, 14);
            this.m_statusStaticText.LinkTo = Definitions.STATUS_COMBO_ID;
            this.m_statusStaticText.Caption = "Status";
            this.m_statusStaticText.LocalizationKey = "Logex.AddOn.WeighOrderForm.LblStatus";

            // Its keys are priority sequence numbers written as strings. The OK handler converts
            // the selected key back to an int.
            this.m_priorityComboBox = Controls.Add<SboComboBox>(Definitions.PRIORITY_COMBO_ID);
            this.m_priorityComboBox.Location = new System.Drawing.Point(Definitions.COLUMN_2_EDIT_LEFT, 35);
            this.m_priorityComboBox.Size = new System.Drawing.Size(100, 14);
            this.m_priorityComboBox.LinkTo = Definitions.PRIORITY_STATIC_TEXT_ID;
            this.m_priorityComboBox.Enabled = false;
            this.m_priorityComboBox.DisplayValidValueDescription = true;

            this.m_priorityStaticText = Controls.Add<SboStaticText>(Definitions.PRIORITY_STATIC_TEXT_ID);
            this.m_priorityStaticText.Location = new System.Drawing.Point(Definitions.COLUMN_2_LABEL_LEFT, 35);
            this.m_priorityStaticText.Size = new System.Drawing.Size(55, 14);
            this.m_priorityStaticText.LinkTo = Definitions.PRIORITY_COMBO_ID;
            this.m_priorityStaticText.Caption = "Priority";
            this.m_priorityStaticText.LocalizationKey = "Logex.AddOn.WeighOrderForm.LblPriority";

            this.m_weighStrategyEditText = Controls.Add<SboEditText>(Definitions.WEIGH_STRATEGY_TEXT_ID);
            this.m_weighStrategyEditText.Location = new System.Drawing.Point(Definitions.X_LOCATION_LEFT_EDIT_TEXT, 50);
            this.m_weighStrategyEditText.Size = new System.Drawing.Size(100, 14);
            this.m_weighStrategyEditText.LinkTo = Definitions.WEIGH_STRATEGY_STATIC_TEXT_ID;
            this.m_weighStrategyEditText.Enabled = false;

            this.m_weighStrategyStaticText = Controls.Add<SboStaticText>(Definitions.WEIGH_STRATEGY_STATIC_TEXT_ID);
            this.m_weighStrategyStaticText.Location = new System.Drawing.Point(5, 50);
            this.m_weighStrategyStaticText.Size = new System.Drawing.Size(75, 14);
            this.m_weighStrategyStaticText.LinkTo = Definitions.WEIGH_STRATEGY_TEXT_ID;
            this.m_weighStrategyStaticText.Caption = "Weigh strategy";
            this.m_weighStrategyStaticText.LocalizationKey = "Logex.AddOn.WeighOrderForm.LblWeighStrategy";

            this.m_dueDateEditText = Controls.Add<SboEditText>(Definitions.DUE_DATE_EDIT_TEXT_ID);
            this.m_dueDateEditText.Location = new System.Drawing.Point(Definitions.COLUMN_2_EDIT_LEFT, 50);
            this.m_dueDateEditText.Size = new System.Drawing.Size(100, 14);
            this.m_dueDateEditText.LinkTo = Definitions.DUE_DATE_STATIC_TEXT_ID;
            this.m_dueDateEditText.Enabled = false;
            // Bound to the due date user data source. The OK handler reads the bound value and
            // converts it back to a date.
            this.m_dueDateEditText.BindToDataSource("", Definitions.USER_DATA_DUE_DATE);

            this.m_duedateStaticText = Controls.Add<SboStaticText>(Definitions.DUE_DATE_STATIC_TEXT_ID);
            this.m_duedateStaticText.Location = new System.Drawing.Point(Definitions.COLUMN_2_LABEL_LEFT, 50);
            this.m_duedateStaticText.Size = new System.Drawing.Size(55, 14);
            this.m_duedateStaticText.LinkTo = Definitions.DUE_DATE_EDIT_TEXT_ID;
            this.m_duedateStaticText.Caption = "Due Date";
            this.m_duedateStaticText.LocalizationKey = "Logex.AddOn.WeighOrderForm.LblDueDate";

            this.m_productionOrderEditText = Controls.Add<SboEditText>(Definitions.PRODUCTION_ORDER_EDIT_TEXT_ID);
            m_productionOrderEditText.Location = new System.Drawing.Point(Definitions.COLUMN_2_EDIT_LEFT, 65);
            m_productionOrderEditText.Size = new System.Drawing.Size(100, 14);
            m_productionOrderEditText.Enabled = false;

            this.m_productionOrderDocEntryEditText = Controls.Add<SboEditText>(Definitions.PRODUCTION_ORDER_DOC_ENTRY_EDIT_TEXT_ID);
            // Shares its location with the DocNum field, and its 1 pixel width keeps it almost
            // invisible.
            m_productionOrderDocEntryEditText.Location = new System.Drawing.Point(Definitions.COLUMN_2_EDIT_LEFT, 65);
            m_productionOrderDocEntryEditText.Size = new System.Drawing.Size(1, 14);
            m_productionOrderDocEntryEditText.Visible = true;
            m_productionOrderDocEntryEditText.Enabled = false;

            this.m_productionOrderStaticText = Controls.Add<SboStaticText>(Definitions.PRODUCTION_ORDER_STATIC_TEXT_ID);
            m_productionOrderStaticText.Location = new System.Drawing.Point(Definitions.COLUMN_2_LABEL_LEFT, 65);
            m_productionOrderStaticText.Size = new System.Drawing.Size(60, 14);
            m_productionOrderStaticText.LinkTo = Definitions.PRODUCTION_ORDER_EDIT_TEXT_ID;
            m_productionOrderStaticText.Caption = "Prod. order";
            m_productionOrderStaticText.LocalizationKey = "Logex.AddOn.WeighOrder.LblProductionOrder";

            this.m_productionOrderLink = Controls.Add<SboLinkedButton>(Definitions.PRODUCTION_ORDER_LINK_ID);
            // Placed at 305 + 75 = 380, just before the production order field at x 395.
            m_productionOrderLink.Location = new System.Drawing.Point(Definitions.COLUMN_2_LABEL_LEFT + 75, 67);
            m_productionOrderLink.LinkedBusinessObject = SboBusinessObjectType.oProductionOrder;
            m_productionOrderLink.LinkTo = Definitions.PRODUCTION_ORDER_DOC_ENTRY_EDIT_TEXT_ID;
            m_productionOrderLink.Size = new System.Drawing.Size(9, 9);

            // Opens the weigh room selection for the loaded order. RefreshCurrentData enables it
            // only for orders that are not closed.
            this.m_btnLinkWeighRooms = Controls.Add<SboButton>(Definitions.BTN_LINK_WEIGH_ROOMS_ID);
            m_btnLinkWeighRooms.Location = new System.Drawing.Point(Definitions.X_LOCATION_LEFT_EDIT_TEXT, 65);
            m_btnLinkWeighRooms.Size = new System.Drawing.Size(16, 14);
            m_btnLinkWeighRooms.Caption = "...";
            m_btnLinkWeighRooms.Click += m_btnLinkWeighRooms_Click;

            this.m_weighRoomStaticText = Controls.Add<SboStaticText>(Definitions.WEIGH_ROOM_STATIC_TEXT_ID);
            m_weighRoomStaticText.Location = new System.Drawing.Point(5, 65);
            m_weighRoomStaticText.Size = new System.Drawing.Size(100, 14);
            m_weighRoomStaticText.LinkTo = Definitions.WEIGH_ROOM_COMBO_ID;
            m_weighRoomStaticText.Caption = "Weigh room";
            m_weighRoomStaticText.LocalizationKey = "Logex.AddOn.WeighOrderForm.LblWeighRoom";

            // Uses the item ID "1", which SBO treats as the form's OK button, so no caption is set
            // here. The click handler decides per form mode whether to save or to search.
            this.m_okButton = Controls.Add<SboButton>(Definitions.OK_BUTTON_ID);
            this.m_okButton.Location = new System.Drawing.Point(5, 338);
            this.m_okButton.Size = new System.Drawing.Size(65, 19);
            this.m_okButton.Click += m_okButton_Click;
            // Makes the OK button the form's default button.
            this.DefButton = Definitions.OK_BUTTON_ID;

            // Uses the item ID "2" and has no handler in this class.
            this.m_cancelButton = Controls.Add<SboButton>(Definitions.CANCEL_BUTTON_ID);
            this.m_cancelButton.Location = new System.Drawing.Point(80, 338);
            this.m_cancelButton.Size = new System.Drawing.Size(65, 19);

            this.m_closeButton = Controls.Add<SboButton>(Definitions.CLOSE_BUTTON_ID);
            this.m_closeButton.Size = new System.Drawing.Size(85, 19);
            // With the temporary width of 530, the Close button starts at 530 - 85 - 30 = 415 and
            // aligns vertically with the OK button.
            this.m_closeButton.Location = new System.Drawing.Point(this.Width - this.m_closeButton.Size.Width - 30, m_okButton.Location.Y);
            this.m_closeButton.Click += m_closeButton_Click;
            this.m_closeButton.Caption = "Close";
            this.m_closeButton.LocalizationKey = "Logex.AddOn.WeighOrderForm.BtnClose";

            this.m_printWeighOrderButton = Controls.Add<SboButton>(Definitions.PRINT_BUTTON_ID);
            this.m_printWeighOrderButton.Size = new System.Drawing.Size(85, 19);
            // Placed 10 pixels left of the Close button: 415 - 85 - 10 = 320.
            this.m_printWeighOrderButton.Location = new System.Drawing.Point(
                this.m_closeButton.Location.X - this.m_printWeighOrderButton.Size.Width - 10,
                this.m_okButton.Location.Y);
            this.m_printWeighOrderButton.Click += this.m_printWeighOrderButton_Click;
            this.m_printWeighOrderButton.Caption = "Print";
            this.m_printWeighOrderButton.LocalizationKey = "Logex.AddOn.WeighOrderForm.BtnPrint";

            // Filled by the line queries in RefreshCurrentData. The matrix columns are bound to
            // its columns in RefreshFormData.
            this.m_itemsDataTable = this.DataTables.Add(Definitions.ITEMS_DATA_TABLE_ID);

            this.m_itemsMatrix = Controls.Add<SboMatrix>(Definitions.ITEMS_MATRIX_ID);
            this.m_itemsMatrix.Location = new System.Drawing.Point(10, 105);
            this.m_itemsMatrix.Size = new System.Drawing.Size(500, 225);
            // The matrix is display-only: rows cannot be selected, every column is non-editable,
            // and RefreshCurrentData also disables the whole matrix.
            this.m_itemsMatrix.SelectionMode = SboMatrixSelectionMode.msmNone;
            this.m_itemsMatrix.LocalizationKey = "Logex.AddOn.WeighOrderForm.MatrixItems";

            // Each matrix column ID below is mapped to a data table column name in
            // RefreshFormData. Adding a column needs an entry in both places.
            this.m_itemsMatrixLineNumberColumn = this.m_itemsMatrix.Columns.Add<SboMatrixEditTextColumn>(Definitions.ITEMS_MATRIX_LINE_NUM_COLUMN_ID);
            this.m_itemsMatrixLineNumberColumn.Title = "#";
            this.m_itemsMatrixLineNumberColumn.Width = 30;
            this.m_itemsMatrixLineNumberColumn.Editable = false;

            this.m_itemsMatrixItemCodeColumn = this.m_itemsMatrix.Columns.Add<SboMatrixLinkedButtonColumn>(Definitions.ITEMS_MATRIX_ITEM_CODE_COLUMN_ID);
            this.m_itemsMatrixItemCodeColumn.Title = "Item Code";
            this.m_itemsMatrixItemCodeColumn.Width = 80;
            this.m_itemsMatrixItemCodeColumn.Editable = false;
            this.m_itemsMatrixItemCodeColumn.LinkedBusinessObject = SboBusinessObjectType.boItems;

            this.m_itemsMatrixDescriptionColumn = this.m_itemsMatrix.Columns.Add<SboMatrixEditTextColumn>(Definitions.ITEMS_MATRIX_DESCRIPTION_COLUMN_ID);
            this.m_itemsMatrixDescriptionColumn.Title = "Item Description";
            this.m_itemsMatrixDescriptionColumn.Width = 80;
            this.m_itemsMatrixDescriptionColumn.Editable = false;

            this.m_itemsMatrixQuantityToWeighColumn = this.m_itemsMatrix.Columns.Add<SboMatrixEditTextColumn>(Definitions.ITEMS_MATRIX_QUANTITY_TO_WEIGH_COLUMN_ID);
            this.m_itemsMatrixQuantityToWeighColumn.Title = "Qty. to weigh";
            this.m_itemsMatrixQuantityToWeighColumn.Width = 80;
            this.m_itemsMatrixQuantityToWeighColumn.Editable = false;

            this.m_itemsMatrixWeighedQuantityColumn = this.m_itemsMatrix.Columns.Add<SboMatrixEditTextColumn>(Definitions.ITEMS_MATRIX_WEIGHED_QUANTITY_COLUMN_ID);
            this.m_itemsMatrixWeighedQuantityColumn.Title = "Picked Qty";
            this.m_itemsMatrixWeighedQuantityColumn.Width = 80;
            this.m_itemsMatrixWeighedQuantityColumn.Editable = false;

            this.m_itemsMatrixOpenQuantityColumn = this.m_itemsMatrix.Columns.Add<SboMatrixEditTextColumn>(Definitions.ITEMS_MATRIX_OPEN_QUANTITY_COLUMN_ID);
            this.m_itemsMatrixOpenQuantityColumn.Title = "Open Qty.";
            this.m_itemsMatrixOpenQuantityColumn.Width = 80;
            this.m_itemsMatrixOpenQuantityColumn.Editable = false;

            this.m_itemsMatrixUomColumn = this.m_itemsMatrix.Columns.Add<SboMatrixEditTextColumn>(Definitions.ITEMS_MATRIX_UOM_COLUMN_ID);
            this.m_itemsMatrixUomColumn.Title = "Uom";
            this.m_itemsMatrixUomColumn.Width = 80;
            this.m_itemsMatrixUomColumn.Editable = false;

            // A form created with WeighOrderEntry already set, as the find search does, opens on
            // that order. Otherwise the form starts as a blank search form.
            if (this.WeighOrderEntry.HasValue)
            {
                this.LoadFormData(this.WeighOrderEntry.Value);
            }
            else
            {
                this.FormMode = SboFormMode.Find;
                this.ClearData();
            }

            // Add is disabled in every case. The record navigation handlers query only PMX_WOHE,
            // so navigation and refresh are enabled only when the order was not loaded from the
            // archive.
            base.DisableMenu("1282"); //Add
            if (this.m_loadedFrom != ArchiveUse.Archive)
            {
                base.EnableMenu("1290"); //Next
                base.EnableMenu("1289"); //Previous
                base.EnableMenu("1288"); //First
                base.EnableMenu("1291"); //Last
                base.EnableMenu("1304"); //Refresh
            }
            else
            {
                base.DisableMenu("1281"); //Find Mode
            }

            // Restores the size captured before the temporary 530 by 400, after all controls have
            // been placed.
            this.Size = oldSize;

            // Form settings are switched off while the matrix UID is assigned and switched on
            // again afterwards, so the settings refer to the items matrix.
            this.InternalSboFormObject.Settings.Enabled = false;
            this.InternalSboFormObject.Settings.MatrixUID = Definitions.ITEMS_MATRIX_ID;
            this.InternalSboFormObject.Settings.Enabled = true;


        }

        /// <summary>
        /// Called when close button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_closeButton_Click(object sender, SboButtonEventArgs e)
        {
            // Closes the loaded order inside a transaction. The button is enabled only for an open
            // loaded order, so WeighOrderEntry has a value here.
            using (TransactionScope transactionScope = PmxDbConnection.GetNewTransactionScope())
            {
                using (PmxDbConnection connection = PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                {
                    PmxWeighOrderProvider weighOrderProvider = new PmxWeighOrderProvider(connection);
                    using (PmxWeighOrder weighOrder = weighOrderProvider.GetBO(WeighOrderEntry.Value))
                    {
                        weighOrderProvider.CloseDocument(weighOrder);
                    }
                }

                // Commits the close. If the scope is disposed without Complete, for example
                // because CloseDocument throws, the transaction is rolled back.
                transactionScope.Complete();
            }

            // Reloads after the commit, so the form shows the new status and the controls are
            // disabled according to the closed status.
            this.LoadFormData(this.WeighOrderEntry.Value);
        }

        /// <summary>
        /// Called when the print button is clicker
        /// </summary>
        /// <param name="sender">The object that raised the event. </param>
        /// <param name="e">The event arguments. </param>
        private void m_printWeighOrderButton_Click(object sender, SboButtonEventArgs e)
        {
            // Reloads the order first, so the form matches the stored data when the report
            // selection opens. The report form gets the order's DocEntry as its key.
            this.LoadFormData(this.WeighOrderEntry.Value);

            var form = new PmxSelectReportForm(this.Parent, null);
            form.ReportType = SelectReportType.WeighOrder;
            form.Key = this.WeighOrderEntry.Value;

            this.Parent.AddUserForm(form);
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Called when the form gets activated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        protected override void OnFormActivated(SboForm sender)
        {
            base.OnFormActivated(sender);
            // Reloads at most once per request: the flag is cleared before loading, so later
            // activations do not reload again until it is set once more.
            if (this.WeighOrderEntry.HasValue && this.m_refreshOnActivation)
            {
                this.m_refreshOnActivation = false;
                this.LoadFormData(this.WeighOrderEntry.Value);
            }
        }

        /// <summary>
        /// Called before the auto-management process moves to the first record.
        /// </summary>
        /// <remarks>
        /// The call of this function is followed by OnAfterRecordPressFirst.
        /// </remarks>
        /// <param name="beforeAction">if set to <c>true</c> [before action].</param>
        protected override void OnFirstRecordPressed(bool beforeAction)
        {
            base.OnFirstRecordPressed(beforeAction);

            // All work happens in the before-action call. The after-action call only runs the base
            // handler.
            if (beforeAction)
            {
                using (TransactionScope transactionScope = PmxDbConnection.GetNewTransactionScope())
                {
                    using (PmxDbConnection dbConn =
                        PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                    {
                        // Orders by DocEntry ascending with no filter, so the first returned order
                        // is the one with the lowest DocEntry.
                        var orderClause = new System.Text.StringBuilder();
                        orderClause.Append(
                            SqlCommandHelper.EscapeTableColumnName("PMX_WOHE", "DocEntry"));

                        var orderedWeighOrders = new List<PmxWeighOrder>();
                        PmxInternalBusinessObjectHelper.GetBOsByWhereClause(s_log, dbConn, typeof(PmxWeighOrder),
                            null, orderClause.ToString(), 1, false, orderedWeighOrders);

                        // If no order exists, the form keeps its current record. RefreshFormData
                        // below still rebinds and reloads the matrix.
                        if (orderedWeighOrders.Count > 0)
                        {
                            this.LoadFormData(orderedWeighOrders[0].DocEntry.Value);
                        }
                    }

                    transactionScope.Complete();
                }

                // Runs whether or not a record was found. When one was found, LoadFormData has
                // already run this step as well.
                this.RefreshFormData();
            }
        }

        /// <summary>
        /// Called before the auto-management moves to the previous record.
        /// </summary>
        /// <remarks>The call of this function is followed by OnAfterRecordPressPrevious.</remarks>
        /// <param name="beforeAction">if set to <c>true</c> [before action].</param>
        protected override void OnPreviousRecordPressed(bool beforeAction)
        {
            base.OnPreviousRecordPressed(beforeAction);

            if (beforeAction)
            {
                using (TransactionScope transactionScope = PmxDbConnection.GetNewTransactionScope())
                {
                    using (PmxDbConnection dbConn =
                        PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                    {
                        var whereClauses = new System.Text.StringBuilder();
                        // The previous record is the highest DocEntry below the current one.
                        // Example: current 42, existing 40, 41 and 45, so the filter keeps 40 and
                        // 41 and the descending order returns 41. Without a current entry, no
                        // DocEntry bound is added.
                        if (this.WeighOrderEntry.HasValue)
                        {
                            whereClauses.AppendFormat("\r\n {0} < {1}",
                                SqlCommandHelper.EscapeTableColumnName("PMX_WOHE", "DocEntry"),
                                SqlCommandHelper.FormatAndEscapeColumnValue(this.WeighOrderEntry.Value,
                                    dbConn.DbCultureInfo));
                        }

                        var orderClause = new System.Text.StringBuilder();
                        orderClause.Append(
                            SqlCommandHelper.EscapeTableColumnName("PMX_WOHE", "DocEntry"));
                        orderClause.Append(" DESC");

                        var wos = new List<PmxWeighOrder>();
                        PmxInternalBusinessObjectHelper.GetBOsByWhereClause(s_log, dbConn, typeof(PmxWeighOrder),
                            whereClauses.ToString(), orderClause.ToString(), 1, false, wos);

                        // When the current order is already the lowest, nothing is returned and
                        // the form stays on it.
                        if (wos.Count > 0)
                        {
                            this.LoadFormData(wos[0].DocEntry.Value);
                        }
                    }

                    transactionScope.Complete();
                }

                this.RefreshFormData();
            }
        }

        /// <summary>
        /// Called before the auto-management process moves to the next record.
        /// </summary>
        /// <remarks>
        /// The call of this function is followed by OnAfterRecordPressNext.
        /// </remarks>
        /// <param name="beforeAction">if set to <c>true</c> [before action].</param>
        protected override void OnNextRecordPressed(bool beforeAction)
        {
            base.OnNextRecordPressed(beforeAction);

            if (beforeAction)
            {
                using (TransactionScope transactionScope = PmxDbConnection.GetNewTransactionScope())
                {
                    using (PmxDbConnection dbConn =
                        PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                    {
                        var whereClauses = new System.Text.StringBuilder();
                        // The next record is the lowest DocEntry above the current one. Example:
                        // current 42, existing 40, 41 and 45, so the filter keeps only 45. Without
                        // a current entry, no DocEntry bound is added.
                        if (this.WeighOrderEntry.HasValue)
                        {
                            whereClauses.AppendFormat("\r\n {0} > {1}",
                                SqlCommandHelper.EscapeTableColumnName("PMX_WOHE", "DocEntry"),
                                SqlCommandHelper.FormatAndEscapeColumnValue(this.WeighOrderEntry.Value,
                                    dbConn.DbCultureInfo));
                        }

                        var orderClause = new System.Text.StringBuilder();
                        orderClause.Append(
                            SqlCommandHelper.EscapeTableColumnName("PMX_WOHE", "DocEntry"));

                        var wos = new List<PmxWeighOrder>();
                        PmxInternalBusinessObjectHelper.GetBOsByWhereClause(s_log, dbConn, typeof(PmxWeighOrder),
                            whereClauses.ToString(), orderClause.ToString(), 1, false, wos);

                        if (wos.Count > 0)
                        {
                            this.LoadFormData(wos[0].DocEntry.Value);
                        }
                    }

                    transactionScope.Complete();
                }

                this.RefreshFormData();
            }
        }

        /// <summary>
        /// Called before the auto-management process moves to the last record.
        /// </summary>
        /// <remarks>
        /// The call of this function is followed by OnAfterRecordPressLast.
        /// </remarks>
        /// <param name="beforeAction">if set to <c>true</c> [before action].</param>
        protected override void OnLastRecordPressed(bool beforeAction)
        {
            base.OnLastRecordPressed(beforeAction);

            if (beforeAction)
            {
                using (TransactionScope transactionScope = PmxDbConnection.GetNewTransactionScope())
                {
                    using (PmxDbConnection dbConn =
                        PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                    {
                        // Orders by DocEntry descending with no filter, so the first returned
                        // order is the one with the highest DocEntry.
                        var orderClause = new System.Text.StringBuilder();
                        orderClause.Append(
                            SqlCommandHelper.EscapeTableColumnName("PMX_WOHE", "DocEntry"));
                        orderClause.Append(" DESC");

                        var orderedWeighOrders = new List<PmxWeighOrder>();
                        PmxInternalBusinessObjectHelper.GetBOsByWhereClause(s_log, dbConn, typeof(PmxWeighOrder),
                            null, orderClause.ToString(), 1, false, orderedWeighOrders);

                        if (orderedWeighOrders.Count > 0)
                        {
                            this.LoadFormData(orderedWeighOrders[0].DocEntry.Value);
                        }
                    }

                    transactionScope.Complete();
                }

                this.RefreshFormData();
            }
        }

        /// <summary>
        /// Shows a recordset from the db on the UI.
        /// </summary>
        /// <param name="weighOrderEntry">Weigh order docEntry.</param>
        public void LoadFormData(int weighOrderEntry)
        {
            // Resets the source before the lookup. If neither the current nor the archived order
            // is found, m_loadedFrom stays at its default value and the controls keep their
            // previous contents.
            this.m_loadedFrom = default(ArchiveUse);
            // The freezer scope covers all control updates, including RefreshFormData, and ends at
            // the closing brace even when an exception is thrown.
            using (new SboForm.Freezer(this))
            {
                using (PmxDbConnection dbConn = PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                {
                    PmxWeighOrderProvider weighOrderProvider = new PmxWeighOrderProvider(dbConn);
                    PmxWeighOrder weighOrder = null;
                    try
                    {
                        // ArchiveUse works as a set of flags. The current data is tried first and
                        // the archive only as a fallback. Example: with both flags set and order
                        // 17 archived, GetBO returns null, and GetArchivedBO("17") supplies the
                        // order.
                        if (this.ArchiveUse.Has(ArchiveUse.Standard))
                        {
                            weighOrder = weighOrderProvider.GetBO(weighOrderEntry);

                            if (weighOrder != null)
                            {
                                this.m_loadedFrom = ArchiveUse.Standard;
                                // Strips the suffix left by an earlier archived load. "
                                // (archived)" has 11 characters, so "Weigh order (archived)"
                                // becomes "Weigh order". The setter does not add it back because
                                // m_loadedFrom is already Standard.
                                if (this.Title.EndsWith(this.m_archivedTitlePostfix))
                                {
                                    this.Title = this.Title.Remove(this.Title.Length - m_archivedTitlePostfix.Length);
                                }

                                this.LoadFormData(weighOrder, dbConn);
                            }
                        }

                        if (weighOrder == null && this.ArchiveUse.Has(ArchiveUse.Archive))
                        {
                            // The archive lookup takes the DocEntry as a string.
                            weighOrder = weighOrderProvider.GetArchivedBO(weighOrderEntry.ToString());
                            if (weighOrder != null)
                            {
                                this.m_loadedFrom = ArchiveUse.Archive;
                                if (!this.Title.EndsWith(this.m_archivedTitlePostfix))
                                {
                                    // Writes to base.Title directly, which skips the property
                                    // setter. The setter would also append the suffix now that
                                    // m_loadedFrom is Archive.
                                    base.Title = base.Title + this.m_archivedTitlePostfix;
                                }

                                this.LoadFormData(weighOrder, dbConn);
                            }
                        }
                    }
                    finally
                    {
                        // Disposes whichever order was found, in either branch and also when
                        // filling the controls throws. The null-conditional call covers the case
                        // where no order was found.
                        weighOrder?.Dispose();
                    }
                }

                // Rebinds the matrix columns and reloads the matrix after the data table has been
                // refilled.
                this.RefreshFormData();
            }
        }

        /// <summary>
        /// Loads the pick list.
        /// </summary>
        /// <param name="weighOrder">The weigh order BO. </param>
        /// <param name="dbConn">The db conn. </param>
        private void LoadFormData(PmxWeighOrder weighOrder, PmxDbConnection dbConn)
        {
            // Fills the controls, then puts the form in Ok mode, so the record just loaded counts
            // as unchanged and the OK button does not save it again.
            this.RefreshCurrentData(weighOrder, dbConn);
            if (this.FormMode != SboFormMode.Ok)
            {
                this.FormMode = SboFormMode.Ok;
            }
        }

        /// <summary>
        /// Gets the data and refresh the current view
        /// </summary>
        /// <param name="weighOrderEntry">the entry of the selected weighorder</param>
        private void RefreshCurrentData(int weighOrderEntry)
        {
            // Reloads the order from the current data only, using GetBO and never the archive. If
            // the order no longer exists, the controls are left as they were. Unlike LoadFormData,
            // the form mode is not changed.
            using (new SboForm.Freezer(this))
            {
                using (PmxDbConnection dbConn = PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                {
                    PmxWeighOrderProvider weighOrderProvider = new PmxWeighOrderProvider(dbConn);
                    using (PmxWeighOrder weighOrder = weighOrderProvider.GetBO(weighOrderEntry))
                    {
                        if (weighOrder != null)
                        {
                            this.RefreshCurrentData(weighOrder, dbConn);
                        }
                    }
                }

                this.RefreshFormData();
            }
        }

        /// <summary>
        /// Fills the controls with the data from the provided <see cref="PmxWeighOrder"/>.
        /// </summary>
        /// <remarks>
        /// This method doesn't eat exceptions, and you use it with a transaction scope outside.
        /// </remarks>
        /// <param name="weighOrder">The <see cref="PmxWeighOrder"/> to read data from.</param>
        /// <param name="dbConn">The database connection.</param>
        private void RefreshCurrentData(PmxWeighOrder weighOrder, PmxDbConnection dbConn)
        {
            try
            {
                using (new SboForm.Freezer(this))
                {
                    // A null order means search mode. The fields used as search criteria are
                    // enabled and emptied, and the buttons that need a loaded order are disabled.
                    if (weighOrder == null)
                    {
                        this.m_numberEditText.Enabled = true;
                        this.m_dueDateEditText.Enabled = true;
                        this.m_priorityComboBox.Enabled = true;

                        this.m_btnLinkWeighRooms.Enabled = false;
                        this.m_statusComboBox.Enabled = true;

                        // Adds blank entries to both combo boxes and selects them, so a search can
                        // leave status and priority unset. The null warehouse and strategy are
                        // passed on to the weighing room lookup.
                        FillComboboxes(dbConn, null, null, true);
                        // Clearing the entry makes refresh return early, makes activation skip its
                        // reload, and removes the DocEntry bound from previous and next
                        // navigation.
                        this.WeighOrderEntry = null;
                        this.m_numberEditText.Value = "";
                        this.m_dueDateEditText.Value = null;
                        this.m_productionOrderEditText.Value = "";
                        this.m_productionOrderDocEntryEditText.Value = "";
                        this.m_itemCodeEditText.Value = "";
                        this.m_itemNameEditText.Value = "";
                        this.m_weighStrategyEditText.Value = "";
                        this.m_itemsMatrix.Enabled = false;
                        this.m_closeButton.Enabled = false;
                        this.m_printWeighOrderButton.Enabled = false;

                        // Queries the lines for entry 0 and reloads the matrix, so the lines of
                        // the previous order do not stay visible.
                        string getAllOrderLinesQuery = Logex.AddOn.SboCommands.GetAllWeighOrderLines(
                            0,
                            this.Parent.SboConnection.DbTool,
                            ArchivingInfo.GI.Derive(this.m_loadedFrom));
                        this.m_itemsDataTable.ExecuteQuery(getAllOrderLinesQuery);
                        this.m_itemsMatrix.LoadFromDataSource();

                        this.m_productionOrderLink.Visible = false;
                        this.m_itemLinkedButton.Visible = false;
                        // Puts focus on the number field, which is the first search criterion.
                        this.SetActiveControl(this.m_numberEditText);
                        return;
                    }

                    // Converts the order's status into the column value that is used as the status
                    // combo key. That value has to match one of the keys added in FillComboboxes.
                    PmxDocumentStatusConvertor statusConvertor = new PmxDocumentStatusConvertor();

                    // The header query uses the order's DocEntry, and the data source is derived
                    // from where the order was loaded, so archived orders are read from the
                    // matching tables.
                    var getOrderQuery = Logex.AddOn.SboCommands.GetWeighOrder(
                        weighOrder.DocEntry.Value,
                        this.Parent.SboConnection.DbTool,
                        ArchivingInfo.GI.Derive(this.m_loadedFrom));

                    string warehouse = null;
                    string weighStrategy = null;

                    // Only the first row is used. Without a row, the production order and item
                    // fields are emptied, and warehouse and weigh strategy stay null for the combo
                    // fill below.
                    using (DbDataReader productionOrderReader = dbConn.CreateCommand(getOrderQuery).ExecuteReader())
                    {
                        if (productionOrderReader.Read())
                        {
                            this.m_productionOrderEditText.Value =
                                Convert.ToString(productionOrderReader["DocNum"]);
                            this.m_productionOrderDocEntryEditText.Value =
                                Convert.ToString(productionOrderReader["OWOR_DocEntry"]);
                            this.m_itemCodeEditText.Value =
                                Convert.ToString(productionOrderReader["ItemCode"]);
                            this.m_itemNameEditText.Value =
                                Convert.ToString(productionOrderReader["ItemName"]);
                            warehouse =
                                Convert.ToString(productionOrderReader["Warehouse"]);
                            weighStrategy = Convert.ToString(productionOrderReader["U_PMX_WOST"]);
                            // A stored strategy code is shown through the localized key
                            // "PmxWeighStrategy.{code}". A blank code leaves the field empty.
                            if (string.IsNullOrWhiteSpace(weighStrategy))
                            {
                                this.m_weighStrategyEditText.Value = "";
                            }
                            else
                            {
                                this.m_weighStrategyEditText.Value = LocalizerHelper.GetMessageWithParameterizedKey(this.Parent.ScreenLocalizer, "PmxWeighStrategy.{0}", weighStrategy);
                            }

                        }
                        else
                        {
                            this.m_productionOrderEditText.Value = "";
                            this.m_productionOrderDocEntryEditText.Value = "";
                            this.m_itemCodeEditText.Value = "";
                            this.m_itemNameEditText.Value = "";
                            this.m_weighStrategyEditText.Value = "";
                        }
                    }


                    PmxOseWarehouseProvider warehouseProvider = new PmxOseWarehouseProvider(dbConn);
                    // The warehouse from the query is translated to its SBO warehouse code before
                    // the weighing rooms of that warehouse and strategy are loaded. No blank
                    // entries are added for a loaded order.
                    FillComboboxes(dbConn, warehouseProvider.GetSboWarehouseCodeForPmxWarehouse(warehouse), weighStrategy, false);

                    // The entry is taken from the loaded order, so Close, Print, Refresh and
                    // navigation all act on the order that is displayed, including an archived
                    // one.
                    this.WeighOrderEntry = weighOrder.DocEntry;
                    this.m_numberEditText.Value = weighOrder.DocEntry.Value.ToString();

                    // The due date edit text is bound, so the date goes through its user data
                    // source in bound-value format.
                    this.m_dueDateDataSource.Value = weighOrder.DueDate.ConvertDateToBoundEditTextValue();
                    // Selects the priority whose sequence number equals the order's priority,
                    // using the keys built from PmxPriority.Sequence.
                    this.m_priorityComboBox.SetSelection(weighOrder.Priority.ToString());
                    this.m_statusComboBox.SetSelection((string)statusConvertor.ConvertBOPropertyToColumn(weighOrder.DocStatus));

                    this.m_itemsMatrix.Enabled = false;
                    // Closing is offered only for open orders. Printing is offered for any loaded
                    // order.
                    this.m_closeButton.Enabled = weighOrder.DocStatus == PmxDocumentStatus.Open;
                    this.m_printWeighOrderButton.Enabled = true;
                    string getOrderLinesQuery = Logex.AddOn.SboCommands.GetAllWeighOrderLines(
                        weighOrder.DocEntry.Value,
                        this.Parent.SboConnection.DbTool,
                        ArchivingInfo.GI.Derive(this.m_loadedFrom));
                    this.m_itemsDataTable.ExecuteQuery(getOrderLinesQuery);
                    this.m_itemsMatrix.LoadFromDataSource();

                    this.m_itemLinkedButton.Visible = true;
                    this.m_productionOrderLink.Visible = true;

                    // Orders that are not closed keep due date, priority and the weigh room button
                    // editable. The number and status stay locked, because they only act as search
                    // fields.
                    if (weighOrder.DocStatus != PmxDocumentStatus.Closed)
                    {
                        this.m_numberEditText.Enabled = false;
                        this.m_dueDateEditText.Enabled = true;
                        this.m_priorityComboBox.Enabled = true;

                        this.m_btnLinkWeighRooms.Enabled = true;
                        this.m_statusComboBox.Enabled = false;
                    }
                    else
                    {
                        // Moves focus to the hidden dummy field before the remaining inputs are
                        // disabled.
                        this.SetActiveControl(m_txtDummy);

                        this.m_numberEditText.Enabled = false;
                        this.m_dueDateEditText.Enabled = false;
                        this.m_priorityComboBox.Enabled = false;

                        this.m_btnLinkWeighRooms.Enabled = false;
                        this.m_statusComboBox.Enabled = false;
                    }

                    this.m_itemsMatrix.LoadFromDataSource();

                    this.m_productionOrderLink.Visible = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported in the status bar without being rethrown. The
                // controls keep whatever was filled before the failure.
                s_log.Error(ex.Message, ex);
                this.Parent.SetStatusBarMessage(ex.Message, SboStatusBarMessageTime.Short, SboStatusBarMessageType.Error);
            }
        }

        /// <summary>
        /// Fills the comboboxes with the right values.
        /// </summary>
        /// <param name="dbConn">The db connection.</param>
        /// <param name="warehouse">The warehouse.</param>
        /// <param name="weighStrategy">The weigh strategy.</param>
        private void FillComboboxes(PmxDbConnection dbConn, string warehouse, string weighStrategy, bool addEmpty)
        {
            // Both combo boxes are rebuilt from scratch on every call, so repeated loads do not
            // add duplicate values.
            this.m_priorityComboBox.Clear();
            this.m_statusComboBox.Clear();

            // In search mode a blank value is listed first in both combo boxes, so "no criterion"
            // can be chosen.
            if (addEmpty)
            {
                this.m_statusComboBox.ValidValues.Add("", "");
                this.m_priorityComboBox.ValidValues.Add("", "");
            }

            PmxOseWeighingRoomProvider weighingRoomProvider = new PmxOseWeighingRoomProvider(dbConn);
            // Rebuilds the code-to-name map of active weighing rooms for the given warehouse and
            // weigh strategy on every call. The view is walked row by row until EoF and disposed
            // afterwards.
            this.m_weighLocations = new PmxDictionary<string, string>();
            using (PmxOseStorageLocationView weighingRooms = weighingRoomProvider.GetAllActiveWeighingRoomsOfWarehouse(warehouse, weighStrategy, true))
            {
                while (!weighingRooms.EoF)
                {
                    this.m_weighLocations.Add(weighingRooms.Code, weighingRooms.Name);

                    weighingRooms.MoveNext();
                }
            }

            PmxPriorityProvider priorityProvider = new PmxPriorityProvider(dbConn);
            var priorities = priorityProvider.GetAllPriorities();
            // The key is the priority's sequence number as a string and the description is its
            // name. The OK handler parses the key back to an int.
            foreach (PmxPriority priority in priorities)
            {
                this.m_priorityComboBox.ValidValues.Add(priority.Sequence.ToString(), priority.Name);
            }

            // The status combo always offers "O" and "C", with descriptions taken from the
            // localized keys "PmxDocumentStatus.O" and "PmxDocumentStatus.C".
            this.m_statusComboBox.ValidValues.Add(
                "O",
                LocalizerHelper.GetMessageWithParameterizedKey(this.Parent.ScreenLocalizer, "PmxDocumentStatus.{0}", 'O'));
            this.m_statusComboBox.ValidValues.Add(
                "C",
                LocalizerHelper.GetMessageWithParameterizedKey(this.Parent.ScreenLocalizer, "PmxDocumentStatus.{0}", 'C'));

            // In search mode the blank entries are selected, so a new search starts without status
            // and priority filters.
            if (addEmpty)
            {
                this.m_priorityComboBox.SetSelection("");
                this.m_statusComboBox.SetSelection("");
            }
        }

        /// <summary>
        /// Refreshes the binding.
        /// </summary>
        private void RefreshFormData()
        {
            // Binds each matrix column to its data table column by name, then pushes the data
            // table rows into the matrix. The names must match the columns returned by the line
            // query.
            this.m_itemsMatrixLineNumberColumn.BindDataTable(Definitions.ITEMS_DATA_TABLE_ID, Definitions.ITEMS_DATA_TABLE_LINE_NUM_COLUMN_ID);
            this.m_itemsMatrixItemCodeColumn.BindDataTable(Definitions.ITEMS_DATA_TABLE_ID, Definitions.ITEMS_DATA_TABLE_ITEM_CODE_COLUMN_ID);
            this.m_itemsMatrixDescriptionColumn.BindDataTable(Definitions.ITEMS_DATA_TABLE_ID, Definitions.ITEMS_DATA_TABLE_DESCRIPTION_COLUMN_ID);
            this.m_itemsMatrixQuantityToWeighColumn.BindDataTable(Definitions.ITEMS_DATA_TABLE_ID, Definitions.ITEMS_DATA_TABLE_QUANTITY_TO_WEIGH_COLUMN_ID);
            this.m_itemsMatrixWeighedQuantityColumn.BindDataTable(Definitions.ITEMS_DATA_TABLE_ID, Definitions.ITEMS_DATA_TABLE_WEIGHED_QUANTITY_COLUMN_ID);
            this.m_itemsMatrixOpenQuantityColumn.BindDataTable(Definitions.ITEMS_DATA_TABLE_ID, Definitions.ITEMS_DATA_TABLE_OPEN_QUANTITY_COLUMN_ID);
            this.m_itemsMatrixUomColumn.BindDataTable(Definitions.ITEMS_DATA_TABLE_ID, Definitions.ITEMS_DATA_TABLE_UOM_COLUMN_ID);

            this.m_itemsMatrix.LoadFromDataSource();
        }

        /// <summary>
        /// Fires when the 'OK' button was clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void m_okButton_Click(object sender, SboButtonEventArgs e)
        {
            // The OK button saves in Update mode and searches in Find mode. In other modes it does
            // nothing here.
            switch (FormMode)
            {
                case SboFormMode.Update:
                    try
                    {
                        // Saves only the due date and priority, on the order reloaded from the
                        // current data inside a transaction.
                        using (TransactionScope transactionScope = PmxDbConnection.GetNewTransactionScope())
                        {
                            using (PmxDbConnection dbConn =
                                PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                            {
                                PmxWeighOrderProvider weighOrderProvider = new PmxWeighOrderProvider(dbConn);
                                using (PmxWeighOrder weighOrder = weighOrderProvider.GetBO(WeighOrderEntry.Value))
                                {
                                    // Converts the bound due date text to a date and then to the
                                    // SBO date form stored on the order.
                                    weighOrder.DueDate = this.m_dueDateEditText.Value.ConvertBoundEditTextValueToDate().ConvertDateToSboDate();

                                    // With no priority selected, the order is saved with priority
                                    // 0.
                                    if (this.m_priorityComboBox.Selected != null)
                                    {
                                        weighOrder.Priority = Convert.ToInt32(this.m_priorityComboBox.Selected.Value);
                                    }
                                    else
                                    {
                                        weighOrder.Priority = 0;
                                    }

                                    weighOrderProvider.UpdateBO(weighOrder, false, false);
                                }
                            }

                            transactionScope.Complete();
                        }

                        // Reloads the saved order after the commit, so the form shows the stored
                        // values.
                        this.RefreshCurrentData(WeighOrderEntry.Value);
                    }
                    catch (Exception ex)
                    {
                        //we eat the exception, because you don't want to clear the form if there is an exception and then the provider rolls back, bricking the form but the data will be saved
                        s_log.Error(ex.Message, ex);
                        this.Parent.SetStatusBarMessage(ex.Message, SboStatusBarMessageTime.Short, SboStatusBarMessageType.Error);
                        // Cancelling the event stops the button's default OK handling after a
                        // failed save, and the edited values stay on the form.
                        e.Cancel = true;
                    }

                    break;
                case SboFormMode.Find:
                    try
                    {
                        using (TransactionScope transactionScope = PmxDbConnection.GetNewTransactionScope())
                        {
                            using (PmxDbConnection dbConn =
                                PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                            {
                                List<int> whereDocEntries = new List<int>();

                                int tryParseResult;
                                // Each criterion stays null unless the matching field holds a
                                // usable value. The weigh room criterion is never assigned,
                                // because no control on this form supplies it.
                                int? number = null;
                                DateTime? dueDate = null;
                                int? priority = null;
                                string status = null;
                                string weighroom = null;

                                // Only a whole number counts as a DocEntry criterion. Example:
                                // "25" searches for 25, while "abc" or an empty field leaves the
                                // number unset.
                                if (int.TryParse(m_numberEditText.Value, out tryParseResult))
                                {
                                    number = tryParseResult;
                                }

                                // A non-numeric priority key, such as the blank search entry,
                                // leaves the priority unset.
                                if (this.m_priorityComboBox.Selected != null && int.TryParse(this.m_priorityComboBox.SelectedValue, out tryParseResult))
                                {
                                    priority = tryParseResult;
                                }

                                if (this.m_statusComboBox.Selected != null)
                                {
                                    status = this.m_statusComboBox.SelectedValue;
                                }

                                // An empty due date field leaves the date unset. Otherwise the
                                // bound text is converted like it is when saving.
                                if (!string.IsNullOrWhiteSpace(this.m_dueDateEditText.Value))
                                {
                                    dueDate = this.m_dueDateEditText.Value.ConvertBoundEditTextValueToDate().ConvertDateToSboDate();
                                }

                                string query = Logex.AddOn.SboCommands.GetQueryGetAllWeighOrderEntries(
                                        number,
                                        status,
                                        dueDate,
                                        priority,
                                        weighroom,
                                        dbConn.DbTool);

                                // Collects the DocEntry values in query order and drops repeated
                                // ones, so one order matched by several rows is counted once.
                                using (ISboRecordset reader = SboRecordsetHelper.RunQuery(s_log, query, dbConn))
                                {
                                    while (!reader.EoF)
                                    {
                                        int docEntry = reader.GetTypedValue<int>("DocEntry");

                                        if (!whereDocEntries.Contains(docEntry))
                                        {
                                            whereDocEntries.Add(docEntry);
                                        }
                                        reader.MoveNext();
                                    }
                                }

                                // Example: one match opens that order in a new form and closes
                                // this one. No match keeps this form open with a status message.
                                // Three matches open the list form with all three entries and
                                // close this one.
                                if (whereDocEntries.Count == 1)
                                {
                                    // The new form gets the entry before it is added, so its
                                    // Initialize loads that order directly. This form is passed as
                                    // the parent.
                                    PmxDordavanWeighOrderForm loadForm =
                                        new PmxDordavanWeighOrderForm(this.Parent, SboApplicationHelper.GetUniqueID(), this);
                                    loadForm.WeighOrderEntry = whereDocEntries[0];
                                    this.Parent.AddUserForm(loadForm);
                                    this.Close();
                                }
                                else if (whereDocEntries.Count == 0)
                                {
                                    this.Parent.SetStatusBarMessageLocalized(
                                        "Logex.AddOn.Errors.NoWeighOrderFound",
                                        SboStatusBarMessageTime.Short,
                                        SboStatusBarMessageType.Information);
                                }
                                else
                                {
                                    PmxWeighOrdersForm loadForm = new PmxWeighOrdersForm(this.Parent, SboApplicationHelper.GetUniqueID(), this);
                                    loadForm.DocEntries = whereDocEntries;
                                    this.Parent.AddUserForm(loadForm);
                                    this.Close();
                                }
                            }

                            transactionScope.Complete();
                        }
                    }
                    catch (Exception ex)
                    {
                        //we eat the exception, because you don't want to clear the form if there is an exception and then the provider rolls back, bricking the form but the data will be saved
                        s_log.Debug(ex.Message, ex);
                        // Search failures are logged only at debug level, shown in the status bar,
                        // and cancel the button's default handling.
                        this.Parent.SetStatusBarMessage(ex.Message, SboStatusBarMessageTime.Short, SboStatusBarMessageType.Error);
                        e.Cancel = true;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// After the Find menu action has run, the controls are reset to the blank search state.
        /// </summary>
        protected override void OnFindPressed(bool beforeAction)
        {
            base.OnFindPressed(beforeAction);

            if (!beforeAction)
            {
                this.ClearData();
            }
        }

        /// <summary>
        /// Before refreshing with unsaved changes, the user is asked to confirm. Choosing Cancel
        /// stops the refresh.
        /// </summary>
        protected override void OnRefreshPressed(MenuEventArgs e)
        {
            base.OnRefreshPressed(e);
            if (e.BeforeAction)
            {
                if (FormMode == SboFormMode.Update)
                {
                    if (this.Parent.ShowMessageBoxLocalized("Logex.AddOn.Messages.ChangesLost", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                }
            }
            else
            {
                // With no loaded order, for example in search mode, there is nothing to reload.
                if (this.WeighOrderEntry == null)
                {
                    return;
                }

                // Reloads through LoadFormData, which searches the current data and then the
                // archive according to ArchiveUse.
                this.LoadFormData(this.WeighOrderEntry.Value);
            }
        }
        #endregion

        #region General functionality

        /// <summary>
        /// Clears the data from the form.
        /// </summary>
        private void ClearData()
        {
            // Passes a null order so RefreshCurrentData switches the controls to the search state.
            // A connection is still needed because the combo boxes are filled from the database.
            using (new SboForm.Freezer(this))
            {
                using (PmxDbConnection dbConn = PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.dctLogex))
                {
                    this.RefreshCurrentData(null, dbConn);
                }
            }
        }
        /// <summary>
        /// Opens room selection for the current order. The button is only enabled while an open
        /// order is loaded, so WeighOrderEntry has a value.
        /// </summary>
        private void m_btnLinkWeighRooms_Click(object sender, SboButtonEventArgs e)
        {
            var form = new PmxDordavanWeighRoomSelectionForm(Parent, SboApplicationHelper.GetUniqueID(), this);
            // The selection form receives the order's DocEntry as a string.
            form.docEntry = this.WeighOrderEntry.Value.ToString();

            this.Parent.AddUserForm(form);
        }

        #endregion
        #region Definitions

        /// <summary>
        /// Form element IDs
        /// </summary>
        public static class Definitions
        {
            /// <summary>
            /// SBO treats the item IDs "1" and "2" as the form's OK and Cancel buttons, which is
            /// why the OK handler reacts to form modes.
            /// </summary>
            public const string OK_BUTTON_ID = "1";

            public const string CANCEL_BUTTON_ID = "2";

            public const string CLOSE_BUTTON_ID = "PMX_BTN_CL";

            public const string PRINT_BUTTON_ID = "PMX_BTN_PR";

            public const string ITEMS_DATA_TABLE_ID = "PMX_0002";

            /// <summary>
            /// The data table column names below must match the column names returned by
            /// GetAllWeighOrderLines, because RefreshFormData binds the matrix columns to them.
            /// </summary>
            public const string ITEMS_DATA_TABLE_LINE_NUM_COLUMN_ID = "BaseLine";

            public const string ITEMS_DATA_TABLE_ITEM_CODE_COLUMN_ID = "ItemCode";

            public const string ITEMS_DATA_TABLE_DESCRIPTION_COLUMN_ID = "ItemName";

            public const string ITEMS_DATA_TABLE_QUANTITY_TO_WEIGH_COLUMN_ID = "Quantity";

            public const string ITEMS_DATA_TABLE_WEIGHED_QUANTITY_COLUMN_ID = "QuantityWeighed";

            public const string ITEMS_DATA_TABLE_OPEN_QUANTITY_COLUMN_ID = "OpenQty";

            public const string ITEMS_DATA_TABLE_UOM_COLUMN_ID = "Uom";

            /// <summary>
            /// Form settings are also pointed at this matrix ID in Initialize.
            /// </summary>
            public const string ITEMS_MATRIX_ID = "PMX_0011";

            public const string ITEMS_MATRIX_LINE_NUM_COLUMN_ID = "PMX_0012";

            public const string ITEMS_MATRIX_ITEM_CODE_COLUMN_ID = "PMX_0013";

            public const string ITEMS_MATRIX_DESCRIPTION_COLUMN_ID = "PMX_0014";

            public const string ITEMS_MATRIX_QUANTITY_TO_WEIGH_COLUMN_ID = "PMX_1015";

            public const string ITEMS_MATRIX_WEIGHED_QUANTITY_COLUMN_ID = "PMX_0016";

            public const string ITEMS_MATRIX_OPEN_QUANTITY_COLUMN_ID = "PMX_0017";

            public const string ITEMS_MATRIX_UOM_COLUMN_ID = "PMX_0018";

            public const string ITEM_CODE_STATIC_TEXT_ID = "PMX_0020";

            public const string ITEM_CODE_LINKED_BUTTON_ID = "PMX_0021";

            public const string ITEM_CODE_EDIT_TEXT_ID = "PMX_0022";

            public const string ITEM_NAME_EDIT_TEXT_ID = "PMX_0023";

            public const string ITEM_NAME_STATIC_TEXT_ID = "PMX_0024";

            public const string PRIORITY_STATIC_TEXT_ID = "PMX_0025";

            public const string PRIORITY_COMBO_ID = "PMX_0026";

            public const string STATUS_STATIC_TEXT_ID = "PMX_0027";

            public const string STATUS_COMBO_ID = "PMX_0028";

            public const string NUMBER_STATIC_TEXT_ID = "PMX_0029";

            public const string NUMBER_EDIT_TEXT_ID = "PMX_0030";

            public const string WEIGH_STRATEGY_STATIC_TEXT_ID = "PMX_0031";

            public const string WEIGH_STRATEGY_TEXT_ID = "PMX_0032";

            public const string DUE_DATE_STATIC_TEXT_ID = "PMX_0033";

            public const string DUE_DATE_EDIT_TEXT_ID = "PMX_0034";

            public const string PRODUCTION_ORDER_STATIC_TEXT_ID = "PMX_0035";

            public const string PRODUCTION_ORDER_LINK_ID = "PMX_0036";

            public const string PRODUCTION_ORDER_EDIT_TEXT_ID = "PMX_0037";

            public const string WEIGH_ROOM_COMBO_ID = "PMX_0038";

            public const string WEIGH_ROOM_STATIC_TEXT_ID = "PMX_0039";

            public const string PRODUCTION_ORDER_DOC_ENTRY_EDIT_TEXT_ID = "PMX_0040";

            /// <summary>
            /// Left column: the fields start at x 120 and are 180 wide, so they end at 300. The
            /// second column's labels start at 305 and its fields at 395.
            /// </summary>
            public const int X_LOCATION_LEFT_EDIT_TEXT = 120;

            public const int WIDTH_LEFT_EDIT_TEXT = 180;

            public const int COLUMN_2_LABEL_LEFT = 305;

            public const int COLUMN_2_EDIT_LEFT = 395;

            /// <summary>
            /// The txt dummy id
            /// </summary>
            public const string TXT_DUMMY_ID = "PMX_DUMMY";

            /// <summary>
            /// The user data source id for the due date.
            /// </summary>
            public const string USER_DATA_DUE_DATE = "400"; //Binded values always use 400

            /// <summary>
            /// ID of the button that opens weigh room selection for the loaded order.
            /// </summary>
            public const string BTN_LINK_WEIGH_ROOMS_ID = "PMX_T_001";

        }
        #endregion
    }
}
