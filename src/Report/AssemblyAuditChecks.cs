/*
 * Turns the results of assembly audits into design issues for the report. The abstract base keeps
 * the Inventor application. Each sealed subclass fixes a category, a description, a severity and
 * which AssemblyAuditOperations call to make. Run builds a fresh operations object on every call,
 * runs that audit, and maps each finding to exactly one DesignIssue. The issue's title names the
 * component, or the file when there is no component, and its detail carries the file name. A
 * thrown exception, a null result or a failed result gives an empty list instead of an error.
 */
using System;
using System.Collections.Generic;
using Inventor;
using BrareTro.Backend;

namespace BrareTro.Report
{
    /// <summary>
    /// One design check backed by an AssemblyAuditOperations call.
    /// Each finding of the audit becomes one issue.
    /// </summary>
    internal abstract class AssemblyAuditCheck : IDesignCheck
    {
        /// <summary>
        /// Checked for null in the constructor, so Run never builds an operations object over a
        /// null application.
        /// </summary>
        private readonly Inventor.Application _application;

        public abstract string Category { get; }
        public abstract string Description { get; }

        /// <summary>
        /// Every issue from one check gets this same severity, whatever the finding says.
        /// </summary>
        protected abstract IssueSeverity Severity { get; }

        /// <summary>
        /// Returning null or a failed result makes Run report no issues at all.
        /// </summary>
        protected abstract OperationResult<AuditResult> Audit(AssemblyAuditOperations operations);

        protected AssemblyAuditCheck(Inventor.Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
        }

        public IEnumerable<DesignIssue> Run(global::Inventor.Document document)
        {
            var issues = new List<DesignIssue>();

            OperationResult<AuditResult> result;
            // An exception from the audit is swallowed, so a broken audit shows up as zero issues
            // instead of stopping the whole report.
            try
            {
                result = Audit(new AssemblyAuditOperations(_application));
            }
            catch (Exception)
            {
                return issues;
            }

            // A null result, a failed result and a missing value are all treated like a clean
            // assembly, so the caller cannot tell them apart.
            if (result == null || result.Failed || result.Value == null) return issues;

            foreach (AuditFinding finding in result.Value.Findings)
            {
                var issue = new DesignIssue(Category, Severity, Title(finding), Detail(finding));
                // The occurrence is attached only when the finding has one, so a file-level
                // finding produces an issue with an empty occurrence list.
                if (finding.Occurrence != null) issue.Occurrences.Add(finding.Occurrence);
                issues.Add(issue);
            }
            return issues;
        }

        /// <summary>
        /// Prefers the component name and falls back to the file when the component is null or
        /// whitespace. For example, Component "Bracket:1" and Issue "not constrained" give
        /// "Bracket:1: not constrained". With no component and a null file, the title is
        /// "(unnamed): not constrained".
        /// </summary>
        protected virtual string Title(AuditFinding finding)
        {
            string subject = string.IsNullOrWhiteSpace(finding.Component) ? finding.File : finding.Component;
            if (subject == null) subject = "(unnamed)";
            return subject + ": " + finding.Issue;
        }

        /// <summary>
        /// Appends the file in brackets when one is set. Detail "0.5 overlap" with File "A.ipt"
        /// gives "0.5 overlap (A.ipt)". An empty detail gives just "A.ipt", and with no file the
        /// detail comes back alone, possibly empty.
        /// </summary>
        protected virtual string Detail(AuditFinding finding)
        {
            string detail = finding.Detail ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(finding.File))
            {
                return detail.Length == 0 ? finding.File : detail + " (" + finding.File + ")";
            }
            return detail;
        }
    }

    internal sealed class UnconstrainedComponentsCheck : AssemblyAuditCheck
    {
        public UnconstrainedComponentsCheck(Inventor.Application application) : base(application) { }

        public override string Category { get { return "Constraints"; } }
        public override string Description { get { return "Components that can still move. Grounded ones are not counted."; } }
        protected override IssueSeverity Severity { get { return IssueSeverity.Warning; } }

        protected override OperationResult<AuditResult> Audit(AssemblyAuditOperations operations)
        {
            return operations.FindUnconstrained();
        }
    }

    internal sealed class InterferenceCheck : AssemblyAuditCheck
    {
        public InterferenceCheck(Inventor.Application application) : base(application) { }

        public override string Category { get { return "Interference"; } }
        public override string Description { get { return "Components whose solids overlap, with the volume of the overlap."; } }
        protected override IssueSeverity Severity { get { return IssueSeverity.Error; } }

        protected override OperationResult<AuditResult> Audit(AssemblyAuditOperations operations)
        {
            return operations.FindInterference();
        }
    }

    internal sealed class DuplicatePartsCheck : AssemblyAuditCheck
    {
        public DuplicatePartsCheck(Inventor.Application application) : base(application) { }

        public override string Category { get { return "Duplicate parts"; } }
        public override string Description { get { return "The same geometry saved under two file names."; } }
        protected override IssueSeverity Severity { get { return IssueSeverity.Warning; } }

        protected override OperationResult<AuditResult> Audit(AssemblyAuditOperations operations)
        {
            return operations.FindDuplicateGeometry();
        }
    }

    internal sealed class SheetMetalReadinessCheck : AssemblyAuditCheck
    {
        public SheetMetalReadinessCheck(Inventor.Application application) : base(application) { }

        public override string Category { get { return "Sheet metal"; } }
        public override string Description { get { return "Missing flat patterns, and thickness that disagrees with the geometry."; } }
        protected override IssueSeverity Severity { get { return IssueSeverity.Error; } }

        protected override OperationResult<AuditResult> Audit(AssemblyAuditOperations operations)
        {
            return operations.CheckSheetMetal();
        }
    }

    internal sealed class MachiningWasteCheck : AssemblyAuditCheck
    {
        private readonly int _wastePercent;

        /// <summary>
        /// The percentage goes to CheckMachining unchanged, with no range check here.
        /// </summary>
        public MachiningWasteCheck(Inventor.Application application, int wastePercent) : base(application)
        {
            _wastePercent = wastePercent;
        }

        public override string Category { get { return "Machining"; } }
        public override string Description { get { return "Machined parts that throw away most of their billet."; } }
        protected override IssueSeverity Severity { get { return IssueSeverity.Info; } }

        protected override OperationResult<AuditResult> Audit(AssemblyAuditOperations operations)
        {
            return operations.CheckMachining(_wastePercent);
        }
    }
}
