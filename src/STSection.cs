/*
 * Lazily yields STRecord readers bound to the shared file handle, checking before each one whether
 * the current line ends the section.
 */
using System.Collections.Generic;

namespace SwdeFileModule
{
    public class STSection:Section
    {
        public  STSection(SwdeFile swdeFile):base(swdeFile)
        {
        }

        public IEnumerable<STRecord> GetRecords()
        {
            while (!Eof())
            {
                yield return new STRecord(handle);
            }
        }

      
    }
}
