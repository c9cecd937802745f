/*
 * Reads a single-point SWDE feature and produces its table row and point geometry. The constructor
 * consumes the position line from the shared handle right away. It flags positions that are not
 * literal coordinates as topology references to resolve later. GetTableRow builds the row and
 * stores it in CurrentTableRow, and GetGeoRows, which attaches the resolved point to that row,
 * expects it to have run first.
 */
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;


namespace SwdeFileModule
{
    /// <summary>
    /// Indicate a Geographical Feature
    /// </summary>
    public class GeoPositionalRecord:GeoRecord 
    {
        /// <summary>
        /// Holds either a literal GeoVector or a topology reference that is resolved only when
        /// GetVector is called.
        /// </summary>
        public GeoPosition MGeoPosition;
        
        /// <summary>
        /// Construct a geographical feature
        /// </summary>
        public GeoPositionalRecord(SwdeFile swdeFile)
            : base(swdeFile)
        {
            // The position line follows the record header, so one read moves onto it.
            handle.NextLine();
            MGeoPosition = GeoPosition.GetRightPosition(handle.LastLine);
            if (!(MGeoPosition is GeoVector))
            {
                AreThereAnyUnknownTopologyReferences = true;
            }

            // Advances past the position line so the handle sits on the following line for the
            // next reader.
            handle.NextLine();

        }

        /// <summary>
        /// Gets the T-Sql statements to insert this record into database
        /// </summary>
        public override IEnumerable<GeoRow> GetGeoRows(BaseMirrorTableTypeCollection mirrors)
        {
            GeoRow r = new GeoRow() { MTableRow = CurrentTableRow };

            // For a reference, this resolves the point through the referenced table's mirror and
            // its layer.
            var v = MGeoPosition.GetVector(mirrors);

            r.MGeometry = new Point(v.X,v.Y,v.Z);

            yield return r;
        }

        public override TableRow GetTableRow(TableType tt, TableCreatorTemplate template)
        {   
            
            GeoTableRow tr = new GeoTableRow();
            tr.MGeoSignificantElement = MGeoPosition;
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


            
            // ID and IDR are appended as attributes, using the template's field names in this
            // table's pattern.
            ApplicationAttribute aa = new ApplicationAttribute();
            aa.Value = tr.ID;
            aa.Attribute = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes[template.IDName];
            tr.ApplicationAttributes.Add(aa);

            aa = new ApplicationAttribute();
            aa.Value = tr.IDR;
            aa.Attribute = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes[template.IDRName];
            tr.ApplicationAttributes.Add(aa);

            // Kept so GetGeoRows can link the point to this row.
            CurrentTableRow = tr;

            return tr;
         }
    }
}
