using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace SwdeFileModule
{
    /// <summary>
    /// Indicates a conour type of the Geo Area
    /// </summary>
    public enum GeoContour
    {
        /// <summary>
        /// Outer boundary of an area; this is the default.
        /// </summary>
        External,
        /// <summary>
        /// A hole inside the outer boundary.
        /// </summary>
        Internal
    }

    /// <summary>
    /// Indicates a GeoArea Class
    /// </summary>
    public class GeoArea
    {
        /// <summary>
        /// Geo Element Detail 
        /// </summary>
        public GeoElementIDDetail LineId;

        /// <summary>
        /// Gets the Current Contour for the Area
        /// </summary>
        public GeoContour Contour = GeoContour.External;

        /// <summary>
        /// Gets the segemnts that makes the current area element
        /// </summary>
        public List<GeoSegment> Segments = new List<GeoSegment>();

    }

}
