/*
 * Carries version data read from a central and a mobile database, compatibility flags set by
 * callers, and a derived test of whether structures can be repaired.
 */
using System;

namespace MobileSchedulerConfigurator
{
    public sealed class DatabaseVersionInfo
    {
        public int CentralProgramCode { get; set; }
        public int MobileProgramCode { get; set; }
        public string CentralProgramVersion { get; set; }
        public string MobileProgramVersion { get; set; }
        public string CentralStructureVersion { get; set; }
        public string MobileStructureVersion { get; set; }
        public string CentralStructureVersionText { get; set; }
        public string MobileStructureVersionText { get; set; }
        public DateTime? DisconnectionDate { get; set; }
        public string ReadError { get; set; }
        /// <summary>
        /// Availability rests only on ReadError: null or empty counts as a successful read.
        /// </summary>
        public bool IsAvailable => string.IsNullOrEmpty(ReadError);
        public bool IsProgramVersionCompatible { get; set; }
        public bool IsStructureVersionCompatible { get; set; }
        public bool CanRepairStructures
        {
            get
            {
                int centralStructure;
                int mobileStructure;
                // Both structure versions must parse as integers, with mobile above central and at
                // least 9002; central "9001" with mobile "9002" gives true, and non-numeric text
                // gives false.
                return IsAvailable
                    && IsProgramVersionCompatible
                    && int.TryParse(CentralStructureVersion, out centralStructure)
                    && int.TryParse(MobileStructureVersion, out mobileStructure)
                    && centralStructure < mobileStructure
                    && mobileStructure >= 9002;
            }
        }
    }
}
