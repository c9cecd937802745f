/*
 * Implements the classifiers for the 2.00 format by testing fixed, case-sensitive prefixes of the
 * raw line. Most tests check the length before Substring, so short lines just return false. The
 * single-character tests index line[0] or line[1] directly and need a line at least that long.
 * Lines are not trimmed, so leading whitespace defeats every prefix test.
 */
using System;

namespace SwdeFileModule
{
    public class DelimiterSwde2_0 : DelimiterClass
    {
        public override bool IsFileBeginning(string line)
        {
            // This is an exact match that includes the trailing ';', so trailing spaces make it
            // fail.
            if (line == "SWDE.w.2.00.(C) GUGiK 2000;") return true;
            else return false;
        }
        public override bool IsFileEnd(string line)
        {
            if (line.Length > 5) if (line.Substring(0, 6) == "SWDEXC") return true;
            return false;
        }
        //========================================================================//
        // (przez "irrelevant" rozumiem po prostu komentarz i whitespace         //
        // line moze byc pusty, wtedy po usunieciu bialych znakow                //
        // zostaje "" i linia jest pomijana                                      //
        //========================================================================//
        public override bool IsIrrelevantLine(string line)
        {
            // Whitespace-only lines also count as irrelevant, since removing whitespace leaves an
            // empty string.
            if (SwdeOperator.RemoveWhiteSpaces(line) == "") return true;
            else
            {
                // Comment records start with C; so a lone C without ';' is not treated as
                // irrelevant.
                if (line.Length > 1) if (line.Substring(0, 2) == "C;") return true;
                return false;
            }
        }

        public override bool IsRecordEnd(string line)
        {
            // Any line starting with X ends a record; an empty line throws
            // IndexOutOfRangeException.
            return (line[0] == 'X');
        }

        public override bool IsSectionEnd(string line)
        {
            return (line[0] == 'S' && line[1] == 'X');
        }

        public override bool IsAttributeDefinition(string line)
        {
            if (line.Length > 1) if (line.Substring(0, 2) == "B,") return true;
            return false;
        }

        public override bool IsRelationDefinition(string line)
        {
            if (line.Length > 1) if (line.Substring(0, 2) == "W,") return true;
            return false;
        }

        /// <summary>
        /// The prefix includes its ',' so TPN, and TPW; lines are not mistaken for TP, lines.
        /// </summary>
        public override bool IsFieldAttributeBeginning(string line)
        {
            if (line.Length > 2) if (line.Substring(0, 3) == "TP,") return true;
            return false;
        }


        public override bool IsFieldElementBeginning(string line)
        {
            if (line.Length > 2) if (line.Substring(0, 3) == "WE,") return true;
            return false;
        }


        public override bool IsFieldRelationBeginning(string line)
        {
            if (line.Length > 2) if (line.Substring(0, 3) == "WR,") return true;
            return false;
        }

        public override bool IsMultiAttributeMark(string line)
        {
            if (line.Length > 3) if (line.Substring(0, 4) == "TPW;") return true;
            return false;
        }

        public override bool IsMultiRelationMark(string line)
        {
            if (line.Length > 2) if (line.Substring(0, 3) == "WW;") return true;
            return false;
        }


        public override bool IsNewAttributeName(string line)
        {
            if (line.Length > 3) if (line.Substring(0, 4) == "TPN,") return true;
            return false;
        }

        public override bool IsNewRelationName(string line)
        {
            if (line.Length > 2) if (line.Substring(0, 3) == "WN,") return true;
            return false;
        }


        public override bool IsSingleElementMark(string line)
        {
            if (line.Length > 2) if (line.Substring(0, 3) == "WP;") return true;
            return false;
        }

        public override bool IsComplexTypeDefinition(string line)
        {
            // Tests the third comma field of the text before the first ';', trimmed, against RC. A
            // line with fewer than three fields throws IndexOutOfRangeException.
            string[] entry = line.Split(';')[0].Split(',');
            if (entry[2].Trim() == "RC") return true;
            else return false;
        }

        public override bool IsApplicationAttributeBeginning(string line)
        {
            return line[0] == 'D';
        }

        public override bool IsApplicationRelationBeginning(string line)
        {
            // Matches every line starting with W, including lines accepted by the W, WE, WR, WW,
            // WN and WP; tests.
            return line[0] == 'W';
        }

        public override bool IsPointRecord(string line)
        {
            // Point, line and area records are told apart by the second character after R: P, L or
            // O.
            return (line[0] == 'R' && line[1] == 'P');
        }

        public override bool IsLineRecord(string line)
        {
            return (line[0] == 'R' && line[1] == 'L');
        }

        public override bool IsAreaRecord(string line)
        {
            return (line[0] == 'R' && line[1] == 'O');
        }


        // =================== Operators / Text Interpretuject ============================== //

        // Removes all whitespaces, also those inside the string
        public static class SwdeOperator
        {
            /// <summary>
            /// Only these four characters are removed, wherever they occur in the string.
            /// </summary>
            static string[] whitespaces = { "\r", "\n", "\t", " " };

            public static string RemoveWhiteSpaces(string s)
            {
                foreach (string whitespace in whitespaces)
                {
                    s = s.Replace(whitespace, "");
                }
                return s;
            }
        }
    }

}
