/*
 * Shares module-wide settings through statics: the base directory for dictionary files, a version
 * string and the demo flag that IsDemo returns.
 */
using System.Windows.Forms;

namespace SwdeFileModule
{
    public class General
    {
        public static string GeneralDirectory = "";
        public static string PROGRAM_Version = "";
        public static bool demo = true;

        public static bool IsDemo()
        {
            return demo;
        }

        public General()
        {
        }
    }
}
