using System;
using System.Collections.Generic;

namespace SwdeFileModule
{
    public class Line
    {
        private SwdeFile handle;
        public Line(SwdeFile swdeFile)
        {
            handle = swdeFile;
        }

        //==========================================================================================//
        // This method gives an Enumerator for the all fields contained in a current Line.
        // Fields are separated with commas and trimmed.
        //==========================================================================================//
        public IEnumerable<Field> GetFields()
        {
            // Reads the file's current line at enumeration time, so the file must not advance
            // while fields are consumed.
            string[] fields = handle.LastLine.Split(',');
            for (int c = 0; c < fields.Length; c++)
            {
                // Each field is trimmed; an empty line still yields one empty field.
                yield return new Field(fields[c].Trim());
            }
        }
    }

    public class Field
    {
        public string Content;
        public Field(string _value)
        {
            Content = _value;
        }
    }


}
