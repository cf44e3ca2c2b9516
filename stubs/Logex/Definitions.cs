// Stand-in for the Logex add-on's table constants (Fensanix.Sbo.Logex.Data.BusinessObjects.Definitions):
// the names of the Logex tables and columns that the project's queries use.
namespace Fensanix.Sbo.Logex.Data.BusinessObjects.Definitions
{
    public static class PmxConstants
    {
        public const string YES = "Y";
        public const string NO = "N";
    }

    /// <summary>
    /// Columns shared by the tables that work in both data modes.
    /// </summary>
    public static class DualModeTableConstants
    {
        public static class Columns
        {
            public static class LineNum
            {
                public const string NAME = "LineNum";
            }
        }
    }
}

namespace Fensanix.Sbo.Logex.Data.BusinessObjects.Definitions.Tables
{
    /// <summary>
    /// The weighing rooms; each is a storage location with the same code.
    /// </summary>
    public static class PmxWeighingRoomTable
    {
        public const string NAME = "PMX_OSWR";

        public static class Columns
        {
            public const string Code = "Code";
            public const string Name = "Name";
        }
    }

    /// <summary>
    /// The storage locations.
    /// </summary>
    public static class PmxSlocTable
    {
        public const string NAME = "PMX_OSEL";

        public static class Columns
        {
            public const string Code = "Code";
            public const string IsActive = "IsActive";
        }
    }
}
