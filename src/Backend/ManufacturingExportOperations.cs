/*
 * Writes manufacturing files for the active part or assembly and reports which of those files
 * already exist on disk. Survey walks the component tree and collects each distinct model path,
 * with its occurrence count and phantom flag, and Classify opens each one to find whether it is
 * sheet metal, a weldment or has a laser sheet in its drawing. Run creates the job's folder and
 * passes each applicable row to ExportOne, which chooses PDF, laser sheet, STEP or flat-pattern
 * output; FillFromDisk then records files found in the other jobs' folders. BuildReport runs only
 * the survey and the disk scan. Every method that needs a document uses one already open if there
 * is one, and closes only a document it opened itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrareTro.Backend.AutoDrawing;
using BrareTro.Diagnostics;
using BrareTro.Ui;
using Inventor;
using Environment = System.Environment;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrareTro.Backend
{
    /// <summary>
    /// Writes the manufacturing files for the current assembly: each component's step, each
    /// drawing's PDF and each sheet-metal part's DXF / DWG, every one into a sub-folder named after
    /// the command that produced it, under one common folder next to the assembly.
    /// </summary>
    public sealed class ManufacturingExportOperations
    {
        private readonly Application _application;
        private readonly ExportOperations _export;

        public ManufacturingExportOperations(Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            _application = application;
            // Shared helper for STEP, PDF and laser-sheet writes, built on the same application
            // instance.
            _export = new ExportOperations(application);
        }

        // ------------------------------------------------------------------
        // Where things go
        // ------------------------------------------------------------------

        public string ResolveOutputRoot(Document active)
        {
            // Returns null for a null document, or when anything throws outside the inner
            // fallbacks.
            if (active == null) return null;

            try
            {
                // A saved document wins: for "C:\Jobs\A\frame.iam" the root is
                // "C:\Jobs\A\Manufacturing".
                string activeFile = active.FullFileName;
                if (!string.IsNullOrWhiteSpace(activeFile))
                {
                    string dir = Path.GetDirectoryName(activeFile);
                    if (!string.IsNullOrEmpty(dir)) return Path.Combine(dir, "Manufacturing");
                }

                // An unsaved assembly still knows where its components live.
                try
                {
                    // Only an assembly has occurrences here, so an unsaved part goes on to the
                    // workspace fallback.
                    ComponentOccurrences occurrences = (active as AssemblyDocument)?.ComponentDefinition?.Occurrences;
                    if (occurrences != null)
                    {
                        // The first occurrence whose referenced folder exists decides the root; an
                        // occurrence that throws is skipped.
                        foreach (object item in occurrences)
                        {
                            try
                            {
                                string referenced = (item as ComponentOccurrence)?.ReferencedDocumentDescriptor?.FullDocumentName;
                                if (string.IsNullOrWhiteSpace(referenced)) continue;
                                string dir = Path.GetDirectoryName(referenced);
                                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                                    return Path.Combine(dir, "Manufacturing");
                            }
                            catch { /* ignore */ }
                        }
                    }
                }
                catch { /* best effort */ }

                try
                {
                    // Third choice: the active design project's workspace, used only if that
                    // folder exists.
                    string workspace = _application.DesignProjectManager?.ActiveDesignProject?.WorkspacePath;
                    if (!string.IsNullOrWhiteSpace(workspace) && Directory.Exists(workspace))
                        return Path.Combine(workspace, "Manufacturing");
                }
                catch { /* best effort */ }

                // Last resort: somewhere the user can always write.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BrareTro", "Manufacturing");
            }
            catch (Exception)
            {
                // Callers get null, and RunCore then fails with "No output folder.".
                return null;
            }
        }

        /// <summary>The folder one command writes into, named after it.</summary>
        public static string FolderFor(string outputRoot, ManufacturingJob job)
        {
            // For root "C:\X\Manufacturing" and the Step job this gives "C:\X\Manufacturing\STEP";
            // outputRoot must not be null, because Path.Combine throws on null.
            return Path.Combine(outputRoot, job.ToString().ToUpperInvariant());
        }

        // ------------------------------------------------------------------
        // Run
        // ------------------------------------------------------------------

        public OperationResult<ManufacturingReport> Run(
            ManufacturingJob job, Document active, string outputRoot,
            IProgressSink progress = null, LaserExportOptions laser = null, ICollection<string> only = null)
        {
            // The whole run happens inside a silent session.
            using (SilentSession.For(_application))
                return RunCore(job, active, outputRoot, progress, laser, only);
        }

        /// <summary>
        /// Leaves content-center and purchased components out of the survey.
        /// </summary>
        public bool SkipStandard { get; set; }

        private OperationResult<ManufacturingReport> RunCore(
            ManufacturingJob job, Document active, string outputRoot,
            IProgressSink progress = null, LaserExportOptions laser = null, ICollection<string> only = null)
        {
            // Null options fall back to the defaults, so the flat-pattern code never sees a null
            // options object.
            laser = laser ?? LaserExportOptions.Default;
            // A case-insensitive set of model paths; null means every row, and an empty collection
            // means no row is exported.
            var scope = only == null ? null : new HashSet<string>(only, StringComparer.OrdinalIgnoreCase);
            // The survey runs before the output-root check, so a survey failure message comes
            // first.
            OperationResult<List<ManufacturingRow>> survey = Survey(active);
            if (survey.Failed) return OperationResult<ManufacturingReport>.Fail(survey.Message);
            if (string.IsNullOrWhiteSpace(outputRoot))
                return OperationResult<ManufacturingReport>.Fail(UiLanguage.T("No output folder."));

            var report = new ManufacturingReport { OutputRoot = outputRoot, Job = job };
            report.Rows.AddRange(survey.Value);

            // If the folder cannot be created, the run fails before any file is written.
            string folder = FolderFor(outputRoot, job);
            try
            {
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            }
            catch (Exception exception)
            {
                return OperationResult<ManufacturingReport>.Fail(UiLanguage.F("Could not create {0}: {1}", folder, exception.Message));
            }

            // Every row advances the index, including skipped ones, so progress shows position in
            // the whole list: the third row of ten reports 3 of 10 even if rows 1 and 2 were
            // skipped.
            int index = 0;
            using (SilentSession.For(_application))
            foreach (ManufacturingRow row in report.Rows)
            {
                index++;
                // The not-applicable check comes before the scope check, so out-of-scope rows that
                // do not expect this job are still counted; out-of-scope rows that do expect it
                // are not counted anywhere.
                if (!row.Expects(job)) { report.NotApplicable++; continue; }
                if (scope != null && !scope.Contains(row.ModelPath ?? string.Empty)) continue;

                IProgressSink sink = progress ?? NoProgress.Instance;
                // Cancellation is checked before each export; after a break the disk scan below
                // still runs.
                if (sink.Cancelled) { report.Cancelled = true; break; }
                sink.Report(index, report.Rows.Count, row.Name);

                // A starting guess only: ExportOne takes it by ref and a flat-pattern export moves
                // it into the folder LaserNaming chooses, so Record stores the real path.
                string target = Path.Combine(folder, row.Name + ExtensionFor(job));
                OperationResult outcome = ExportOne(job, row, ref target, laser);
                if (outcome.Ok)
                {
                    row.Record(job, target);
                    report.Produced++;
                }
                else
                {
                    report.Failed++;
                    // Gives notes such as "DXF: not sheet metal", so the job stays clear when a
                    // row collects several notes.
                    row.AddNote(job.ToString().ToUpperInvariant() + ": " + outcome.Message);
                }
            }

            // A full run skips re-scanning the job it just recorded; a scoped run re-scans every
            // job so out-of-scope rows still pick up files already on disk.
            FillFromDisk(report, scope == null ? job : (ManufacturingJob?)null);
            return OperationResult<ManufacturingReport>.Success(report, report.Summarize());
        }

        // ------------------------------------------------------------------
        // BUILD — what already exists, without exporting anything
        // ------------------------------------------------------------------

        public OperationResult<ManufacturingReport> BuildReport(Document active, string outputRoot)
        {
            // Exports nothing; a blank outputRoot leaves every row without files, because
            // FillFromDisk returns at once.
            OperationResult<List<ManufacturingRow>> survey = Survey(active);
            if (survey.Failed) return OperationResult<ManufacturingReport>.Fail(survey.Message);

            var report = new ManufacturingReport { OutputRoot = outputRoot };
            report.Rows.AddRange(survey.Value);
            FillFromDisk(report, null);
            return OperationResult<ManufacturingReport>.Success(report, report.Summarize());
        }

        /// <summary>
        /// Reads each command's folder and records every file found there under the row it
        /// names. The extension decides which column.
        /// </summary>
        private static void FillFromDisk(ManufacturingReport report, ManufacturingJob? skip)
        {
            if (string.IsNullOrWhiteSpace(report.OutputRoot)) return;

            // The optional skip leaves out one job, the one a full Run has just recorded.
            foreach (ManufacturingJob job in ManufacturingReport.AllJobs)
            {
                if (skip.HasValue && job == skip.Value) continue;
                string folder = FolderFor(report.OutputRoot, job);
                if (!Directory.Exists(folder)) continue;

                // A laser DXF / DWG may sit in a sub-folder under a name LaserNaming builds, so a
                // plain <Name>.ext probe would miss it. Enumerate the folder once, then match
                // each row through LaserNaming.
                bool laser = job == ManufacturingJob.Dxf || job == ManufacturingJob.Dwg;
                string[] laserFiles = null;
                if (laser)
                {
                    // One recursive listing per laser job; if listing fails, the folder is treated
                    // as empty and only the plain name probe below applies.
                    try { laserFiles = Directory.GetFiles(folder, "*" + ExtensionFor(job), SearchOption.AllDirectories); }
                    catch (Exception) { laserFiles = new string[0]; }
                }

                foreach (ManufacturingRow row in report.Rows)
                {
                    // The plain "<Name>.ext" probe comes first and wins, which also covers STEP
                    // and PDF, whose files never move.
                    string path = Path.Combine(folder, row.Name + ExtensionFor(job));
                    if (File.Exists(path)) { row.Record(job, path); continue; }

                    if (laser)
                    {
                        // If several files match a row, the first one in enumeration order is
                        // recorded.
                        string match = laserFiles.FirstOrDefault(f =>
                            LaserNaming.IsFileOf(Path.GetFileName(f), row.Name, ExtensionFor(job)));
                        if (match != null) row.Record(job, match);
                    }
                }
            }
        }

        private OperationResult ExportOne(ManufacturingJob job, ManufacturingRow row, ref string target, LaserExportOptions laser)
        {
            // PDF works from the drawing, not the model, so a PDF export never opens the model; a
            // non-sheet-metal part with a laser sheet also skips the model and exports that
            // drawing sheet.
            if (job == ManufacturingJob.Pdf)
                return ExportDrawingPdf(row, target);

            // A part that is not sheet metal but whose drawing has a laser sheet exports that sheet.
            if ((job == ManufacturingJob.Dxf || job == ManufacturingJob.Dwg) && !row.IsSheetMetal && row.HasLaserSheet)
                return _export.ExportLaserSheet(row.DrawingPath, target, job == ManufacturingJob.Dwg);

            Document document = null;
            bool weOpenedIt = false;
            try
            {
                Document already = FindOpen(row.ModelPath);
                // Tracks ownership, so the finally block closes only a document this method
                // opened.
                weOpenedIt = already == null;
                // The second argument opens the model without a window.
                document = already ?? _application.Documents.Open(row.ModelPath, false);

                switch (job)
                {
                    case ManufacturingJob.Step:
                        return _export.ExportStep(document, target);

                    default:
                        // Every job other than STEP reaches the flat-pattern path; weOpenedIt is
                        // passed on so that a note is added only when a document the user had open
                        // is changed.
                        return ExportFlatPattern(document as PartDocument, ref target, job, row, weOpenedIt, laser);
                }
            }
            catch (Exception exception)
            {
                return OperationResult.FromError(exception);
            }
            finally
            {
                if (weOpenedIt && document != null)
                {
                    // Close(true) skips saving, so a flat pattern unfolded in a document opened
                    // here is not kept on disk; errors while closing are ignored so they cannot
                    // replace the export result.
                    try { document.Close(true); }
                    catch (Exception) { /* ignore */ }
                }
            }
        }

        private OperationResult ExportDrawingPdf(ManufacturingRow row, string target)
        {
            // A row without a drawing fails this job without opening anything.
            if (row.DrawingPath == null) return OperationResult.Fail(UiLanguage.T("no drawing"));

            Document drawing = null;
            bool weOpenedIt = false;
            try
            {
                Document already = FindOpen(row.DrawingPath);
                weOpenedIt = already == null;
                drawing = already ?? _application.Documents.Open(row.DrawingPath, false);
                // When the laser sheet can be left out as one unbroken span, only the other sheets
                // are printed; otherwise the whole drawing is.
                if (DrawingSheetsRange(drawing as DrawingDocument, out int first, out int last))
                    return _export.ExportPdfSheets(drawing, target, first, last);
                return _export.ExportPdf(drawing, target);
            }
            catch (Exception exception)
            {
                return OperationResult.FromError(exception);
            }
            finally
            {
                if (weOpenedIt && drawing != null)
                {
                    try { drawing.Close(true); } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// The span of sheets that are not the laser sheet. False when there is no laser sheet,
        /// when it is the only one, or when the other sheets are not one unbroken run — in
        /// each case the export falls back to the whole drawing.
        /// </summary>
        private static bool DrawingSheetsRange(DrawingDocument drawing, out int first, out int last)
        {
            // Sheets are 1-based. With sheets Main, Detail, LASER: first=1, last=2, true. With
            // Main, LASER, Detail: at i=3 last is 1, not 2, so false. With LASER alone, first
            // stays 0, so false.
            first = last = 0;
            if (drawing == null) return false;

            string label = DrawingPreferences.Label("LaserSheet");
            // Without a configured label no sheet can count as the laser sheet, so the whole
            // drawing is printed.
            if (string.IsNullOrEmpty(label)) return false;

            bool protectedSheetPresent = false;
            try
            {
                int count = drawing.Sheets.Count;
                for (int i = 1; i <= count; i++)
                {
                    string name = drawing.Sheets[i].Name ?? string.Empty;
                    if (DrawingLabels.IsLaserSheetName(name, label)) { protectedSheetPresent = true; continue; }
                    if (first == 0) first = i;
                    else if (last != i - 1) return false;
                    last = i;
                }
            }
            catch (Exception) { return false; }

            return protectedSheetPresent && first > 0;
        }

        // ------------------------------------------------------------------
        // Laser DXF
        // ------------------------------------------------------------------

        /// <summary>
        /// One sheet metal part's flat pattern as a DXF in <paramref name="outputFolder"/> —
        /// the same export the manufacturing run gives each sheet-metal part. The caller opens
        /// and closes the part; <paramref name="weOpenedIt"/> only decides whether a newly
        /// created flat pattern is noted.
        /// </summary>
        public static OperationResult<string> ExportLaserDxf(
            PartDocument part, string outputFolder, string name, int quantity, bool weOpenedIt, LaserExportOptions laser)
        {
            // A quantity of zero or less becomes 1, so a caller's missing count still gives one
            // piece on the laser file.
            var row = new ManufacturingRow { Name = name, Quantity = Math.Max(1, quantity), IsSheetMetal = true };
            // Only the starting folder matters here; ExportFlatPattern replaces the path with the
            // one LaserNaming builds.
            string target = Path.Combine(outputFolder, name + ManufacturingExportOperations.ExtensionFor(ManufacturingJob.Dxf));
            OperationResult exported = ExportFlatPattern(part, ref target, ManufacturingJob.Dxf, row, weOpenedIt, laser ?? LaserExportOptions.Default);
            // On success the caller gets the final path, plus any notes gathered, such as a
            // created flat pattern or failed annotation.
            return exported.Ok ? OperationResult<string>.Success(target, row.Note ?? string.Empty) : OperationResult<string>.Fail(exported.Message);
        }

        /// <summary>Creates the flat pattern when the part does not have one, then writes a DXF or DWG.</summary>
        private static OperationResult ExportFlatPattern(PartDocument part, ref string target, ManufacturingJob job, ManufacturingRow row, bool weOpenedIt, LaserExportOptions laser)
        {
            // The model cast to PartDocument is null for assemblies, so they fail here instead of
            // throwing.
            if (part == null) return OperationResult.Fail(UiLanguage.T("not a part"));
            var definition = part.ComponentDefinition as SheetMetalComponentDefinition;
            if (definition == null) return OperationResult.Fail(UiLanguage.T("not sheet metal"));

            try
            {
                // Unfolding changes the document, which is why the edit is left at once and the
                // change is noted for a part the user had open.
                if (!definition.HasFlatPattern)
                {
                    definition.Unfold();
                    LeaveFlatPatternEdit(part, definition);
                    if (!weOpenedIt) row.AddNote(UiLanguage.T("flat pattern created — the open part is now modified"));
                }

                FlatPattern flat = definition.FlatPattern;
                // Unfold can return without leaving a flat pattern; that is reported as a failure,
                // not thrown.
                if (flat == null) return OperationResult.Fail(UiLanguage.T("the part could not be unfolded"));

                // These facts feed the folder name, the file name and the DXF text; missing
                // thickness or properties become 0 or empty, not errors.
                var facts = new LaserPartFacts
                {
                    Name = row.Name,
                    ThicknessMm = ReadThicknessMm(definition),
                    Quantity = row.Quantity,
                    Material = ReadProperty((Document)part, "Material"),
                    PartNumber = ReadProperty((Document)part, "Part Number")
                };

                // LaserNaming decides the folder and the file name.
                string programFolder = LaserNaming.Folder(Path.GetDirectoryName(target), facts, laser);
                // CreateDirectory does nothing if the folder already exists, so repeat runs into
                // the same program folder are fine.
                Directory.CreateDirectory(programFolder);
                target = Path.Combine(programFolder, LaserNaming.FileName(facts, laser, ManufacturingExportOperations.ExtensionFor(job)));

                WriteFlatPattern(flat, target, job, laser.InvisibleLayers);
                // WriteFlatPattern returns once one attempt does not throw, so a missing file is
                // still checked and counted as a failure.
                if (!File.Exists(target)) return OperationResult.Fail(UiLanguage.T("the translator wrote no file"));

                // Text is added only to DXF files. An annotation that adds nothing while tags
                // exist becomes a note, and the export itself still succeeds.
                if (job == ManufacturingJob.Dxf && laser.AnyText)
                {
                    List<string> tags = DxfAnnotator.Rows(facts, laser, laser.Label);
                    if (DxfAnnotator.Annotate(target, tags) == 0 && tags.Count > 0)
                        row.AddNote(UiLanguage.T("DXF: the text could not be added to this file"));
                }

                return OperationResult.Success(target);
            }
            catch (Exception exception)
            {
                return OperationResult.FromError(exception);
            }
        }

        /// <summary>
        /// Leaves the flat-pattern edit when something is activated in the part. A failure is
        /// logged, not thrown.
        /// </summary>
        internal static void LeaveFlatPatternEdit(PartDocument part, SheetMetalComponentDefinition definition)
        {
            try
            {
                // ExitEdit is called only while something is activated; LeaveFlatPatternEdit runs
                // right after Unfold, so the part is not left in flat-pattern edit.
                if (part.ActivatedObject != null) definition.FlatPattern.ExitEdit();
            }
            catch (Exception exception)
            {
                ErrorLog.Write(exception, "leaving the flat pattern after an export");
            }
        }

        /// <summary>Overall sheet thickness in millimetres, 0 when the part will not say.</summary>
        private static double ReadThicknessMm(SheetMetalComponentDefinition definition)
        {
            // Inventor gives sheet-metal thickness in centimetres.
            try { return Convert.ToDouble(definition.Thickness.Value, CultureInfo.InvariantCulture) * 10.0; }
            catch (Exception) { return 0; }
        }

        private static string ReadProperty(Document document, string name)
        {
            try
            {
                // Reads from the "Design Tracking Properties" set; a missing set or property, or
                // any failure, gives an empty string, and values are trimmed.
                object value = document.PropertySets["Design Tracking Properties"][name].Value;
                return value == null ? string.Empty : value.ToString().Trim();
            }
            catch (Exception) { return string.Empty; }
        }

        /// <summary>
        /// Tries the translator's argument spellings in turn, newest AutoCAD version first, and
        /// keeps the first one it accepts. A DXF then gets its line types normalised.
        /// </summary>
        private static void WriteFlatPattern(FlatPattern flat, string target, ManufacturingJob job, string invisibleLayers)
        {
            string type = job == ManufacturingJob.Dxf ? "FLAT PATTERN DXF" : "FLAT PATTERN DWG";
            // For invisibleLayers "A;B" this gives "&InvisibleLayers=A;B"; empty input adds
            // nothing.
            string hide = string.IsNullOrEmpty(invisibleLayers) ? string.Empty : "&InvisibleLayers=" + invisibleLayers;
            // Without invisible layers, the bend and tangent layers get line type 37634.
            string linetypes = string.IsNullOrEmpty(invisibleLayers)
                ? "&BendLayerLineType=37634&BendUpLayerLineType=37634&BendDownLayerLineType=37634&TangentLayerLineType=37634" : string.Empty;
            // Five attempts: versions 2018, 2013 and 2000 with the line-type options, then 2018
            // without them, then no version at all, where a leading "&" becomes "?" so the option
            // string stays valid.
            string[] attempts =
                new[] { type + "?AcadVersion=2018" + hide + linetypes, type + "?AcadVersion=2013" + hide + linetypes,
                        type + "?AcadVersion=2000" + hide + linetypes, type + "?AcadVersion=2018" + hide, type + (hide.Length > 0 ? "?" + hide.Substring(1) : string.Empty) };

            Exception last = null;
            foreach (string option in attempts)
            {
                try
                {
                    // The first option that does not throw wins. DxfLineTypes.Normalize is inside
                    // the same try, so if it throws, the next option writes the file again.
                    flat.DataIO.WriteDataToFile(option, target);
                    if (job == ManufacturingJob.Dxf) DxfLineTypes.Normalize(target);
                    return;
                }
                catch (Exception exception) { last = exception; }
            }

            // After all five fail, the last translator exception is rethrown; ExportFlatPattern
            // turns it into a failed result.
            throw last ?? new InvalidOperationException("The flat pattern could not be written.");
        }

        // ------------------------------------------------------------------
        // Survey
        // ------------------------------------------------------------------

        private OperationResult<List<ManufacturingRow>> Survey(Document active)
        {
            // A null document fails before any type lookup.
            if (active == null) return OperationResult<List<ManufacturingRow>>.Fail(UiLanguage.T("No active document."));

            DocumentTypeEnum type;
            try { type = active.DocumentType; }
            catch (Exception exception) { return OperationResult<List<ManufacturingRow>>.FromError(exception); }

            // paths keeps first-seen order, seen removes duplicates case-insensitively, counts
            // holds per-part occurrence totals, and phantoms marks paths first met as phantom.
            var paths = new List<string>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var phantoms = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (type == DocumentTypeEnum.kPartDocumentObject)
            {
                // A part yields a single row and needs a saved file name, because every later step
                // works from the path.
                string own = SafeFullFileName(active);
                if (string.IsNullOrEmpty(own)) return OperationResult<List<ManufacturingRow>>.Fail(UiLanguage.T("Save the part first."));
                paths.Add(own);
                seen.Add(own);
            }
            else if (type == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                var assembly = (AssemblyDocument)active;
                // A saved assembly is a row of its own too.
                string own = SafeFullFileName(active);
                // An unsaved assembly contributes only its components, never a row for itself.
                if (!string.IsNullOrEmpty(own)) { paths.Add(own); seen.Add(own); }

                // Any failure on the top-level occurrences fails the whole survey; failures in
                // nested assemblies are absorbed inside Collect.
                try { Collect(assembly.ComponentDefinition.Occurrences, paths, seen, counts, phantoms); }
                catch (Exception exception) { return OperationResult<List<ManufacturingRow>>.FromError(exception); }
            }
            else
            {
                return OperationResult<List<ManufacturingRow>>.Fail(UiLanguage.T("Open the assembly (or a part) you want the manufacturing files for."));
            }

            // Reached when an unsaved assembly has no usable components, or when filters such as
            // SkipStandard removed them all.
            if (paths.Count == 0) return OperationResult<List<ManufacturingRow>>.Fail(UiLanguage.T("Nothing to export — the assembly has no components that are made."));

            var rows = new List<ManufacturingRow>();
            foreach (string path in paths)
            {
                // Classify opens each path in turn, so a survey opens every model that is not
                // already open.
                ManufacturingRow row = Classify(path);
                row.IsPhantom = phantoms.Contains(path);
                // Paths without a count, such as the assembly itself and sub-assemblies, get
                // quantity 1; a bracket placed twice gets 2.
                row.Quantity = counts.TryGetValue(path, out int n) ? n : 1;
                rows.Add(row);
            }
            return OperationResult<List<ManufacturingRow>>.Success(rows, "");
        }

        /// <summary>
        /// Walks the occurrences, counting parts once per occurrence and descending into nested
        /// assemblies. Suppressed and reference components are skipped, standard and purchased
        /// ones too when <see cref="SkipStandard"/> is set.
        /// </summary>
        private void Collect(IEnumerable occurrences, List<string> paths, HashSet<string> seen, Dictionary<string, int> counts, HashSet<string> phantoms)
        {
            // Items that are not ComponentOccurrence are skipped.
            foreach (object item in occurrences)
            {
                ComponentOccurrence occurrence = item as ComponentOccurrence;
                if (occurrence == null) continue;

                bool isAssembly;
                bool isPhantom;
                string path;
                try
                {
                    // Skipped occurrences are never descended into, so a suppressed or reference
                    // sub-assembly drops all its parts.
                    if (occurrence.Suppressed) continue;
                    // Reference components are not made.
                    if (occurrence.BOMStructure == BOMStructureEnum.kReferenceBOMStructure) continue;
                    if (SkipStandard && IsStandardOrPurchased(occurrence)) continue;
                    isAssembly = occurrence.DefinitionDocumentType == DocumentTypeEnum.kAssemblyDocumentObject;
                    isPhantom = occurrence.BOMStructure == BOMStructureEnum.kPhantomBOMStructure;
                    DocumentDescriptor descriptor = occurrence.ReferencedDocumentDescriptor;
                    path = descriptor == null ? null : descriptor.FullDocumentName;
                }
                catch (Exception)
                {
                    // An occurrence whose properties cannot be read is skipped along with its
                    // children.
                    continue;
                }

                // seen.Add keeps only the first hit, so a path's position and phantom flag come
                // from its first occurrence.
                if (!string.IsNullOrEmpty(path) && seen.Add(path))
                {
                    paths.Add(path);
                    if (isPhantom) phantoms.Add(path);
                }

                // Only parts are counted; an assembly's parts are counted through its sub-occurrences.
                if (!isAssembly && !string.IsNullOrEmpty(path))
                    counts[path] = counts.TryGetValue(path, out int n) ? n + 1 : 1;

                // The recursion runs once per assembly occurrence: a sub-assembly placed three
                // times that holds a part twice gives that part a count of 6.
                if (isAssembly)
                {
                    try { Collect(occurrence.SubOccurrences, paths, seen, counts, phantoms); }
                    catch (Exception) { /* one broken sub-assembly must not sink the survey */ }
                }
            }
        }

        private static bool IsStandardOrPurchased(ComponentOccurrence occurrence)
        {
            // Purchased BOM structure, or a content-center part, counts as standard; this is only
            // checked when SkipStandard is set.
            if (occurrence.BOMStructure == BOMStructureEnum.kPurchasedBOMStructure) return true;
            return (occurrence.Definition as PartComponentDefinition)?.IsContentMember == true;
        }

        private ManufacturingRow Classify(string path)
        {
            // The ".iam" extension alone makes a row an assembly; the drawing is found as a
            // companion file of the model path.
            var row = new ManufacturingRow
            {
                ModelPath = path,
                Name = SafeBareName(path),
                IsAssembly = string.Equals(Path.GetExtension(path), ".iam", StringComparison.OrdinalIgnoreCase),
                DrawingPath = CompanionFileLookup.Find(path, CompanionKind.Drawing, null)
            };

            // Assemblies get their own classification and skip the part checks below.
            if (row.IsAssembly)
            {
                ClassifyAssembly(row);
                return row;
            }

            Document document = null;
            bool weOpenedIt = false;
            try
            {
                Document already = FindOpen(path);
                weOpenedIt = already == null;
                document = already ?? _application.Documents.Open(path, false);

                var part = document as PartDocument;
                // Anything that is not sheet metal, including a document that is not a part,
                // leaves IsSheetMetal false.
                row.IsSheetMetal = part?.ComponentDefinition is SheetMetalComponentDefinition;
                // The drawing is checked for a laser sheet only for non-sheet-metal parts that
                // have a drawing, the one case ExportOne uses it for.
                if (!row.IsSheetMetal && row.DrawingPath != null)
                    row.HasLaserSheet = _export.HasLaserSheet(row.DrawingPath);
            }
            catch (Exception exception)
            {
                // A model that cannot be read still becomes a row, with default flags and a note.
                row.AddNote(UiLanguage.F("could not be read: {0}", exception.Message));
            }
            finally
            {
                if (weOpenedIt && document != null)
                {
                    try { document.Close(true); }
                    catch (Exception) { /* ignore */ }
                }
            }

            return row;
        }

        private void ClassifyAssembly(ManufacturingRow row)
        {
            Document document = null;
            bool weOpenedIt = false;
            try
            {
                Document already = FindOpen(row.ModelPath);
                weOpenedIt = already == null;
                document = already ?? _application.Documents.Open(row.ModelPath, false);

                // The cast throws if the document is not an assembly; the catch below turns that
                // into a note.
                AssemblyComponentDefinition definition = ((AssemblyDocument)document).ComponentDefinition;
                row.IsWeldment = definition is WeldmentComponentDefinition;
                // Any assembly-level feature counts as machining.
                row.HasMachining = definition.Features.Count > 0;
            }
            catch (Exception exception)
            {
                row.AddNote(UiLanguage.F("could not be read: {0}", exception.Message));
            }
            finally
            {
                if (weOpenedIt && document != null)
                {
                    try { document.Close(true); }
                    catch (Exception) { /* ignore */ }
                }
            }
        }

        private Document FindOpen(string path)
        {
            try
            {
                // Matches by full file name, ignoring case; unsaved documents report an empty
                // name, so they never match a real path.
                foreach (Document document in _application.Documents)
                    if (string.Equals(SafeFullFileName(document), path, StringComparison.OrdinalIgnoreCase))
                        return document;
            }
            catch (Exception)
            {
                // Enumeration failing just means we open our own copy.
            }

            return null;
        }

        private static string SafeFullFileName(Document document)
        {
            // An empty string stands in for a name that cannot be read, so callers compare and
            // test it without a try.
            try { return document.FullFileName; }
            catch (Exception) { return string.Empty; }
        }

        private static string SafeBareName(string path)
        {
            // Falls back to the whole path if it cannot be parsed, so a row always has a name.
            try { return Path.GetFileNameWithoutExtension(path); }
            catch (Exception) { return path; }
        }

        public static string ExtensionFor(ManufacturingJob job)
        {
            switch (job)
            {
                case ManufacturingJob.Step: return ".stp";
                case ManufacturingJob.Pdf: return ".pdf";
                case ManufacturingJob.Dxf: return ".dxf";
                case ManufacturingJob.Dwg: return ".dwg";
                // Any other job value gets ".out", so file names are still built instead of
                // throwing.
                default: return ".out";
            }
        }
    }
}
