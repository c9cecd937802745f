namespace SwdeFileModule
{
    // Record of the SO section without any geographical data.
    public class NoSpatialRecord : SORecord
    {
        /// <summary>
        /// Adds no behaviour; its type alone tells ParseRows to skip geometry output, except for
        /// table RC.
        /// </summary>
        public NoSpatialRecord(SwdeFile swdeFile)
            : base(swdeFile)
        {
        }
    }
}
