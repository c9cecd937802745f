/*
 * Reads a record's area description from its file's line reader and turns it into polygon
 * geometry. GetAreas walks the lines lazily: each GL block yields one GeoArea with its contour
 * side, an optional line ID and segments up to a PZ line. MGeoAreaCollection runs that walk once
 * and caches the areas. GetTableRow wraps them, with attributes, relations and identifiers, in a
 * GeoTableRow that it keeps as CurrentTableRow. GetGeoRows builds a MultiPolygon from the cached
 * areas and yields nothing until the cache exists, so GetTableRow or MGeoAreaCollection must run
 * first.
 */
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace SwdeFileModule
{
    public class GeoSpatialRecord : GeoRecord
    {

        public GeoSpatialRecord(SwdeFile swdeFile)
            : base(swdeFile)
        {

        }


        /// <summary>
        /// Lazy iterator over the shared reader, so each enumeration consumes further lines;
        /// MGeoAreaCollection enumerates it only once. The first NextLine moves off the current
        /// line. The loop runs while the current line starts with GL, and every tested line needs
        /// at least two characters.
        /// </summary>
        public IEnumerable<GeoArea> GetAreas()
        {
            handle.NextLine();

            // The GL line itself is not parsed; only the lines after it describe the area.
            while (handle.LastLine.Substring(0,2)=="GL")
            {

                handle.NextLine();
                GeoArea areaToYield = new GeoArea();

                #region //Description of contour
                // A second comma field of - on the K line makes the area Internal, so GetGeoRows
                // treats it as a hole. For example, K,-;... gives Internal, and any other value
                // keeps the contour GeoArea starts with.
                if (handle.LastLine.Substring(0, 2) == "K,")
                {
                    if (handle.LastLine.Split(';')[0].Split(',')[1].Trim() == "-")
                    {
                        areaToYield.Contour = GeoContour.Internal;
                    }

                    handle.NextLine();
                }
                #endregion

                #region //Description of line ID
                if (handle.LastLine.Substring(0, 2) == "IL")
                {
                    areaToYield.LineId = new GeoElementIDDetail(handle.LastLine);
                    handle.NextLine();
                }
                #endregion

                // Reads segments until a PZ line ends the area. Each segment is a position line,
                // optionally followed by an IP apex line and then an OL or OA join line.
                while (true)
                {
                    #region //One segment information
                    GeoSegment nextSegment = new GeoSegment();

                    nextSegment.Position = GeoPosition.GetRightPosition(handle.LastLine);

                    // Any position that is not a plain GeoVector sets the record's
                    // AreThereAnyUnknownTopologyReferences flag. GetGeoRows later resolves every
                    // position through GetVector with the mirror tables.
                    if (!(nextSegment.Position is GeoVector))
                    {
                        AreThereAnyUnknownTopologyReferences = true;
                    }

                    handle.NextLine();


                    // The length test means a line holding only two characters is never taken as
                    // an IP line.
                    if (handle.LastLine.Length > 2)
                            if (handle.LastLine.Substring(0, 2) == "IP")
                            {
                                nextSegment.ApexID = new GeoElementIDDetail(handle.LastLine);
                                handle.NextLine();
                            }

                    if (handle.LastLine.Substring(0, 2) == "OL" || handle.LastLine.Substring(0, 2) == "OA")
                    {
                        nextSegment.SegmentJoinDetail = new GeoJoinmentDetail(handle.LastLine);
                        handle.NextLine();
                    }
                    #endregion

                    areaToYield.Segments.Add(nextSegment);


                    // The area is yielded only at PZ, and then two more lines are consumed before
                    // the outer loop tests for GL. Any other line is taken as the next segment's
                    // position.
                    if (handle.LastLine.Length > 2)

                        if (handle.LastLine.Substring(0, 2) == "PZ")
                        {

                            yield return areaToYield;

                            handle.NextLine();
                            handle.NextLine();
                            break; //if it is the end of a line, go to the upper while loop
                        }
                }
            }


        }

        #region PolyConversion

        /// <summary>
        /// Cache filled by MGeoAreaCollection; GetGeoRows reads this field directly.
        /// </summary>
        private GeoAreaCollection nGeoAreaCollection;

        /// <summary>
        /// Builds the area list on the first call and returns the same instance afterwards, so the
        /// reader is walked once per record.
        /// </summary>
        public GeoAreaCollection MGeoAreaCollection()
        {
            if (nGeoAreaCollection != null)
                return nGeoAreaCollection;
            nGeoAreaCollection = new GeoAreaCollection();
            nGeoAreaCollection.Areas.AddRange(GetAreas());
            return nGeoAreaCollection;
        }
        #endregion
           
        #region override
        /// <summary>
        /// Copies the record's fields onto a new GeoTableRow and then appends ID and IDR as
        /// attributes. It stores the row as CurrentTableRow, which GetGeoRows attaches to its
        /// geometry.
        /// </summary>
        public override TableRow GetTableRow(TableType tt, TableCreatorTemplate template)
        {
            GeoTableRow toyield = new GeoTableRow();
            // Filling the area cache here is what lets GetGeoRows produce geometry afterwards.
            toyield.MGeoSignificantElement = MGeoAreaCollection();

            foreach (ApplicationAttribute item in GetApplicationAttributes())
            {
                toyield.ApplicationAttributes.Add(item);
            }
            foreach (ApplicationRelation item in GetApplicationRelations())
            {
                toyield.ApplicationRelations.Add(item);
            }
            // MTableType must be set before ID and IDR, because both setters read its Name.
            toyield.MTableType = tt;
            toyield.NewFields = NewFields;
            toyield.NewTable = NewTable;
            toyield.ID = ID;
            toyield.IDR = IDR;
            toyield.ST_OBJ = ST_OBJ;
            toyield.Code = Code;

            ApplicationAttribute nApplicationAttribute = new ApplicationAttribute();
            // toyield.ID already has the table-type suffix that the ID setter appends.
            nApplicationAttribute.Value = toyield.ID;
            // The attribute definitions come from this record's table type, under the template's
            // ID and IDR field names.
            nApplicationAttribute.Attribute = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes[template.IDName];

            toyield.ApplicationAttributes.Add(nApplicationAttribute);

            nApplicationAttribute = new ApplicationAttribute();
            nApplicationAttribute.Value = toyield.IDR;
            nApplicationAttribute.Attribute = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes[template.IDRName];

            toyield.ApplicationAttributes.Add(nApplicationAttribute);


            CurrentTableRow = toyield;

            return toyield;
        }

        /// <summary>
        /// External contours become shells and all others become holes, and each hole is attached
        /// to every shell that contains it. At most one GeoRow is yielded. An exception is reported
        /// to ErrorContainer, and because MGeometry is assigned last, no row is yielded then.
        /// </summary>
        public override IEnumerable<GeoRow> GetGeoRows(BaseMirrorTableTypeCollection mirrors)
        {

            // Holds the line ID text of the area being processed so an error report can name it.
            string toShow="";

            GeoRow geoRow = new GeoRow();

            try
            {
                List<Polygon> polygons = new List<Polygon>();

                List<List<Coordinate>> boundaries = new List<List<Coordinate>>();

                List<List<Coordinate>> holes = new List<List<Coordinate>>();

                if (nGeoAreaCollection == null)
                {
                    yield break;
                }
                if (nGeoAreaCollection.Areas == null)
                {
                    yield break;
                }
                foreach (GeoArea ar in nGeoAreaCollection.Areas)
                {
                    if (ar == null)
                        continue;

                    try
                    {
                        // A missing LineId throws here and is ignored, leaving the previous area's
                        // text.
                        toShow = ar.LineId.CodeOfElement + "::" + ar.LineId.ElementName + "::" + ar.LineId.StringVersion;
                    }
                    catch
                    {
                    }

                    List<Coordinate> coordinates = new List<Coordinate>();

                    if (coordinates != null)
                    {
                        // Areas with one segment or none are dropped.
                        if (ar.Segments.Count > 1)
                        {
                            foreach (GeoSegment seg in ar.Segments)
                            {
                                // Positions that cannot be resolved are skipped, so a ring can
                                // have fewer points than its area has segments.
                                GeoVector vector = seg.Position.GetVector(mirrors);
                                if (vector == null)
                                {
                                    continue;
                                }
                                coordinates.Add(new Point(vector.X, vector.Y, vector.Z).Coordinate);
                            }

                            //zamkniecie linni
                            GeoVector vector2 = ar.Segments[0].Position.GetVector(mirrors);
                            // Repeats the first point at the end to close the ring; for example,
                            // segments A, B, C give A, B, C, A.
                            if (vector2 != null)
                                coordinates.Add(new Point(vector2.X, vector2.Y, vector2.Z).Coordinate);

                            // Only External contours become shells; every other contour value goes
                            // to holes.
                            if (ar.Contour==GeoContour.External)
                            {
                                boundaries.Add(coordinates);
                            }
                            else
                            {
                                holes.Add(coordinates);
                            }
                        }

                    }

                }

                List<LinearRing> holesList = new List<LinearRing>();

                foreach (List<Coordinate> item in holes)
                {
                    if (item != null)
                        if (item.Count > 1)
                        {
                            // If the first point was unresolved, the ring does not end where it
                            // starts, so it is closed here. LinearRing throws on an unclosed or
                            // too-short ring, and the catch reports that.
                            if (!item[0].Equals2D(item[item.Count-1]))
                                item.Add(item[0]);

                            holesList.Add(new LinearRing(item.ToArray()));
                        }
                }


                foreach (List<Coordinate> item in boundaries)
                {
                    if (item != null)
                        if (item.Count > 1)
                        {
                            // Each polygon takes only the holes that lie within its own boundary.
                            LinearRing shell = new LinearRing(item.ToArray());
                            // A hole inside two overlapping shells joins both polygons, and a hole
                            // inside none is dropped.
                            polygons.Add(
                                new Polygon(shell, holesList.FindAll(hole => new Polygon(shell).Contains(hole)).ToArray())
                                );
                        }
                }

                geoRow.MTableRow = CurrentTableRow;
                // An empty shell list still gives a non-null MultiPolygon, so a row with empty
                // geometry is yielded when CurrentTableRow is set.
                geoRow.MGeometry = new MultiPolygon(polygons.ToArray());

            }
            catch (Exception e)
            {
                ErrorContainer.ReportError("Blad => " + e.Message + " :: " + e.StackTrace + " :: => " + toShow + "$$$$$" + SwdeFile.GetError());
            }


            if ((geoRow != null) && (geoRow.MGeometry != null) && (geoRow.MTableRow != null))
                yield return geoRow;
        }
        #endregion
    }
}
