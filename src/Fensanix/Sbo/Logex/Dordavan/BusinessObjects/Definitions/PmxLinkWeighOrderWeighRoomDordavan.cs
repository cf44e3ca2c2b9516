/*
 * Maps rows of PMX_DORDAVAN_LWOWR, each linking one weigh order document entry to one weigh room
 * code. Both columns are non-null, the class extends PmxDataInternalKey, and the property
 * WeigRoomCode maps to the column WeighRoomCode.
 */
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;
using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions
{
    [SboTableDefinition("PMX_DORDAVAN_LWOWR")]
    public class PmxLinkWeighOrderWeighRoomDordavan : PmxDataInternalKey
    {
        [SboColumnDefinition("WeighOrderDocEntry", CanBeNull = false)]
        public int WeighOrderDocEntry { get; set; }

        [SboColumnDefinition("WeighRoomCode", CanBeNull = false)]
        public string WeigRoomCode { get; set; }
    }
}
