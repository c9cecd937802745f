/*
 * Pairs a version enum with an adherence enum. Each has Undefined as zero, so a new RecordState
 * starts with both undefined.
 */
using System;

namespace SwdeFileModule
{
    public class RecordState
    {
        public enum Version
        {
            Undefined = 0,
            Actual = 1,
            RecentOrDeleted = 2
        }
        public enum Adherence
        {
            Undefined = 0,
            DataBaseObject = 1,
            AuxiliaryObject = 2
        }

       public Version MVersion;       // Rekord aktualny 1 lub jest on uzredniczacy 2.
       public Adherence MAdherence;   // Przynaleznosc
    }
}
