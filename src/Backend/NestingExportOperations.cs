using Inventor;
using BrareTro.Ui;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Path = System.IO.Path;

namespace BrareTro.Backend
{
    /// <summary>
    /// Arranges the assembly's sheet metal parts on one drawing sheet per
    /// thickness for a manual cut: one row, in centimetres, every part standing
    /// on one shared base line at 1:1, labelled by part number and quantity, and
    /// each sheet written as DWG.
    ///
    /// Sheet-metal flat patterns only.  A part that is not sheet metal is not
    /// flattenable and is skipped.  The sizes are read from the model, never from
    /// a filename or a file location.
    /// </summary>
    public sealed class NestingExportOperations
    {
        private readonly Application _application;
        private readonly ExportOperations _export;

        /// <summary>Gap between parts and around the sheet, in cm.</summary>
        public const double GapCm = 2.0;

        /// <summary>
        /// Room under the base line for each part's number and quantity, so the
        /// labels never land on a part.
        /// </summary>
        public const double LabelBandCm = 1.6;

        public NestingExportOperations(Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
            _export = new ExportOperations(application);
        }

        public static string FolderFor(string outputRoot)
        {
            return Path.Combine(outputRoot, "NESTING");
        }

        /// <summary>
        /// Measures every distinct part of the open assembly and writes one
        /// sheet per sheet thickness, so each piece comes off the right stack.
        /// </summary>
        public OperationResult<NestingReport> Run(Document active, string outputRoot, IProgressSink progress = null)
        {
            using (SilentSession.For(_application))
            {
                return RunCore(active, outputRoot, progress);
            }
        }

        private OperationResult<NestingReport> RunCore(Document active, string outputRoot, IProgressSink progress = null)
        {
            if (active == null) return OperationResult<NestingReport>.Fail(UiLanguage.T("No active document."));
            if (String.IsNullOrWhiteSpace(outputRoot)) return OperationResult<NestingReport>.Fail(UiLanguage.T("No output folder."));

            DocumentTypeEnum type;
            try { type = active.DocumentType; }
            catch (Exception exc) { return OperationResult<NestingReport>.FromError(exc); }
            if (type != DocumentTypeEnum.kAssemblyDocumentObject)
                return OperationResult<NestingReport>.Fail(UiLanguage.T("Open the assembly you want the nesting sheets for."));

            string assemblyName;
            try
            {
                // The name comes from the file name first, then the display name when the file
                // name gives nothing, then "Assembly" when both fail.
                assemblyName = SafeBareName(active.FullFileName);
                if (String.IsNullOrWhiteSpace(assemblyName))
                {
                    try { assemblyName = active.DisplayName; } catch { }
                }
            }
            catch (Exception) { assemblyName = "Assembly"; }
            if (String.IsNullOrWhiteSpace(assemblyName)) assemblyName = "Assembly";

            var report = new NestingReport { OutputFolder = FolderFor(outputRoot) };

            // The piece being described is the part, so count by file.
            var quantities = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // The cast holds because the document type was checked above.
            try { CountOccurrences(((AssemblyDocument)active).ComponentDefinition.Occurrences, quantities); }
            catch (Exception exc) { return OperationResult<NestingReport>.FromError(exc); }

            if (quantities.Count == 0)
                return OperationResult<NestingReport>.Fail(UiLanguage.T(
                    "Nothing to nest — the assembly has no components that are made."));

            var measured = new List<NestingPart>();
            int index = 0;

            using (SilentSession.For(_application))
            {
                foreach (var entry in quantities)
                {
                    index++;
                    var sink = progress ?? NoProgress.Instance;
                    // Cancelling stops the measuring, but the parts measured so far are still laid
                    // out and written.
                    if (sink.Cancelled) break;
                    sink.Report(index, quantities.Count, SafeBareName(entry.Key));

                    var part = Measure(entry.Key, entry.Value, report);
                    if (part != null) measured.Add(part);
                }

                if (measured.Count == 0)
                    return OperationResult<NestingReport>.Fail(UiLanguage.T(
                        "No sheet metal parts in this assembly — nothing to nest."));

                try
                {
                    // The folder is created only once there is something to put in it.
                    if (!Directory.Exists(report.OutputFolder)) Directory.CreateDirectory(report.OutputFolder);
                }
                catch (Exception exc)
                {
                    return OperationResult<NestingReport>.Fail(UiLanguage.F(
                        "Could not create {0}: {1}", report.OutputFolder, exc.Message));
                }

                // Thicknesses are rounded to two decimals before grouping, so 2.9999 mm and 3.0 mm
                // parts land on one 3 mm sheet. A part whose thickness could not be read counts as
                // 0 and shares a 0 mm sheet.
                foreach (var bucket in measured
                    .GroupBy(p => Math.Round(p.ThicknessMm, 2))
                    .OrderBy(g => g.Key))
                {
                    var sheet = BuildSheet(assemblyName, bucket.Key, bucket.ToList(), report.OutputFolder);
                    report.Sheets.Add(sheet);
                    foreach (var note in sheet.Notes)
                        report.Problems.Add(UiLanguage.F("{0} mm: {1}", FormatThickness(sheet.ThicknessMm), note));
                }
            }

            return OperationResult<NestingReport>.Success(report, report.Summarize());
        }

