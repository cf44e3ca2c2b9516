// Stand-in for the Logex add-on's own queries and forms (Fensanix.Sbo.Logex.AddOn[.Forms]): the weigh
// order queries, and its report selection and weigh order list forms, which open and keep what they
// are given (no report is rendered here).
using System;
using System.Collections.Generic;
using System.Text;
using Fensanix.Foundation.Data;
using Fensanix.Foundation.Data.DbClient;
using Fensanix.Foundation.Data.SqlClient;
using Fensanix.Foundation.SboGui;
using Fensanix.Foundation.SboGui.Utilities;

namespace Fensanix.Sbo.Logex.AddOn
{
    /// <summary>
    /// SQL text of the weigh order queries; the values are formatted and escaped into it.
    /// </summary>
    public static class SboCommands
    {
        /// <summary>
        /// The weigh order's header with its production order and product: DocNum, OWOR_DocEntry,
        /// ItemCode, ItemName, Warehouse (PMX), U_PMX_WOST.
        /// </summary>
        public static string GetWeighOrder(int weighOrderDocEntry, DbTool dbTool, ArchivingInfo archive)
        {
            return string.Format("SELECT p.DocNum, p.DocEntry AS OWOR_DocEntry, p.ItemCode, i.ItemName, h.PmxWhsCode AS Warehouse, i.U_PMX_WOST"
                + " FROM {0} h LEFT JOIN OWOR p ON p.DocEntry = h.BaseEntry LEFT JOIN OITM i ON i.ItemCode = p.ItemCode WHERE h.DocEntry = {1}",
                SqlCommandHelper.EscapeName(archive.GetTableName("PMX_WOHE")), SqlCommandHelper.FormatAndEscapeColumnValue(weighOrderDocEntry, dbTool.CultureInfo));
        }

        /// <summary>
        /// The weigh order's lines: BaseLine, ItemCode, ItemName, Quantity, QuantityWeighed, OpenQty, Uom.
        /// </summary>
        public static string GetAllWeighOrderLines(int weighOrderDocEntry, DbTool dbTool, ArchivingInfo archive)
        {
            return string.Format("SELECT l.BaseLine, l.ItemCode, i.ItemName, l.Quantity, l.QuantityWeighed, l.Quantity - l.QuantityWeighed AS OpenQty, l.Uom"
                + " FROM {0} l LEFT JOIN OITM i ON i.ItemCode = l.ItemCode WHERE l.DocEntry = {1} ORDER BY l.LineNum",
                SqlCommandHelper.EscapeName(archive.GetTableName("PMX_WOLI")), SqlCommandHelper.FormatAndEscapeColumnValue(weighOrderDocEntry, dbTool.CultureInfo));
        }

        /// <summary>
        /// The DocEntry of the current weigh orders that match every given criterion; a null or empty
        /// criterion does not filter.
        /// </summary>
        public static string GetQueryGetAllWeighOrderEntries(int? number, string status, DateTime? dueDate, int? priority, string weighRoom, DbTool dbTool)
        {
            var sql = new StringBuilder("SELECT DocEntry FROM PMX_WOHE WHERE 1 = 1");
            var criteria = new Dictionary<string, object>
            {
                { "DocEntry", number },
                { "DocStatus", string.IsNullOrEmpty(status) ? null : status },
                { "DueDate", dueDate },
                { "Priority", priority },
                { "WeighRoomCode", string.IsNullOrEmpty(weighRoom) ? null : weighRoom }
            };
            foreach (var criterion in criteria)
            {
                if (criterion.Value != null) sql.AppendFormat(" AND {0} = {1}", criterion.Key, SqlCommandHelper.FormatAndEscapeColumnValue(criterion.Value, dbTool.CultureInfo));
            }
            return sql.Append(" ORDER BY DocEntry").ToString();
        }
    }
}

namespace Fensanix.Sbo.Logex.AddOn.Forms
{
    public enum SelectReportType
    {
        WeighOrder
    }

    /// <summary>
    /// Logex's report selection form for a document.
    /// </summary>
    public class PmxSelectReportForm : SboForm
    {
        public PmxSelectReportForm(SboAddOn parent, SboForm parentForm)
            : base(parent, SboApplicationHelper.GetUniqueID(), parentForm)
        { }

        public SelectReportType ReportType { get; set; }
        public int Key { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            Title = "Select report: " + ReportType + " " + Key;
        }
    }

    /// <summary>
    /// Logex's list of weigh orders.
    /// </summary>
    public class PmxWeighOrdersForm : SboForm
    {
        public PmxWeighOrdersForm(SboAddOn parent, string formUID, SboForm parentForm)
            : base(parent, formUID, parentForm)
        { }

        public List<int> DocEntries { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            Title = "Weigh orders: " + string.Join(", ", DocEntries);
        }
    }
}
