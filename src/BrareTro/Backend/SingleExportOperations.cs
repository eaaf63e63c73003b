/*
 * Builds a list of export items from the active Inventor part or assembly, either from the current
 * selection or by walking the whole occurrence tree, and then writes PDF, DXF, STEP, STL or 3D PDF
 * output for one item at a time. FromSelection and Survey pass each distinct model path through
 * Classify, which attaches the companion drawing, any laser drawing beside the model, and sheet
 * metal facts. Each public export method wraps its Core method in a SilentSession for the
 * application and picks an output subfolder; most then hand the chosen source file to
 * ExportViaOpen. Documents that were not already open are opened invisibly and closed afterwards,
 * while documents the user already had open are reused and left open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace BrareTro.Backend
{
    /// <summary>
    /// Operations used by the "Single" button: export one part or assembly file at a time.
    /// PDF/DXF prefer the linked drawing or laser document; STP/STL/3D-PDF use the
    /// selected model file.
    /// </summary>
    public sealed class SingleExportOperations
    {
        private readonly Inventor.Application _application;
        /// <summary>
        /// _export performs the actual file writes; _manufacturing is used here only to resolve the
        /// default output root, since the laser DXF path is reached through a static call.
        /// </summary>
        private readonly ExportOperations _export;
        private readonly ManufacturingExportOperations _manufacturing;

        public SingleExportOperations(Inventor.Application application)
        {
            // Every later call goes through the application, so a null one is rejected at
            // construction rather than on first use.
            if (application == null)
                throw new ArgumentNullException("application");

            _application = application;
            _export = new ExportOperations(application);
            _manufacturing = new ManufacturingExportOperations(application);
        }

        /// <summary>
        /// The output root used when the user leaves the output field empty.
        /// </summary>
        public string ResolveOutputFolder(Inventor.Document active)
        {
            // Delegates entirely to the manufacturing helper, so the default root follows the same
            // rule as the manufacturing exports.
            return _manufacturing.ResolveOutputRoot(active);
        }

        /// <summary>
        /// Lists the files to act on from the current selection: the active part, or every
        /// distinct component selected in the active assembly.
        /// </summary>
        public OperationResult<List<SingleExportItem>> FromSelection(Inventor.Document active)
        {
            if (active == null)
                return OperationResult<List<SingleExportItem>>.Fail(Ui.UiLanguage.T("No active document."));

            var items = new List<SingleExportItem>();
            // A document whose FullFileName cannot be read yields null here rather than an
            // exception.
            string activePath = SafeFullFileName(active);

            if (active.DocumentType == Inventor.DocumentTypeEnum.kPartDocumentObject)
            {
                // An unsaved part has no path, so the display name stands in; Classify then skips
                // every companion and laser lookup because ModelPath is empty.
                string name = string.IsNullOrEmpty(activePath)
                    ? active.DisplayName
                    : Path.GetFileName(activePath);

                // The live component definition is passed so Classify can read the sheet metal
                // state directly instead of opening the file again.
                SingleExportItem activeItem = Classify(name, activePath, false,
                    ((Inventor.PartDocument)active).ComponentDefinition);
                if (activeItem != null)
                    items.Add(activeItem);

                return OperationResult<List<SingleExportItem>>.Success(items);
            }

            // Any other document type, such as a drawing, is refused here.
            if (active.DocumentType != Inventor.DocumentTypeEnum.kAssemblyDocumentObject)
                return OperationResult<List<SingleExportItem>>.Fail(Ui.UiLanguage.T("Open a part or assembly first."));

            // Assembly: every distinct selected model (part or subassembly), deduplicated by path.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Only ComponentOccurrence objects are considered; any other selected entity fails the
            // cast below and is skipped.
            foreach (object selected in active.SelectSet)
            {
                try
                {
                    Inventor.ComponentOccurrence occurrence = selected as Inventor.ComponentOccurrence;
                    if (occurrence == null)
                        continue;

                    var descriptor = occurrence.ReferencedDocumentDescriptor;
                    string modelPath = descriptor == null ? null : descriptor.FullDocumentName;
                    // seen.Add returns false for a path already taken, so selecting two placements
                    // of the same model gives one item; the comparer ignores case, so C:\P\A.ipt
                    // and c:\p\a.ipt count as one.
                    if (string.IsNullOrEmpty(modelPath) || !seen.Add(modelPath))
                        continue;

                    bool isAssembly = occurrence.DefinitionDocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject;
                    // The definition is only read for parts.
                    object definition = null;
                    // Reading Definition can throw for an occurrence whose model is not loaded;
                    // the definition then stays null and Classify opens the file itself to check
                    // for sheet metal.
                    if (!isAssembly)
                    {
                        try
                        {
                            definition = occurrence.Definition;
                        }
                        catch
                        {
                            definition = null;
                        }
                    }

                    SingleExportItem item = Classify(Path.GetFileName(modelPath), modelPath,
                        isAssembly, definition);
                    if (item != null)
                        items.Add(item);
                }
                catch
                {
                    // Skip an unreadable component.
                }
            }

            // Quantity is never set on this path, so selection items keep the default value of
            // SingleExportItem.
            return OperationResult<List<SingleExportItem>>.Success(items);
        }

        /// <summary>
        /// Survey of every part and assembly belonging to the open document, including
        /// ones reached only through sub-assemblies. Use this when the user wants a whole
        /// project exported without having selected every component first.
        /// An assembly document itself is included as one more entry.
        /// </summary>
        public OperationResult<List<SingleExportItem>> Survey(Inventor.Document active)
        {
            if (active == null)
                return OperationResult<List<SingleExportItem>>.Fail(Ui.UiLanguage.T("No active document."));

            var items = new List<SingleExportItem>();
            // seen and counts are shared with the recursive walk, so deduplication and placement
            // counts span every level of the tree.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Model path to the number of placements of that model, so an assembly holding
            // six of the same component knows to produce six.
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            string activePath = SafeFullFileName(active);
            // Seeding seen with the active path stops the top document from being added a second
            // time if it is reached again through an occurrence.
            if (!string.IsNullOrEmpty(activePath))
                seen.Add(activePath);

            if (active.DocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject)
            {
                // The assembly document itself first.
                Inventor.AssemblyDocument assemblyDoc = active as Inventor.AssemblyDocument;
                string name = string.IsNullOrEmpty(activePath)
                    ? active.DisplayName
                    : Path.GetFileName(activePath);
                // Passing isAssembly true means Classify only looks up companion files and never
                // opens the assembly.
                SingleExportItem self = Classify(name, activePath, true, null);
                if (self != null)
                    items.Add(self);

                try
                {
                    // Per-occurrence failures are caught inside the walk; this outer catch covers
                    // a failure reading the top collection itself, and items gathered before it
                    // are kept.
                    CollectOccurrences(assemblyDoc.ComponentDefinition.Occurrences,
                        items, seen, counts);
                }
                catch
                {
                    // A broken subassembly should not hide the rest of the survey.
                }

                // A model appears once in the list but may sit in several places;
                // stamp the true placement count back onto each entry.
                foreach (SingleExportItem entry in items)
                {
                    // Example: a bracket placed three times directly and twice inside a
                    // subassembly that is itself placed twice gives a count of 3 + 2 × 2 = 7. The
                    // active assembly was only seeded into seen and never counted, so its own
                    // entry keeps the default quantity.
                    int placements;
                    if (!string.IsNullOrEmpty(entry.ModelPath)
                        && counts.TryGetValue(entry.ModelPath, out placements))
                    {
                        entry.Quantity = placements;
                    }
                }
            }
            else if (active.DocumentType == Inventor.DocumentTypeEnum.kPartDocumentObject)
            {
                // A part survey is a single entry built from the live definition, and no placement
                // count applies.
                string name = string.IsNullOrEmpty(activePath)
                    ? active.DisplayName
                    : Path.GetFileName(activePath);
                SingleExportItem item = Classify(name, activePath, false,
                    ((Inventor.PartDocument)active).ComponentDefinition);
                if (item != null)
                    items.Add(item);
            }
            else
            {
                // Only parts and assemblies can be surveyed; other document types fail here.
                return OperationResult<List<SingleExportItem>>.Fail(Ui.UiLanguage.T("Open a part or assembly first."));
            }

            return OperationResult<List<SingleExportItem>>.Success(items);
        }

        /// <summary>
        /// Recursively walks an occurrence collection, descending into subassemblies.
        /// </summary>
        private void CollectOccurrences(IEnumerable occurrences,
            List<SingleExportItem> list, HashSet<string> seen, Dictionary<string, int> counts)
        {
            foreach (Inventor.ComponentOccurrence occurrence in occurrences)
            {
                try
                {
                    // A suppressed occurrence is neither counted nor listed, and its subtree is
                    // not walked.
                    if (occurrence.Suppressed)
                        continue;

                    // Reference components are not real parts.
                    if (occurrence.BOMStructure == Inventor.BOMStructureEnum.kReferenceBOMStructure)
                        continue;

                    // The document type comes from the occurrence itself, so it can be read
                    // without loading the definition.
                    bool isAssembly = occurrence.DefinitionDocumentType
                        == Inventor.DocumentTypeEnum.kAssemblyDocumentObject;

                    Inventor.DocumentDescriptor descriptor = occurrence.ReferencedDocumentDescriptor;
                    string modelPath = descriptor == null ? null : descriptor.FullDocumentName;
                    if (!string.IsNullOrEmpty(modelPath))
                    {
                        // Count every placement, including repeats.
                        int placements;
                        // The count grows for every placement, even when the model is already in
                        // seen and emits no new item.
                        counts[modelPath] = counts.TryGetValue(modelPath, out placements)
                            ? placements + 1
                            : 1;

                        // The same model sits in many placements; emit one item for it.
                        if (seen.Add(modelPath))
                        {
                            // The definition is only read for parts.
                            object definition = null;
                            // Only parts need a definition for the sheet metal check; assemblies
                            // skip the read entirely.
                            if (!isAssembly)
                            {
                                try
                                {
                                    // A failed read leaves definition null, which makes Classify
                                    // open the model file to classify it.
                                    definition = occurrence.Definition;
                                }
                                catch
                                {
                                    definition = null;
                                }
                            }

                            SingleExportItem item = Classify(Path.GetFileName(modelPath), modelPath,
                                isAssembly, definition);
                            if (item != null)
                                list.Add(item);
                        }
                    }

                    // Recursion uses this placement's SubOccurrences, so a subassembly placed
                    // twice has its children visited and counted twice; the walk also runs when
                    // the subassembly's own path was missing, since it sits outside the path
                    // check.
                    if (isAssembly && occurrence.SubOccurrences != null)
                        CollectOccurrences(occurrence.SubOccurrences, list, seen, counts);
                }
                catch
                {
                    // Skip this occurrence and keep walking.
                }
            }
        }

        /// <summary>
        /// Builds a single item from a model path. A part without a live component
        /// definition is opened to check whether it is sheet metal.
        /// </summary>
        private SingleExportItem Classify(string name, string modelPath, bool isAssembly,
            object definition = null)
        {
            // The companion drawing is looked up only when a model path exists; an unsaved
            // document gets a null DrawingPath.
            var item = new SingleExportItem
            {
                Name = name,
                ModelPath = modelPath,
                IsAssembly = isAssembly,
                DrawingPath = string.IsNullOrEmpty(modelPath)
                    ? null
                    : CompanionFileLookup.Find(modelPath, CompanionKind.Drawing, null)
            };

            // A dedicated laser drawing is the preferred DXF source when one exists.
            if (!string.IsNullOrEmpty(modelPath))
            {
                try
                {
                    // Four candidates are tried in fixed order, IDW before DWG and the _LAZER
                    // spelling before _LASER within each; for C:\P\Plate.ipt the first tried is
                    // C:\P\Plate_LAZER.idw. Any exception from an odd path leaves LaserDrawingPath
                    // unset.
                    string folder = Path.GetDirectoryName(modelPath);
                    string stem = Path.GetFileNameWithoutExtension(modelPath);
                    string idwLazer = Path.Combine(folder, stem + "_LAZER.idw");
                    string idwLaser = Path.Combine(folder, stem + "_LASER.idw");
                    string dwgLazer = Path.Combine(folder, stem + "_LAZER.dwg");
                    string dwgLaser = Path.Combine(folder, stem + "_LASER.dwg");
                    if (File.Exists(idwLazer))
                        item.LaserDrawingPath = idwLazer;
                    else if (File.Exists(idwLaser))
                        item.LaserDrawingPath = idwLaser;
                    else if (File.Exists(dwgLazer))
                        item.LaserDrawingPath = dwgLazer;
                    else if (File.Exists(dwgLaser))
                        item.LaserDrawingPath = dwgLaser;
                }
                catch
                {
                }
            }

            // Without a laser drawing, ask whether the drawing is already known to hold a laser sheet.
            if (!isAssembly && string.IsNullOrEmpty(item.LaserDrawingPath) && item.DrawingPath != null
                && !(definition is Inventor.SheetMetalComponentDefinition))
            {
                // Only a result equal to true sets HasLaserSheet; the check is skipped for a live
                // sheet metal definition because that case is settled below.
                item.HasLaserSheet = ExportOperations.KnownLaserSheet(item.DrawingPath) == true;
            }

            // When the selection already supplied the real definition, classify it
            // directly instead of opening the file a second time.
            Inventor.SheetMetalComponentDefinition smFromSelection =
                definition as Inventor.SheetMetalComponentDefinition;

            // First case: the caller supplied a live sheet metal definition, so the part is
            // classed without opening the file.
            if (!isAssembly && smFromSelection != null)
            {
                item.IsSheetMetal = true;
                try
                {
                    // If the flat pattern state cannot be read, the item stays marked as sheet
                    // metal with HasFlatPattern left at its default.
                    item.HasFlatPattern = smFromSelection.HasFlatPattern;
                }
                catch
                {
                }
            }
            else if (isAssembly || !(definition is Inventor.PartComponentDefinition))
            {
                // No live part definition: open the model to inspect it.
                if (!isAssembly && !string.IsNullOrEmpty(modelPath) && File.Exists(modelPath))
                {
                    // This branch is entered for assemblies and for parts with no live part
                    // definition, but only parts with an existing file are opened; a live
                    // non-sheet-metal definition skips both branches and the part counts as plain.
                    Inventor.Document opened = null;
                    bool closeAfter = false;
                    try
                    {
                        var existing = FindOpen(modelPath);
                        // closeAfter is true only when this method opened the document, so a
                        // document the user already had open is never closed here.
                        closeAfter = existing == null;
                        opened = existing ?? _application.Documents.Open(modelPath, false);

                        var part = opened as Inventor.PartDocument;
                        if (part != null)
                        {
                            var sheetMetal = part.ComponentDefinition as Inventor.SheetMetalComponentDefinition;
                            if (sheetMetal != null)
                            {
                                item.IsSheetMetal = true;
                                item.HasFlatPattern = sheetMetal.HasFlatPattern;
                            }
                        }
                    }
                    catch
                    {
                        // Treated as a normal part; export will surface the real problem.
                    }
                    finally
                    {
                        if (closeAfter && opened != null)
                        {
                            // Close(true) closes without saving, and any error while closing is
                            // ignored so it cannot replace the classification already recorded.
                            try { opened.Close(true); } catch { }
                        }
                    }
                }
            }

            return item;
        }

        public OperationResult<string> ExportPdf(SingleExportItem item, string outputFolder)
        {
            // The using block disposes the silent session when the core method returns, including
            // when it throws.
            using (SilentSession.For(_application))
                return ExportPdfCore(item, outputFolder);
        }

        private OperationResult<string> ExportPdfCore(SingleExportItem item, string outputFolder)
        {
            // Each format writes into its own subfolder derived from the chosen root.
            outputFolder = ManufacturingExportOperations.FolderFor(outputFolder, ManufacturingJob.Pdf);

            if (item == null)
                return OperationResult<string>.Fail(Ui.UiLanguage.T("No item specified."));

            EnsureDirectory(outputFolder);
            // The output is named after the model, so Bracket.ipt becomes Bracket.pdf whether the
            // source is the drawing or the model.
            string baseName = SafeBaseName(item);
            string targetPath = Path.Combine(outputFolder, baseName + ".pdf");

            // The linked drawing is preferred because it holds the sheets meant for print; the
            // model is used only when no drawing exists on disk.
            if (!string.IsNullOrEmpty(item.DrawingPath) && File.Exists(item.DrawingPath))
            {
                return ExportViaOpen(item.DrawingPath,
                    doc => _export.ExportPdf(doc, targetPath), targetPath);
            }
            if (!string.IsNullOrEmpty(item.ModelPath) && File.Exists(item.ModelPath))
            {
                // No drawing; fall back to the model.
                return ExportViaOpen(item.ModelPath,
                    doc => _export.ExportPdf(doc, targetPath), targetPath);
            }

            // Reached when neither a drawing nor a model file exists, for example for an unsaved
            // document.
            return OperationResult<string>.Fail(Ui.UiLanguage.F("No drawing or model found for {0}.", item.Name));
        }

        public OperationResult<string> ExportDxf(SingleExportItem item, string outputFolder, LaserExportOptions laser)
        {
            using (SilentSession.For(_application))
                return ExportDxfCore(item, outputFolder, laser);
        }

        private OperationResult<string> ExportDxfCore(SingleExportItem item, string outputFolder, LaserExportOptions laser)
        {
            outputFolder = ManufacturingExportOperations.FolderFor(outputFolder, ManufacturingJob.Dxf);

            if (item == null)
                return OperationResult<string>.Fail(Ui.UiLanguage.T("No item specified."));

            // The target folder is created before any export runs, so the exporters can write
            // straight into it.
            EnsureDirectory(outputFolder);
            string baseName = SafeBaseName(item);
            string targetPath = Path.Combine(outputFolder, baseName + ".dxf");

            // A dedicated laser drawing is used directly.
            if (!string.IsNullOrEmpty(item.LaserDrawingPath) && File.Exists(item.LaserDrawingPath))
            {
                // DXF sources are tried in order: laser drawing, sheet metal flat pattern, a
                // drawing holding a laser sheet, then any drawing. The first that applies returns.
                return ExportViaOpen(item.LaserDrawingPath,
                    doc => _export.ExportDxf(doc, targetPath), targetPath);
            }

            // A sheet metal part is a laser sheet regardless of its name; its flat pattern
            // is exported through the manufacturing laser export.
            if (item.IsSheetMetal && !string.IsNullOrEmpty(item.ModelPath) && File.Exists(item.ModelPath))
            {
                Inventor.Document opened = null;
                bool closeAfter = false;
                try
                {
                    var existing = FindOpen(item.ModelPath);
                    closeAfter = existing == null;
                    // The model is reopened here instead of keeping the document from Classify,
                    // which has already closed it by this point.
                    opened = existing ?? _application.Documents.Open(item.ModelPath, false);

                    var part = opened as Inventor.PartDocument;
                    if (part != null && part.ComponentDefinition is Inventor.SheetMetalComponentDefinition)
                    {
                        // Quantity carries the placement count from Survey into the laser export;
                        // returning from inside the try still runs the finally block below.
                        return ManufacturingExportOperations.ExportLaserDxf(part,
                            outputFolder, baseName, item.Quantity, closeAfter, laser);
                    }
                }
                catch (Exception ex)
                {
                    // An exception while opening or exporting the flat pattern ends the DXF
                    // attempt here instead of falling through to the drawing.
                    return OperationResult<string>.FromError(ex);
                }
                finally
                {
                    if (closeAfter && opened != null)
                    {
                        try { opened.Close(true); } catch { }
                    }
                }
            }

            // A drawing that holds a laser sheet.
            if (!item.IsSheetMetal && !string.IsNullOrEmpty(item.DrawingPath)
                && _export.HasLaserSheet(item.DrawingPath))
            {
                // Unlike ExportViaOpen, this path reports success from the exporter's result
                // alone, without checking that the target file exists.
                var laserResult = _export.ExportLaserSheet(item.DrawingPath, targetPath, false);
                if (!laserResult.Ok)
                    return OperationResult<string>.Fail(laserResult.Message);
                return OperationResult<string>.Success(targetPath);
            }

            // Otherwise, any drawing.
            if (!string.IsNullOrEmpty(item.DrawingPath) && File.Exists(item.DrawingPath))
            {
                // Last resort: the whole drawing is exported as DXF with no laser-sheet selection.
                return ExportViaOpen(item.DrawingPath,
                    doc => _export.ExportDxf(doc, targetPath), targetPath);
            }

            // Reached when none of the four DXF sources exists.
            return OperationResult<string>.Fail(Ui.UiLanguage.F("No laser drawing, flat pattern, or drawing found for {0}.", item.Name));
        }

        public OperationResult<string> ExportStp(SingleExportItem item, string outputFolder)
        {
            using (SilentSession.For(_application))
                return ExportStpCore(item, outputFolder);
        }

        private OperationResult<string> ExportStpCore(SingleExportItem item, string outputFolder)
        {
            // STEP always comes from the model file; a drawing is never used.
            outputFolder = ManufacturingExportOperations.FolderFor(outputFolder, ManufacturingJob.Step);

            if (item == null)
                return OperationResult<string>.Fail(Ui.UiLanguage.T("No item specified."));
            // Without a model file on disk there is nothing to export, so the item is rejected
            // before any folder is created.
            if (string.IsNullOrEmpty(item.ModelPath) || !File.Exists(item.ModelPath))
                return OperationResult<string>.Fail(Ui.UiLanguage.F("Model file not found for {0}.", item.Name));

            EnsureDirectory(outputFolder);
            string baseName = SafeBaseName(item);
            string targetPath = Path.Combine(outputFolder, baseName + ".stp");

            return ExportViaOpen(item.ModelPath,
                doc => _export.ExportStep(doc, targetPath), targetPath);
        }

        public OperationResult<string> ExportStl(SingleExportItem item, string outputFolder)
        {
            using (SilentSession.For(_application))
                return ExportStlCore(item, outputFolder);
        }

        private OperationResult<string> ExportStlCore(SingleExportItem item, string outputFolder)
        {
            // STL files get their own folder so mesh files do not land among the
            // documents and drawings.
            outputFolder = Path.Combine(outputFolder, "STL");

            if (item == null)
                return OperationResult<string>.Fail(Ui.UiLanguage.T("No item specified."));
            // STL, like STEP, needs the model file itself.
            if (string.IsNullOrEmpty(item.ModelPath) || !File.Exists(item.ModelPath))
                return OperationResult<string>.Fail(Ui.UiLanguage.F("Model file not found for {0}.", item.Name));

            EnsureDirectory(outputFolder);
            string baseName = SafeBaseName(item);
            string targetPath = Path.Combine(outputFolder, baseName + ".stl");

            return ExportViaOpen(item.ModelPath,
                doc => _export.ExportStl(doc, targetPath), targetPath);
        }

        public OperationResult<string> Export3dPdf(SingleExportItem item, string outputFolder)
        {
            using (SilentSession.For(_application))
                return Export3dPdfCore(item, outputFolder);
        }

        private OperationResult<string> Export3dPdfCore(SingleExportItem item, string outputFolder)
        {
            // The 3D PDF shares the PDF folder; the _3D suffix keeps Bracket_3D.pdf from
            // overwriting the 2D Bracket.pdf of the same model.
            outputFolder = ManufacturingExportOperations.FolderFor(outputFolder, ManufacturingJob.Pdf);

            if (item == null)
                return OperationResult<string>.Fail(Ui.UiLanguage.T("No item specified."));
            if (string.IsNullOrEmpty(item.ModelPath) || !File.Exists(item.ModelPath))
                return OperationResult<string>.Fail(Ui.UiLanguage.F("Model file not found for {0}.", item.Name));

            EnsureDirectory(outputFolder);
            string baseName = SafeBaseName(item);
            string targetPath = Path.Combine(outputFolder, baseName + "_3D.pdf");

            return ExportViaOpen(item.ModelPath,
                doc => _export.Export3dPdf(doc, targetPath), targetPath);
        }

        // -----------------------------------------------------------------
        // Internals
        // -----------------------------------------------------------------

        private OperationResult<string> ExportViaOpen(string filePath,
            Func<Inventor.Document, OperationResult> exportAction, string expectedOutput)
        {
            Inventor.Document opened = null;
            bool closeAfter = false;
            try
            {
                // Reusing an already open document avoids a second open of the same file and
                // leaves the user's session as it was.
                Inventor.Document existing = FindOpen(filePath);
                closeAfter = existing == null;
                opened = existing ?? _application.Documents.Open(filePath, false);

                OperationResult exportResult = exportAction(opened);
                // A failure reported by the exporter is passed through with its message unchanged.
                if (exportResult.Failed)
                    return OperationResult<string>.Fail(exportResult.Message);

                // Success also requires a file at the expected path, so an export that reports
                // success but writes elsewhere or nothing becomes a failure.
                if (File.Exists(expectedOutput))
                    return OperationResult<string>.Success(expectedOutput);

                return OperationResult<string>.Fail(Ui.UiLanguage.T("Export reported success but output file was not found."));
            }
            catch (Exception ex)
            {
                // Any exception from opening or exporting becomes a failed result; the finally
                // block still closes a document opened here.
                return OperationResult<string>.FromError(ex);
            }
            finally
            {
                if (closeAfter && opened != null)
                {
                    // Only a document opened by this method is closed, without saving, and a
                    // failure to close is ignored.
                    try { opened.Close(true); } catch { }
                }
            }
        }

        /// <summary>
        /// Finds a document already open in the session for the given file path.
        /// </summary>
        private Inventor.Document FindOpen(string path)
        {
            // A null or empty path can never match an open document.
            if (string.IsNullOrEmpty(path))
                return null;

            // A linear scan over every open document, comparing full paths without regard to case;
            // documents whose FullFileName is unreadable yield null and never match.
            foreach (Inventor.Document document in _application.Documents)
            {
                if (string.Equals(SafeFullFileName(document), path, StringComparison.OrdinalIgnoreCase))
                    return document;
            }

            return null;
        }

        private static string SafeFullFileName(Inventor.Document doc)
        {
            // An exception from FullFileName becomes null so callers can treat it like an unsaved
            // document.
            try { return doc.FullFileName; }
            catch { return null; }
        }

        private static string SafeBaseName(SingleExportItem item)
        {
            // The base name comes from the model path's stem, then from Name's stem, then the
            // literal Export; for example, an empty ModelPath and Name Frame.iam give Frame.
            if (!string.IsNullOrEmpty(item.ModelPath))
            {
                try { return Path.GetFileNameWithoutExtension(item.ModelPath); }
                catch { }
            }
            if (!string.IsNullOrEmpty(item.Name))
            {
                try { return Path.GetFileNameWithoutExtension(item.Name); }
                catch { }
            }
            // Both sources were empty or threw, so a fixed name keeps the target path valid.
            return "Export";
        }

        private static void EnsureDirectory(string path)
        {
            // CreateDirectory also creates any missing parent folders; an empty path is left
            // alone.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
    }
}
