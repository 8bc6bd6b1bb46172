using ZalvaTec.KnownPath;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Paths of the product's data files.
    /// </summary>
    public static class VCPathManager
    {
        /// <summary>
        /// The product's ProgramData folder, with a trailing separator.
        /// </summary>
        public static string VCProgramDataPath
        {
            get { return new KnownPathManager().GetProgramDataPath() + "\\Sony Corporation\\PELVOVAN Care\\"; }
        }
    }
}
