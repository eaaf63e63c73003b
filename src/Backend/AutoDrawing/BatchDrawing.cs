/*
 * Describes the models a batch drawing run may draw, decides which of them to draw, and records
 * and summarises the outcome. BatchDrawingFilter.Takes picks candidates from the kinds the user
 * switched on. Serialize and Parse turn those kinds into a comma list and back, with Overwrite
 * passed to Parse separately. Each drawn or skipped candidate gets a BatchDrawingResult. A
 * BatchDrawingReport collects the results, counts them by status and orders the ones that carry
 * reasons into a priority list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// One model that a batch drawing run may draw.
    /// </summary>
    public sealed class BatchDrawingCandidate
    {
        public string Name { get; set; }
        public string ModelPath { get; set; }
        public bool IsTopAssembly { get; set; }
        public bool IsAssembly { get; set; }
        public bool IsSheetMetal { get; set; }
        public bool IsStandard { get; set; }
        /// <summary>
        /// The default counts as a normal structure, so Takes decides by kind unless this is set to
        /// reference, phantom or purchased.
        /// </summary>
        public BOMStructureEnum BomStructure { get; set; } = BOMStructureEnum.kDefaultBOMStructure;
        public int FeatureCount { get; set; }
        public int Quantity { get; set; } = 1;

        /// <summary>Path of an existing drawing; null when there is none.</summary>
        public string ExistingDrawing { get; set; }

        /// <summary>
        /// The checks run in order and the first match wins. A standard part that is also sheet
        /// metal shows as "Standard part", and a top assembly never shows as "Sub-assembly".
        /// </summary>
        public string KindText
        {
            get
            {
                if (IsTopAssembly) return UiLanguage.T("Top assembly");
                if (IsAssembly) return UiLanguage.T("Sub-assembly");
                if (IsStandard) return UiLanguage.T("Standard part");
                return IsSheetMetal ? UiLanguage.T("Sheet metal") : UiLanguage.T("Part");
            }
        }

        /// <summary>
        /// Uses the same wording as the filter, so Inseparable and any unlisted structure both read
        /// as their own label or "Normal".
        /// </summary>
        public string BomText => BatchDrawingFilter.Describe(BomStructure);
    }

    /// <summary>Kinds of candidate the user switched on.  Parts and sheet metal
    /// parts are on by default.</summary>
    public sealed class BatchDrawingFilter
    {
        public bool Parts { get; set; } = true;
        public bool SheetMetal { get; set; } = true;
        public bool SubAssemblies { get; set; }
        public bool TopAssembly { get; set; }
        public bool Standard { get; set; }
        public bool Purchased { get; set; }
        public bool Phantom { get; set; }
        public bool Reference { get; set; }
        public bool Overwrite { get; set; }

        /// <summary>
        /// Writes the switched-on kinds in a fixed order and leaves Overwrite out. The defaults
        /// give "parts,sheetmetal", and a filter with every kind off gives an empty string.
        /// </summary>
        public string Serialize()
        {
            var kinds = new List<string>();
            if (Parts) kinds.Add("parts");
            if (SheetMetal) kinds.Add("sheetmetal");
            if (SubAssemblies) kinds.Add("subassemblies");
            if (TopAssembly) kinds.Add("top");
            if (Standard) kinds.Add("standard");
            if (Purchased) kinds.Add("purchased");
            if (Phantom) kinds.Add("phantom");
            if (Reference) kinds.Add("reference");
            return string.Join(",", kinds);
        }

        public static BatchDrawingFilter Parse(string kinds, bool overwrite)
        {
            // Blank input returns the defaults, with Parts and SheetMetal on, rather than every
            // kind off.
            if (string.IsNullOrWhiteSpace(kinds)) return new BatchDrawingFilter { Overwrite = overwrite };
            // Tokens are trimmed and compared case-insensitively, and duplicates and unknown
            // tokens have no effect. For example, " Parts , TOP,foo" switches on Parts and
            // TopAssembly only.
            var set = new HashSet<string>(kinds.Split(',').Select(k => k.Trim()), StringComparer.OrdinalIgnoreCase);
            // Any kind missing from the list is off, including Parts and SheetMetal, which are on
            // by default elsewhere.
            return new BatchDrawingFilter {
                Parts = set.Contains("parts"), SheetMetal = set.Contains("sheetmetal"),
                SubAssemblies = set.Contains("subassemblies"), TopAssembly = set.Contains("top"),
                Standard = set.Contains("standard"), Purchased = set.Contains("purchased"),
                Phantom = set.Contains("phantom"), Reference = set.Contains("reference"),
                Overwrite = overwrite
            };
        }

        /// <summary>
        /// Precedence is: top assembly, then BOM structure, then standard, assembly and sheet
        /// metal. A purchased sheet metal part is taken only when Purchased is on, whatever
        /// SheetMetal says. Inseparable and normal structures fall through to the kind checks.
        /// </summary>
        public bool Takes(BatchDrawingCandidate c)
        {
            if (c == null) return false;
            if (c.IsTopAssembly) return TopAssembly;
            switch (c.BomStructure)
            {
                case BOMStructureEnum.kReferenceBOMStructure: return Reference;
                case BOMStructureEnum.kPhantomBOMStructure: return Phantom;
                case BOMStructureEnum.kPurchasedBOMStructure: return Purchased;
            }
            if (c.IsStandard) return Standard;
            if (c.IsAssembly) return SubAssemblies;
            return c.IsSheetMetal ? SheetMetal : Parts;
        }

        public static string Describe(BOMStructureEnum bom)
        {
            switch (bom)
            {
                case BOMStructureEnum.kPhantomBOMStructure: return UiLanguage.T("Phantom");
                case BOMStructureEnum.kReferenceBOMStructure: return UiLanguage.T("Reference");
                case BOMStructureEnum.kPurchasedBOMStructure: return UiLanguage.T("Purchased");
                case BOMStructureEnum.kInseparableBOMStructure: return UiLanguage.T("Inseparable");
                default: return UiLanguage.T("Normal");
            }
        }
    }

    /// <summary>
    /// Outcome for one candidate, with counts from the generated drawing and notes that mark it for
    /// checking.
    /// </summary>
    public sealed class BatchDrawingResult
    {
        public BatchDrawingCandidate Candidate { get; set; }
        public BatchDrawingStatus Status { get; set; }
        public string Message { get; set; }
        public string DrawingPath { get; set; }
        public DrawingKind Kind { get; set; }
        public int Sheets { get; set; }
        public int Views { get; set; }
        public int Dimensions { get; set; }
        public int HoleTableRows { get; set; }
        public int RuleErrors { get; set; }
        public int RuleWarnings { get; set; }
        public int GeneratorNotes { get; set; }

        /// <summary>
        /// Heuristic priority; the priority list is ordered by it.
        /// </summary>
        public double Score { get; set; }
        /// <summary>
        /// Reasons decide IsPriority; Score only orders the priority entries.
        /// </summary>
        public List<string> ModelNotes { get; } = new List<string>();
        public List<string> Reasons { get; } = new List<string>();
        public bool IsPriority => Reasons.Count > 0;

        public string StatusText
        {
            get
            {
                // Any status other than the four listed shows as "Not run".
                switch (Status)
                {
                    case BatchDrawingStatus.Created: return UiLanguage.T("Created");
                    case BatchDrawingStatus.Kept: return UiLanguage.T("Kept (exists)");
                    case BatchDrawingStatus.Failed: return UiLanguage.T("Failed");
                    case BatchDrawingStatus.Skipped: return UiLanguage.T("Skipped (standard part)");
                    default: return UiLanguage.T("Not run");
                }
            }
        }
    }

    /// <summary>
    /// Outcome of one 'batch drawing all parts' run.
    /// </summary>
    public sealed class BatchDrawingReport
    {
        public List<BatchDrawingResult> Results { get; } = new List<BatchDrawingResult>();
        public string AssemblyName { get; set; }
        public string AssemblyPath { get; set; }
        /// <summary>
        /// Set from the local clock when the report is constructed.
        /// </summary>
        public DateTime Started { get; set; } = DateTime.Now;
        public bool Overwrite { get; set; }
        public bool Cancelled { get; set; }

        public string ReportPath { get; set; }

        public int Count(BatchDrawingStatus status)
            => Results.Count(r => r.Status == status);

        /// <summary>
        /// Keeps only results with at least one reason, highest score first. OrderByDescending is
        /// stable, so equal scores keep their order in Results.
        /// </summary>
        public List<BatchDrawingResult> Priority()
            => Results.Where(r => r.IsPriority).OrderByDescending(r => r.Score).ToList();

        /// <summary>
        /// Example: 3 created, 1 kept, 0 failed, 2 skipped, cancelled, 1 priority gives "3 created,
        /// 1 kept, 0 failed, 2 skipped as standard parts (cancelled); 1 to check first."
        /// </summary>
        public string Summarize()
        {
            string s = UiLanguage.F("{0} created, {1} kept, {2} failed",
                Count(BatchDrawingStatus.Created), Count(BatchDrawingStatus.Kept), Count(BatchDrawingStatus.Failed));
            int skipped = Count(BatchDrawingStatus.Skipped);
            if (skipped > 0) s += UiLanguage.F(", {0} skipped as standard parts", skipped);
            if (Cancelled) s += UiLanguage.T(" (cancelled)");
            int priority = Results.Count(r => r.IsPriority);
            if (priority > 0) s += UiLanguage.F("; {0} to check first", priority);
            return s + ".";
        }
    }
}
