/*
 * Declares the line classifiers a SWDE reader needs. Each abstract method takes one raw line and
 * answers whether it plays a given role: file start or end, comment, section or record end,
 * definition, field marker or spatial record kind. Readers reach an implementation through the
 * file's Delimiter.
 */
namespace SwdeFileModule
{
    // Defines an interface for all possible Delimiter definitions of Swde file.
    // All Delimiter descendants need to use this interface.
    public abstract class DelimiterClass
    {
        /// <summary>
        /// Implementations may assume a non-empty line; DelimiterSwde2_0 indexes the first
        /// characters without a length check.
        /// </summary>
        public abstract bool IsSectionEnd(string line);
        public abstract bool IsRecordEnd(string line);
        public abstract bool IsFileEnd(string line);
        public abstract bool IsFileBeginning(string line);
        public abstract bool IsIrrelevantLine(string line); //Czyli tylko komentarz
        public abstract bool IsAttributeDefinition(string line);
        public abstract bool IsRelationDefinition(string line);
        public abstract bool IsFieldAttributeBeginning(string line);
        public abstract bool IsFieldRelationBeginning(string line);
        public abstract bool IsFieldElementBeginning(string line);
        public abstract bool IsSingleElementMark(string line);
        public abstract bool IsMultiRelationMark(string line);
        public abstract bool IsMultiAttributeMark(string line);
        public abstract bool IsNewAttributeName(string line);
        public abstract bool IsNewRelationName(string line);
        public abstract bool IsComplexTypeDefinition(string line);
        public abstract bool IsApplicationAttributeBeginning(string line);
        public abstract bool IsApplicationRelationBeginning(string line);
        public abstract bool IsPointRecord(string line);
        public abstract bool IsLineRecord(string line);
        public abstract bool IsAreaRecord(string line);
    }
}
