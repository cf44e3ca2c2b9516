/*
 * Holds the names, descriptions, types and sizes of the @PMX_DORDAVAN_BCQS user columns as
 * constants, with one nested static class per column. The values repeat those in the attributes of
 * PmxBlockChangeQualityStatusDordavan. Program passes that annotated class, not this one, to the
 * table updater, so a change made only here does not reach the table definition. Columns inherits
 * SboUserTableMasterDataColumns, so the base master data columns are reached through the same
 * Columns class.
 */
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions.Tables;

namespace Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions.Tables
{
    /// <summary>
    /// Definition of PMX_DORDAVAN_BCQS user table.
    /// </summary>
    [SboCertificationDocGenColumnDescr(typeof(SboUserTableMasterDataColumns))]
    public static class PmxBlockChangeQualityStatusTableDordavan
    {
        /// <summary>
        /// Name of PMX_DORDAVAN_BCQS user table.
        /// </summary>
        public const string NAME = "@PMX_DORDAVAN_BCQS";
        /// <summary>
        /// Description of PMX_DORDAVAN_BCQS user table.
        /// </summary>
        public const string DESCR = "Dordavan block change quality status";

        /// <summary>
        /// Definition of PMX_DORDAVAN_BCQS user table columns.
        /// </summary>
        public class Columns : SboUserTableMasterDataColumns
        {
            /// <summary>
            /// Constants for U_SrcQualityStatusCode. Each nested class here holds NAME, DESCR,
            /// LONG_DESCR, TYPE, SIZE and SUB_TYPE in the same order.
            /// </summary>
            public static class SourceQualityStatusCode
            {
                /// <summary>
                /// Has the U_ prefix of a user field, matching the attribute on
                /// SourceQualityStatusCode.
                /// </summary>
                public const string NAME = "U_SrcQualityStatusCode";
                public const string DESCR = "Source quality status code";
                public const string LONG_DESCR = "The source quality status code";
                public const SboFieldType TYPE = SboFieldType.db_Alpha;
                /// <summary>
                /// Must equal the size of U_SrcQualityStatusCode on
                /// PmxBlockChangeQualityStatusDordavan.
                /// </summary>
                public const int SIZE = 8;
                public const SboFieldSubType SUB_TYPE = SboFieldSubType.Default;
            }
            public static class DestinationQualityStatusCode
            {
                public const string NAME = "U_DestQualityStatusCode";
                public const string DESCR = "Destination quality status code";
                public const string LONG_DESCR = "The destination quality status code";
                public const SboFieldType TYPE = SboFieldType.db_Alpha;
                /// <summary>
                /// Must equal the size of U_DestQualityStatusCode on
                /// PmxBlockChangeQualityStatusDordavan.
                /// </summary>
                public const int SIZE = 8;
                public const SboFieldSubType SUB_TYPE = SboFieldSubType.Default;
            }
            public static class CheckBatchAttribute
            {
                public const string NAME = "U_CheckBatchAttribute";
                public const string DESCR = "Check on batch attribute needed?";
                public const string LONG_DESCR = "The destination quality status code";
                public const SboFieldType TYPE = SboFieldType.db_Alpha;
                /// <summary>
                /// The size of 1 matches the one-character field in the attribute definition.
                /// </summary>
                public const int SIZE = 1;
                public const SboFieldSubType SUB_TYPE = SboFieldSubType.Default;
            }
            /// <summary>
            /// Inside Columns, this nested name hides System.Attribute, so a plain Attribute
            /// reference in this scope resolves to this class.
            /// </summary>
            public static class Attribute
            {
                public const string NAME = "U_Attribute";
                public const string DESCR = "Attribute to check";
                public const string LONG_DESCR = "Attribute to check";
                public const SboFieldType TYPE = SboFieldType.db_Alpha;
                /// <summary>
                /// 254 matches the attribute size; U_Type and U_Action use the same width.
                /// </summary>
                public const int SIZE = 254;
                public const SboFieldSubType SUB_TYPE = SboFieldSubType.Default;
            }
            /// <summary>
            /// Inside Columns, the name Type refers to this class rather than System.Type unless it
            /// is written fully qualified.
            /// </summary>
            public static class Type
            {
                public const string NAME = "U_Type";
                public const string DESCR = "Type of Check";
                public const string LONG_DESCR = "Type of check";
                public const SboFieldType TYPE = SboFieldType.db_Alpha;
                public const int SIZE = 254;
                public const SboFieldSubType SUB_TYPE = SboFieldSubType.Default;
            }
            /// <summary>
            /// Constants for U_Action, sized like U_Attribute and U_Type.
            /// </summary>
            public static class Action
            {
                public const string NAME = "U_Action";
                public const string DESCR = "Action on failed check";
                public const string LONG_DESCR = "Action on failed check";
                public const SboFieldType TYPE = SboFieldType.db_Alpha;
                public const int SIZE = 254;
                public const SboFieldSubType SUB_TYPE = SboFieldSubType.Default;
            }
        }
    }
}