        /// <summary>
        /// Counts component occurrences by the DOCUMENT they reference, so two
        /// instances of one part file sum to 2.  Suppressed and reference
        /// components are skipped; subassemblies are walked through.
        /// </summary>
        private void CountOccurrences(System.Collections.IEnumerable occurrences,
            Dictionary<string, int> quantities)
        {
            foreach (ComponentOccurrence occurrence in occurrences)
            {
                bool isAssembly;
                string fullName;
                // An occurrence that throws on any of these reads is left out of the count without
                // ending the walk.
                try
                {
                    if (occurrence.Suppressed) continue;
                    if (occurrence.BOMStructure == BOMStructureEnum.kReferenceBOMStructure) continue;
                    isAssembly = occurrence.DefinitionDocumentType == DocumentTypeEnum.kAssemblyDocumentObject;
                    var d = occurrence.ReferencedDocumentDescriptor;
                    fullName = d == null ? null : d.FullDocumentName;
                }
                catch (Exception) { continue; }

                if (isAssembly)
                {
                    // Each subassembly occurrence is walked on its own, so counts multiply: a
                    // subassembly placed twice that holds one bracket adds 2 for the bracket. A
                    // failure inside a subassembly keeps whatever was counted before it.
                    try { CountOccurrences(occurrence.SubOccurrences, quantities); }
                    catch (Exception) { }
                    continue;
                }

                // An occurrence with no referenced file name is not counted. Keys ignore case, the
                // same as in FindOpen.
                if (!String.IsNullOrEmpty(fullName))
                    quantities[fullName] = quantities.TryGetValue(fullName, out int n) ? n + 1 : 1;
            }
        }

