/*
 * A plain holder of twenty settable string properties that describe a processor, with no logic of
 * its own; callers fill and read them, and each stays null until it is set.
 */
namespace bralezo
{
    /// <summary>
    /// The processor's identity and features as texts, as the system information shows them.
    /// </summary>
    public class ProcessorInfo
    {
        public string Name { get; set; }
        public string CodeName { get; set; }
        public string TDP { get; set; }
        public string Socket { get; set; }
        public string Technology { get; set; }
        public string CoreVoltage { get; set; }
        public string Specification { get; set; }
        public string Family { get; set; }
        public string Model { get; set; }
        public string Stepping { get; set; }
        public string ExtFamily { get; set; }
        public string ExtModel { get; set; }
        public string Revision { get; set; }
        public string Instrcutions { get; set; }
        public string L1DataCache { get; set; }
        public string L1Trace { get; set; }
        public string L2Cache { get; set; }
        public string L3Cache { get; set; }
        /// <summary>
        /// The counts are strings like the other properties, so a caller that needs to compute with
        /// them must parse them first.
        /// </summary>
        public string CoreCount { get; set; }
        public string ThreadCount { get; set; }
    }
}
