/*
 * Constant caption strings for one ribbon tab and its panels; because they are const, referencing
 * assemblies copy the values at compile time, so changing one needs callers rebuilt.
 */
namespace DRAVEVIO.Tools.Busway
{
    public static class RibbonIds
    {
        // Tab & panels
        public const string Tab = "BIMagic Designer";
        public const string Panel_Country = "DRAVEVIO";
        public const string Panel_Connections = "Connections";

        /// <summary>
        /// The panels below are the ones the busway tools are grouped under.
        /// </summary>
        public const string Panel_Busways = "Busways";
        public const string Panel_RunSettings = "New run settings";
        public const string Panel_LOD100 = "LOD100";
        public const string Panel_LOD300 = "LOD300";
        public const string Panel_Components = "Components";
        public const string Panel_Options = "Options";
    }
}
