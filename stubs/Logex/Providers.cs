// Stand-in for the Logex add-on's providers (Fensanix.Sbo.Logex.Data.Providers): they read and write
// the Logex business objects in the stand-in database.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Fensanix.Foundation.Data;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Foundation.Data.Sbo.Providers.Generics;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.ViewObjects;

namespace Fensanix.Sbo.Logex.Data.Providers
{
    public class PmxWeighOrderProvider : PmxBusinessObjectProvider<PmxWeighOrder>
    {
        public PmxWeighOrderProvider(PmxDbConnection connection) : base(connection) { }

        /// <summary>
        /// The weigh order with its lines, or null.
        /// </summary>
        public PmxWeighOrder GetBO(int docEntry)
        {
            return GetBO(docEntry, ArchiveUse.Standard);
        }

        /// <summary>
        /// The archived weigh order with its lines, or null.
        /// </summary>
        public PmxWeighOrder GetArchivedBO(string key)
        {
            return GetBO(Convert.ToInt32(key), ArchiveUse.Archive);
        }

        /// <summary>
        /// The weigh orders of the production order (only the open ones when openOnly), oldest first.
        /// </summary>
        public List<PmxWeighOrder> GetBOByProductionOrderDocEntry(int productionOrderDocEntry, bool openOnly)
        {
            return GetBOs("BaseEntry = @p0" + (openOnly ? " AND DocStatus = 'O'" : "") + " ORDER BY DocEntry", productionOrderDocEntry);
        }

        public void CloseDocument(PmxWeighOrder weighOrder)
        {
            weighOrder.DocStatus = PmxDocumentStatus.Closed;
            UpdateBO(weighOrder, false, false);
        }

        /// <summary>
        /// Stores the header, and the lines too when updateLines; in the archive tables when archived.
        /// </summary>
        public void UpdateBO(PmxWeighOrder weighOrder, bool updateLines, bool archived)
        {
            ArchivingInfo tables = ArchivingInfo.GI.Derive(archived ? ArchiveUse.Archive : ArchiveUse.Standard);
            PmxInternalBusinessObjectHelper.Update(Connection, tables.GetTableName("PMX_WOHE"), weighOrder);
            if (!updateLines) return;
            foreach (PmxWeighOrderLine line in weighOrder.Lines) PmxInternalBusinessObjectHelper.Update(Connection, tables.GetTableName("PMX_WOLI"), line);
        }

        /// <summary>
        /// Creates an open weigh order of the production order in the warehouse, due when the order is,
        /// with a line for each component line that has quantity left to issue; null when there is none.
        /// </summary>
        public int? GenerateWeighOrderForProductionOrder(int productionOrderDocEntry, string pmxWarehouseCode)
        {
            if (Convert.ToInt32(Connection.Scalar("SELECT COUNT(*) FROM WOR1 WHERE DocEntry = @p0 AND PlannedQty > IssuedQty", productionOrderDocEntry)) == 0)
            {
                return null;
            }
            var weighOrder = new PmxWeighOrder
            {
                BaseEntry = productionOrderDocEntry,
                PmxWhsCode = pmxWarehouseCode,
                DueDate = (DateTime)Connection.Scalar("SELECT DueDate FROM OWOR WHERE DocEntry = @p0", productionOrderDocEntry),
                DocStatus = PmxDocumentStatus.Open
            };
            AddBO(weighOrder);
            Connection.Execute("INSERT INTO PMX_WOLI (DocEntry, LineNum, BaseLine, ItemCode, Quantity, Uom)"
                + " SELECT @p0, ROW_NUMBER() OVER (ORDER BY c.LineNum) - 1, c.LineNum, c.ItemCode, c.PlannedQty - c.IssuedQty, i.InvntryUom"
                + " FROM WOR1 c LEFT JOIN OITM i ON i.ItemCode = c.ItemCode WHERE c.DocEntry = @p1 AND c.PlannedQty > c.IssuedQty",
                weighOrder.DocEntry, productionOrderDocEntry);
            return weighOrder.DocEntry;
        }

        private PmxWeighOrder GetBO(int docEntry, ArchiveUse use)
        {
            ArchivingInfo tables = ArchivingInfo.GI.Derive(use);
            PmxWeighOrder weighOrder = GetBOsFrom<PmxWeighOrder>(tables.GetTableName("PMX_WOHE"), "DocEntry = @p0", docEntry).FirstOrDefault();
            if (weighOrder != null) weighOrder.Lines = GetBOsFrom<PmxWeighOrderLine>(tables.GetTableName("PMX_WOLI"), "DocEntry = @p0 ORDER BY LineNum", docEntry);
            return weighOrder;
        }
    }

    public class PmxItemProvider : PmxBusinessObjectProvider<PmxItem>
    {
        public PmxItemProvider(PmxDbConnection connection) : base(connection) { }
    }

    public class PmxPriorityProvider : PmxBusinessObjectProvider<PmxPriority>
    {
        public PmxPriorityProvider(PmxDbConnection connection) : base(connection) { }

        public List<PmxPriority> GetAllPriorities()
        {
            return GetBOs("1 = 1 ORDER BY Sequence");
        }
    }

