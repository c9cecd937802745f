/*
 * Reads linear features from an SWDE stream and turns them into table rows and geometry. GetLines
 * walks the shared file handle line by line. It builds each GeoLine from an optional IL
 * identifier, a run of position lines with optional IP apex lines and OL/OA join lines, and a
 * closing PZ line. MGeoLineCollection enumerates GetLines once and caches the result. GetTableRow
 * calls it and stores CurrentTableRow, and GetGeoRows then reads both, so GetTableRow must run
 * before GetGeoRows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace SwdeFileModule
{   
    /// <summary>
    /// Halds the details of each shape element
    /// </summary>
    public class GeoElementIDDetail 
    {
        /// <summary>
        /// Code of the membership element
        /// </summary>
        public string CodeOfElement;

        /// <summary>
        /// Holds the Name of the Element
        /// </summary>
        public string ElementName;

        /// <summary>
        /// Holds the original SWDE line of the element
        /// </summary>
        public string StringVersion;

        /// <summary>
        /// Contructs the Detail by the specified SWED string
        /// </summary>
        public GeoElementIDDetail(string line)
        {
            StringVersion = line;
            // Keeps the raw line; only the text before the first ';' is split on ',', so
            // "IL,12,Name;x" yields code "12" and name "Name".
            string[] components = line.Split(';')[0].Split(',');
            // The second field is read unconditionally, so the line must contain at least one
            // comma before its first ';'.
            this.CodeOfElement = components[1];

            // The name is optional; with only two fields ElementName stays null.
            if (components.Length > 2)
                ElementName = components[2];
        
        }

    }
    /// <summary>
    /// Hold details of the lines's segments
    /// </summary>
    public class GeoSegment
    {
        /// <summary>
        /// Indicates the position of the segment
        /// </summary>
        public GeoPosition Position;

        /// <summary>
        /// Gets or sets the details of the apex in this segment
        /// </summary>
        public GeoElementIDDetail ApexID;

        /// <summary>
        /// Gets or sets the segment's join method to the next one.
        /// </summary>
        public GeoJoinmentDetail SegmentJoinDetail;
    }

    /// <summary>
    /// Join method parsed from an OL or OA line: OL sets IsStraightCurve, a line starting with OAD
    /// sets IsBig, and Ray stays zero because no radius is read.
    /// </summary>
    public class GeoJoinmentDetail
    {
        public bool IsStraightCurve;
        public bool IsBig;
        public double Ray;

        public GeoJoinmentDetail(string line)
        {
            if (line.Substring(0, 2) == "OL")
            {
                IsStraightCurve = true;
            }
            else
                Ray = 0;
            if (line.Substring(0, 3) == "OAD")
            {
                IsBig =  true;
            }

        }


        /// <summary>
        /// Returns just the two endpoints, so a join yields one straight step whatever the flags
        /// are.
        /// </summary>
        public List<Point> GetSteps(Point A , Point B)
        {
            return new List<Point>() { A, B };
        }
    }

    /// <summary>
    /// Indicates a Line Element
    /// </summary>
    public class GeoLine :GeoSignificantElement 
    {
        /// <summary>
        /// Indicates where the apex is
        /// </summary>
        public GeoElementIDDetail EndApex;

        /// <summary>
        /// Indicates the shape's unique ID
        /// </summary>
        public GeoElementIDDetail LineID;

        /// <summary>
        /// Indicates the last node of a Linear feature
        /// </summary>
        public GeoPosition LastNode;

        /// <summary>
        /// Gets the segemnts that makes the current line element
        /// </summary>
        public List<GeoSegment> Segments = new List<GeoSegment>();
    }

    /// <summary>
    /// Indicates a GeoLinearRecord
    /// </summary>
    public class GeoLinearRecord : GeoRecord
    {
        /// <summary>
        /// Filled by MGeoLineCollection; GetGeoRows reads this field directly and expects it to be
        /// set already.
        /// </summary>
        private GeoLineCollection ngeoLineCollection;
        public GeoLinearRecord(SwdeFile swdeFile) : base(swdeFile) { }

        /// <summary>
        /// Lazy iterator over the shared handle: nothing is read until enumeration. Each yielded
        /// line leaves the handle on the line after its PZ block, ready for the next "GL;" check.
        /// </summary>
        public IEnumerable<GeoLine> GetLines()
        {
            handle.NextLine();
            // Each linear feature starts with a line that is exactly "GL;"; any other line ends
            // the sequence.
            while (handle.LastLine == "GL;")
            {
                handle.NextLine();
                GeoLine line = new GeoLine();

                GeoElementIDDetail id = null;
                #region First Line
                // An optional IL line carries the feature's identifier; without it LineID stays
                // null.
                if (handle.LastLine.Substring(0, 2) == "IL")
                {
                    id = new GeoElementIDDetail(handle.LastLine);
                    handle.NextLine();
                }
                #endregion

                while (true)
                {
                    // Parses the current position line. Anything other than a literal coordinate
                    // is a topology reference resolved later, and the record is flagged for it.
                    GeoPosition position = GeoPosition.GetRightPosition(handle.LastLine);
                    if (!(position is GeoVector))
                    {
                        AreThereAnyUnknownTopologyReferences = true;
                    }
                    GeoElementIDDetail elementID = null;
                    handle.NextLine();
                    // An optional IP line after the position names the apex at that vertex.
                    if (handle.LastLine.Length > 2)
                        if (handle.LastLine.Substring(0, 2) == "IP")
                        {
                        elementID = new GeoElementIDDetail(handle.LastLine);
                        handle.NextLine();
                        }
                    if (handle.LastLine.Length > 2)
                    {

                        // PZ closes the feature: this last position becomes LastNode rather than a
                        // segment, and two reads skip the PZ line and the line after it.
                        if (handle.LastLine.Substring(0, 2) == "PZ")
                        {
                            line.LastNode = position;
                            line.EndApex = elementID;
                            line.LineID = id;
                            handle.NextLine();
                            handle.NextLine();
                            yield return line;
                            break;
                        }
                        else if (handle.LastLine.Substring(0, 2) == "OL" || handle.LastLine.Substring(0, 2) == "OA")
                        {
                            // An OL or OA line describes how this vertex joins the next one. It is
                            // consumed here, so the next iteration reads a fresh position line.
                            GeoSegment segment = new GeoSegment();
                            segment.ApexID = elementID;
                            segment.Position = position;
                            segment.SegmentJoinDetail = new GeoJoinmentDetail(handle.LastLine);
                            line.Segments.Add(segment);
                            handle.NextLine();
                        }
                        else
                        {
                            // With no join line, the current line is not consumed and is parsed as
                            // the next position on the following iteration.
                            GeoSegment segment = new GeoSegment();
                            segment.ApexID = elementID;
                            segment.Position = position;
                            line.Segments.Add(segment);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Enumerates GetLines once and caches the collection, so later calls return the same
        /// object without rereading the handle.
        /// </summary>
        public GeoLineCollection MGeoLineCollection()
        {
            if(ngeoLineCollection != null)
                return ngeoLineCollection;
            else
            {
                ngeoLineCollection = new GeoLineCollection();
                ngeoLineCollection.Lines.AddRange(GetLines());
                return ngeoLineCollection;
            }
        }


        /// <summary>
        /// Gets the T-Sql statements to insert this record into database
        /// </summary>
        public override IEnumerable<GeoRow> GetGeoRows(BaseMirrorTableTypeCollection mirrors)
        {

            // Builds one LineString per feature from its segment positions plus LastNode, so a
            // feature with two segments gives three coordinates. All the LineStrings go into a
            // single MultiLineString row.
            var ls = new List<LineString>();
            foreach (var item in ngeoLineCollection.Lines)
            {
                var c = new List<Coordinate>();
                foreach (var item2 in item.Segments)
                {
                    // Topology references are resolved through the mirrors here; a literal
                    // GeoVector returns itself.
                    var v = item2.Position.GetVector(mirrors);
                    c.Add(new CoordinateZ(v.X, v.Y, v.Z));
                }
                var v3 = item.LastNode.GetVector(mirrors);
                c.Add(new CoordinateZ(v3.X, v3.Y, v3.Z));
                ls.Add(new LineString(c.ToArray()));
            }
            GeoRow r = new GeoRow();
            r.MGeometry = new MultiLineString(ls.ToArray());
            // CurrentTableRow is set by GetTableRow, which must have run first.
            r.MTableRow = CurrentTableRow;
            yield return r;

        }

        public override TableRow GetTableRow(TableType tt, TableCreatorTemplate template)
        {
            GeoTableRow tr = new GeoTableRow();
            // This call also fills the line cache that GetGeoRows later reads.
            tr.MGeoSignificantElement = MGeoLineCollection();
            foreach (var item in GetApplicationAttributes())
            {
                tr.ApplicationAttributes.Add(item);
            }
            foreach (var item in GetApplicationRelations())
            {
                tr.ApplicationRelations.Add(item);
            }

            tr.NewFields = NewFields;
            tr.NewTable = NewTable;
            tr.MTableType = tt;
            tr.ID = ID;
            tr.IDR = IDR;
            tr.ST_OBJ = ST_OBJ;
            tr.Code = Code;

            // ID and IDR are added as attributes too, keyed by the field names the template
            // assigns for them in this table's pattern.
            ApplicationAttribute aa = new ApplicationAttribute();
            aa.Value = tr.ID;
            aa.Attribute = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes[template.IDName];
            tr.ApplicationAttributes.Add(aa);

            aa = new ApplicationAttribute();
            aa.Value = tr.IDR;
            aa.Attribute = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes[template.IDRName];
            tr.ApplicationAttributes.Add(aa);

            // Stored so GetGeoRows can attach the geometry to this row.
            CurrentTableRow = tr;

            return tr;
        }
    }
}
