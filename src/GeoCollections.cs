/*
 * Groups geometry as significant elements: one class carries a list of lines, the other a list of
 * areas.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using NetTopologySuite.Geometries;

namespace SwdeFileModule
{
    public class GeoLineCollection : GeoSignificantElement
    {
        public List<GeoLine> Lines = new List<GeoLine>();
    }
    public class GeoAreaCollection : GeoSignificantElement
    {
        public List<GeoArea> Areas = new List<GeoArea>();
    }
}