    /// <summary>
    /// The weighing rooms: storage locations (PMX_OSEL) of a PMX warehouse with a weigh strategy (PMX_OSWR).
    /// </summary>
    public class PmxOseWeighingRoomProvider : PmxBusinessObjectProvider<PmxOseWeighingRoom>
    {
        public PmxOseWeighingRoomProvider(PmxDbConnection connection) : base(connection) { }

        /// <summary>
        /// The first room by name of an active location in the PMX warehouse with the strategy, or null.
        /// </summary>
        public PmxOseWeighingRoom GetFirstActiveWeighingRoomByName(string warehouseCode, string strategyCode)
        {
            return GetBOs("Code IN (SELECT Code FROM PMX_OSEL WHERE IsActive = 'Y' AND PmxWhsCode = @p0) AND WeighStrategy = @p1 ORDER BY Name LIMIT 1",
                warehouseCode, strategyCode).FirstOrDefault();
        }

        /// <summary>
        /// The rooms of active locations in the SBO warehouse with the strategy; a null warehouse or
        /// strategy does not filter, and includeRoomsWithoutStrategy adds the rooms that have none.
        /// </summary>
        public PmxOseStorageLocationView GetAllActiveWeighingRoomsOfWarehouse(string warehouse, string weighStrategy, bool includeRoomsWithoutStrategy)
        {
            return new PmxOseStorageLocationView(Connection.Command(
                "SELECT r.Code, r.Name FROM PMX_OSWR r JOIN PMX_OSEL s ON s.Code = r.Code AND s.IsActive = 'Y'"
                + " LEFT JOIN PMX_OSWH w ON w.Code = s.PmxWhsCode"
                + " WHERE (@p0 IS NULL OR w.SboWhsCode = @p0) AND (@p1 IS NULL OR r.WeighStrategy = @p1 OR (@p2 AND r.WeighStrategy IS NULL))"
                + " ORDER BY r.Code", warehouse, weighStrategy, includeRoomsWithoutStrategy).ExecuteReader());
        }
    }

    /// <summary>
    /// The mapping between PMX warehouses and SBO warehouses (PMX_OSWH).
    /// </summary>
    public class PmxOseWarehouseProvider
    {
        private readonly PmxDbConnection m_connection;

        public PmxOseWarehouseProvider(PmxDbConnection connection)
        {
            m_connection = connection;
        }

        public string GetPmxWarehouseCodeForSboWarehouse(string sboWarehouseCode)
        {
            return m_connection.Scalar("SELECT Code FROM PMX_OSWH WHERE SboWhsCode = @p0", sboWarehouseCode) as string;
        }

        public string GetSboWarehouseCodeForPmxWarehouse(string pmxWarehouseCode)
        {
            return m_connection.Scalar("SELECT SboWhsCode FROM PMX_OSWH WHERE Code = @p0", pmxWarehouseCode) as string;
        }
    }

    public class PmxExtensionProvider : PmxBusinessObjectProvider<PmxExtension>
    {
        public PmxExtensionProvider(PmxDbConnection connection) : base(connection) { }
    }

    public class PmxWorkflowProvider : PmxBusinessObjectProvider<PmxWorkflow>
    {
        public PmxWorkflowProvider(PmxDbConnection connection) : base(connection) { }

        public PmxWorkflow GetWorkflowByName(string name)
        {
            return GetBOs("Name = @p0", name).FirstOrDefault();
        }
    }

    public class PmxWorkflowScriptProvider : PmxBusinessObjectProvider<PmxWorkflowScript>
    {
        public PmxWorkflowScriptProvider(PmxDbConnection connection) : base(connection) { }

        /// <summary>
        /// Stores the script's source read from the file, through the given connection; the stand-in
        /// has no script compiler, so the source is kept as it is.
        /// </summary>
        public void UpdateSourceFromFileAndCompile(PmxWorkflowScript script, string sourceFilePath, PmxDbConnection conn)
        {
            script.Source = File.ReadAllText(sourceFilePath);
            new PmxWorkflowScriptProvider(conn).UpdateBO(script);
        }
    }

    public class PmxReportTypeProvider : PmxBusinessObjectProvider<PmxReportType>
    {
        public PmxReportTypeProvider(PmxDbConnection connection) : base(connection) { }
    }
}

namespace Fensanix.Sbo.Logex.Data.ViewObjects
{
    /// <summary>
    /// A forward-only cursor over storage locations (Code, Name).
    /// </summary>
    public class PmxOseStorageLocationView : IDisposable
    {
        private readonly DbDataReader m_reader;

        public PmxOseStorageLocationView(DbDataReader reader)
        {
            m_reader = reader;
            MoveNext();
        }

        public bool EoF { get; private set; }
        public string Code { get { return m_reader.GetString(0); } }
        public string Name { get { return m_reader.IsDBNull(1) ? null : m_reader.GetString(1); } }

        public void MoveNext()
        {
            EoF = !m_reader.Read();
        }

        public void Dispose()
        {
            m_reader.Dispose();
        }
    }
}
