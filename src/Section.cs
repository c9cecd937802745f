/*
 * A base cursor over a section's records in the shared SwdeFile. MoveFirst and MoveNext advance
 * the handle to the next relevant line and wrap it in a Record, and Eof becomes true once the
 * current line marks the section end.
 */
namespace SwdeFileModule
{
    public class Section
    {
        protected SwdeFile handle;
        private Record currentRecord;
        public virtual void MoveFirst()
        {
            // Reads at least one line and skips irrelevant lines until a meaningful one is
            // current.
            do
            {
                handle.NextLine(); 
               
            } while(handle.Delimiter.IsIrrelevantLine(handle.LastLine));
            
            currentRecord = new Record(handle);
        }

        public virtual void MoveNext()
        {
            // Besides irrelevant lines, MoveNext also skips record-end markers. At the section end
            // it reads nothing but still rebuilds the record on the same line.
            if (!this.Eof())
            {               
                bool isIrrelevant;
                do
                {
                    handle.NextLine();
                    isIrrelevant = handle.Delimiter.IsIrrelevantLine(handle.LastLine) || handle.Delimiter.IsRecordEnd(handle.LastLine);
                }
                while (isIrrelevant);               
            }
            currentRecord = new Record(handle);
        }

        public virtual bool Eof()
        {
            if (handle.Delimiter.IsSectionEnd(handle.LastLine))
                return true;
            return false;
        }

        public virtual Record CurrentRecord
        {
            get { return this.currentRecord; }
        }

        public Section(SwdeFile swdeFile)
        {
            this.handle = swdeFile;
        }
    }
}
