using System;
using System.Collections.Generic;
using System.IO;
using Inventor;
using Path = System.IO.Path;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// A derived part knows nothing about symmetry. It copies a source and may
    /// reflect it. Where the derive definition does not tell, whether a part
    /// is mirrored is decided from its file name.
    /// </summary>
    public static class MirroredParts
    {
        internal static string Suffix;

        /// <summary>
        /// Finds the part this one is a mirror of and returns the file path of
        /// the part it was derived from.
        /// </summary>
        public static bool TryGetSource(PartDocument part, out string sourcePath)
        {
            sourcePath = null;
            try
            {
                foreach (DerivedPartComponent d in part.ComponentDefinition.ReferenceComponents.DerivedPartComponents)
                {
                    string path = null;
                    try { path = d.ReferencedDocumentDescriptor.FullDocumentName; }
                    catch { }
                    if (string.IsNullOrEmpty(path)) continue;

                    // Usually unavailable, which is what the name fallback is
                    // for. Where it is available it settles the question.
                    bool? reflected = null;
                    try
                    {
                        var uniform = d.Definition as DerivedPartUniformScaleDef;
                        if (uniform != null)
                            reflected = uniform.Mirror;
                    }
                    catch { }

                    if (reflected == null)
                        reflected = LooksMirroredByName(part.FullFileName);

                    if (reflected == true)
                    {
                        sourcePath = path;
                        return true;
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Companies name mirrored parts differently, so this tries the
        /// convention seen in practice and lets the user append their own.
        /// </summary>
        internal static bool LooksMirroredByName(string path)
        {
            string stem = Path.GetFileNameWithoutExtension(path ?? string.Empty);

            if (!string.IsNullOrEmpty(Suffix) &&
                stem.EndsWith(Suffix, StringComparison.OrdinalIgnoreCase))
                return true;

            return stem.ToUpperInvariant().Contains("MIR");
        }

        /// <summary>
        /// Mirror files derived from an original, in the original's folder.
        /// </summary>
        public static List<string> MirrorsOf(Application app, Document original)
        {
            var found = new List<string>();
            string path;
            try { path = original.FullFileName; } catch { return found; }
            if (!(original is PartDocument) || string.IsNullOrEmpty(path)) return found;

            string dir  = Path.GetDirectoryName(path);
            string name = Path.GetFileName(path);
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return found;

            foreach (string file in Directory.GetFiles(dir, "*.ipt"))
            {
                if (string.Equals(file, path, StringComparison.OrdinalIgnoreCase)) continue;
                if (!LooksMirroredByName(file)) continue;

                Document doc = null;
                bool weOpened = false;
                try
                {
                    doc = OpenOrFind(app, file, out weOpened);
                    string src;
                    var part = doc as PartDocument;
                    if (part != null && TryGetSource(part, out src)
                        && string.Equals(Path.GetFileName(src), name, StringComparison.OrdinalIgnoreCase))
                        found.Add(file);
                }
                catch (Exception) { }
                finally
                {
                    if (weOpened && doc != null)
                        try { doc.Close(true); } catch { }
                }
            }
            return found;
        }

        internal static Document OpenOrFind(Application app, string path, out bool weOpened)
        {
            weOpened = false;
            foreach (Document doc in app.Documents)
            {
                try { if (string.Equals(doc.FullFileName, path, StringComparison.OrdinalIgnoreCase)) return doc; }
                catch { }
            }
            weOpened = true;
            return app.Documents.Open(path, false);
        }

        internal static List<string> Current = new List<string>();
    }
}
