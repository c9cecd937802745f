using System;
using NetTopologySuite.Geometries;
using System.Globalization;

namespace SwdeFileModule
{
    /// <summary>
    /// Indicates the base or collectino of points 
    /// </summary>
    public abstract class GeoPosition:GeoSignificantElement 
    {
        /// <summary>
        /// Indicate the original SWDE data of the GEO Element
        /// </summary>
        public string ReferenceString;

        /// <summary>
        /// Gets the current geographical postion 
        /// </summary>
        public abstract GeoVector GetVector(BaseMirrorTableTypeCollection mirrors);

        /// <summary>
        /// Escapes a value for use inside a quoted SQL literal
        /// </summary>
        protected static string SqlValue(string value)
        {
            // Doubling each single quote keeps the value inside the quoted literal; a null value
            // passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Escapes a name for use inside a bracketed SQL identifier
        /// </summary>
        protected static string SqlName(string name)
        {
            // Doubling each closing bracket keeps the name inside the bracketed identifier; a null
            // name passes through as null.
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Gets the specefied Position (Point by each object) 
        /// </summary>
        public static GeoPosition GetRightPosition(string line)
        {
            // Only the text before the first ';' is read, split on ','; a line with fewer than
            // four fields throws IndexOutOfRange for the "G" and "P" kinds, and one with fewer
            // than three fields throws for the other kind.
            string[] components = line.Split(';')[0].Split(',');
            
            // Field 1 picks the kind: "G" is a literal coordinate, "P" is a point in a named
            // table, and anything else is treated as a reference by IDR alone.
            if (components[1].Trim() == "G")
            {
                GeoVector result = new GeoVector();

                // When GeoLayer.InvertedCoordinates is set, the two coordinate fields are read in
                // swapped order, so "G,10.5,20.25" gives X=20.25 and Y=10.5 instead of X=10.5 and
                // Y=20.25.
                if (!GeoLayer.InvertedCoordinates)
                {
                    // Invariant culture makes '.' the decimal separator whatever the machine
                    // locale is.
                    result.X = double.Parse(components[2], CultureInfo.InvariantCulture);
                    result.Y = double.Parse(components[3], CultureInfo.InvariantCulture);
                }
                else
                {
                    result.Y = double.Parse(components[2], CultureInfo.InvariantCulture);
                    result.X = double.Parse(components[3], CultureInfo.InvariantCulture);
                }
                return result;
            }
            else if (components[1].Trim() == "P")
            {
                GeoPointTopologyRelation result = new GeoPointTopologyRelation();
                result.ReferenceString = line;
                // MTypeTable must be set before IDR, because the IDR setter reads MTypeTable and
                // throws if it is null or shorter than two characters.
                result.MTypeTable = components[2];
                result.IDR = components[3];

                // The relation row is tied to the record now being read through SOSection, so this
                // must run while that record is current.
                SOSection.CurrentComand.CommandText =
                    "INSERT INTO [" + SqlName(SOSection.CurrentTableType) + "_MultiRelations] ([ID],[IDR],[Relation],[ApplicationName],[ID_Relation]) values('" + SqlValue(SOSection.ID) + "','" + SqlValue(SOSection.IDR) + "' ,'KRA_POINT', '" + SqlValue(result.MTypeTable) + "', '" + SqlValue(result.IDR) + "')";
                var insert = 
                DataBaseOperationProvider.GetInserter(SOSection.CurrentTableType + "_MultiRelations");
                // The same row is also passed as a comma-joined line, so no value may itself
                // contain a comma.
                insert.Insert(SOSection.ID + "," + SOSection.IDR + ",KRA_POINT," + result.MTypeTable + "," + result.IDR);
                //Add a new FieldElement for Point relation.

                if (!SOSection.Mirrors[SOSection.CurrentTableType].InMemoryTableType.FieldElements.ContainsKey("KRA_POINT"))
                {
                    TableType tb = SOSection.Mirrors[SOSection.CurrentTableType].InMemoryTableType;
                    var fe = new FieldElement() { MultiRelation = true ,Created = true };
                    var r =  new Relation() { Name = "KRA_POINT" };
                    // ReferenceApplicationName is always empty on a newly built element, so only
                    // the MTypeTable check decides whether it is set.
                    if(result.MTypeTable != null && result.MTypeTable != "" && (fe.ReferenceApplicationName == null || fe.ReferenceApplicationName == ""))
                        fe.ReferenceApplicationName = result.MTypeTable ;
                    fe.MRelation = r;
                    // SOSection.Mirrors[result.MTypeTable] throws if the referenced table has no
                    // mirror loaded.
                    fe.MultiRelations.Add(result.MTypeTable, SOSection.Mirrors[result.MTypeTable].InMemoryTableType);
                    // BaseRelations.Add throws on a duplicate key; this is guarded only by the
                    // KRA_POINT field check above, so the two collections must stay in step.
                    SOSection.Mirrors[SOSection.CurrentTableType].BaseRelations.Add("KRA_POINT", "KRA_POINT");
                    tb.FieldElements.Add("KRA_POINT", fe);
                }
                else
                {
                    // The relation field already exists, so only a table not yet listed is added;
                    // adding a listed table again would throw.
                    if(!SOSection.Mirrors[SOSection.CurrentTableType].InMemoryTableType.FieldElements["KRA_POINT"].MultiRelations.ContainsKey(result.MTypeTable))
                    { SOSection.Mirrors[SOSection.CurrentTableType].InMemoryTableType.FieldElements["KRA_POINT"].MultiRelations.Add(result.MTypeTable, SOSection.Mirrors[result.MTypeTable].InMemoryTableType);}  
                }
                
                return result;
            }
            else
            {
                // A reference that gives only an IDR cannot be resolved yet, so the parent
                // record's identity is captured now and the relation is written later, in
                // GetVector.
                GeoPointTopologyRelationIDR result = new GeoPointTopologyRelationIDR();
                result.ReferenceString = line;
                result.IDR = components[2];
                result.Parent_Table = SOSection.CurrentTableType;
                result.Parent_ID = SOSection.ID;
                result.Parent_IDR = SOSection.IDR;
                return result;
            }
            
        }
    }

    /// <summary>
    /// Indicats a Physical Vector Point
    /// </summary>
    public class GeoVector : GeoPosition 
    {
        /// <summary>
        /// X of the Vector
        /// </summary>
        public double  X;

        /// <summary>
        /// Y of the Vector
        /// </summary>
        public double  Y;

        /// <summary>
        /// Z of the Vector
        /// </summary>
        public double  Z;

        /// <summary>
        /// Constructs a Vector class by the specified postions
        /// </summary>
        /// <param name="x">X of the Vector</param>
        /// <param name="y">Y of the Vector</param>
        /// <param name="z">Z of the Vector</param>
        public GeoVector(double x, double y, double z)
            : base()
        {
            X = x;
            Z = z;
            Y = y;
        }

        /// <summary>
        /// Constructs a Vector class by the specified postions
        /// </summary>
        public GeoVector():base()
        {
        }

        /// <summary>
        /// Gets the current geographical postion 
        /// </summary>
        public override GeoVector GetVector(BaseMirrorTableTypeCollection mirrors)
        {
            return this;
        }

    }

    /// <summary>
    /// Geo Point TopologyRelation that indicate the IDR of Parent
    /// </summary>
    public class GeoPointTopologyRelationIDR : GeoPosition
    {
        /// <summary>
        /// Gets or sets the IDR of this reletion
        /// </summary>
        public string IDR;
        public string Parent_ID;
        public string Parent_IDR;
        public string Parent_Table;

        /// <summary>
        /// This flag makes sure the relation row and field are written on the first GetVector call
        /// only, however many times the position is resolved.
        /// </summary>
        public bool Creadted = false;


        /// <summary>
        /// Gets the current geographical postion 
        /// </summary>
        public override GeoVector GetVector(BaseMirrorTableTypeCollection mirrors)
        {
            if (!Creadted)
            {
                // This throws KeyNotFound if the IDR was never registered, so every referenced
                // table must have been read before positions are resolved.
                string tableType = TableRow.IDRTableReferences[IDR];
                SOSection.CurrentComand.CommandText =
                        "INSERT INTO [" + SqlName(Parent_Table) + "_MultiRelations] ([ID],[IDR],[Relation],[ApplicationName],[ID_Relation]) values('" + SqlValue(Parent_ID) + "','" + SqlValue(Parent_IDR) + "' ,'KRA_POINT', '" + SqlValue(tableType) + "', '" + SqlValue(IDR) + "')";
                    var insert = DataBaseOperationProvider.GetInserter(Parent_Table + "_MultiRelations");
                    insert.Insert(Parent_ID + "," + Parent_IDR + ",KRA_POINT," + tableType + "," + IDR);
                // The field is registered on Parent_Table's mirror, as in the "P" case.
                if (!SOSection.Mirrors[Parent_Table].InMemoryTableType.FieldElements.ContainsKey("KRA_POINT"))
                {
                    TableType tb = SOSection.Mirrors[Parent_Table].InMemoryTableType;
                    var fe = new FieldElement() { MultiRelation = true ,Created = true };
                    var r =  new Relation() { Name = "KRA_POINT" };
                    fe.MRelation = r;
                    fe.MultiRelations.Add(tableType, SOSection.Mirrors[tableType].InMemoryTableType);
                    SOSection.Mirrors[Parent_Table].BaseRelations.Add("KRA_POINT", "KRA_POINT");
                    tb.FieldElements.Add("KRA_POINT", fe);
                }
                else
                {
                    if(!SOSection.Mirrors[Parent_Table].InMemoryTableType.FieldElements["KRA_POINT"].MultiRelations.ContainsKey(tableType))
                    {
                        SOSection.Mirrors[Parent_Table].InMemoryTableType.FieldElements["KRA_POINT"].MultiRelations.Add(tableType, 
                            SOSection.Mirrors[tableType].InMemoryTableType);
                    }  
                }
                Creadted = true;
            }


            // The vector comes from the geo layer of the table that owns the IDR.
            return mirrors[TableRow.IDRTableReferences[IDR]].MMirrorTableRelationToGeoFile.MGeoLayer.GetVector(IDR);
        }
    }

    /// <summary>
    /// Indicates a Geo PointTopogoly Class
    /// </summary>
    public class GeoPointTopologyRelation:GeoPosition 
    {
        /// <summary>
        /// Indicates the IDR of the Point (format of "kI" is valid) 
        /// </summary>
        string idr ;

        public string MTypeTable ;

        /// <summary>
        /// Indicates the IDR of the Point (format of "kI" is valid) 
        /// </summary>
        public string IDR
        {
            get { return idr; }
            // The setter appends MTypeTable minus its first two characters, so with MTypeTable
            // "G5BUD" and a value "12", IDR becomes "12BUD".
            set { idr = value + MTypeTable.Substring(2,MTypeTable.Length-2); }
        }
                
        /// <summary>
        /// Indicates the IDR of the Point (format of "kI" is valid) 
        /// </summary>
        public string ID
        {
            // ID returns IDR, including the appended table suffix.
            get { return IDR; } 
        }
        
        /// <summary>
        /// Gets the current geographical postion 
        /// </summary>
        public override GeoVector GetVector(BaseMirrorTableTypeCollection mirrors)
        {
            return mirrors[MTypeTable].MMirrorTableRelationToGeoFile.MGeoLayer.GetVector(IDR);  
        }
    }
}
