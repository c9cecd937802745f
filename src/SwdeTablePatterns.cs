/*
 * Holds the attribute, relation and table-type collections that ParsePatterns fills.
 * CreateTablesOn hands table creation to the table-type collection and returns the mirror
 * collection type that ParseRows takes.
 */
using System.Data.OleDb;

namespace SwdeFileModule
{
    public class SwdeTablePatterns
    {
        public BaseMirrorTableTypeCollection CreateTablesOn(OleDbConnection dataBase, TableCreatorTemplate template)
        {
            return MTableTypesCollection.CreateTablesOn(dataBase, template);
        }
        public AttributeCollection MAttributeCollection = new AttributeCollection();
        public RelationCollection MRelationCollection = new RelationCollection();
        public TableTypesCollection MTableTypesCollection = new TableTypesCollection();
    }
}
