// Stand-in for the Logex add-on's business objects (Fensanix.Sbo.Logex.Data.BusinessObjects), each
// mapped to its table in the stand-in database.
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;

namespace Fensanix.Sbo.Logex.Data.BusinessObjects
{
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
