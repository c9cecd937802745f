namespace SwdeFileModule
{
    using System;

    /// <summary>
    /// A class used to encapsulate information about progress in shortiong processed actions.
    /// </summary>
    public class ProgressInfo
    {
        /// <summary>
        ///  Percentage of finished work.
        /// </summary>
        public Int32 Percentage = 0;
        /// <summary>
        /// Additional information
        /// </summary>
        public String Info = "";

        /// <summary>
        /// The percentage is stored without a range check.
        /// </summary>
        public ProgressInfo(String inf, Int32 per)
        {
            Info = inf;
            Percentage = per;
        }
    }
}
