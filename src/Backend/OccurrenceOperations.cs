/*
 * Carries one placed Inventor component's name, referenced file, suppressed and visible flags,
 * together with the occurrence object itself.
 */
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// What one placed component reports back.
    /// </summary>
    public sealed class OccurrenceInfo
    {
        public string Name { get; set; }
        public string ReferencedFile { get; set; }
        public bool Suppressed { get; set; }
        public bool Visible { get; set; }
        public Inventor.ComponentOccurrence Occurrence { get; set; }

        /// <summary>
        /// String conversion yields only Name, which may be null if unset.
        /// </summary>
        public override string ToString() { return Name; }
    }
}
