// Stand-in for the Logex add-on's business objects (Fensanix.Sbo.Logex.Data.BusinessObjects), each
// mapped to its table in the stand-in database.
using System;
using System.Collections.Generic;
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Convertors;

namespace Fensanix.Sbo.Logex.Data.BusinessObjects
{
    /// <summary>
    /// A weigh order of a production order (BaseEntry), with its lines; archived ones live in PMX_WOHE_ARCH.
    /// </summary>
    [SboTableDefinition("PMX_WOHE")]
    public class PmxWeighOrder : PmxBusinessObject
    {
        private static readonly PmxDocumentStatusConvertor s_statusConvertor = new PmxDocumentStatusConvertor();

        [SboColumnDefinition("DocEntry", IsPrimaryKey = true)]
        public int? DocEntry { get; set; }

        [SboColumnDefinition("BaseEntry")]
        public int BaseEntry { get; set; }

        [SboColumnDefinition("PmxWhsCode")]
        public string PmxWhsCode { get; set; }

        [SboColumnDefinition("DueDate")]
        public DateTime DueDate { get; set; }

        /// <summary>
        /// The Sequence of the priority, 0 for none.
        /// </summary>
        [SboColumnDefinition("Priority")]
        public int Priority { get; set; }

        public PmxDocumentStatus DocStatus { get; set; }

        public List<PmxWeighOrderLine> Lines { get; internal set; } = new List<PmxWeighOrderLine>();

        [SboColumnDefinition("DocStatus")]
        private string DocStatusColumn
        {
            get { return (string)s_statusConvertor.ConvertBOPropertyToColumn(DocStatus); }
            set { DocStatus = (PmxDocumentStatus)s_statusConvertor.ConvertColumnToBOProperty(value); }
        }
    }

    [SboTableDefinition("PMX_WOLI")]
    public class PmxWeighOrderLine : PmxBusinessObject
    {
        [SboColumnDefinition("DocEntry", IsPrimaryKey = true)]
        public int DocEntry { get; set; }

        [SboColumnDefinition("LineNum", IsPrimaryKey = true)]
        public int LineNum { get; set; }

        /// <summary>
        /// The line of the production order.
        /// </summary>
        [SboColumnDefinition("BaseLine")]
        public int BaseLine { get; set; }

        [SboColumnDefinition("ItemCode")]
        public string ItemCode { get; set; }

        [SboColumnDefinition("Quantity")]
        public decimal Quantity { get; set; }

        [SboColumnDefinition("QuantityWeighed")]
        public decimal QuantityWeighed { get; set; }

        [SboColumnDefinition("Uom")]
        public string Uom { get; set; }
    }

    [SboTableDefinition("OITM")]
    public class PmxItem : PmxBusinessObject
    {
        [SboColumnDefinition("ItemCode", IsPrimaryKey = true)]
        public string ItemCode { get; set; }

        [SboColumnDefinition("ItemName")]
        public string ItemName { get; set; }

        /// <summary>
        /// The code of the item's weigh order strategy, null when it has none.
        /// </summary>
        [SboColumnDefinition("U_PMX_WOST")]
        public string WeighOrderStrategy { get; set; }
    }

    [SboTableDefinition("PMX_OSWR")]
    public class PmxOseWeighingRoom : PmxBusinessObject
    {
        [SboColumnDefinition("Code", IsPrimaryKey = true)]
        public string Code { get; set; }

        [SboColumnDefinition("Name")]
        public string Name { get; set; }

        [SboColumnDefinition("WeighStrategy")]
        public string WeighStrategy { get; set; }
    }

    [SboTableDefinition("PMX_PRIO")]
    public class PmxPriority : PmxBusinessObject
    {
        [SboColumnDefinition("Code", IsPrimaryKey = true)]
        public string Code { get; set; }

        [SboColumnDefinition("Name")]
        public string Name { get; set; }

        [SboColumnDefinition("Sequence")]
        public int Sequence { get; set; }
    }

    [SboTableDefinition("PMX_EXTE")]
    public class PmxExtension : PmxBusinessObject
    {
        [SboColumnDefinition("Code", IsPrimaryKey = true)]
        public string Code { get; set; }

        [SboColumnDefinition("Name")]
        public string Name { get; set; }

        [SboColumnDefinition("ExtensionTypeCode")]
        public string ExtensionTypeCode { get; set; }

        /// <summary>
        /// The implementing type, "Full.Type.Name, AssemblyName".
        /// </summary>
        [SboColumnDefinition("Type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// A workflow of any kind; ObjType names the table of the object behind it, with the same key.
    /// </summary>
    [SboTableDefinition("PMX_WFLO")]
    public class PmxWorkflow : PmxDataInternalKey
    {
        [SboColumnDefinition("Name")]
        public string Name { get; set; }

        [SboColumnDefinition("ObjType")]
        public string ObjType { get; set; }
    }

    [SboTableDefinition("PMX_WFSC")]
    public class PmxWorkflowScript : PmxDataInternalKey
    {
        [SboColumnDefinition("Name")]
        public string Name { get; set; }

        [SboColumnDefinition("ExecutionType")]
        public string ExecutionType { get; set; }

        [SboColumnDefinition("Source")]
        public string Source { get; set; }
    }

    [SboTableDefinition("PMX_RETY")]
    public class PmxReportType : PmxBusinessObject
    {
        [SboColumnDefinition("Code", IsPrimaryKey = true)]
        public string Code { get; set; }

        [SboColumnDefinition("Name")]
        public string Name { get; set; }

        [SboColumnDefinition("Locked")]
        public bool Locked { get; set; }
    }
}

namespace Fensanix.Sbo.Logex.Data.BusinessObjects.Convertors
{
    /// <summary>
    /// Maps an item's weigh order strategy to its column code: trimmed, null when blank.
    /// </summary>
    public class PmxWeighStrategyConvertor
    {
        public object ConvertBOPropertyToColumn(object value)
        {
            string code = value as string;
            return string.IsNullOrWhiteSpace(code) ? null : code.Trim();
        }
    }
}
