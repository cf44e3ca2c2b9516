/*
 * Describes, through attributes only, the user table @PMX_DORDAVAN_BCQS and the user-defined
 * object over it. Execute in Program passes this class to both AddUpdateUserDefinedTable and
 * AddUpdateUserDefinedObject. Its column names, types and sizes repeat the constants in
 * PmxBlockChangeQualityStatusTableDordavan, so a change in one should be made in the other.
 */
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;

namespace Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions
{
    /// <summary>
    /// The table and the object share one name and description; the table is of the master data
    /// kind.
    /// </summary>
    [SboTableDefinition("@PMX_DORDAVAN_BCQS", "Dordavan block change quality status", SboUserTableType.MasterData)]
    [SboUserDefinedObject("@PMX_DORDAVAN_BCQS", "Dordavan block change quality status", CanCreateDefaultForm = true, CanFind = true, EnableEnhancedForm = false)]
    public class PmxBlockChangeQualityStatusDordavan
    {
        /// <summary>
        /// Code is the primary key and is not a user field, so unlike every other column here it
        /// has no U_ prefix.
        /// </summary>
        [SboColumnDefinition("Code", "Code", SboFieldType.db_Alpha,
                             IsUserField = false, IsPrimaryKey = true)]
        [SboUserDefinedObjectField(true)]
        public string Code { get; set; }

        [SboColumnDefinition("U_SrcQualityStatusCode", "Source quality status code", SboFieldType.db_Alpha, 8, SboFieldSubType.Default)]
        [SboUserDefinedObjectField(true, true)]
        public string SourceQualityStatusCode { get; set; }

        [SboColumnDefinition("U_DestQualityStatusCode", "Destination quality status code", SboFieldType.db_Alpha, 8, SboFieldSubType.Default)]
        [SboUserDefinedObjectField(true, true)]
        public string DestinationQualityStatusCode { get; set; }
        
        /// <summary>
        /// One character wide, so the column holds a single flag character.
        /// </summary>
        [SboColumnDefinition("U_CheckBatchAttribute", "Check on batch attribute needed?", SboFieldType.db_Alpha, 1, SboFieldSubType.Default)]
        [SboUserDefinedObjectField(true, true)]
        public string CheckBatchAttribute { get; set; }

        [SboColumnDefinition("U_Attribute", "Attribute to check", SboFieldType.db_Alpha, 254, SboFieldSubType.Default)]
        [SboUserDefinedObjectField(true, true)]
        public string Attribute { get; set; }
        
        [SboColumnDefinition("U_Type", "Type of Check", SboFieldType.db_Alpha, 254, SboFieldSubType.Default)]
        [SboUserDefinedObjectField(true, true)]
        public string Type { get; set; }

        [SboColumnDefinition("U_Action", "Action on failed check", SboFieldType.db_Alpha, 254, SboFieldSubType.Default)]
        [SboUserDefinedObjectField(true, true)]
        public string Action { get; set; }
    }
}
