using System;
using System.Collections.Generic;
using Inv = Inventor;

namespace BrareTro.Backend
{
    /// <summary>
    /// One component of the assembly and, after the run, what it produced.
    ///
    /// Rows whose job <see cref="Expects"/> nothing are shown but left blank.
    /// </summary>
    public sealed class ManufacturingRow
    {
        public string Name { get; set; }
        public string ModelPath { get; set; }
        public int Quantity { get; set; } = 1;
        public bool IsAssembly { get; set; }
        public bool IsSheetMetal { get; set; }
        public bool IsWeldment { get; set; }
        public bool HasMachining { get; set; }
        public bool IsPhantom { get; set; }

        /// <summary>
        /// The drawing documented for this component, or null when there is
        /// none.
        /// </summary>
        public string DrawingPath { get; set; }

        public string Step { get; set; }
        public string Pdf { get; set; }
        public string Dxf { get; set; }
        public string Dwg { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// The part has a laser sheet. Folded with <see cref="IsSheetMetal"/>
        /// in Expects: a cut sheet gets flat outputs too.
        /// </summary>
        public bool HasLaserSheet { get; set; }

        public bool Expects(ManufacturingJob job)
        {
            switch (job)
            {
                case ManufacturingJob.Step:
                    // Phantoms never get one; a sheet-metal part gets flat
                    // outputs instead; an assembly only as a weldment or
                    // when it is machined.
                    if (IsPhantom) return false;
                    return IsAssembly ? (IsWeldment || HasMachining) : !IsSheetMetal;
                case ManufacturingJob.Dxf:
                case ManufacturingJob.Dwg:
                    // Flat outputs are for parts only.
                    return !IsAssembly && (IsSheetMetal || HasLaserSheet);
                case ManufacturingJob.Pdf:
                    // Only a component with a drawing gets a PDF.
                    return DrawingPath != null;
                default:
                    return false;
            }
        }

        public string Produced(ManufacturingJob job)
        {
            switch (job)
            {
                case ManufacturingJob.Step: return Step;
                case ManufacturingJob.Pdf: return Pdf;
                case ManufacturingJob.Dxf: return Dxf;
                case ManufacturingJob.Dwg: return Dwg;
                default: return null;
            }
        }

        internal void Record(ManufacturingJob job, string path)
        {
            switch (job)
            {
                case ManufacturingJob.Step: Step = path; break;
                case ManufacturingJob.Pdf: Pdf = path; break;
                case ManufacturingJob.Dxf: Dxf = path; break;
                case ManufacturingJob.Dwg: Dwg = path; break;
            }
        }

        internal void AddNote(string note)
        {
            if (string.IsNullOrEmpty(note))
                return;
            Note = string.IsNullOrEmpty(Note) ? note : Note + "; " + note;
        }
    }

    /// <summary>
    /// What the manufacturing files task did, per job, with one row per
    /// component.
    /// </summary>
    public sealed class ManufacturingReport
    {
        public string OutputRoot { get; set; }

        /// <summary>
        /// Null when no single job ran.
        /// </summary>
        public ManufacturingJob? Job { get; set; }

        public int Produced { get; set; }
        public int Failed { get; set; }
        public int NotApplicable { get; set; }
        public bool Cancelled { get; set; }

        public List<ManufacturingRow> Rows { get; } = new List<ManufacturingRow>();

        public static readonly ManufacturingJob[] AllJobs =
        {
            ManufacturingJob.Step,
            ManufacturingJob.Pdf,
            ManufacturingJob.Dxf,
            ManufacturingJob.Dwg
        };

        public string Summarize()
        {
            // Every string here is shown to the user, so each one goes
            // through UiLanguage.
            if (Cancelled)
                return global::BrareTro.Ui.UiLanguage.F(
                    "Cancelled after {0} of {1}.", Produced, Rows.Count);

            if (!Job.HasValue)
                return global::BrareTro.Ui.UiLanguage.F("{0} component(s).", Rows.Count);

            var text = global::BrareTro.Ui.UiLanguage.F(
                "{0}: {1} written", Job.Value.ToString().ToUpperInvariant(), Produced);
            if (Failed > 0)
                text += global::BrareTro.Ui.UiLanguage.F(", {0} failed", Failed);
            if (NotApplicable > 0)
                text += global::BrareTro.Ui.UiLanguage.F(", {0} not applicable", NotApplicable);
            return text + ".";
        }

        public int Gaps()
        {
            var gaps = 0;
            foreach (var row in Rows)
                foreach (ManufacturingJob job in AllJobs)
                    if (row.Expects(job) && row.Produced(job) == null)
                        gaps++;
            return gaps;
        }
    }
}
