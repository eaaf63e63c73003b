using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Inventor;
using BrareTro.Ui;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// The drawing workbench's Inventor-touching surface: everything that only
    /// ever runs inside Inventor.
    /// </summary>
    public sealed class AutoDrawingOperations
    {
        /// <summary>
        /// Set once per Create call, before the first draw, and read by DiscardAttempt to decide
        /// whether the laser sheet goes along with the drawing.
        /// </summary>
        private readonly Application _application;
        private bool _laserIsOurs;    // a laser sheet this attempt made, to take back

        /// <summary>
        /// Rungs tried after the first draw. Attempts run from 0 to 2, so at most three draws, plus
        /// one paper step-up over the whole run and a final redraw at the best cap.
        /// </summary>
        private const int ClearanceRetries = 2;
        // No further rung is tried once the attempt has run this long.
        private const double MostRedrawSeconds = 45;
        // What each rung stepped down counts against an attempt.
        private const int ConflictsPerRung = 3;

        public AutoDrawingOperations(Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
        }

        /// <summary>
        /// The folder Inventor offers drawing templates from: the active
        /// project's Templates folder, else the global one.
        /// </summary>
        public string TemplatesFolder()
        {
            // The project's folder wins. Any error reading it falls through to the global setting
            // rather than ending the lookup.
            try
            {
                DesignProject project = _application.DesignProjectManager.ActiveDesignProject;
                if (project != null)
                {
                    string folder = project.TemplatesPath;
                    if (!string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder))
                    {
                        return folder;
                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                string folder = _application.FileOptions.TemplatesPath;
                if (!string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder))
                {
                    return folder;
                }
            }
            catch (Exception)
            {
            }
            // Empty, not null, when neither folder exists.
            return string.Empty;
        }

        /// <summary>The model the user meant: the active part or drawing, or what the Inventor selection holds.</summary>
        public OperationResult<Document> SelectedModel()
        {
            try
            {
                // The application is handed over before the service resolves the selection, as
                // CreateCore does before it builds.
                DrawingApp.Install(_application);
                Document model = AutoDrawingService.ResolveSelectedDocument(null);
                if (model == null)
                {
                    return OperationResult<Document>.Fail(UiLanguage.T("No document to draw."));
                }
                return OperationResult<Document>.Success(model, "");
            }
            catch (Exception ex)
            {
                return OperationResult<Document>.FromError(ex);
            }
        }

        /// <summary>The drawing already filed for a model — __NAME__.ipt's __NAME__.idw — or null.</summary>
        public static string ExistingDrawingPath(Document model)
        {
            string path;
            try
            {
                // A FullFileName read that throws counts as no drawing.
                path = model == null ? null : model.FullFileName;
            }
            catch (Exception)
            {
                return null;
            }
            // An unsaved model has no path, so there can be no drawing beside it.
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            // Same folder and name with a new extension: bracket.ipt gives bracket.idw.
            string drawing = Path.ChangeExtension(path, "idw");
            if (!File.Exists(drawing))
            {
                return null;
            }
            return drawing;
        }

        /// <summary>Closes and sends to the bin the drawing that is there, if any — a re-draw's old sheet.</summary>
        private OperationResult RemoveExisting(string path)
        {
            // Nothing there counts as removed, so a first draw with Overwrite set goes ahead.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return OperationResult.Success("");
            }
            try
            {
                // An open copy is closed without saving first, so Inventor holds no version of a
                // file about to go. Only the first match is closed.
                foreach (Document document in _application.Documents)
                {
                    string open;
                    try { open = document.FullFileName; } catch (Exception) { continue; }
                    if (string.Equals(open, path, StringComparison.OrdinalIgnoreCase))
                    {
                        document.Close(true); // nothing in it is worth keeping
                        break;
                    }
                }
                // Sent to the recycle bin rather than deleted, so the user can still get the old
                // drawing back. Only error dialogs are shown.
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                                      Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                // Checked on disk rather than trusting the call: a file still there is a failure.
                return File.Exists(path)
                    ? OperationResult.Fail(UiLanguage.F("{0} could not be replaced.", Path.GetFileName(path)))
                    : OperationResult.Success("");
            }
            catch (Exception ex)
            {
                return OperationResult.Fail(UiLanguage.F("{0} could not be replaced: {1}", Path.GetFileName(path), ex.Message));
            }
        }

        /// <summary>
        /// One workbench: the wizard, the ribbon and the selection menu all
        /// come through here.
        /// </summary>
        public OperationResult<AutoDrawingReport> Create(Document model, AutoDrawingOptions options)
        {
            // The session is disposed whether CreateCore returns or throws.
            using (SilentSession.For(_application))
            {
                return CreateCore(model, options);
            }
        }

        private OperationResult<AutoDrawingReport> CreateCore(Document model, AutoDrawingOptions options)
        {
            if (model == null) return OperationResult<AutoDrawingReport>.Fail(UiLanguage.T("No model document."));
            if (options == null) return OperationResult<AutoDrawingReport>.Fail(UiLanguage.T("No drawing options."));

            string template = options.TemplateFor(model);
            // Only an existing .idw template is accepted. Anything else stops here before any file
            // is touched.
            if (string.IsNullOrWhiteSpace(template) || !File.Exists(template)
                || !string.Equals(Path.GetExtension(template), ".idw", StringComparison.OrdinalIgnoreCase))
            {
                return OperationResult<AutoDrawingReport>.Fail(
                    UiLanguage.T("The drawing template is missing — choose one first."));
            }

            string modelPath;
            try { modelPath = model.FullFileName; }
            catch (Exception ex) { return OperationResult<AutoDrawingReport>.FromError(ex); }
            // The drawing's path is derived from the model's, so an unsaved model has nowhere to
            // file one.
            if (string.IsNullOrWhiteSpace(modelPath))
            {
                return OperationResult<AutoDrawingReport>.Fail(UiLanguage.T("Save the model first — a drawing is filed next to it."));
            }

            // Parts that are not to be drawn are turned away unless asked for.
            if (!options.DrawBoughtInParts)
            {
                MirroredParts.Suffix = options.MirrorSuffix;
                string purchased = DrawingEligibility.WhyNotDrawn(model);
                if (purchased != null)
                {
                    return OperationResult<AutoDrawingReport>.Fail(purchased);
                }
            }

            string target = Path.ChangeExtension(modelPath, "idw");
            // Refused before any state is installed or any file removed.
            if (File.Exists(target) && !options.Overwrite)
            {
                return OperationResult<AutoDrawingReport>.Fail(
                    UiLanguage.F("A drawing already exists: {0}. Delete or rename it to draw this part again.", Path.GetFileName(target)));
            }

            var report = new AutoDrawingReport { DrawingPath = target };
            string kept = null;
            bool succeeded = false;
            try
            {
                // A limit of zero or less means no deadline. With 30 seconds, GiveUpAt is now plus
                // 30 s, and the finally block clears it again.
                AutoDrawingService.GiveUpAt = options.TimeLimitSeconds > 0.0
                    ? (DateTime?)DateTime.Now.AddSeconds(options.TimeLimitSeconds)
                    : (DateTime?)null;
                DrawingApp.Install(_application);
                DrawingStock.Install(options.StockWidthMm, options.StockHeightMm);
                DrawingPreferences.Install(options);
                MirroredParts.Suffix = options.MirrorSuffix;
                MirroredParts.Current = MirroredParts.MirrorsOf(_application, model);

                if (options.Overwrite)
                {
                    // The old page is kept until the new one is done — a build that
                    // fails part-way must not leave the user with nothing at all.
                    kept = KeepCopy(target);
                    // A failure here returns at once. The finally block then copies the kept
                    // drawing back if the original is gone.
                    OperationResult removed = RemoveExisting(target);
                    // Its laser sheet, too.
                    if (removed.Ok && options.LaserSheet == LaserSheetPlacement.SeparateIdw)
                    {
                        removed = RemoveExisting(SheetMetalDrawingBuilder.LaserDrawingPath(modelPath));
                    }
                    if (removed.Failed)
                    {
                        return OperationResult<AutoDrawingReport>.Fail(removed.Message);
                    }
                }

                // Only a laser sheet this attempt makes is ours to take back.
                _laserIsOurs = options.LaserSheet == LaserSheetPlacement.SeparateIdw
                               && !File.Exists(SheetMetalDrawingBuilder.LaserDrawingPath(modelPath));

                // _laserIsOurs is decided after the old laser sheet was removed. On a re-draw the
                // new one therefore counts as this attempt's and goes if the attempt fails.
                bool generated = DrawUntilClear(model, template, modelPath, target, options, report);
                if (generated)
                {
                    CheckRules(report);
                }

                if (!generated)
                {
                    // The notes hold only the last full draw, since each draw clears them first.
                    string why = report.Notes.Count > 0 ? string.Join(" | ", report.Notes) : "The drawing could not be built.";
                    string broken = MissingReference(model);
                    if (broken != null)
                    {
                        why = UiLanguage.F("{0} links to a file that is not there: {1}. Inventor draws no view of it until the file is found or the link is broken (Utilities > Delete linked parameters).",
                                           Path.GetFileName(modelPath), broken) + " | " + why;
                    }
                    return OperationResult<AutoDrawingReport>.Fail(why);
                }

                // Set only on this path. Every early return and every exception leaves it false,
                // so the finally block cleans up.
                succeeded = true;
                return OperationResult<AutoDrawingReport>.Success(report, report.Summarize());
            }
            catch (Exception ex)
            {
                return OperationResult<AutoDrawingReport>.FromError(ex);
            }
            finally
            {
                // Static state is cleared so the next part's drawing does not inherit this one's
                // mirrors or deadline.
                MirroredParts.Current = new List<string>();
                AutoDrawingService.GiveUpAt = null;

                // However it ended, every sheet a failed attempt wrote goes; a
                // re-draw restores the page it replaced.
                if (!succeeded)
                {
                    CleanUpFailure(modelPath, target, options, kept);
                }
                // The kept copy is deleted in every case, after CleanUpFailure has had its chance
                // to copy it back.
                DeleteQuietly(kept);
            }
        }

        /// <summary>The first linked file that cannot be found, if any.</summary>
        private static string MissingReference(Document model)
        {
            try
            {
                // A descriptor that throws is skipped. Only the first missing file is reported.
                foreach (FileDescriptor file in model.File.ReferencedFileDescriptors)
                {
                    try
                    {
                        if (file.ReferenceMissing) return file.FullFileName;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>Opens a filed drawing and puts it on the screen.</summary>
        public OperationResult ShowDrawing(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return OperationResult.Fail(UiLanguage.T("The drawing file is not there."));
            }
            try
            {
                DrawingDocument open = OpenDrawing(path);
                if (open != null)
                {
                    // A drawing with no view is open but has no window to activate.
                    if (open.Views.Count > 0)
                    {
                        open.Activate();
                        return OperationResult.Success("");
                    }
                    // Open but without a window: save it, close it and open it again visibly.
                    if (open.Dirty)
                    {
                        // Saved first, so closing with SkipSave set loses nothing.
                        open.Save2(false, Type.Missing);
                    }
                    open.Close(true);
                }

                ((Document)_application.Documents.Open(path, true)).Activate();
                return OperationResult.Success("");
            }
            catch (Exception ex)
            {
                return OperationResult.Fail(UiLanguage.F("{0} could not be opened: {1}", Path.GetFileName(path), ex.Message));
            }
        }

        /// <summary>
        /// Deletes every dimension on the drawing's sheets, in one undo step.
        /// </summary>
        public OperationResult<int> ClearDimensions(Document document)
        {
            var drawing = document as DrawingDocument;
            if (drawing == null)
            {
                return OperationResult<int>.Fail(UiLanguage.T("Open a drawing first."));
            }

            Transaction transaction = null;
            try
            {
                // One transaction, so the whole clearing undoes in one step.
                transaction = _application.TransactionManager.StartTransaction((_Document)drawing, UiLanguage.T("Clear dimensions"));
                int dimensions = 0;
                int stuck = 0;
                foreach (Sheet sheet in drawing.Sheets)
                {
                    dimensions += sheet.DrawingDimensions.Count;
                    AutoDrawingService.DeleteAllDimensions(sheet);
                    // Counted before and after each sheet. With 12 found and 2 left, 10 is
                    // returned with a note about the 2.
                    stuck += sheet.DrawingDimensions.Count;
                }
                transaction.End();
                // Cleared once ended, so the catch never aborts a finished transaction.
                transaction = null;
                return stuck == 0
                    ? OperationResult<int>.Success(dimensions, "")
                    : OperationResult<int>.Success(dimensions - stuck,
                        UiLanguage.F("{0} dimension(s) could not be deleted.", stuck));
            }
            catch (Exception ex)
            {
                // An abort that fails is ignored; the original error is what gets reported.
                try { if (transaction != null) transaction.Abort(); } catch (Exception) { }
                return OperationResult<int>.FromError(ex);
            }
        }

        /// <summary>Puts a copy of a filed drawing aside, so a re-draw that fails can get it back.</summary>
        private static string KeepCopy(string path)
        {
            try
            {
                if (!File.Exists(path)) return null;
                // A fresh GUID name means no earlier copy is ever overwritten, and Copy would
                // refuse to if one were.
                string copy = Path.Combine(Path.GetTempPath(),
                                           "BrareTro_" + Guid.NewGuid().ToString("N") + ".idw");
                File.Copy(path, copy, false);
                return copy;
            }
            catch (Exception)
            {
                // No copy means the re-draw goes ahead with nothing to fall back on.
                return null;
            }
        }

        /// <summary>
        /// Takes back whatever a failed attempt left of the drawing and, with
        /// the old page kept, puts the original drawing back.
        /// </summary>
        private void CleanUpFailure(string modelPath, string drawingPath, AutoDrawingOptions options, string kept)
        {
            try
            {
                DiscardAttempt(modelPath, drawingPath, options);

                // The kept copy goes back where the drawing was.
                if (kept != null && File.Exists(kept) && !File.Exists(drawingPath))
                {
                    File.Copy(kept, drawingPath, false);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void DeleteQuietly(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path)) File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Draws the page and, while serious conflicts that larger paper would
        /// cure are left, draws it again one preferred scale lower
        /// (SheetFit.MaxScale); the best pass is kept.
        /// </summary>
        private bool DrawUntilClear(Document model, string template, string modelPath,
                                    string drawingPath, AutoDrawingOptions options, AutoDrawingReport report)
        {
            Func<bool> generate = delegate
            {
                report.Notes.Clear(); // a full draw is about this attempt only
                DrawingPreferences.WantsLargerPaper = false;
                return AutoDrawingService.GenerateDrawing(model, template,
                    delegate (string line) { Note(report, line); },
                    delegate (DrawingKind k, string reason)
                    {
                        report.Kind = k;
                        report.KindReason = reason;
                    });
            };

            // A pass that wanted larger paper is drawn once more on the next size up.
            bool steppedUp = false;
            Func<bool> draw = delegate
            {
                bool ok = generate();
                // Steps up at most once per DrawUntilClear, since steppedUp is never reset, and
                // only after a pass that succeeded and that StepUpPaper accepted.
                if (ok && !steppedUp && DrawingPreferences.WantsLargerPaper
                    && DrawingPreferences.StepUpPaper())
                {
                    steppedUp = true;
                    // The smaller-paper pass is thrown away before the second one is written to
                    // the same path.
                    DiscardAttempt(modelPath, drawingPath, options);
                    ok = generate();
                }
                return ok;
            };

            int bestCount = int.MaxValue;      // best score so far
            int previous = int.MaxValue;       // serious conflicts of the attempt before
            double bestCap = 0.0;              // the cap that produced it
            double cap = 0.0;                  // cap of the next attempt
            double keptCap = 0.0;              // cap the page on disk was drawn at
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                for (int attempt = 0; attempt <= ClearanceRetries; attempt++)
                {
                    SheetFit.MaxScale = cap;
                    keptCap = cap;
                    if (!draw())
                    {
                        // After a failed retry the best earlier cap is drawn again.
                        return attempt > 0 && RedrawAt(bestCap, draw, modelPath, drawingPath, options);
                    }

                    DrawingDocument written = OpenDrawing(drawingPath);
                    // A page not found among the open documents is not measured and is taken as it
                    // is.
                    if (written == null) return true;
                    // Only the first sheet is measured; Inventor's collections start at 1.
                    Sheet sheet = written.Sheets[1];
                    // Serious conflicts left, plus a charge per rung stepped down.
                    int remaining = DrawingClearance.Measure(sheet)
                        .Where(CuredByPaper).Count();
                    // Each rung costs three. A first pass leaving 4 scores 4, and a second leaving
                    // 2 scores 2 + 3 = 5, so the first stays best. A third leaving 0 scores 6, so
                    // the loop ends and the first cap is redrawn.
                    int attempts = remaining + attempt * ConflictsPerRung;

                    if (attempts < bestCount)
                    {
                        bestCount = attempts;
                        bestCap = cap;
                    }
                    // A clean page ends the loop only when it is also the best score. A clean page
                    // drawn lower can still lose to an earlier one.
                    if (remaining == 0 && attempts == bestCount)
                    {
                        return true;
                    }

                    // Stop when the last rung did not help, there is no lower
                    // rung, or the retries are used up.
                    double lower = NextRungDown(sheet);
                    // remaining >= previous means the last step down removed nothing.
                    if (remaining >= previous || lower <= 0.0 || attempt == ClearanceRetries)
                    {
                        break;
                    }

                    // Or when the attempt has already taken too long.
                    if (clock.Elapsed.TotalSeconds > MostRedrawSeconds)
                    {
                        break;
                    }
                    previous = remaining;
                    DiscardAttempt(modelPath, drawingPath, options);
                    cap = lower;
                }

                // The page on disk is already the best one.
                if (Math.Abs(keptCap - bestCap) < 1e-9)
                {
                    return true;
                }

                // Otherwise the best cap is drawn again.
                return RedrawAt(bestCap, draw, modelPath, drawingPath, options);
            }
            finally
            {
                // Never past this attempt: the next is a new drawing of another part.
                SheetFit.MaxScale = 0.0;
            }
        }

        /// <summary>The serious conflicts of rule CLR-04, the ones a lower scale is tried for.</summary>
        private static bool CuredByPaper(ClearanceConflict conflict)
        {
            // Matched by rule id. Only serious CLR-04 conflicts count toward the score.
            return conflict.Serious && conflict.Rule == "CLR-04";
        }

        /// <summary>Takes the sheets off and draws the whole page again at a cap.</summary>
        private bool RedrawAt(double cap, Func<bool> draw, string modelPath,
                              string drawingPath, AutoDrawingOptions options)
        {
            // The last page is thrown away first, so the redraw writes to an empty place.
            DiscardAttempt(modelPath, drawingPath, options);
            SheetFit.MaxScale = cap;
            return draw();
        }

        /// <summary>The largest non-isometric view's scale on the preferred ladder, one rung lower.</summary>
        private static double NextRungDown(Sheet sheet)
        {
            double current = 0.0;
            foreach (DrawingView view in sheet.DrawingViews)
            {
                // Isometric views do not set the current scale.
                if (!AutoDrawingService.IsIsometric(view) && view.Scale > current)
                {
                    current = view.Scale;
                }
            }
            // A result of 0.0 means there is no lower rung. On a ladder of 1, 0.5 and 0.2, a
            // largest view at 0.5 gives 0.2, while one at 0.2, or a sheet with only isometric
            // views, gives 0.0 and stops the loop.
            double lower = 0.0;
            foreach (double scale in DrawingRules.PreferredScales)
            {
                // The 1e-9 keeps a scale equal to the current one, up to rounding, from counting
                // as lower.
                if (scale < current - 1e-9 && scale > lower) lower = scale;
            }
            return lower;
        }

        /// <summary>
        /// Closes the sheets this attempt wrote without saving and deletes them.
        /// </summary>
        private void DiscardAttempt(string modelPath, string drawingPath, AutoDrawingOptions options)
        {
            var files = new List<string> { drawingPath };
            // A laser sheet that existed before this attempt is never deleted here.
            if (_laserIsOurs)
            {
                files.Add(SheetMetalDrawingBuilder.LaserDrawingPath(modelPath));
            }
            foreach (string file in files)
            {
                foreach (Document document in _application.Documents)
                {
                    string open;
                    try { open = document.FullFileName; } catch (Exception) { continue; }
                    if (string.Equals(open, file, StringComparison.OrdinalIgnoreCase))
                    {
                        document.Close(true); // saving is exactly what is being undone
                        break;
                    }
                }
                try
                {
                    // A failed delete is ignored. For the drawing, CleanUpFailure then leaves that
                    // file in place rather than copying over it.
                    if (File.Exists(file)) File.Delete(file);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Grades the drawing just written against the drawing rules and adds
        /// the findings to the report.
        /// </summary>
        private void CheckRules(AutoDrawingReport report)
        {
            try
            {
                DrawingDocument drawing = OpenDrawing(report.DrawingPath);
                if (drawing == null) return;

                report.Findings.AddRange(DrawingRuleCheck.Run(drawing, report.Kind));
                try
                {
                    // The check may have changed the drawing.
                    if (drawing.Dirty) drawing.Save2(false, Type.Missing);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                // A check that throws becomes an advice finding; the drawing still counts as
                // built.
                report.Findings.Add(new RuleFinding("CHECK", RuleLevel.Advice,
                    "The rule check did not run: " + ex.Message));
            }
        }

        private DrawingDocument OpenDrawing(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            foreach (Document document in _application.Documents)
            {
                // Only drawing documents are considered, so the cast below cannot fail.
                if (document.DocumentType != DocumentTypeEnum.kDrawingDocumentObject) continue;
                string open;
                try { open = document.FullFileName; } catch (Exception) { continue; }
                // Paths are compared without regard to case, as Windows treats them.
                if (string.Equals(open, path, StringComparison.OrdinalIgnoreCase))
                {
                    return (DrawingDocument)document;
                }
            }
            return null;
        }

        // ------------------------------------------------------------------
        // Log / report
        // ------------------------------------------------------------------

        private static void Note(AutoDrawingReport report, string line)
        {
            // Blank lines are dropped and the rest trimmed, so the joined failure message holds no
            // empty entries.
            if (string.IsNullOrWhiteSpace(line)) return;
            report.Notes.Add(line.Trim());
        }
    }

    public class DrawingContext
    {
        public Application App { get; set; }
        public Document Model { get; set; }
        public DrawingDocument Doc { get; set; }
        public Sheet Sheet { get; set; }
        public Action<string> Log { get; set; }    // one progress line at a time
        public string TemplatePath { get; set; }
        public bool ViewsOnly { get; set; }

        /// <summary>The name the report quotes back at the user.</summary>
        public string Name { get { return Model?.DisplayName ?? ""; } }

        /// <summary>One optional step of the build: one that fails is logged and the sheet goes on without it.</summary>
        public void Step(Action action)
        {
            AutoDrawingService.RunStep(this, UiLanguage.T("A step of the drawing failed"), action);
        }
    }
}
