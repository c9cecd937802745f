/*
 * Maps the section markers SP;, ST;, SN; and SO; to section class names, and builds the matching
 * Section for the file's current line.
 */
using System.Collections.Generic;

namespace SwdeFileModule
{
    //absolutnie static, nie robimy z tego obiektu
    public static class SectionDictator
    {
        public static SortedList<string, string> sectionTypes;
        static SectionDictator()
        {
            sectionTypes = new SortedList<string, string>();
            sectionTypes.Add("SP;", "SPSection");
            sectionTypes.Add("ST;", "STSection");
            sectionTypes.Add("SN;", "Section");//Section to plik Notowost
            sectionTypes.Add("SO;", "SOSection");
        }

        /// <summary>
        /// Looks up the first three characters of LastLine. SN; builds a plain Section, an unknown
        /// marker throws KeyNotFoundException, and a line shorter than three characters throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Section GetSpecialSection(SwdeFile swdeFile)
        {
            if (sectionTypes[swdeFile.LastLine.Substring(0, 3)] == "SPSection")
                return new SPSection(swdeFile);
            else
                if (sectionTypes[swdeFile.LastLine.Substring(0, 3)] == "STSection")
                    return new STSection(swdeFile);
                else
                    if (sectionTypes[swdeFile.LastLine.Substring(0, 3)] == "SOSection")
                        return new SOSection(swdeFile);
                    else
                        return new Section(swdeFile);
        }

    }
}
