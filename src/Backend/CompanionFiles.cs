using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BrareTro.Diagnostics;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// A file that sits beside a model under the model's name: its drawing, PDF, STEP or DXF.
    /// </summary>
    public sealed class CompanionKind
    {
        public static readonly CompanionKind Drawing = new CompanionKind("Drawing", ".idw", ".dwg");
        public static readonly CompanionKind Pdf = new CompanionKind("PDF", ".pdf");
        public static readonly CompanionKind Step = new CompanionKind("STEP", ".stp", ".step");
        public static readonly CompanionKind Dxf = new CompanionKind("DXF", ".dxf");

        private readonly string _label;

        private CompanionKind(string label, params string[] extensions)
        {
            _label = label;
            Extensions = extensions;
        }

        /// <summary>The name the user sees for it.</summary>
        public string Label
        {
            get { return UiLanguage.T(_label); }
        }

        /// <summary>Its extensions, the preferred one first.</summary>
        internal IReadOnlyList<string> Extensions { get; private set; }

        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>
    /// Finds the companion files of a model: same name, the companion's extension, beside the
    /// model or in a folder given for them.
    /// </summary>
    public static class CompanionFileLookup
    {
        /// <summary>
        /// The companion's path, or null when there is none. A given <paramref name="folder"/> is
        /// looked in first, then the model's own folder.
        /// </summary>
        public static string Find(string modelPath, CompanionKind kind, string folder = null)
        {
            if (string.IsNullOrWhiteSpace(modelPath) || kind == null) return null;

            try
            {
                string name = Path.GetFileNameWithoutExtension(modelPath);
                var folders = new List<string>();
                if (!string.IsNullOrWhiteSpace(folder)) folders.Add(folder);
                string own = Path.GetDirectoryName(modelPath);
                if (!string.IsNullOrEmpty(own)) folders.Add(own);

                foreach (string candidateFolder in folders)
                {
                    if (!Directory.Exists(candidateFolder)) continue;
                    foreach (string extension in kind.Extensions)
                    {
                        string found = FindIgnoringCase(candidateFolder, name + extension);
                        if (found != null) return found;
                    }
                }
            }
            catch (Exception error)
            {
                ErrorLog.Write(error, "looking for the " + kind.Label + " of " + modelPath);
            }
            return null;
        }

        public static bool Exists(string modelPath, CompanionKind kind, string folder = null)
        {
            return Find(modelPath, kind, folder) != null;
        }

        /// <summary>Opens the file with the program the system has for it.</summary>
        public static OperationResult OpenWithShell(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return OperationResult.Fail(UiLanguage.F("File not found: {0}", path));

            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                return OperationResult.Success(UiLanguage.F("Opened {0}", Path.GetFileName(path)));
            }
            catch (Exception error)
            {
                ErrorLog.Write(error, "opening " + path);
                return OperationResult.FromError(error);
            }
        }

        // The exact name first; a file system that tells case apart is searched for the name in any case.
        private static string FindIgnoringCase(string folder, string fileName)
        {
            string exact = Path.Combine(folder, fileName);
            if (File.Exists(exact)) return exact;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return null;

            foreach (string candidate in Directory.EnumerateFiles(folder))
            {
                if (string.Equals(Path.GetFileName(candidate), fileName, StringComparison.OrdinalIgnoreCase))
                    return candidate;
            }
            return null;
        }
    }
}