        /// <summary>
        /// Measures one part: the flattened size and the thickness.  Returns null
        /// for anything that cannot be unfolded — the caller records why.
        /// </summary>
        private NestingPart Measure(string path, int quantity, NestingReport report)
        {
            Document opened = null;
            bool weOpened = false;
            try
            {
                var open = FindOpen(path);
                weOpened = open == null;
                // A part not already open is opened invisibly and closed again below.
                var doc = open ?? _application.Documents.Open(path, false);
                opened = doc;

                var part = doc as PartDocument;
                var definition = part == null ? null : part.ComponentDefinition as SheetMetalComponentDefinition;
                if (definition == null)
                {
                    report.SkippedNotSheetMetal++;
                    return null;
                }

                if (!definition.HasFlatPattern)
                {
                    // Unfold creates the flat pattern. The call after it takes the part back out
                    // of flat pattern editing before the extents are read.
                    definition.Unfold();
                    ManufacturingExportOperations.LeaveFlatPatternEdit(part, definition);
                    // Only a part the user already had open keeps this change. One opened here is
                    // closed unsaved in the finally block, and the new flat pattern goes with it.
                    if (!weOpened)
                        report.Problems.Add(UiLanguage.F("{0}: flat pattern created — the open part is now modified",
                            SafeBareName(path)));
                }

                FlatPattern flat = definition.FlatPattern;
                if (flat == null)
                {
                    report.Problems.Add(UiLanguage.F("{0}: could not be unfolded", SafeBareName(path)));
                    return null;
                }

                return new NestingPart
                {
                    ModelPath = path,
                    Quantity = quantity,
                    PartNumber = ReadPartNumber(doc, path),
                    ThicknessMm = ReadThicknessMm(definition),
                    WidthCm = SafeExtent(() => flat.Width),
                    LengthCm = SafeExtent(() => flat.Length),
                };
            }
            catch (Exception exc)
            {
                report.Problems.Add(SafeBareName(path) + ": " + exc.Message);
                return null;
            }
            finally
            {
                // Only a document this method opened is closed, and never saved. A part the user
                // had open stays open.
                if (weOpened && opened != null)
                {
                    try { opened.Close(true); } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Builds and saves one sheet for one thickness.
        ///
        /// The sheet is written as a DWG named after the assembly and the
        /// thickness.  The drawing and every part this opened are closed unsaved.
        /// </summary>
        private NestedSheet BuildSheet(string assemblyName, double thicknessMm, List<NestingPart> parts, string folder)
        {
            var result = new NestedSheet
            {
                ThicknessMm = thicknessMm,
                PartCount = parts.Count,
                TotalPieces = parts.Sum(p => p.Quantity),
            };

            // The file name is the assembly name, "_t", the thickness and "mm.dwg", so a 1.5 mm
            // sheet of Frame becomes Frame_t1.5mm.dwg.
            string target = Path.Combine(folder,
                assemblyName + "_t" + FormatThickness(thicknessMm) + "mm.dwg");

            DrawingDocument drawing = null;
            var opened = new List<Document>();
            try
            {
                drawing = (DrawingDocument)_application.Documents.Add(
                    DocumentTypeEnum.kDrawingDocumentObject, "", false);
                // Sheets is 1-based, so this is the new drawing's first sheet.
                Sheet sheet = drawing.Sheets[1];
                TransientGeometry geometry = _application.TransientGeometry;

                // Widest first, then longest.
                var ordered = parts.OrderByDescending(p => p.WidthCm).ThenByDescending(p => p.LengthCm).ToList();
                var views = new List<DrawingView>();
                double parkingX = GapCm;

                foreach (var part in ordered)
                {
                    DrawingView view = CreateFlatView(sheet, geometry, part, parkingX, result, opened);
                    views.Add(view);
                    // The next view parks to the right by this part's flat width plus the gap, so
                    // parked views start apart. Starting at 2 cm, a 40 cm wide part sends the next
                    // one to 44 cm. A zero width still moves on by 0.1 cm.
                    parkingX += Math.Max(part.WidthCm, 0.1) + GapCm;
                }

                var widths = new List<double>();
                var heights = new List<double>();
                for (int i = 0; i < views.Count; i++)
                {
                    // The arranger works from each view's drawn size. Index i must match across
                    // views, ordered, widths and heights.
                    Measure(views[i], ordered[i], out double w, out double h);
                    widths.Add(w);
                    heights.Add(h);
                }

                // One row: first-in on the left, every part resting on a single
                // base line so the sheet is cut in a straight sidewards sequence.
                NestingLayout layout = NestingArranger.AlignToBaseline(
                    widths, heights, GapCm, NestingExportOperations.LabelBandCm);
                foreach (var placement in layout.Placements)
                {
                    try { views[placement.Index].Position = geometry.CreatePoint2d(placement.CentreXCm, placement.CentreYCm); }
                    catch (Exception exc)
                    {
                        result.AddNote(UiLanguage.F("{0}: could not be positioned — {1}",
                            ordered[placement.Index].PartNumber, exc.Message));
                    }
                }

                // Each part's name sits just under ITS OWN slot, so it can never
                // land on the part standing on the next one.
                for (int i = 0; i < ordered.Count; i++)
                    Label(sheet, geometry, ordered[i], layout.Placements[i].CentreXCm, layout.BaselineCm, result);

                // The layout is in cm and ×10 gives mm, so a layout 123.4 cm wide is 1234 mm.
                result.ContentWidthMm = layout.TotalWidthCm * 10.0;
                result.ContentHeightMm = layout.TotalHeightCm * 10.0;
                // The sheet is resized before export so the written DWG's border encloses every
                // part.
                GrowSheetToContent(sheet, layout.TotalWidthCm, layout.TotalHeightCm, result);

                OperationResult write = _export.ExportDwg(drawing, target);
                if (write.Ok) result.TargetPath = target;
                else result.AddNote(UiLanguage.F("DWG not written: {0}", write.Message));
            }
            catch (Exception exc)
            {
                result.AddNote(exc.Message);
            }
            finally
            {
                // By here the DWG has been written, so the drawing is closed unsaved. It is closed
                // before the parts its views show.
                if (drawing != null)
                {
                    try { drawing.Close(true); } catch (Exception) { }
                }

                // This list holds only the parts opened by CreateFlatView. Parts the user had open
                // are left open.
                foreach (var doc in opened)
                {
                    try { doc.Close(true); } catch (Exception) { }
                }
            }

            return result;
        }

        /// <summary>
        /// Places one flat pattern at 1:1 in the default orientation, parked along
        /// the bottom of the sheet until it is moved into its slot.  A view that
        /// is not the flat pattern, or not at 1:1, is noted.
        /// </summary>
        private DrawingView CreateFlatView(Sheet sheet, TransientGeometry geometry, NestingPart part,
            double parkingXCm, NestedSheet result, List<Document> opened)
        {
            NameValueMap options = _application.TransientObjects.CreateNameValueMap();
            // Asks for the flattened model rather than the folded one. Whether that worked is
            // checked on the finished view below.
            options.Add("SheetMetalFoldedModel", false);

            // A part already open in the session is used where it stands; one
            // opened here is handed back so the caller closes it.
            var open = FindOpen(part.ModelPath);
            Document doc = open;
            if (doc == null)
            {
                doc = _application.Documents.Open(part.ModelPath, false);
                if (opened != null) opened.Add(doc);
                // Measure closed it unsaved: a flat pattern it created there is created again.
                var definition = ((PartDocument)doc).ComponentDefinition as SheetMetalComponentDefinition;
                if (definition != null && !definition.HasFlatPattern)
                {
                    definition.Unfold();
                    ManufacturingExportOperations.LeaveFlatPatternEdit((PartDocument)doc, definition);
                }
            }

            // The view goes in at 1:1 with a temporary centre 3.6 cm up. Its final place comes
            // from the arranger.
            DrawingView view = sheet.DrawingViews.AddBaseView(
                doc, geometry.CreatePoint2d(parkingXCm, 3.6), 1.0,
                ViewOrientationTypeEnum.kDefaultViewOrientation,
                DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle,
                string.Empty, Type.Missing, options);

            bool isFlat;
            try { isFlat = view.IsFlatPatternView; }
            catch (Exception) { isFlat = false; }
            if (!isFlat)
                result.AddNote(UiLanguage.F("{0}: the view is NOT the flat pattern — do not cut from it", part.PartNumber));

            double scale;
            try { scale = view.Scale; }
            catch (Exception) { scale = 1.0; }
            // Any scale more than 0.0001 away from 1:1 is reported, because a scaled view would
            // give pieces of the wrong size.
            if (Math.Abs(scale - 1.0) > 0.0001)
                result.AddNote(UiLanguage.F("{0}: Inventor placed the view at {1}, not 1:1", part.PartNumber,
                    scale.ToString("0.####", CultureInfo.InvariantCulture)));

            return view;
        }

        /// <summary>
        /// The view's size as Inventor placed it.  The flat pattern's own size is
        /// the fallback when the view reports nothing.
        /// </summary>
        private static void Measure(DrawingView view, NestingPart part, out double widthCm, out double heightCm)
        {
            try
            {
                widthCm = view.Width;
                heightCm = view.Height;
                // A zero or negative size from the view falls through to the model's flat extents,
                // width for width and length for height, each at least 0.1 cm.
                if (widthCm > 0 && heightCm > 0) return;
            }
            catch (Exception) { }

            widthCm = Math.Max(part.WidthCm, 0.1);
            heightCm = Math.Max(part.LengthCm, 0.1);
        }

        /// <summary>
        /// Writes the part number and the quantity under the part's own slot, in
        /// the label band below the base line the part stands on.
        /// </summary>
        private static void Label(Sheet sheet, TransientGeometry geometry, NestingPart part, double centreXCm,
            double baselineCm, NestedSheet result)
        {
            try
            {
                var notes = sheet.DrawingNotes.GeneralNotes;

                // Both lines stay inside the 1.6 cm label band under the base line: the part
                // number 0.45 cm below it, the quantity 1.05 cm below it.
                notes.AddFitted(
                    geometry.CreatePoint2d(centreXCm, baselineCm - 0.45),
                    part.PartNumber, Type.Missing);

                notes.AddFitted(
                    geometry.CreatePoint2d(centreXCm, baselineCm - 1.05),
                    part.Quantity.ToString(CultureInfo.InvariantCulture) + " pcs",
                    Type.Missing);
            }
            catch (Exception exc)
            {
                result.AddNote(UiLanguage.F("{0}: label not written — {1}", part.PartNumber, exc.Message));
            }
        }

        /// <summary>
        /// Switches the sheet to a custom size that encloses the content, never
        /// smaller than 21 x 29.7 cm.
        /// </summary>
        private static void GrowSheetToContent(Sheet sheet, double widthCm, double heightCm, NestedSheet result)
        {
            try
            {
                sheet.Size = DrawingSheetSizeEnum.kCustomDrawingSheetSize;
                // The minimum is A4 portrait, 21 x 29.7 cm. A 120 x 18 cm layout gets a 120 x 29.7
                // cm sheet.
                sheet.Width = Math.Max(widthCm, 21.0);
                sheet.Height = Math.Max(heightCm, 29.7);
            }
            catch (Exception)
            {
                result.AddNote(UiLanguage.T("the sheet could not be resized — the parts run past its border"));
            }
        }

        private static double ReadThicknessMm(SheetMetalComponentDefinition definition)
        {
            try
            {
                // Inventor holds the thickness in centimetres, so 0.3 becomes 3 mm. An unreadable
                // thickness gives 0.
                double cm = Convert.ToDouble(definition.Thickness.Value, CultureInfo.InvariantCulture);
                return cm * 10.0;
            }
            catch (Exception) { return 0; }
        }

        private static string ReadPartNumber(Document document, string path)
        {
            try
            {
                object value = document.PropertySets["Design Tracking Properties"]["Part Number"].Value;
                string text = value == null ? null : value.ToString().Trim();
                // A blank or missing part number falls back to the file name without its
                // extension.
                if (!String.IsNullOrEmpty(text)) return text;
            }
            catch (Exception) { }
            return SafeBareName(path);
        }

        private static double SafeExtent(Func<double> read)
        {
            try
            {
                double value = read();
                // A zero or negative extent would leave an empty view on the sheet
                // with no quantities rolling up against it.
                return double.IsNaN(value) || double.IsInfinity(value) || value <= 0 ? 0.1 : value;
            }
            catch (Exception) { return 0.1; }
        }

        public static string FormatThickness(double millimetres)
        {
            // At most two decimals, invariant culture, trailing zeros dropped: 3.0 gives "3" and
            // 1.25 gives "1.25", so names and notes never carry a decimal comma.
            return millimetres.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private Document FindOpen(string path)
        {
            try
            {
                foreach (Document doc in _application.Documents)
                {
                    string full;
                    try { full = doc.FullFileName; }
                    catch (Exception) { continue; }
                    // Paths are compared ignoring case, the same way the quantities are keyed.
                    if (String.Equals(full, path, StringComparison.OrdinalIgnoreCase)) return doc;
                }
            }
            catch (Exception) { }
            // If the documents cannot be listed, null makes the caller open its own copy.
            return null;
        }

        private static string SafeBareName(string path)
        {
            // A null path, or one the runtime rejects, gives an empty name, so callers must cope
            // with an empty result.
            try { return Path.GetFileNameWithoutExtension(path) ?? String.Empty; }
            catch (Exception) { return String.Empty; }
        }
    }
}
