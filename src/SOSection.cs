/*
 * Yields the records of the SO section. For each record it first copies the table type, ID and IDR
 * from the current header line into static fields, which hold only the latest header.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using NetTopologySuite.IO;

namespace SwdeFileModule
{
    //=====================================Section SO=======================================//
    // Complex part of the file where real Data resides.
    // Contains relationships between fields. Control sums. Geographical data.
    //========================================================================================//
    public class SOSection : Section
    {
        public static CommandAdapter CurrentComand;
        public  static string CurrentTableType = "";

        /// <summary>
        /// The setter appends CurrentTableType from its third character on, so the type must be set
        /// first. For example, value 123 with type T_ABC stores 123ABC; a type shorter than two
        /// characters throws.
        /// </summary>
        public static string ID
        {
            set
            {
                //we set up the value with table type added at the END
                id = value + CurrentTableType.Substring(2, CurrentTableType.Length - 2);
            }
            get { return id; }
        }
        public static string IDR;
        private static string id;


        public static BaseMirrorTableTypeCollection Mirrors;

        public SOSection(SwdeFile swdeFile)
            : base(swdeFile)
        {
        }

        /// <summary>
        /// The loop never moves the file itself, so the yielded record or the consumer must advance
        /// the file before Eof is checked again.
        /// </summary>
        public IEnumerable<SORecord> GetRecords()
        {
            while (!Eof())
            {
                // The header before ';' needs at least five comma fields: the type at index 2, the
                // ID at index 3 and the IDR at index 4.
                string[] header = handle.LastLine.Split(';')[0].Split(',');
                CurrentTableType = header[2].Trim();
                ID = header[3].Trim();
                IDR = header[4].Trim();
                if (handle.Delimiter.IsPointRecord(handle.LastLine))
                {
                    yield return new GeoPositionalRecord(handle);
                }
                else
                    if (handle.Delimiter.IsLineRecord(handle.LastLine))
                    {
                        yield return new GeoLinearRecord(handle);
                    }
                    else
                        if (handle.Delimiter.IsAreaRecord(handle.LastLine))
                        {
                            yield return new GeoSpatialRecord(handle);
                        }
                        else
                        {
                            yield return new NoSpatialRecord(handle);}
            }
        }
    }

}
