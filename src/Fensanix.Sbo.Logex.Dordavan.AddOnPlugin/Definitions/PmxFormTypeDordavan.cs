namespace Fensanix.Sbo.Logex.Dordavan.AddOnPlugin.Definitions
{
    /// <summary>
    /// Definition of form unique IDs used by SBO add-on.
    /// </summary>
    public static class PmxFormTypeDordavan
    {
        /// <summary>
        /// Weighing room selection form.
        /// </summary>
        public const string WEIGH_ROOM_SELECTION = "PMX_DORDAVAN_1";
    }
}
