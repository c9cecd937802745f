/*
 * Holds the default naming choices and fixed name strings for generated tables and fields. With
 * MFieldNaming left at AttributeName, FieldAttribute.GetSqlCreatePhrase uses FieldName or the
 * attribute name and ignores comments.
 */
namespace SwdeFileModule
{
    public class TableCreatorTemplate
    {
        public TableNaming MTableNaming = TableNaming.ApplicationName;
        public FieldNaming MFieldNaming = FieldNaming.AttributeName;
        public RelationNaming MRelationNaming = RelationNaming.RelationName;

        public string IDName = "_ID";
        public string IDRName = "_IDR";

        public string AdherenceVersionFieldName = "_PRZYNALEZNOSC_WERSJA";
        public string RealtionTableNameEnding = "_MultiRelations";
        public string AttributeTableNameEnding = "_MultiAttributes";
        public string BaseTypeName = "_Typ";
        public string Code = "_Kod";
        public string ST_OBJName = "_ST_OBJ";
    }
}
