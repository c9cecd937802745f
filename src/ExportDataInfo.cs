namespace SwdeFileModule
{
    using System;

    /// <summary>
    /// Info about changes in data caused by export functionality.
    /// </summary>
    public class ExportDataInfo
    {
        /// <summary>
        /// Name of table.
        /// </summary>
        public String TableName = "";
        /// <summary>
        /// How many rows originally exist.
        /// </summary>
        public String OriginalCount = "0";
        /// <summary>
        /// How many rows exists now.
        /// </summary>
        public String ResultCount = "0";
        /// <summary>
        /// Orginal area of geographical objects.
        /// </summary>
        public String OriginalArea = "&mdash;";
        /// <summary>
        /// Area of geographical objects.
        /// </summary>
        public String ResultArea = "&mdash;";
        /// <summary>
        /// Every field is a display string: counts default to "0" and areas to the HTML entity
        /// &amp;mdash; until they are set.
        /// </summary>
        public ExportDataInfo()
        {
        }
    }
}
