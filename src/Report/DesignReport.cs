/*
 * Runs a fixed set of design checks over the active Inventor assembly and packages the findings
 * with headline numbers for the report panel. DesignReportEngine registers its checks once at
 * construction. Run reads the active document, rejects anything but an assembly, and runs each
 * enabled check in registration order. It drops findings whose Key the caller marks as ignored,
 * then builds a MachineSummary through InventorBackend. Each finding is a DesignIssue whose Key is
 * built from category, title and sorted occurrence names, and this Key is what the caller's ignore
 * test sees. DesignReportResult holds the summary and findings and offers a per-category grouping
 * for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareTro.Backend;
using BrareTro.Ui;

namespace BrareTro.Report
{
    /// <summary>One findings row in Machine Design Report.</summary>
    public sealed class DesignIssue
    {
        public DesignIssue(string category, IssueSeverity severity, string title, string detail)
        {
            // Null inputs are normalised so Key and grouping never see null: a null category lands
            // in "General", and a null title or detail becomes empty.
            Category = category ?? "General";
            Severity = severity;
            Title = title ?? string.Empty;
            Detail = detail ?? string.Empty;
            // Starts empty; checks add the affected occurrences through this list after
            // construction.
            Occurrences = new List<Inventor.ComponentOccurrence>();
        }

        public string Category { get; private set; }
        public IssueSeverity Severity { get; private set; }
        public string Title { get; private set; }
        public string Detail { get; private set; }
        public List<Inventor.ComponentOccurrence> Occurrences { get; private set; }

        /// <summary>Stable identity used by the ignore list.</summary>
        public string Key
        {
            get
            {
                // Names are sorted case-insensitively so the key does not depend on the order
                // occurrences were added, and empty names are dropped. Example: category "Naming",
                // title "T" and occurrences "b:1" and "A:2" give "Naming|T|A:2,b:1".
                string names = string.Join(",",
                    Occurrences.Select(SafeName).Where(n => n.Length > 0)
                        .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray());
                return Category + "|" + Title + "|" + names;
            }
        }

        private static string SafeName(Inventor.ComponentOccurrence occurrence)
        {
            // An occurrence whose Name read throws contributes an empty string, which Key then
            // leaves out.
            try { return occurrence.Name ?? string.Empty; }
            catch (Exception) { return string.Empty; }
        }
    }

    /// <summary>Plain numbers shown at the top of the report.</summary>
    public sealed class MachineSummary
    {
        public string DocumentName { get; set; }
        public int UniquePartCount { get; set; }
        public int TotalOccurrences { get; set; }
        public double MassKg { get; set; }

        public override string ToString()
        {
            // Mass is shown with two decimals in the current culture, so 12.3456 becomes "12.35";
            // TotalOccurrences is not part of this text.
            return DocumentName + " — " + UniquePartCount + " unique parts, " + MassKg.ToString("F2") + " kg";
        }
    }

    /// <summary>What the report panel binds to.</summary>
    public sealed class DesignReportResult
    {
        public DesignReportResult(MachineSummary summary, IReadOnlyList<DesignIssue> issues)
        {
            Summary = summary;
            Issues = issues ?? new List<DesignIssue>();
        }

        public MachineSummary Summary { get; private set; }
        public IReadOnlyList<DesignIssue> Issues { get; private set; }

        /// <summary>Findings grouped by category, alphabetically by category, in Issues order within each.</summary>
        public IEnumerable<IGrouping<string, DesignIssue>> ByCategory()
        {
            // Groups keep Issues order inside each category; the group key compares categories
            // exactly, while the sort between groups ignores case.
            return Issues.GroupBy(i => i.Category).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The Machine Design Report engine.
    /// </summary>
    public sealed class DesignReportEngine
    {
        private readonly Inventor.Application _application;
        private readonly List<IDesignCheck> _checks;

        /// <summary>wastePercent is the threshold handed to the machining-waste check.</summary>
        public DesignReportEngine(Inventor.Application application, int wastePercent = Settings.ShellSettings.DefaultMachiningWastePercent)
        {
            if (application == null)
                throw new ArgumentNullException("application");
            _application = application;
            // The check list is fixed here, and its order is the order in which findings appear in
            // Run's result.
            _checks = CreateDefaultChecks(application, wastePercent);
        }

        private static List<IDesignCheck> CreateDefaultChecks(Inventor.Application application, int wastePercent)
        {
            return new List<IDesignCheck>
            {
                new FileNameVsPartNumberCheck(),    // 'Naming'
                new MissingDescriptionCheck(),      // 'Metadata'
                new MissingMaterialCheck(),         // 'Physical'
                new MissingReferenceCheck(),        // 'References'
                new SuppressedComponentCheck(),     // 'Suppression'
                new UnconstrainedComponentsCheck(application),
                new InterferenceCheck(application),
                new DuplicatePartsCheck(application),
                new SheetMetalReadinessCheck(application),
                new MachiningWasteCheck(application, wastePercent)
            };
        }

        /// <summary>The distinct categories of the registered checks, sorted.</summary>
        public IReadOnlyList<string> AllCategories()
        {
            // Uses the default string ordering, not the case-insensitive ordinal ordering that
            // ByCategory uses.
            return _checks.Select(c => c.Category).Distinct().OrderBy(c => c).ToList();
        }

        public OperationResult<DesignReportResult> Run(
            Func<string, bool> enabledCategory, Func<string, bool> isIgnored)
        {
            Inventor.Document document;
            // A failure reading the active document becomes an error result instead of an
            // exception.
            try { document = _application.ActiveDocument; }
            catch (Exception ex) { return OperationResult<DesignReportResult>.FromError(ex); }

            if (!(document is Inventor.AssemblyDocument))
                return OperationResult<DesignReportResult>.Fail(
                    UiLanguage.T("Open an assembly to run the design report."));

            var issues = new List<DesignIssue>();
            foreach (IDesignCheck check in _checks)
            {
                // A null filter enables every check; otherwise a check is skipped when its
                // category is rejected.
                if (enabledCategory != null && !enabledCategory(check.Category))
                    continue;

                IEnumerable<DesignIssue> found;
                // ToList forces lazily produced results inside the try, so an exception thrown
                // partway through is caught here and discards all of that check's findings, not
                // just the rest.
                try { found = check.Run(document).ToList(); }
                catch (Exception) { continue; }   // one broken check never sinks the report

                foreach (DesignIssue issue in found)
                {
                    // Ignoring works per finding and matches on DesignIssue.Key; a null test keeps
                    // everything.
                    if (isIgnored != null && isIgnored(issue.Key))
                        continue;
                    issues.Add(issue);
                }
            }

            // The summary is built after all checks, even when no findings remain.
            return OperationResult<DesignReportResult>.Success(new DesignReportResult(BuildSummary(document), issues), "");
        }

        private MachineSummary BuildSummary(Inventor.Document document)
        {
            var summary = new MachineSummary();
            // If the file name cannot be read, the name falls back to "(unsaved)".
            try { summary.DocumentName = System.IO.Path.GetFileName(document.FullFileName); }
            catch (Exception) { summary.DocumentName = "(unsaved)"; }

            var backend = new InventorBackend(_application);

            // Mass (Run() already requires an assembly).
            OperationResult<MassInfo> mass = backend.Mass.Get(document, false);
            // A failed mass lookup leaves MassKg at 0.
            if (mass.Ok) summary.MassKg = mass.Value.MassKg;

            // Every leaf occurrence at every level.
            OperationResult<System.Collections.Generic.IReadOnlyList<OccurrenceInfo>> leaves =
                backend.Assemblies.AllLeaves(document);
            if (leaves.Ok)
            {
                summary.TotalOccurrences = leaves.Value.Count;
                // Unique parts are distinct referenced file paths compared case-insensitively,
                // with blanks excluded. Leaves pointing at "A.ipt", "a.IPT" and "B.ipt" give 3
                // occurrences and 2 unique parts. If the leaf query fails, both counts stay 0.
                summary.UniquePartCount = leaves.Value
                    .Select(o => o.ReferencedFile)
                    .Where(f => !string.IsNullOrEmpty(f))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Count();
            }

            return summary;
        }
    }
}
