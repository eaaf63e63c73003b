/*
 * Exports every eligible Inventor file in a folder to one format and records each file's outcome
 * in a report. Run opens one silent session and hands off to RunCore, which checks the folders,
 * collects files through EligibleFiles and calls ExportOne for each one in sorted order. ExportOne
 * reuses a document that is already open or opens it hidden. It then builds the output name with
 * ExtensionFor, rejects names already claimed in this batch, and dispatches through Export.
 * Per-file failures are recorded rather than thrown, so one bad file does not stop the batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Inventor;
using BrareTro.Ui;
using Path = System.IO.Path;

namespace BrareTro.Backend
{
    /// <summary>What a batch did, for the dialog to show afterwards.</summary>
    public sealed class BatchExportReport
    {
        private readonly List<string> _succeeded = new List<string>();
        private readonly List<string> _failed = new List<string>();

        public IReadOnlyList<string> Succeeded { get { return _succeeded; } }
        public IReadOnlyList<string> Failed { get { return _failed; } }

        internal void Ok(string file) { _succeeded.Add(file); }
        /// <summary>
        /// Each failure is one string, the file name, a dash, then the reason, e.g. "bracket.ipt —
        /// Unknown format.".
        /// </summary>
        internal void Fail(string file, string reason) { _failed.Add(file + " — " + reason); }

        public string Summarize()
        {
            return UiLanguage.F("{0} exported, {1} failed.", _succeeded.Count, _failed.Count);
        }
    }

    /// <summary>
    /// Exports every part/assembly/drawing in a folder, unattended.
    ///
    /// The whole batch runs inside one silent session. Documents already open in Inventor are
    /// reused rather than opened twice and are left open afterwards.
    /// </summary>
    public sealed class BatchExportOperations
    {
        private readonly Application _application;
        private readonly ExportOperations _export;
        /// <summary>
        /// Output paths already claimed in the current batch, compared case-insensitively; RunCore
        /// clears it first so a previous run never blocks a new one.
        /// </summary>
        private readonly HashSet<string> _targets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public BatchExportOperations(Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
            _export = new ExportOperations(application);
        }

        public BatchExportReport Run(BatchFormat format, string sourceFolder, string outputFolder,
                                     bool recursive, Action<int, int, string> progress = null)
        {
            // One silent block for the whole batch rather than one per file.
            using (SilentSession.For(_application))
            {
                return RunCore(format, sourceFolder, outputFolder, recursive, progress);
            }
        }

        private BatchExportReport RunCore(BatchFormat format, string sourceFolder, string outputFolder,
                                     bool recursive, Action<int, int, string> progress = null)
        {
            var report = new BatchExportReport();
            _targets.Clear();

            // Bad input does not throw: the report carries a single failure naming the folder, or
            // "(none)" when it is null, and no file is touched.
            if (string.IsNullOrWhiteSpace(sourceFolder) || !Directory.Exists(sourceFolder))
            {
                report.Fail(sourceFolder ?? UiLanguage.T("(none)"), UiLanguage.T("source folder not found"));
                return report;
            }
            if (string.IsNullOrWhiteSpace(outputFolder))
            {
                report.Fail(UiLanguage.T("(output)"), UiLanguage.T("no output folder"));
                return report;
            }
            // The output folder is created before any file is listed, so a missing output folder
            // is not itself a failure.
            if (!Directory.Exists(outputFolder)) Directory.CreateDirectory(outputFolder);

            List<string> files = EligibleFiles(sourceFolder, format, recursive, report);

            int index = 0;
            foreach (string file in files)
            {
                index++;
                // Progress is 1-based and sent before the export starts, e.g. (3, 10, "plate.idw")
                // while the third of ten files runs; only the file name is passed, not the path.
                if (progress != null) progress(index, files.Count, Path.GetFileName(file));
                ExportOne(format, file, outputFolder, report);
            }

            return report;
        }

        private void ExportOne(BatchFormat format, string sourcePath, string outputFolder, BatchExportReport report)
        {
            // Only close what was opened here.
            Document opened = null;
            Document existing = FindOpen(sourcePath);
            bool wasOpen = existing != null;
            try
            {
                Document document = existing;
                if (document == null)
                {
                    document = _application.Documents.Open(sourcePath, /*Visible*/ false);
                }
                // opened also holds a reused document; the finally block tells the two apart by
                // wasOpen, so a document the user had open is never closed.
                opened = document;

                string target = Path.Combine(outputFolder,
                    Path.GetFileNameWithoutExtension(sourcePath) + ExtensionFor(format));
                // Two sources can map to one output, e.g. bracket.ipt and bracket.iam both become
                // bracket.stp for STEP. Same-named files in subfolders clash the same way when
                // recursive. The later one in sorted order fails instead of overwriting the first.
                if (!_targets.Add(target))
                {
                    report.Fail(Path.GetFileName(sourcePath), UiLanguage.T("an export with this name already exists in this batch"));
                    return;
                }

                OperationResult result = Export(format, document, target);

                if (result.Ok) report.Ok(Path.GetFileName(sourcePath));
                else report.Fail(Path.GetFileName(sourcePath), result.Message);
            }
            catch (Exception ex)
            {
                // Any exception from opening or exporting becomes a failure for this file only,
                // and the loop moves on.
                report.Fail(Path.GetFileName(sourcePath), ex.Message);
            }
            finally
            {
                if (!wasOpen && opened != null)
                {
                    // Closing with skipSave means the batch does not write back to the source
                    // file; an error while closing is ignored.
                    try { opened.Close(/*skipSave*/ true); } catch (Exception) { }
                }
            }
        }

        private Document FindOpen(string path)
        {
            try
            {
                foreach (Document document in _application.Documents)
                {
                    // The candidate path is made absolute before it is compared with FullFileName,
                    // so a relative source path still matches. Any error while walking the
                    // collection returns null, and ExportOne then opens the file itself.
                    if (string.Equals(document.FullFileName, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
                        return document;
                }
            }
            catch (Exception) { }
            return null;
        }

        private OperationResult Export(BatchFormat format, Document document, string target)
        {
            switch (format)
            {
                case BatchFormat.Step: return _export.ExportStep(document, target);
                case BatchFormat.Pdf: return _export.ExportPdf(document, target);
                case BatchFormat.Dxf: return _export.ExportDxf(document, target);
                case BatchFormat.Dwg: return _export.ExportDwg(document, target);
                // An unknown format fails per file rather than throwing, so the rest of the batch
                // still runs.
                default: return OperationResult.Fail(UiLanguage.T("Unknown format."));
            }
        }

        private static string ExtensionFor(BatchFormat format)
        {
            switch (format)
            {
                case BatchFormat.Step: return ".stp";
                case BatchFormat.Pdf: return ".pdf";
                case BatchFormat.Dxf: return ".dxf";
                case BatchFormat.Dwg: return ".dwg";
                default: return ".out";
            }
        }

        private static List<string> EligibleFiles(string folder, BatchFormat format, bool recursive, BatchExportReport report)
        {
            SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            string[] wanted;
            switch (format)
            {
                case BatchFormat.Step:
                    // STEP takes parts and assemblies, and DXF and DWG take drawings only. Every
                    // other format, PDF included, takes all three kinds.
                    wanted = new[] { ".ipt", ".iam" };
                    break;
                case BatchFormat.Dxf:
                case BatchFormat.Dwg:
                    wanted = new[] { ".idw" };
                    break;
                default:
                    wanted = new[] { ".ipt", ".iam", ".idw" };
                    break;
            }

            var files = new List<string>();
            foreach (string extension in wanted)
            {
                // A failing pattern, such as an unreadable subfolder under AllDirectories, is
                // reported against the folder, and the remaining extensions are still tried.
                try { files.AddRange(Directory.EnumerateFiles(folder, "*" + extension, option)); }
                catch (Exception ex) { report.Fail(folder, ex.Message); }
            }
            // Duplicates are removed case-insensitively and the list is sorted by full path. That
            // order fixes the export order and so decides which of two clashing names wins.
            return files.Distinct(StringComparer.OrdinalIgnoreCase)
                        .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                        .ToList();
        }
    }
}
