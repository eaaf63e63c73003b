/*
 * Lists the component occurrences of an assembly document as OccurrenceInfo records wrapped in
 * OperationResult, either its top-level occurrences or every leaf of the tree. Enumerate checks
 * the document type and walks the occurrences, and ReadOne reads each occurrence property by
 * property so that one unreadable value does not lose the occurrence. UniqueReferencedFiles and
 * FindByName both run the leaf walk and then filter its result, passing on its failure message
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// Reads structural information from an assembly document.
    /// </summary>
    public sealed class AssemblyOperations
    {
        private readonly Application _application;

        public AssemblyOperations(Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
        }

        public OperationResult<IReadOnlyList<OccurrenceInfo>> TopLevel(Document document)
        {
            return Enumerate(document, leafOnly: false);
        }

        public OperationResult<IReadOnlyList<OccurrenceInfo>> AllLeaves(Document document)
        {
            return Enumerate(document, leafOnly: true);
        }

        /// <summary>
        /// The distinct files referenced by the leaf occurrences of the assembly tree.
        /// </summary>
        public OperationResult<IReadOnlyList<string>> UniqueReferencedFiles(Document document)
        {
            var leaves = AllLeaves(document);
            // A failed walk has a different result type, so only its message is carried over.
            if (leaves.Failed) return OperationResult<IReadOnlyList<string>>.Fail(leaves.Message);

            // Files compare case-insensitively, so "A.ipt" and "a.ipt" count once, keeping the
            // spelling seen first; suppressed or unreadable occurrences have no file and are
            // dropped.
            return OperationResult<IReadOnlyList<string>>.Success(
                leaves.Value.Select(o => o.ReferencedFile)
                            .Where(f => !string.IsNullOrEmpty(f))
                            .Distinct(StringComparer.OrdinalIgnoreCase)
                            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                            .ToList());
        }

        public OperationResult<IReadOnlyList<OccurrenceInfo>> FindByName(Document document, string text)
        {
            var all = AllLeaves(document);
            if (all.Failed) return all;

            // Blank or whitespace text is no filter, so every leaf is returned.
            if (string.IsNullOrWhiteSpace(text)) return all;

            // The match is a case-insensitive substring, so "bolt" finds "Hex Bolt:1"; occurrences
            // whose name failed to read carry "(unnamed)" and match on that.
            return OperationResult<IReadOnlyList<OccurrenceInfo>>.Success(
                all.Value.Where(o => o.Name != null && o.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                         .ToList());
        }

        private OperationResult<IReadOnlyList<OccurrenceInfo>> Enumerate(Document document, bool leafOnly)
        {
            var assembly = document as AssemblyDocument;
            // Anything but an assembly, including null, fails here before Inventor is touched.
            if (assembly == null) return OperationResult<IReadOnlyList<OccurrenceInfo>>.Fail(UiLanguage.T("The document is not an assembly."));

            try
            {
                AssemblyComponentDefinition definition = assembly.ComponentDefinition;
                // Leaf mode flattens subassemblies down to their leaves; otherwise only the direct
                // children are listed.
                var occurrences = leafOnly
                    ? definition.Occurrences.AllLeafOccurrences.Cast<ComponentOccurrence>()
                    : definition.Occurrences.Cast<ComponentOccurrence>();

                var result = new List<OccurrenceInfo>();
                foreach (ComponentOccurrence occurrence in occurrences)
                {
                    result.Add(ReadOne(occurrence));
                }
                return OperationResult<IReadOnlyList<OccurrenceInfo>>.Success(result);
            }
            catch (Exception ex)
            {
                // An exception anywhere in the walk discards the partial list and fails the whole
                // call.
                return OperationResult<IReadOnlyList<OccurrenceInfo>>.FromError(ex);
            }
        }

        private static OccurrenceInfo ReadOne(ComponentOccurrence occurrence)
        {
            var info = new OccurrenceInfo { Occurrence = occurrence };

            try { info.Name = occurrence.Name; }
            catch (Exception) { info.Name = "(unnamed)"; }

            // If Suppressed cannot be read it stays false, so the referenced file is still
            // attempted below; Visible likewise keeps whatever OccurrenceInfo starts with.
            try { info.Suppressed = occurrence.Suppressed; } catch (Exception) { }
            try { info.Visible = occurrence.Visible; } catch (Exception) { }

            try
            {
                // Only read referenced files for occurrences that are not suppressed.
                if (!info.Suppressed && occurrence.ReferencedFileDescriptor != null)
                {
                    info.ReferencedFile = occurrence.ReferencedFileDescriptor.FullFileName;
                }
            }
            catch (Exception)
            {
                // A failed file read leaves null, which UniqueReferencedFiles filters out.
                info.ReferencedFile = null;
            }

            return info;
        }
    }
}
