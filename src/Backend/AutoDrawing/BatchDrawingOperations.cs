/*
 * Builds a list of drawable components from an open part or assembly, then draws, measures and
 * scores each chosen one. Survey walks the occurrence tree into one candidate per distinct model
 * file, with a quantity and a settled BOM structure. Run hands each candidate in turn to DrawOne,
 * which opens the model if needed, screens it, calls the single-drawing generator, then counts
 * sheets, views, dimensions and hole-table rows in the result. Assess turns those counts and notes
 * into a review score. The open-document list of the Inventor application is shared state: models
 * and drawings are found there by path before anything is opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Inventor;
using BrareTro.Ui;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrareTro.Backend.AutoDrawing
{
    // Draws one-piece drawings for every component under an assembly in a single run.
    //
    // Survey lists the components a run could draw. Run leaves existing drawings alone unless
    // asked to replace them, closes only the models it opened itself, saves only the drawings
    // it creates, and reports every component it could not draw with the reason.
    //
    // The run can be cancelled between components.
    public sealed class BatchDrawingOperations
    {
        // Thresholds above which a drawing is flagged for a look.
        public const int ManyFeatures = 25;
        public const int ManyDimensions = 35;
        public const int LongHoleTable = 20;
        public const int HighQuantity = 10;
        /// <summary>
        /// Warnings add a flat half point each once this is reached, while the feature, dimension
        /// and hole-table checks add a ratio to their own threshold.
        /// </summary>
        public const int ManyWarnings = 3;

        private readonly Inventor.Application _application;
        /// <summary>
        /// One generator, built on the same application, is reused for every candidate in a run.
        /// </summary>
        private readonly AutoDrawingOperations _drawings;

        public BatchDrawingOperations(Inventor.Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
            _drawings = new AutoDrawingOperations(application);
        }

        #region Survey

        /// <summary>
        /// Returns the top document first, followed by one candidate per distinct model file found
        /// under it, in the order each file is first met.
        /// </summary>
        public OperationResult<List<BatchDrawingCandidate>> Survey(Document active)
        {
            if (active == null) return OperationResult<List<BatchDrawingCandidate>>.Fail(UiLanguage.T("No active document."));
            try
            {
                var list = new List<BatchDrawingCandidate>();
                // Keyed case-insensitively, so the same file reached through differently cased
                // paths counts as one candidate.
                var byPath = new Dictionary<string, BatchDrawingCandidate>(StringComparer.OrdinalIgnoreCase);
                // Paths seen at least once with a BOM structure other than reference.
                var nonReference = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                string root = SafeFullFileName(active);
                // An unsaved document has no folder to file drawings next to, so the survey stops
                // here.
                if (string.IsNullOrEmpty(root))
                {
                    return OperationResult<List<BatchDrawingCandidate>>.Fail(
                        UiLanguage.T("Save the assembly first — drawings are filed next to their models."));
                }

                // A part has no occurrences to walk, so the list is just the part itself.
                if (active.DocumentType == DocumentTypeEnum.kPartDocumentObject)
                {
                    var part = (PartDocument)active;
                    var me = Describe(root, part.ComponentDefinition, false);
                    list.Add(me);
                    return OperationResult<List<BatchDrawingCandidate>>.Success(list, "");
                }

                if (active.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
                {
                    return OperationResult<List<BatchDrawingCandidate>>.Fail(
                        UiLanguage.T("Open the assembly (or a part) you want drawings for."));
                }

                var assembly = (AssemblyDocument)active;
                var top = Describe(root, assembly.ComponentDefinition, true);
                top.IsTopAssembly = true;
                list.Add(top);
                // Registered so the walk below treats the top file as already known.
                byPath[root] = top;

                // A component can appear many times; each appearance adds to its quantity.
                Collect(assembly.ComponentDefinition.Occurrences, list, byPath, nonReference);

                // A component used as reference in one place but not in another is not reference.
                foreach (BatchDrawingCandidate c in list)
                {
                    // Collect only blocks the reference flag after a non-reference use has been
                    // seen, so earlier reference uses are corrected here.
                    if (c.BomStructure == BOMStructureEnum.kReferenceBOMStructure
                        && nonReference.Contains(c.ModelPath))
                    {
                        c.BomStructure = BOMStructureEnum.kNormalBOMStructure;
                    }
                }
                return OperationResult<List<BatchDrawingCandidate>>.Success(list, "");
            }
            catch (Exception ex)
            {
                return OperationResult<List<BatchDrawingCandidate>>.FromError(ex);
            }
        }

        private void Collect(IEnumerable occurrences, List<BatchDrawingCandidate> list,
            Dictionary<string, BatchDrawingCandidate> byPath, HashSet<string> nonReference)
        {
            // Walks occurrences depth-first, adding one to a candidate's quantity for each
            // unsuppressed appearance.
            foreach (ComponentOccurrence occurrence in occurrences)
            {
                string path;
                bool isAssembly;
                BOMStructureEnum bom;
                try
                {
                    // A suppressed occurrence, or one whose properties throw, is skipped without
                    // counting.
                    if (occurrence.Suppressed) continue;
                    var doc = occurrence.ReferencedDocumentDescriptor;
                    path = doc == null ? null : doc.FullDocumentName;
                    isAssembly = occurrence.DefinitionDocumentType == DocumentTypeEnum.kAssemblyDocumentObject;
                    bom = occurrence.BOMStructure;
                }
                catch (Exception) { continue; }

                if (string.IsNullOrEmpty(path)) continue;   // virtual components have no file

                BatchDrawingCandidate candidate;
                // The first appearance of a file creates its candidate; later appearances reuse
                // it.
                if (!byPath.TryGetValue(path, out candidate))
                {
                    object definition = null;
                    try { definition = occurrence.Definition; } catch (Exception) { }
                    candidate = Describe(path, definition, isAssembly);
                    // Starts at zero so that the increment below gives exactly one per appearance.
                    candidate.Quantity = 0;
                    list.Add(candidate);
                    byPath[path] = candidate;
                }
                candidate.Quantity++;

                // A reference appearance marks the candidate reference only until some other
                // appearance of the same path has been seen.
                if (bom == BOMStructureEnum.kReferenceBOMStructure)
                {
                    if (!nonReference.Contains(path)) candidate.BomStructure = BOMStructureEnum.kReferenceBOMStructure;
                }
                else nonReference.Add(path);

                // Sub-assemblies are entered on every appearance, so children multiply: a
                // sub-assembly used twice with three bolts each gives the bolt a quantity of six.
                // Purchased assemblies are not entered, so their insides are never listed.
                if (isAssembly && bom != BOMStructureEnum.kPurchasedBOMStructure)
                {
                    try { Collect(occurrence.SubOccurrences, list, byPath, nonReference); }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Each property is read in its own try, so one that throws leaves its default and the rest
        /// are still filled in.
        /// </summary>
        private static BatchDrawingCandidate Describe(string path, object definition, bool isAssembly)
        {
            var c = new BatchDrawingCandidate
            {
                Name = Path.GetFileName(path),
                ModelPath = path,
                IsAssembly = isAssembly,
                ExistingDrawing = ExistingDrawing(path)
            };
            try
            {
                var part = definition as PartComponentDefinition;
                if (part != null)
                {
                    // A sheet-metal definition is also a part definition, so it passes the check
                    // above.
                    c.IsSheetMetal = part is SheetMetalComponentDefinition;
                    try { c.IsStandard = part.IsContentMember; } catch (Exception) { }
                    try { c.BomStructure = part.BOMStructure; } catch (Exception) { }
                    try { c.FeatureCount = part.Features.Count; } catch (Exception) { }
                }
                var asm = definition as AssemblyComponentDefinition;
                if (asm != null)
                {
                    try { c.BomStructure = asm.BOMStructure; } catch (Exception) { }
                    // For an assembly the feature count holds its top-level occurrence count;
                    // Assess skips the feature check for assemblies.
                    try { c.FeatureCount = asm.Occurrences.Count; } catch (Exception) { }
                }
            }
            catch (Exception) { }

            // A default BOM structure is treated as normal.
            if (c.BomStructure == BOMStructureEnum.kDefaultBOMStructure)
                c.BomStructure = BOMStructureEnum.kNormalBOMStructure;
            return c;
        }

        private static string ExistingDrawing(string modelPath)
        {
            try
            {
                // The drawing is looked for in the model's folder with the same base name, so
                // bracket.ipt is matched by bracket.idw.
                string idw = Path.ChangeExtension(modelPath, "idw");
                return File.Exists(idw) ? idw : null;
            }
            catch (Exception) { return null; }
        }

        #endregion

        #region Running

        /// <summary>
        /// The report holds one result per chosen candidate, in the chosen order.
        /// </summary>
        public OperationResult<BatchDrawingReport> Run(Document active, IList<BatchDrawingCandidate> chosen,
            AutoDrawingOptions options, bool overwrite, IProgressSink progress)
        {
            // Nobody gets asked a question in the middle of an unattended run.
            using (SilentSession.For(_application))
            {
                return RunCore(active, chosen, options, overwrite, progress);
            }
        }

        private OperationResult<BatchDrawingReport> RunCore(Document active,
            IList<BatchDrawingCandidate> chosen, AutoDrawingOptions options, bool overwrite,
            IProgressSink progress)
        {
            // Empty input and missing options fail before any document is touched.
            if (chosen == null || chosen.Count == 0) return OperationResult<BatchDrawingReport>.Fail(UiLanguage.T("Nothing chosen to draw."));
            if (options == null) return OperationResult<BatchDrawingReport>.Fail(UiLanguage.T("No drawing options."));
            // A null sink becomes a no-op one, so the loop can report and poll without null
            // checks.
            progress = progress ?? NoProgress.Instance;

            var report = new BatchDrawingReport
            {
                AssemblyPath = SafeFullFileName(active),
                Overwrite = overwrite
            };
            // With no active path the assembly name is left empty rather than null.
            report.AssemblyName = string.IsNullOrEmpty(report.AssemblyPath)
                ? "" : Path.GetFileName(report.AssemblyPath);
            using (SilentSession.For(_application))
            {
                RunAll(report, chosen, options, overwrite, progress);
            }

            // Sent even after a cancel, so a progress display always ends at full.
            progress.Report(chosen.Count, chosen.Count, UiLanguage.T("Done"));
            return OperationResult<BatchDrawingReport>.Success(report, report.Summarize());
        }

        private void RunAll(BatchDrawingReport report, IList<BatchDrawingCandidate> chosen,
            AutoDrawingOptions options, bool overwrite, IProgressSink progress)
        {
            for (int i = 0; i < chosen.Count; i++)
            {
                var candidate = chosen[i];
                // The result is added before any check, so results stay aligned index by index
                // with the chosen list.
                var result = new BatchDrawingResult { Candidate = candidate };
                report.Results.Add(result);

                // The loop keeps going after a cancel, marking each remaining candidate NotRun so
                // it still appears in the report.
                if (progress.Cancelled) { report.Cancelled = true; result.Status = BatchDrawingStatus.NotRun; continue; }

                progress.Report(i, chosen.Count, candidate.Name);

                // Checked afresh rather than taken from the survey, since drawings may have been
                // made or removed since then.
                string existing = ExistingDrawing(candidate.ModelPath);
                if (existing != null && !overwrite)
                {
                    result.Status = BatchDrawingStatus.Kept;
                    result.DrawingPath = existing;
                    result.Message = UiLanguage.T("A drawing exists and was left untouched.");
                    continue;
                }

                // Kept results are never assessed and keep the default score; Skipped ones are
                // assessed but get no score or reasons.
                DrawOne(candidate, options, overwrite, result);
                Assess(result);
            }
        }

        private void DrawOne(BatchDrawingCandidate candidate, AutoDrawingOptions options,
            bool overwrite, BatchDrawingResult result)
        {
            // A model that is already open is used as is and left open afterwards.
            Document model = FindOpen(candidate.ModelPath);
            bool closeAfter = false;
            try
            {
                if (model == null)
                {
                    // A missing file fails here, before Inventor is asked to open it.
                    if (!File.Exists(candidate.ModelPath))
                    {
                        result.Status = BatchDrawingStatus.Failed;
                        result.Message = UiLanguage.F("File not found: {0}", candidate.ModelPath);
                        return;
                    }
                    // Opened invisibly.
                    model = _application.Documents.Open(candidate.ModelPath, false);
                    // Only models opened by this method are closed in the finally block.
                    closeAfter = true;
                }

                // Components are screened out only when bought-in parts are not to be drawn.
                if (!options.DrawBoughtInParts)
                {
                    // MirroredParts.Suffix is static state shared across the program, set from the
                    // options just before screening.
                    MirroredParts.Suffix = options.MirrorSuffix;
                    string why = DrawingEligibility.WhyNotDrawn(model);
                    if (why != null) { result.Status = BatchDrawingStatus.Skipped; result.Message = why; return; }
                }

                // Each candidate gets its own copy, so setting Overwrite here never alters the
                // caller's options.
                var opts = Copy(options);
                opts.Overwrite = overwrite;
                // A failed creation ends this candidate with the generator's message; nothing is
                // measured.
                OperationResult<AutoDrawingReport> r = _drawings.Create(model, opts);
                if (r.Failed)
                {
                    result.Status = BatchDrawingStatus.Failed;
                    result.Message = r.Message;
                    return;
                }

                AutoDrawingReport report = r.Value;
                // Model notes are optional extras; if the check throws, the drawing still counts
                // as created.
                try { result.ModelNotes.AddRange(ModelChecks.NotesFor(model, options.StockWidthMm, options.StockHeightMm)); }
                catch (Exception) { }
                result.Status = BatchDrawingStatus.Created;
                result.DrawingPath = report.DrawingPath;
                result.Kind = report.Kind;
                result.RuleErrors = report.Findings.Count(f => f.Level == RuleLevel.Error);
                result.RuleWarnings = report.Findings.Count(f => f.Level == RuleLevel.Warning);
                result.GeneratorNotes = report.Notes.Count;
                // Generator notes are joined with " | " into one message; none gives an empty
                // message.
                result.Message = report.Notes.Count > 0
                    ? string.Join(" | ", report.Notes)
                    : string.Empty;

                // Measuring reads the drawing left open by the generator, which is closed there.
                MeasureAndClose(report.DrawingPath, result);
            }
            catch (Exception ex)
            {
                result.Status = BatchDrawingStatus.Failed;
                result.Message = ex.Message;
            }
            finally
            {
                if (closeAfter && model != null)
                {
                    // Close(true) skips saving, so a model opened only for this run is closed
                    // without being saved.
                    try { model.Close(true); } catch (Exception) { }
                }
            }
        }

        private void MeasureAndClose(string drawingPath, BatchDrawingResult result)
        {
            // If the generator left no open drawing at that path, the counts stay at their
            // defaults and nothing is saved.
            var drawing = FindOpen(drawingPath) as DrawingDocument;
            if (drawing == null) return;
            try
            {
                foreach (Sheet sheet in drawing.Sheets)
                {
                    // Counts are summed across sheets, each in its own try, so a collection that
                    // throws loses only its own count.
                    result.Sheets++;
                    try { result.Views += sheet.DrawingViews.Count; } catch (Exception) { }
                    try { result.Dimensions += sheet.DrawingDimensions.Count; } catch (Exception) { }
                    try
                    {
                        foreach (HoleTable table in sheet.HoleTables)
                            result.HoleTableRows += table.HoleTableRows.Count;
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            finally
            {
                // The drawing is saved without its dependents and closed.
                try { if (drawing.Dirty) drawing.Save2(false); drawing.Close(true); } catch (Exception) { }
            }
        }

        #endregion

        #region Judgement

        // Decide, after the drawing exists, whether a person should look at it.
        public static void Assess(BatchDrawingResult result)
        {
            // Reasons and score are reset first, so calling Assess again on the same result does
            // not add to them.
            result.Reasons.Clear();
            result.Score = 0;
            BatchDrawingCandidate c = result.Candidate;

            // A failure gets a flat 10 and no other checks.
            if (result.Status == BatchDrawingStatus.Failed)
            {
                result.Reasons.Add(string.IsNullOrWhiteSpace(result.Message)
                    ? "The drawing could not be made"
                    : "The drawing could not be made: " + result.Message);
                result.Score += 10;
                return;
            }
            // Kept, Skipped and NotRun results end here with no reasons and a score of zero.
            if (result.Status != BatchDrawingStatus.Created) return;

            // Each model note adds 3, each rule error 3 and each unfinished generator step 2.
            foreach (string note in result.ModelNotes) { result.Reasons.Add(note); result.Score += 3; }

            if (result.RuleErrors > 0)
            {
                result.Reasons.Add(result.RuleErrors.ToString() + " drawing rule error(s)");
                result.Score += 3 * result.RuleErrors;
            }
            if (result.GeneratorNotes > 0)
            {
                result.Reasons.Add(result.GeneratorNotes.ToString() + " step(s) the generator could not finish");
                result.Score += 2 * result.GeneratorNotes;
            }
            // The ratio checks add exactly 1 at their threshold and grow linearly: 50 features add
            // 2.0, 70 dimensions add 2.0.
            if (c != null && !c.IsAssembly && c.FeatureCount >= ManyFeatures)
            {
                result.Reasons.Add("complex model: " + c.FeatureCount.ToString() + " features");
                result.Score += c.FeatureCount / 25.0;
            }
            if (result.Dimensions >= ManyDimensions)
            {
                result.Reasons.Add("many dimensions: " + result.Dimensions.ToString());
                result.Score += result.Dimensions / 35.0;
            }
            if (result.HoleTableRows >= LongHoleTable)
            {
                result.Reasons.Add("long hole table: " + result.HoleTableRows.ToString() + " rows");
                result.Score += result.HoleTableRows / 20.0;
            }
            if (result.RuleWarnings >= ManyWarnings)
            {
                result.Reasons.Add(result.RuleWarnings.ToString() + " drawing rule warnings");
                result.Score += 0.5 * result.RuleWarnings;
            }
            if (c != null && c.Quantity >= HighQuantity)
            {
                result.Reasons.Add("used " + c.Quantity.ToString() + " times");
                // High quantity scales everything before it: a score of 4 with quantity 20 becomes
                // (4 + 1) × (1 + 20/50) = 7.0. At quantity 10 even a score of 0 becomes 1.2.
                result.Score = (result.Score + 1) * (1 + c.Quantity / 50.0);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Copies field by field and gives Labels its own dictionary, so later changes to either
        /// set of options do not reach the other.
        /// </summary>
        private static AutoDrawingOptions Copy(AutoDrawingOptions o)
        {
            return new AutoDrawingOptions
            {
                TemplatePath = o.TemplatePath,
                StockWidthMm = o.StockWidthMm,
                StockHeightMm = o.StockHeightMm,
                AssemblyTemplatePath = o.AssemblyTemplatePath,
                LaserTemplatePath = o.LaserTemplatePath,
                PaperSize = o.PaperSize,
                Precision = o.Precision,
                LaserSheet = o.LaserSheet,
                HoleTableMinHoles = o.HoleTableMinHoles,
                DrawBoughtInParts = o.DrawBoughtInParts,
                Labels = o.Labels == null ? null : new Dictionary<string, string>(o.Labels),
                Overwrite = o.Overwrite,
                MirrorSuffix = o.MirrorSuffix
            };
        }

        // The document with this path, if it is already open.
        private Document FindOpen(string path)
        {
            // A null or empty path matches nothing, so unsaved documents are never returned.
            if (string.IsNullOrEmpty(path)) return null;
            foreach (Document d in _application.Documents)
            {
                // Linear scan over every open document, comparing full file names
                // case-insensitively.
                if (string.Equals(SafeFullFileName(d), path, StringComparison.OrdinalIgnoreCase)) return d;
            }
            return null;
        }

        private static string SafeFullFileName(Document d)
        {
            // Returns null for a null document or when reading the file name throws, so callers
            // only need a null or empty check.
            try { return d == null ? null : d.FullFileName; }
            catch (Exception) { return null; }
        }

        #endregion
    }
}
