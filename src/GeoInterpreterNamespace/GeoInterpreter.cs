/*
 * Reads a UTF-8 script file line by line, turns each trimmed line into a command through
 * LineReader.ReadLine, and commits it at once. If a line fails, the error is reported to
 * ErrorContainer and shown in a message box, and reading goes on with the next line. After the
 * whole file is read, it builds a GeoInterpretedRelations from LayerCollection's layers. Each
 * collected PlaceGeo adds a pattern keyed by its table name, and a "*" pattern uses the default
 * layer. Patterns are built only after every line has been committed, so their layer lookups see
 * LayerCollection as those commits left it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace SwdeFileModule.GeoInterpreterNamespace
{
    public static class GeoInterpreter
    {
        public static GeoInterpretedRelations InterpreteGeoFile(String sgmFile,String resultLayer)
        {
            TextReader plik = new StreamReader(sgmFile, Encoding.GetEncoding("UTF-8"));
            String line;
            List<PlaceGeo> placeCommittees = new List<PlaceGeo>();
            int lineCount = 0;
            while ((line=plik.ReadLine())!=null)
            {
                // The count is raised before parsing, so the number in error messages is 1-based
                // and matches the failing line.
                lineCount++;
                try
                {
                    Committee c = LineReader.ReadLine(line.Trim(), resultLayer);
                    if (c is PlaceGeo)
                    {
                        placeCommittees.Add((PlaceGeo)c);
                    }
                    // A null result means a short or unrecognised line, and it is skipped without
                    // error.
                    if (c != null) c.Commit();
                }
                catch (Exception e)
                {
                    ErrorContainer.ReportError(lineCount.ToString() + ":" + e.Message + " : " + e.StackTrace);
                    System.Windows.Forms.MessageBox.Show("Błąd w linii " + lineCount.ToString() + ". Sprawdź strukturę wywołania", "Informacja", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            plik.Close();
            GeoInterpretedRelations g = new GeoInterpretedRelations();

            g.LayersNamed = LayerCollection.Layers;
            foreach (PlaceGeo placed in placeCommittees)
            {
                MirrorTableRelationToGeoFile pd = new MirrorTableRelationToGeoFile();
                pd.FieldSeparator = placed.DG.Separator;
                foreach (TextValue t in placed.DG.FieldNameList)
                {
                    // Each field name is resolved through GetValue here, when the pattern is
                    // built, and not when lines are read.
                    pd.FieldsComposedInDescription.Add(t.GetValue());
                }
                pd.MGeoLayer = LayerCollection.Layers[placed.LayerName.GetValue()];
                g.PatternsNamed.Add(placed.TableName.GetValue(), pd);
            }
            MirrorTableRelationToGeoFile defaultPattern = new MirrorTableRelationToGeoFile();
            defaultPattern.FieldSeparator = "";
            defaultPattern.MGeoLayer = LayerCollection.Default.Value;
            // The "*" entry is the fallback pattern: no separator, no description fields, and the
            // default layer.
            g.PatternsNamed.Add("*", defaultPattern);
            return g;
        }
    }
}
