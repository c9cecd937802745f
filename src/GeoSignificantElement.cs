namespace SwdeFileModule
{
    /// <summary>
    /// Common base of the geometry parts kept by a GeoTableRow: positions, lines and areas.
    /// </summary>
    public class GeoSignificantElement
    {
    }
}
