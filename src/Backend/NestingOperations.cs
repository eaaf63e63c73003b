using Inventor;
using BrareTro.Ui;
using System;
using System.Collections.Generic;

namespace BrareTro.Backend
{
    /// <summary>One distinct sheet metal part to be cut from a nesting sheet.</summary>
    public sealed class NestingPart
    {
        /// <summary>Full path of the part file, as referenced by the assembly.</summary>
        public string ModelPath { get; set; }

        /// <summary>How many instances the assembly uses.</summary>
        public int Quantity { get; set; }

        public string PartNumber { get; set; }

        /// <summary>Flat-pattern extent across the sheet, in centimetres (Inventor's internal unit).</summary>
        public double WidthCm { get; set; }

        /// <summary>Flat-pattern extent up the sheet, in centimetres.</summary>
        public double LengthCm { get; set; }

        /// <summary>Sheet thickness the part was made in, in millimetres.</summary>
        public double ThicknessMm { get; set; }
    }

    /// <summary>One sheet of nesting output: one thickness, every part named and sized.</summary>
    public sealed class NestedSheet
    {
        /// <summary>Sheet thickness in millimetres.</summary>
        public double ThicknessMm { get; set; }

        /// <summary>DWG the sheet was written to, or null when it could not be written.</summary>
        public string TargetPath { get; set; }

        public int PartCount { get; set; }

        /// <summary>Sum of quantities across the row.</summary>
        public int TotalPieces { get; set; }

        /// <summary>Width of the laid-out row with its gaps, in millimetres.</summary>
        public double ContentWidthMm { get; set; }

        /// <summary>Height of the laid-out row with its label band and gaps, in millimetres.</summary>
        public double ContentHeightMm { get; set; }

        public List<string> Notes { get; private set; }

        public NestedSheet() { Notes = new List<string>(); }

        public void AddNote(string note)
        {
            if (!String.IsNullOrWhiteSpace(note)) Notes.Add(note.Trim());
        }
    }

    /// <summary>Outcome of a whole nesting run.</summary>
    public sealed partial class NestingReport
    {
        public NestingReport()
        {
            Sheets = new List<NestedSheet>();
            Problems = new List<string>();
        }

        public List<NestedSheet> Sheets { get; private set; }
        public List<string> Problems { get; private set; }

        /// <summary>Folder the sheets are written to.</summary>
        public string OutputFolder { get; set; }

        /// <summary>Parts skipped because they are not sheet metal.</summary>
        public int SkippedNotSheetMetal { get; set; }

        public int TotalSheets { get { return Sheets.Count; } }
        public int TotalParts { get { int n = 0; foreach (var s in Sheets) n += s.PartCount; return n; } }
    }
}
