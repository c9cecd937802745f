/*
 * Carries three settings: a source SWDE string, a catalogue string and a layer flag.
 */
namespace SwdeFileModule
{
    public class ProjectInfo
    {
        public string SourceSwde;
        public string Catalogue;
        public bool CreateLayers;
    }
}
