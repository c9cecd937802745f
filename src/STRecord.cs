/*
 * Reads one type-definition record starting at the shared file's current line. The name, base type
 * and comment come from splitting that line on ';' and then on ','. The lazy enumerators then walk
 * the attribute lines and the element or relation lines that follow, advancing the file as the
 * caller iterates. Attributes missing from the table patterns are registered as Varchar. Elements
 * and relations missing from the pattern relation collection are skipped together with their
 * marker lines.
 */
using System;
using System.Collections.Generic;

namespace SwdeFileModule
{
    public class STRecord:Record
    {
        public STRecord(SwdeFile swdeFile):base(swdeFile)
        {
        }

        public bool IsComplex()
        {
            if (handle.Delimiter.IsComplexTypeDefinition(handle.LastLine))
                return true;
            return false;
        }

        /// <summary>
        /// For a line "a,b,c;d", GetName returns "b", GetBaseType parses "c", and GetCommentName
        /// returns "d".
        /// </summary>
        public string GetName()
        {
            return handle.LastLine.Split(new char[] { ';' })[0].Split(new char[] { ',' })[1].Trim();
        }

        public BaseType GetBaseType()
        {
            string baseType = handle.LastLine.Split(new char[] { ';' })[0].Split(new char[] { ',' })[2].Trim();
            // Enum.Parse throws if the text is not the exact name of a BaseType member.
            return (BaseType)Enum.Parse(typeof(BaseType), baseType);

        }

        public string GetCommentName()
        {
            return handle.LastLine.Split(new char[] { ';' })[1].Trim();
        }

        public IEnumerable<FieldAttribute> GetAttributes()
        {
            // First moves past the record's own header line, so it must be called while that
            // header is current.
            handle.NextLine();
            while (handle.Delimiter.IsFieldAttributeBeginning(handle.LastLine))
            {
                FieldAttribute last = new FieldAttribute();
                string[] attr = handle.LastLine.Split(new char[]{';'})[0].Split(new char[]{','});
                if (handle.MSwdeTablePatterns.MAttributeCollection.ContainsKey(attr[1]))
                    last.MAttribute = handle.MSwdeTablePatterns.MAttributeCollection[attr[1]];
                else
                {
                    // An unknown attribute is created as Varchar and added to the shared
                    // collection, so later records reuse the same instance.
                    last.MAttribute = new Attribute();
                    last.MAttribute.MAttributeType = AttributeType.Varchar;
                    last.MAttribute.Name = attr[1];
                    handle.MSwdeTablePatterns.MAttributeCollection.Add(attr[1], last.MAttribute);
                }
                handle.NextLine();
                // The optional lines after an attribute are checked in a fixed order: first the
                // multi-attribute mark, then the new-name line.
                if(handle.Delimiter.IsMultiAttributeMark(handle.LastLine))
                {
                    last.MultiAttribute = true;
                    handle.NextLine();
                }
                if (handle.Delimiter.IsNewAttributeName(handle.LastLine))
                {
                    // Without a name line, FieldName keeps its default value.
                    last.FieldName = handle.LastLine.Split(new char[] { ';' })[0].Split(new char[] { ',' })[1];
                    handle.NextLine();
                }
                yield return last;

            } 
            
        }

        /// <summary>
        /// During reading of Element, ST_Header would be in object handle,
        /// therefore handle - object need not to be passed in arg.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<FieldElement> GetElements()
        {               
                // The loop ends at the first line that starts neither a relation nor an element.
                while (handle.Delimiter.IsFieldRelationBeginning(handle.LastLine) || handle.Delimiter.IsFieldElementBeginning(handle.LastLine))
                {
                    if (handle.Delimiter.IsFieldRelationBeginning(handle.LastLine))
                    {
                        FieldRelation last = new FieldRelation();
                        string[] elements = handle.LastLine.Split(new char[] { ';' })[0].Split(new char[] { ',' });

                        //Table not present in mapping and relations file
                        if (!handle.MSwdeTablePatterns.MRelationCollection.ContainsKey(elements[1].Trim()))
                        {
                            // Skipping an unknown relation also consumes its optional multi mark
                            // and name lines, so the loop resumes at the next entry.
                            handle.NextLine();
                            if (handle.Delimiter.IsMultiRelationMark(handle.LastLine))
                                handle.NextLine();
                            if (handle.Delimiter.IsNewRelationName(handle.LastLine))
                                handle.NextLine();
                            continue;
                        }
                        last.MRelation = handle.MSwdeTablePatterns.MRelationCollection[elements[1].Trim()];

                        handle.NextLine();
                        if (handle.Delimiter.IsMultiRelationMark(handle.LastLine))
                        {
                            last.MultiRelation = true;
                            handle.NextLine();
                        }

                        if (handle.Delimiter.IsNewRelationName(handle.LastLine))
                        {
                            last.FieldName = handle.LastLine.Split(new char[] { ';' })[0].Split(new char[] { ',' })[1];
                            handle.NextLine();
                        }

                        yield return last;
                    }
                    else
                    {
                        FieldElement last = new FieldElement();
                        string[] element = handle.LastLine.Split(new char[] { ';' })[0].Split(new char[] { ',' });
                        //Table not present in mapping and relations file
                        if (!handle.MSwdeTablePatterns.MRelationCollection.ContainsKey(element[1]))
                        {
                            // An unknown element is skipped together with its optional
                            // single-element mark.
                            handle.NextLine();
                            if (handle.Delimiter.IsSingleElementMark(handle.LastLine))
                                handle.NextLine();
                            continue;
                        }
                        last.MRelation = handle.MSwdeTablePatterns.MRelationCollection[element[1]];
                        handle.NextLine();
                        // Only a single-element mark sets MultiRelation to false; otherwise the
                        // field keeps its default value.
                        if (handle.Delimiter.IsSingleElementMark(handle.LastLine))
                        {
                            last.MultiRelation = false;
                            handle.NextLine();
                        }

                        yield return last;
                    }
                }
            
        }
    }
}
