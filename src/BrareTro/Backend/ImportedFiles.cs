using System;
using System.Collections.Generic;
using System.IO;
using Inventor;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrareTro.Backend
{
    /// <summary>
    /// Source files a document references, such as STEP or IGES imports. Ones Inventor has turned
    /// into embedded subfiles carry a <c>**</c> name prefix and are not sources.
    /// </summary>
    public static class ImportedFiles
    {
        // Inventor's own documents, drawings and table/text files - not import sources.
        static readonly HashSet<string> NotImported = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".ipt", ".iam", ".ipn", ".idw", ".dwg", ".ide", ".xls", ".xlsx", ".xlsm", ".csv", ".txt"
        };

        public static bool IsEmbedded(string fullDocumentName)
        {
            if (string.IsNullOrEmpty(fullDocumentName)) return false;
            return fullDocumentName.StartsWith("**", StringComparison.Ordinal)
                || fullDocumentName.IndexOf("*LocalDocs*", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsImportSource(string path)
        {
            if (string.IsNullOrEmpty(path) || IsEmbedded(path)) return false;
            var ext = Path.GetExtension(path);
            return !string.IsNullOrEmpty(ext) && !NotImported.Contains(ext);
        }

        /// <summary>Distinct sources, in reference order, that still exist on disk.</summary>
        public static List<string> SourcesOf(Document document)
        {
            var found = new List<string>();
            if (document == null) return found;
            try
            {
                foreach (FileDescriptor d in document.File.ReferencedFileDescriptors)
                {
                    string path;
                    try { path = d.FullFileName; } catch (Exception) { continue; }
                    if (IsImportSource(path) && File.Exists(path) &&
                        !found.Exists(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)))
                        found.Add(path);
                }
            }
            catch (Exception) { /* a reference store we cannot read carries nothing to re-add */ }
            return found;
        }
    }
}
