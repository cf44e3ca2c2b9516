using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions.Tables;

namespace Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions.Tables
{
    /// <summary>
    /// Definition of PMX_DORDAVAN_LWOWR table.
    /// </summary>
    [SboCertificationDocGenColumnDescr(typeof(PmxDataInternalKeyColumnsV2Table.Columns))]
    public class PmxDordavanLinkWeighOrderWeighRoomTable
    {
        /// <summary>
        /// Name of PMX_DORDAVAN_LWOWR table.
        /// </summary>
        public const string NAME = "PMX_DORDAVAN_LWOWR";
        /// <summary>
        /// Description of PMX_DORDAVAN_LWOWR table.
        /// </summary>
        public const string DESCR = "Link weigh order - weigh rom";

        /// <summary>
        /// Xml definition of PMX_DORDAVAN_LWOWR table.
        /// </summary>
        public const string TableDefXml = "<TableDefXml name=\"PMX_DORDAVAN_LWOWR\" objectName=\"PmxDordavanLinkWeighOrderWeighRoom\" descr=\"Link weigh order - weigh rom\"><inherits>PmxDataInternalKeyColumnsV2</inherits><columnDef name=\"WeighOrderDocEntry\" type=\"INTEGER\" propertyName=\"WeighOrderDocEntry\" descr=\"Reference to PMX_WOHE.DocEntry\" /><columnDef name=\"WeighRoomCode\" type=\"NVARCHAR\" length=\"50\" propertyName=\"WeigRoomCode\" descr=\"Reference to PMX_OSWR.Code\" /><foreignKey referencedTable=\"PMX_WOHE\" flags=\"Default\"><column from=\"WeighOrderDocEntry\" to=\"DocEntry\" /></foreignKey><foreignKey referencedTable=\"PMX_OSWR\" flags=\"Default\"><column from=\"WeighRoomCode\" to=\"Code\" /></foreignKey></TableDefXml>";

        /// <summary>
        /// Inherited table definition of PMX_DORDAVAN_LWOWR table.
        /// </summary>
        public static System.Type InheritedType = typeof(PmxDataInternalKeyColumnsV2Table);

        /// <summary>
        /// Columns of PMX_DORDAVAN_LWOWR table.
        /// </summary>
        public class Columns : PmxDataInternalKeyColumnsV2Table.Columns
        {
            /// <summary>
            /// Weigh order document entry of PMX_DORDAVAN_LWOWR table.
            /// </summary>
            public class WeighOrderDocEntry
            {
                /// <summary>
                /// Name of WeighOrderDocEntry column of PMX_DORDAVAN_LWOWR table.
                /// </summary>
                public const string NAME = "WeighOrderDocEntry";
                /// <summary>
                /// Description of WeighOrderDocEntry column of PMX_DORDAVAN_LWOWR table.
                /// </summary>
                public const string DESCR = "Reference to PMX_WOHE.DocEntry";
            }

            /// <summary>
            /// Weighing room code of PMX_DORDAVAN_LWOWR table.
            /// </summary>
            public class WeighingRoomCode
            {
                /// <summary>
                /// Name of WeighingRoomCode column of PMX_DORDAVAN_LWOWR table.
                /// </summary>
                public const string NAME = "WeighRoomCode";
                /// <summary>
                /// Description of WeighingRoomCode column of PMX_DORDAVAN_LWOWR table.
                /// </summary>
                public const string DESCR = "Reference to PMX_OSWR.Code";
                /// <summary>
                /// Length of WeighingRoomCode column of PMX_DORDAVAN_LWOWR table.
                /// </summary>
                public const int LENGTH = 50;
            }
        }
    }
}
