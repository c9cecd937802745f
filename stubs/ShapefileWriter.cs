// Stand-in for ShapefileWriter of the old NetTopologySuite shapefile library, which no served
// package holds any more: only Write(path, collection), as GeoLayer.CloseLayer calls it. It writes
// path.shp and path.shx through the Shp writers of NetTopologySuite.IO.Esri.Shapefile; the
// attribute table (path.dbf) is GeoLayer's own.
using System.IO;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shp.Writers;

namespace NetTopologySuite.IO
{
    public class ShapefileWriter
    {
        /// <summary>
        /// One layer holds one kind of geometry, so the first one picks the shape type.
        /// </summary>
        public void Write(string fileName, GeometryCollection geometryCollection)
        {
            using (Stream shp = File.Create(fileName + ".shp"), shx = File.Create(fileName + ".shx"))
            {
                Geometry first = geometryCollection.GetGeometryN(0);
                if (first is Point)
                    Write(new ShpPointWriter(shp, shx, ShapeType.Point), geometryCollection);
                else if (first is MultiLineString)
                    Write(new ShpPolyLineWriter(shp, shx, ShapeType.PolyLine), geometryCollection);
                else
                    Write(new ShpPolygonWriter(shp, shx, ShapeType.Polygon), geometryCollection);
            }
        }

        private static void Write<T>(ShpWriter<T> writer, GeometryCollection geometryCollection) where T : Geometry
        {
            foreach (Geometry geometry in geometryCollection.Geometries)
                writer.Write((T)geometry);
            writer.Dispose();
        }
    }
}
