using System;
using System.Collections.Generic;
using System.Linq;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// What one nested sheet came to, with the problems that were noticed along the way.
    /// </summary>
    public sealed class NestedSheet
    {
        public NestedSheet()
        {
            Notes = new List<string>();
        }

        public double ThicknessMm { get; set; }
        /// <summary>The path the DWG was written to, null when nothing was written.</summary>
        public string TargetPath { get; set; }
        /// <summary>Sheet-metal parts on this sheet.</summary>
        public int PartCount { get; set; }
        /// <summary>Pieces on this sheet, quantities included.</summary>
        public int TotalPieces { get; set; }
        public double ContentWidthMm { get; set; }
        public double ContentHeightMm { get; set; }

        public List<string> Notes { get; private set; }

        public void AddNote(string note)
        {
            if (!string.IsNullOrWhiteSpace(note)) Notes.Add(note);
        }
    }

    public sealed class NestingReport
    {
        public NestingReport()
        {
            Sheets = new List<NestedSheet>();
            Problems = new List<string>();
        }

        public string OutputFolder { get; set; }
        public List<NestedSheet> Sheets { get; private set; }
        /// <summary>
        /// Components skipped because they are not sheet metal.
        /// </summary>
        public int SkippedNotSheetMetal { get; set; }
        /// <summary>Per-part problems the writer would not stop for.</summary>
        public List<string> Problems { get; private set; }

        public int Written { get { return Sheets.Count(s => !string.IsNullOrEmpty(s.TargetPath)); } }

        public string Summarize()
        {
            int pieces = Sheets.Sum(s => s.TotalPieces);
            int parts = Sheets.Sum(s => s.PartCount);
            string result = UiLanguage.F("{0} DWG ({1} part(s), {2} piece(s))", Written, parts, pieces);
            if (SkippedNotSheetMetal > 0)
                result += UiLanguage.F(", {0} non-sheet-metal component(s) skipped", SkippedNotSheetMetal);
            if (Problems.Count > 0)
                result += UiLanguage.F(", {0} problem(s)", Problems.Count);
            return result;
        }
    }

    /// <summary>
    /// One part the nesting layout works with.
    /// </summary>
    internal sealed class NestingPart
    {
        public string ModelPath { get; set; }
        public string PartNumber { get; set; }
        public int Quantity { get; set; }
        public double ThicknessMm { get; set; }
        public double WidthCm { get; set; }
        public double LengthCm { get; set; }
    }

    /// <summary>
    /// One place on a nested sheet where a part was put.
    /// </summary>
    public sealed class NestingPlacement
    {
        /// <summary>The placement's number.</summary>
        public int Index { get; set; }
        public double CentreXCm { get; set; }
        public double CentreYCm { get; set; }
        public double WidthCm { get; set; }
        public double HeightCm { get; set; }

        /// <summary>
        /// Where the labels start: the centre less half the height.
        /// </summary>
        public double LabelTopCm { get { return CentreYCm - HeightCm / 2.0; } }
    }
}
