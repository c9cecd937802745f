/*
 * Writes an HTML summary of an export to a file. It builds a header row, then one row per
 * ExportDataInfo. Each row holds the table's display name, looked up through
 * mBase.MTableFieldDictionary, then the exported count and area and the original count and area.
 * The whole document is built as one string and then written in one go.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SwdeFileModule
{
    public class HtmlSwdeReport
    {
        List<ExportDataInfo> ExportList;
        public HtmlSwdeReport(List<ExportDataInfo> exportList)
        {
            ExportList = exportList;
        }

        public void Generate(string fileName, BaseProjection mBase)
        {
            // The meta tag declares windows-1250 to match the writer's encoding, so the Polish
            // headers display correctly.
            string HTML = "<html><meta http-equiv=\"content-type\" content=\"text/html\"; charset=\"windows-1250\"><body><table border=\"1px;\"  cellpadding=\"1\" cellspacing=\"1\" style=\"font-size:small; border-collapse:collapse\">";
            HTML += "<tr style=\"font-size: small;\">";
            HTML += "<td><b>Nazwa obiektu w bazie georelacyjnej SWDE</b></td>";
            HTML += "<td><b>Liczba wyeksportowanych obiektów</b></td>";
            HTML += "<td><b>Powierzchnia wyeksportowanych obiektów</b></td>";
            HTML += "<td><b>Liczba obiektów w oryginalnym SWDE</b></td>";
            HTML += "<td><b>Powierzchnia w oryginalnym SWDE</b></td>";
            HTML += "</tr>";

            foreach (ExportDataInfo i in ExportList)
            {
                HTML += "<tr>";
                 // The stored TableName is mapped to its display name through the projection's
                 // dictionary.
                 HTML += "<td><center>"+mBase.MTableFieldDictionary.GetTable(i.TableName)+"</center></td>";
                 HTML += "<td><center>" + i.ResultCount + "</center></td>";
                 HTML += "<td><center>" + i.ResultArea + "</center></td>";
                 HTML += "<td><center>" + i.OriginalCount + "</center></td>";
                 HTML += "<td><center>" + i.OriginalArea + "</center></td>";
                HTML += "</tr>";
            }
            HTML += "</table></body></html>";

            // With append set to false, an existing file at fileName is overwritten.
            StreamWriter writer = new StreamWriter(fileName, false, Encoding.GetEncoding("windows-1250"));
            writer.Flush();
            writer.Write(HTML);
            writer.Close();
        }
    }
}
