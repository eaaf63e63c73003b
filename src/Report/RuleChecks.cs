/*
 * Defines the per-occurrence design checks that flag naming, metadata, material, missing-file and
 * suppression problems in an assembly. AssemblyLeafCheck walks every leaf occurrence and hands
 * each one to a subclass's Inspect, turning a non-null result into a finding. The concrete checks
 * read the occurrence's referenced document, file descriptor or suppression state and test it
 * against one rule. Each builds a single-occurrence DesignIssue through One. Run is an iterator,
 * so none of this work happens until the caller enumerates it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Inventor;
using File = System.IO.File;
using BrareTro.Cad;

namespace BrareTro.Report
{
    /// <summary>
    /// Shared iteration for the checks that look at one occurrence at a time.
    /// </summary>
    internal abstract class AssemblyLeafCheck : IDesignCheck
    {
        public abstract string Category { get; }

        public abstract string Description { get; }

        /// <summary>Returns null when the occurrence passes.</summary>
        protected abstract DesignIssue Inspect(ComponentOccurrence occurrence);

        public IEnumerable<DesignIssue> Run(Document document)
        {
            // Anything other than an assembly, or a failure reading its leaf occurrences, yields
            // no findings rather than an error.
            AssemblyDocument assembly = document as AssemblyDocument;
            if (assembly == null)
                yield break;

            ComponentOccurrencesEnumerator leaves;
            try { leaves = assembly.ComponentDefinition.Occurrences.AllLeafOccurrences; }
            catch (Exception) { yield break; }

            foreach (ComponentOccurrence occurrence in leaves)
            {
                DesignIssue issue = null;
                // Each occurrence is inspected on its own: an exception from Inspect is treated as
                // a pass, so one unreadable component does not stop the walk.
                try { issue = Inspect(occurrence); }
                catch (Exception) { issue = null; }
                if (issue != null)
                    yield return issue;
            }
        }

        /// <summary>The file an occurrence points at, or null when it cannot say.</summary>
        protected static Document ReferencedDocument(ComponentOccurrence occurrence)
        {
            // A definition that throws, or whose document is not a Document, yields null, which
            // the Inspect methods that call this treat as a pass.
            try { return occurrence.Definition.Document as Document; }
            catch (Exception) { return null; }
        }

        protected static DesignIssue One(string category, IssueSeverity severity,
            string title, string detail, ComponentOccurrence occurrence)
        {
            // The issue carries at most one occurrence. With a null occurrence the list stays
            // empty and the Key ends in "|", for example "Naming|T|".
            var issue = new DesignIssue(category, severity, title, detail);
            if (occurrence != null)
                issue.Occurrences.Add(occurrence);
            return issue;
        }

        protected static string SafeName(ComponentOccurrence occurrence)
        {
            // Unlike DesignIssue's own name helper, this one returns "(unnamed)" for use in
            // titles, not an empty string.
            try { return occurrence.Name ?? "(unnamed)"; }
            catch (Exception) { return "(unnamed)"; }
        }
    }

    /// <summary>The .ipt/.iam file name should match its Part Number iProperty.</summary>
    internal sealed class FileNameVsPartNumberCheck : AssemblyLeafCheck
    {
        public override string Category { get { return "Naming"; } }
        public override string Description { get { return "File name differs from Part Number."; } }

        protected override DesignIssue Inspect(ComponentOccurrence occurrence)
        {
            Document document = ReferencedDocument(occurrence);
            if (document == null)
                return null;

            string partNumber = DocumentProperties.ReadAsText(document,
                "{32853F0F-3444-11D1-9E93-0060B03C1CA6}", "Part Number");
            // A blank Part Number leaves nothing to compare, so the occurrence passes rather than
            // being flagged.
            if (string.IsNullOrWhiteSpace(partNumber))
                return null;

            string fileName;
            try { fileName = Path.GetFileNameWithoutExtension(document.FullFileName); }
            catch (Exception) { return null; }
            if (string.IsNullOrEmpty(fileName))
                return null;

            // The comparison drops the extension and ignores case. "Bracket-01.ipt" with Part
            // Number "BRACKET-01" passes, while Part Number "BR-01" gives the warning titled "File
            // name ≠ Part Number: Bracket-01".
            if (!string.Equals(fileName, partNumber, StringComparison.OrdinalIgnoreCase))
                return One(Category, IssueSeverity.Warning,
                    "File name ≠ Part Number: " + fileName,
                    "File '" + fileName + "' has Part Number '" + partNumber + "'.",
                    occurrence);

            return null;
        }
    }

    /// <summary>No blank Description iProperty.</summary>
    internal sealed class MissingDescriptionCheck : AssemblyLeafCheck
    {
        public override string Category { get { return "Metadata"; } }
        public override string Description { get { return "Description iProperty is empty."; } }

        protected override DesignIssue Inspect(ComponentOccurrence occurrence)
        {
            Document document = ReferencedDocument(occurrence);
            if (document == null)
                return null;

            string description = DocumentProperties.ReadAsText(document,
                "{32853F0F-3444-11D1-9E93-0060B03C1CA6}", "Description");

            // A whitespace-only value counts as blank; a missing description is reported as Info,
            // below the Warning used by the naming and material checks.
            if (string.IsNullOrWhiteSpace(description))
                return One(Category, IssueSeverity.Info,
                    "No Description: " + SafeName(occurrence),
                    "The Description iProperty is empty.",
                    occurrence);
            return null;
        }
    }

    /// <summary>Parts only: no material, or the "Generic" placeholder.</summary>
    internal sealed class MissingMaterialCheck : AssemblyLeafCheck
    {
        public override string Category { get { return "Physical"; } }
        public override string Description { get { return "No material assigned."; } }

        protected override DesignIssue Inspect(ComponentOccurrence occurrence)
        {
            Document document = ReferencedDocument(occurrence);
            if (document == null)
                return null;

            // Assemblies carry no material of their own.
            if (document.DocumentType != DocumentTypeEnum.kPartDocumentObject)
                return null;

            string material = DocumentProperties.ReadAsText(document,
                "{32853F0F-3444-11D1-9E93-0060B03C1CA6}", "Material");

            // Both a blank value and "Generic" in any casing are flagged. The detail shows
            // "(empty)" only when the value read is null, so a whitespace value appears as it is.
            if (string.IsNullOrWhiteSpace(material) ||
                string.Equals(material, "Generic", StringComparison.OrdinalIgnoreCase))
            {
                return One(Category, IssueSeverity.Warning,
                    "No material: " + SafeName(occurrence),
                    "Material is '" + (material ?? "(empty)") + "'.",
                    occurrence);
            }
            return null;
        }
    }

    /// <summary>Referenced file no longer exists on disk.</summary>
    internal sealed class MissingReferenceCheck : AssemblyLeafCheck
    {
        public override string Category { get { return "References"; } }
        public override string Description { get { return "Referenced file is missing."; } }

        protected override DesignIssue Inspect(ComponentOccurrence occurrence)
        {
            try
            {
                // Reads the path from the occurrence's file descriptor rather than through
                // ReferencedDocument.
                FileDescriptor descriptor = occurrence.ReferencedFileDescriptor;
                if (descriptor == null)
                    return null;

                string path = descriptor.FullFileName;
                // An empty path passes. File.Exists also returns false for invalid or inaccessible
                // paths, so those are reported as missing too, at Error severity.
                if (!string.IsNullOrEmpty(path) && !File.Exists(path))
                    return One(Category, IssueSeverity.Error,
                        "Missing file: " + Path.GetFileName(path),
                        "The referenced file does not exist at '" + path + "'.",
                        occurrence);
            }
            catch (Exception)
            {
            }
            // Any exception while reading the descriptor or its path falls through to a pass.
            return null;
        }
    }

    /// <summary>Suppressed components.</summary>
    internal sealed class SuppressedComponentCheck : AssemblyLeafCheck
    {
        public override string Category { get { return "Suppression"; } }
        public override string Description { get { return "Component is suppressed."; } }

        protected override DesignIssue Inspect(ComponentOccurrence occurrence)
        {
            try
            {
                // Reported as Info; a throw while reading the suppression state counts as not
                // suppressed.
                if (occurrence.Suppressed)
                    return One(Category, IssueSeverity.Info,
                        "Suppressed: " + SafeName(occurrence),
                        "This component is suppressed.",
                        occurrence);
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
