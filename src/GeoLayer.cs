/*
 * Gathers the geometries of one layer from parsed rows and writes them as a shapefile, next to a
 * dBase table of ID and IDR values. Insert indexes every point under its ID and IDR for GetVector.
 * It keeps the geometry only when the static CREATE_ flag for its kind allows, and then appends
 * its ID pair to a staged text file. CloseLayer must come last: it closes that file, copies its
 * rows through a scratch Jet table into the dBase file copied from a template by the constructor,
 * deletes the text file and writes the shapes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System.Data.OleDb;

namespace SwdeFileModule
{
    public class GeoLayer
    {
        public static bool CREATE_LAYER = true;
        public static bool CREATE_AREA = true;
        public static bool CREATE_LINE = false;
        public static bool CREATE_POINT = false; 
        public static bool InvertedCoordinates = true; 
            
        public  volatile string sdafgsrfhrgtjhryth4rteyhr = "";
        public volatile string suf1 = "";
        public volatile string suf2 = "";
        /// <summary>
        /// Kept as two volatile copies; the getter throws when they differ, so the value must
        /// always be set through this setter.
        /// </summary>
        public string Suffix
        {
            get
            {
                if (suf1 == suf2) return suf1;
                else throw new Exception("Plik SWDE niezgodny ze specyfikacją");
            }
            set
            {
                suf1 = value;
                suf2 = value;
            }
        }
        StreamWriter fileIDS;
        public string LayerName;
        public string Directory;
        string directory;

        SortedList<string, NetTopologySuite.Geometries.Point> pointTableElements = new SortedList<string,NetTopologySuite.Geometries.Point>();
        List<Geometry> geoCollection = new List<Geometry>();
        public GeoLayer(String directory, String _layerName,TableType tt)
        {
            
            this.directory = directory;
            // Base types other than RO, RL and RP leave both copies empty, so the files are named
            // after the layer alone; a layer "X" of type RL uses X_LFT.dbf and X_LFT.txt.
            switch (tt.MBaseType)
            {
                case BaseType.RO: Suffix = "_AFT"; break;
                case BaseType.RL: Suffix = "_LFT"; break;
                case BaseType.RP: Suffix = "_PFT"; break;
            }

            LayerName = _layerName;
            Directory = directory;

            // File.Copy without overwrite throws on an existing target, so a file left by an
            // earlier run is removed first.
            if (File.Exists(directory + LayerName + Suffix + ".dbf"))
                File.Delete(directory + LayerName + Suffix + ".dbf");

            File.Copy(General.GeneralDirectory + "slowniki\\smooth.dbf", directory + LayerName + Suffix + ".dbf");
            fileIDS = new StreamWriter(directory + LayerName + Suffix + ".txt");

            // By default the Jet text driver takes this first line as the column names when
            // CloseLayer imports the file.
            fileIDS.WriteLine("ID,IDR");
        }

        public GeoVector GetVector(string ID)
        {
            NetTopologySuite.Geometries.Point p;
            // A missing key makes the indexer throw; it is caught and null is returned, so callers
            // must check for null.
            try
            {
                p = pointTableElements[ID];
            }
            catch {
                return null;
            }

            return new GeoVector(p.X,p.Y,p.Z);
        }

        public void Insert(GeoRow row,String tableName,OleDbCommand dataBaseCommand = null)
        {

            // A duplicate key makes SortedList.Add throw; the empty catch then drops the row, so
            // it is neither kept as geometry nor written to the ID file.
            try
            {
                // Points are indexed before the CREATE_POINT check, so GetVector finds them even
                // when no point shapes are written.
                if (row.MGeometry is NetTopologySuite.Geometries.Point)
                {
                    if (row.MTableRow.ID != "")
                    {

                        pointTableElements.Add(row.MTableRow.ID, (NetTopologySuite.Geometries.Point)row.MGeometry);

                        // The IDR becomes a second key only when it differs from the ID, since Add
                        // throws on a key already present.
                        if (row.MTableRow.IDR != "" && row.MTableRow.IDR != row.MTableRow.ID)
                        {

                            pointTableElements.Add(row.MTableRow.IDR, (NetTopologySuite.Geometries.Point)row.MGeometry);


                        }

                    }
                    else if (row.MTableRow.IDR != "")
                        pointTableElements.Add(row.MTableRow.IDR, (NetTopologySuite.Geometries.Point)row.MGeometry);

                    if (!CREATE_POINT) return;

                }
                else if (row.MGeometry is NetTopologySuite.Geometries.MultiPolygon)
                {
                    // Multipolygons count as areas; every other non-point geometry goes to the
                    // line branch.
                    if (!CREATE_AREA) return;
                }
                else
                {
                    if (!CREATE_LINE) return;
                }

                // Geometry and ID row are added together, so the staged file lists IDs in the same
                // order as geoCollection.
                geoCollection.Add(row.MGeometry);
                fileIDS.WriteLine(row.MTableRow.ID + "," + row.MTableRow.IDR);
            }
            catch (Exception ) { }

        }

        /// <summary>
        /// Errors in this method are swallowed, and the connection is closed in every case.
        /// </summary>
        private void SaveDbf()
        {
            OleDbConnection baza = null;
            try
            {
                baza = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + General.GeneralDirectory + "slowniki\\baza.mdb");
                baza.Open();
                OleDbCommand command = baza.CreateCommand();
                try
                {
                    // Dropped first in case an earlier run left it; the error when it is absent is
                    // ignored.
                    command.CommandText = "drop table [dbf_file]";
                    command.ExecuteNonQuery();
                }
                catch { }

                command.CommandText = "SELECT * INTO [dbf_file] FROM [Text;DATABASE=" + directory + ";FMT=Delimited].[" + LayerName +Suffix+ ".txt]";

                command.ExecuteNonQuery();

                command.CommandText = "insert into [dBase IV;DATABASE=" + directory + "].[" +LayerName+Suffix+ ".dbf] select * from [dbf_file]";
                command.ExecuteNonQuery();
                try
                {
                    command.CommandText = "drop table [dbf_file]";
                    command.ExecuteNonQuery();
                }
                catch { }

                command.Clone();
            }
            catch (Exception ) { }
            finally
            {
                if (baza != null) baza.Close();
            }
           

        }

        /// <summary>
        /// The writer is closed before SaveDbf so that Jet reads the complete file, and the file is
        /// deleted only after that import. A failure here shows a message box and skips the
        /// remaining steps.
        /// </summary>
        public void CloseLayer()
        {
            try
            {
                fileIDS.Flush();
                fileIDS.Close();

                SaveDbf();


                File.Delete(directory + LayerName +Suffix+ ".txt");

                NetTopologySuite.Geometries.GeometryCollection gad = new NetTopologySuite.Geometries.GeometryCollection(geoCollection.ToArray());
                NetTopologySuite.IO.ShapefileWriter sw = new NetTopologySuite.IO.ShapefileWriter();
                // An empty layer writes no shapefile.
                if(gad.Count>0)
                sw.Write(Directory + LayerName +Suffix, gad);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("1");
            }
            
        }
    }

    public class GeoRow
    {
        public TableRow MTableRow;
        public NetTopologySuite.Geometries.Geometry MGeometry;

        public GeoRow()
        {
        }


    }

}
