/*
 * Reads attribute and relation definitions from consecutive lines of the shared SWDE file,
 * advancing its current line as items are enumerated.
 */
using System;
using System.Collections.Generic;

namespace SwdeFileModule
{
    public class SPSection:Section
    {
        public SPSection(SwdeFile swdeFile):base(swdeFile)
        {
        }

        public IEnumerable<Attribute> GetAttributes()
        {
                // Enumeration is lazy, so the handle moves only while the caller iterates; it
                // stops at the first line that is not an attribute definition.
                while (handle.Delimiter.IsAttributeDefinition(handle.LastLine))
                {
                    yield return new Attribute(handle.LastLine);
                    handle.NextLine();
                }
            
        }

        public IEnumerable<Relation> GetRelations(SwdeTablePatterns tablePatterns)
        {
            // Lines before the first relation definition are skipped, and then each consecutive
            // relation line is yielded.
            while (!handle.Delimiter.IsRelationDefinition(handle.LastLine))
                handle.NextLine();
            while (handle.Delimiter.IsRelationDefinition(handle.LastLine))
            {
                Relation lastRelation = new Relation(handle.LastLine);
                yield return lastRelation;
                handle.NextLine();
            }

        }

    }
}
