/*
 * Keeps a single static error log, bledy.txt in a project folder, opened in append mode with
 * ISO-8859-2 and flushed after every write. Init must run first: before it, and after Close,
 * ReportError writes nothing. Every method swallows its own exceptions, so logging never
 * interrupts the caller.
 */
namespace SwdeFileModule
{
    using System.IO;
    using System.Text;

    public static class ErrorContainer
    {
        private static StreamWriter errorFile;

        public static void Init(string projectFolder)
        {
            try
            {
                // A log that is already open is flushed and closed before the new folder's file
                // replaces it; projectFolder needs a trailing separator.
                if (errorFile != null)
                {
                    errorFile.Flush();
                    errorFile.Close();
                }
                errorFile = new StreamWriter(projectFolder + @"bledy.txt",
                    true, Encoding.GetEncoding("ISO-8859-2"));

                errorFile.WriteLine("Raport błędów");
                errorFile.Flush();
            }
            catch
            { }
        }

        public static void ReportError(string info)
        {
            try
            {
                if (errorFile != null)
                {
                    // Each entry is the given text followed by SwdeFile's last error, set between
                    // separator lines.
                    errorFile.WriteLine(info);
                    errorFile.WriteLine("--------------------------");
                    errorFile.WriteLine(SwdeFile.GetError());
                    errorFile.WriteLine("--------------------------");
                    errorFile.Flush();
                }
            }
            catch
            { }
        }

        public static void Close()
        {
            try
            {
                if (errorFile != null)
                {
                    errorFile.Flush();
                    errorFile.Close();
                    errorFile = null;
                }
            }
            catch
            { }
        }
    }
}
