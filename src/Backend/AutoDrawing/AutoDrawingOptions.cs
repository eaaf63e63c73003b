/*
 * Holds the settings one drawing is built with and what the build reported back.
 * AutoDrawingOptions is filled from the shell settings by From, and TemplateFor picks the border
 * per document. AutoDrawingReport gathers the chosen kind and its reason, progress notes and rule
 * findings while a drawing is made. It then gives them back as a sorted problem list and a
 * one-line summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Inventor;
using BrareTro.Settings;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// One drawing, and everything that decides how it is built.
    /// </summary>
    public sealed class AutoDrawingOptions
    {
        public string TemplatePath { get; set; }
        public double StockWidthMm { get; set; }
        public double StockHeightMm { get; set; }
        // Alternative border for an assembly; empty = one border.
        public string AssemblyTemplatePath { get; set; }
        public string LaserTemplatePath { get; set; }
        public string PaperSize { get; set; }
        /// <summary>
        /// Zero or less sets no give-up time for the build.
        /// </summary>
        public double TimeLimitSeconds { get; set; }
        public LaserSheetPlacement LaserSheet { get; set; }
        public bool DrawBoughtInParts { get; set; }
        /// <summary>
        /// From leaves this false, so a drawing already on disk stops the build unless the caller
        /// sets it.
        /// </summary>
        public bool Overwrite { get; set; }
        public IDictionary<string, string> Labels { get; set; }
        public string MirrorSuffix { get; set; }

        /// <summary>
        /// Overwrite and TimeLimitSeconds are not taken from the settings and stay false and 0.
        /// Labels are copied into a new dictionary, so editing them here leaves the settings' own
        /// dictionary alone.
        /// </summary>
        public static AutoDrawingOptions From(ShellSettings settings, string templatePath)
        {
            return new AutoDrawingOptions
            {
                TemplatePath = templatePath,
                StockWidthMm = settings.DrawingStockWidthMm,
                StockHeightMm = settings.DrawingStockHeightMm,
                AssemblyTemplatePath = settings.DrawingAssemblyTemplatePath,
                LaserTemplatePath = settings.DrawingLaserTemplatePath,
                PaperSize = settings.DrawingPaperSize,
                Precision = settings.DrawingPrecision,
                HoleTableMinHoles = settings.DrawingHoleTableMinHoles,
                DrawBoughtInParts = settings.DrawingDrawBoughtInParts,
                LaserSheet = settings.DrawingLaserSheetSeparate
                    ? LaserSheetPlacement.SeparateIdw : LaserSheetPlacement.BackSide,
                Labels = new Dictionary<string, string>(settings.DrawingLabels),
                MirrorSuffix = settings.MirrorSuffix,
            };
        }

        /// <summary>The border the drawing gets: the assembly one, when there is one and the document is an assembly.</summary>
        public string TemplateFor(Document model)
        {
            bool assembly = false;
            // A document whose type cannot be read counts as a part, so it gets TemplatePath.
            try
            {
                assembly = model != null
                           && model.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject;
            }
            catch (Exception)
            {
            }
            // The assembly border is used only while its file exists; otherwise an assembly falls
            // back to the ordinary template.
            if (assembly && !string.IsNullOrWhiteSpace(AssemblyTemplatePath)
                && File.Exists(AssemblyTemplatePath))
            {
                return AssemblyTemplatePath;
            }
            return TemplatePath;
        }
        public int Precision { get; set; } = -1;
        public int HoleTableMinHoles { get; set; } = 5;
    }
    /// <summary>How a drawing turned out — the report flows surface this to the user.</summary>
    public sealed class AutoDrawingReport
    {
        public AutoDrawingReport()
        {
            Notes = new List<string>();
            Findings = new List<RuleFinding>();
        }

        public DrawingKind Kind { get; set; }
        public string KindReason { get; set; }
        public string DrawingPath { get; set; }
        public List<string> Notes { get; private set; }
        public List<RuleFinding> Findings { get; private set; }

        /// <summary>What the check left to look at, worst first; empty on a clean drawing.</summary>
        public IEnumerable<RuleFinding> Problems
        {
            get
            {
                // Ok findings are dropped, and the rest are ordered by RuleLevel's numeric value,
                // highest first.
                return Findings.Where(f => f.Level != RuleLevel.Ok)
                               .OrderByDescending(f => f.Level);
            }
        }

        /// <summary>One line for status bars and message boxes.</summary>
        public string Summarize()
        {
            // For example, Kind SheetMetal, path C:\p\bracket.idw and reason "flat" give "Sheet
            // metal drawing: bracket.idw  (flat)". A null path leaves the name empty.
            string text = Describe(Kind) + " drawing: " + Path.GetFileName(DrawingPath ?? "");
            if (!string.IsNullOrWhiteSpace(KindReason))
            {
                text += "  (" + KindReason + ")";
            }
            int errors = Findings.Count(f => f.Level == RuleLevel.Error);
            int warnings = Findings.Count(f => f.Level == RuleLevel.Warning);
            // Only errors and warnings are counted, so a report with advice findings alone keeps
            // the short line.
            if (errors > 0 || warnings > 0)
            {
                text += "  —  " + errors + " HATA, " + warnings + " UYARI (teknik resim kurallari)";
            }
            return text;
        }

        private static string Describe(DrawingKind kind)
        {
            switch (kind)
            {
                case DrawingKind.SheetMetal: return "Sheet metal";
                case DrawingKind.Plate:      return "Plate";
                case DrawingKind.Shaft:      return "Shaft";
                case DrawingKind.Assembly:   return "Assembly";
                // Part and any other kind fall through to here.
                default:                     return "Part";
            }
        }
    }
}
