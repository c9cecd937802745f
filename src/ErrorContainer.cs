namespace SwdeFileModule
{
    using System.IO;
    using System.Text;

    public static class ErrorContainer
    {
        private static StreamWriter fileIDS;

        public static void Init(string projectFolder)
        {
            try
            {
                if (fileIDS != null)
                {
                    fileIDS.Flush();
                    fileIDS.Close();
                }
                fileIDS = new StreamWriter(projectFolder + @"bledy.txt",
                    true, Encoding.GetEncoding("ISO-8859-2"));

                fileIDS.WriteLine("Raport błędów");
                fileIDS.Flush();
            }
            catch
            { }
        }

        public static void ReportError(string info)
        {
            try
            {
                if (fileIDS != null)
                {
                    fileIDS.WriteLine(info);
                    fileIDS.WriteLine("--------------------------");
                    fileIDS.WriteLine(SwdeFile.GetError());
                    fileIDS.WriteLine("--------------------------");
                    fileIDS.Flush();
                }
            }
            catch
            { }
        }

        public static void Close()
        {
            try
            {
                if (fileIDS != null)
                {
                    fileIDS.Flush();
                    fileIDS.Close();
                    fileIDS = null;
                }
            }
            catch
            { }
        }
    }
}
