/*
 * Writes Inventor documents to other file formats. Most formats go through Translate: it finds a
 * translator add-in by its id, activates it, fills its options, calls SaveCopyAs, and counts the
 * export as done only if the file then exists. For DWG and DXF the options are pointed at a
 * settings ini written fresh in the user's local application data, and a DXF is afterwards passed
 * to DxfLineTypes.Normalize. The 3D PDF export instead calls Publish, late-bound, on another
 * add-in's automation object. For laser sheets, HasLaserSheet opens a drawing to look for a sheet
 * with a laser label and caches the answer in a static dictionary shared by all instances, which
 * KnownLaserSheet only reads. ExportLaserSheet exports a temporary copy of the drawing cut down to
 * that sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Inventor;
using BrareTro.Backend.AutoDrawing;
using BrareTro.Diagnostics;
using BrareTro.Ui;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrareTro.Backend
{
    /// <summary>
    /// Exports through Inventor's translator add-ins.
    /// </summary>
    public sealed class ExportOperations
    {
        /// <summary>
        /// These ids are passed to ApplicationAddIns.get_ItemById. Translate also compares an id
        /// against the DXF and DWG constants to decide on ini handling and DXF post-processing.
        /// </summary>
        private const string StepTranslator = "{90AF7F40-0C01-11D5-8E83-0010B541CD80}";
        private const string IgesTranslator = "{90AF7F44-0C01-11D5-8E83-0010B541CD80}";
        private const string SatTranslator = "{89162634-02B6-11D5-8E80-0010B541CD80}";
        private const string StlTranslator = "{533E9A98-FC3B-11D4-8E7E-0010B541CD80}";
        private const string PdfTranslator = "{0AC6FD96-2F4D-42CE-8BE0-8AEA580399E4}";
        private const string DwgTranslator = "{C24E3AC2-122E-11D5-8E91-0010B541CD80}";
        private const string DxfTranslator = "{C24E3AC4-122E-11D5-8E91-0010B541CD80}";

        /// <summary>
        /// Looked up only by Export3dPdf, which talks to this add-in through its Automation object
        /// and not through TranslatorAddIn.
        /// </summary>
        private const string Anark3dPdfAddInId = "{3EE52B28-D6E0-4EA4-8AA6-C2A266DEBB88}";

        private readonly Application _application;

        public ExportOperations(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            _application = application;
        }

        /// <summary>
        /// A targetPath without an extension gets ".stp" appended, so "C:\out\bracket" becomes
        /// "C:\out\bracket.stp". A path that already has any extension, such as "bracket.step", is
        /// kept as it is.
        /// </summary>
        public OperationResult ExportStep(Document document, string targetPath)
        {
            return Translate(document, targetPath, StepTranslator, ".stp");
        }

        public OperationResult ExportIges(Document document, string targetPath)
        {
            return Translate(document, targetPath, IgesTranslator, ".igs");
        }

        public OperationResult ExportSat(Document document, string targetPath)
        {
            return Translate(document, targetPath, SatTranslator, ".sat");
        }

        public OperationResult ExportStl(Document document, string targetPath)
        {
            return Translate(document, targetPath, StlTranslator, ".stl");
        }

        public OperationResult ExportPdf(Document document, string targetPath)
        {
            return Translate(document, targetPath, PdfTranslator, ".pdf");
        }

        /// <summary>
        /// A drawing PDF with only the given sheets.
        /// </summary>
        public OperationResult ExportPdfSheets(Document drawing, string targetPath, int firstSheet, int lastSheet)
        {
            // The delegate runs after the translator's defaults and the ini handling have been
            // applied, so the sheet range set here overrides them. The sheet numbers are passed
            // through without any range check.
            return Translate(drawing, targetPath, PdfTranslator, ".pdf", delegate(NameValueMap options)
            {
                options.set_Value("Sheet_Range", PrintRangeEnum.kPrintSheetRange);
                options.set_Value("Custom_Begin_Sheet", firstSheet);
                options.set_Value("Custom_End_Sheet", lastSheet);
            });
        }

        /// <summary>
        /// A 3D PDF from the Anark add-in. Its translator speaks an API of
        /// its own rather than Inventor's SaveCopyAs, so it is driven
        /// through that rather than through Translate.
        ///
        /// Publish writes from whichever window is active. A part opened
        /// hidden has none, so one is opened for the duration of the call
        /// and closed again afterwards.
        /// </summary>
        public OperationResult Export3dPdf(Document document, string targetPath)
        {
            if (document == null)
            {
                return OperationResult.Fail(UiLanguage.T("No document."));
            }

            // The active view is remembered so that the finally block can bring it back. If it
            // cannot be read it stays null and nothing is restored.
            View previous = null;
            try
            {
                previous = _application.ActiveView;
            }
            catch (Exception)
            {
            }

            // ViewCount returns 0 when Views cannot be read, so such a document is also treated as
            // windowless and opened visibly.
            bool hadWindow = ViewCount(document) > 0;
            Document published = document;

            try
            {
                if (!hadWindow)
                {
                    // Opening the same file with visible set to true gives it a window that
                    // Publish can write from. The result is what gets published and later closed.
                    published = _application.Documents.Open(document.FullFileName, true);
                }

                ApplicationAddIn addIn = _application.ApplicationAddIns.get_ItemById(Anark3dPdfAddInId);
                if (!addIn.Activated)
                {
                    addIn.Activate();
                }

                // When there is no automation object the method returns early, but the finally
                // block still closes any window opened above.
                object automation = addIn.Automation;
                if (automation == null)
                {
                    return OperationResult.Fail(UiLanguage.T("The 3D PDF add-in of Inventor is not available."));
                }

                NameValueMap options = _application.TransientObjects.CreateNameValueMap();
                options.Add("FileOutputLocation", targetPath);
                options.Add("ExportAnnotations", 1);
                options.Add("ExportWokFeatures", 0);
                options.Add("GenerateAndAttachSTEPFile", false);
                options.Add("ExportAllProperties", true);

                // Automation is typed only as object, so Publish is found and called by name
                // through reflection, with the document and the options map as its two arguments.
                automation.GetType().InvokeMember(
                    "Publish",
                    System.Reflection.BindingFlags.InvokeMethod,
                    null,
                    automation,
                    new object[] { published, options });

                // Success is judged only by whether the file exists afterwards, whatever Publish
                // itself did.
                return System.IO.File.Exists(targetPath)
                    ? OperationResult.Success(targetPath)
                    : OperationResult.Fail(UiLanguage.T("The 3D PDF add-in did not write a file."));
            }
            catch (Exception ex)
            {
                // Reflection wraps anything Publish throws in a TargetInvocationException.
                // Unwrapping it puts the add-in's own message in the result instead of the generic
                // wrapper text.
                Exception cause = ex is System.Reflection.TargetInvocationException && ex.InnerException != null
                    ? ex.InnerException
                    : ex;
                return OperationResult.Fail(UiLanguage.F("3D PDF could not be published: {0}", cause.Message));
            }
            finally
            {
                // Windows are closed only when this method opened them, so a document the user
                // already had open keeps its windows.
                if (!hadWindow)
                {
                    try
                    {
                        // Views is 1-based and shrinks with each close, so the first view is
                        // closed again and again until none are left. A failed count also reads as
                        // 0 and ends the loop.
                        while (ViewCount(published) > 0)
                        {
                            published.Views[1].Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Write(ex, "closing the window a 3D PDF was published from");
                    }
                }

                // Any error while reactivating the previous view is ignored, so the export result
                // stands either way.
                try
                {
                    if (previous != null)
                    {
                        previous.Activate();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns 0 instead of throwing. Both Export3dPdf and its cleanup loop depend on this.
        /// </summary>
        private static int ViewCount(Document document)
        {
            try
            {
                return document.Views.Count;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public OperationResult ExportDwg(Document document, string targetPath)
        {
            return Translate(document, targetPath, DwgTranslator, ".dwg");
        }

        public OperationResult ExportDxf(Document document, string targetPath)
        {
            return Translate(document, targetPath, DxfTranslator, ".dxf");
        }

        /// <summary>
        /// What was last found out about a drawing's laser sheet, keyed by
        /// path and stamped with the file's modification time. The last
        /// run's answer is right again until the file changes.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<DateTime, bool>> LaserSheetCache =
            new Dictionary<string, KeyValuePair<DateTime, bool>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Whether a drawing has a laser sheet, without opening it again.
        /// Null when nothing is known, which makes the caller ask instead.
        /// </summary>
        public static bool? KnownLaserSheet(string drawingPath)
        {
            // Never opens the drawing. A missing file gives false, and a cache miss, a changed
            // file or any error gives null.
            if (string.IsNullOrEmpty(drawingPath))
            {
                return null;
            }

            try
            {
                if (!System.IO.File.Exists(drawingPath))
                {
                    return false;
                }

                // The cached answer counts only if the file's current UTC write time equals the
                // stored one. A true stored for one write time gives null once the file is saved
                // again.
                DateTime stamp = System.IO.File.GetLastWriteTimeUtc(drawingPath);
                // The dictionary is static and shared by every instance, so each read and write of
                // it takes this lock.
                lock (LaserSheetCache)
                {
                    KeyValuePair<DateTime, bool> known;
                    if (LaserSheetCache.TryGetValue(drawingPath, out known) && known.Key == stamp)
                    {
                        return known.Value;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Whether a drawing has a sheet that is meant to be cut.
        /// </summary>
        public bool HasLaserSheet(string drawingPath)
        {
            if (string.IsNullOrEmpty(drawingPath) || !File.Exists(drawingPath))
            {
                return false;
            }

            // The stamp is read before the drawing is opened and stored with the answer, so a
            // cached result belongs to the file version that was actually checked.
            DateTime stamp = File.GetLastWriteTimeUtc(drawingPath);
            lock (LaserSheetCache)
            {
                KeyValuePair<DateTime, bool> known;
                if (LaserSheetCache.TryGetValue(drawingPath, out known) && known.Key == stamp)
                {
                    return known.Value;
                }
            }

            bool found = false;
            Document opened = null;
            bool mine = false;

            try
            {
                // A drawing the user already has open is used as it is. mine records whether this
                // method opened the drawing and must therefore close it.
                opened = FindOpen(drawingPath);
                mine = opened == null;
                if (opened == null)
                {
                    // Opened without a window, as only its sheet names are read.
                    opened = _application.Documents.Open(drawingPath, false);
                }

                // A file that is not a drawing casts to null, and the answer stays false.
                DrawingDocument drawing = opened as DrawingDocument;
                // The preferred label comes from DrawingPreferences and is passed to
                // IsLaserSheetName together with each sheet's name. A null name is passed as
                // empty.
                string preferred = BrareTro.Backend.AutoDrawing.DrawingPreferences.Label("LaserSheet");
                if (drawing != null)
                {
                    foreach (Sheet sheet in drawing.Sheets)
                    {
                        if (DrawingLabels.IsLaserSheetName(sheet.Name ?? string.Empty, preferred))
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error is logged and found keeps whatever value it had reached. That value is
                // then cached below like any other answer.
                ErrorLog.Write(ex, "looking for the laser sheet of a drawing");
            }
            finally
            {
                if (mine && opened != null)
                {
                    try
                    {
                        // Closes without saving the drawing that was opened hidden. A close error
                        // is ignored so the answer can still be cached.
                        opened.Close(true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            lock (LaserSheetCache)
            {
                LaserSheetCache[drawingPath] = new KeyValuePair<DateTime, bool>(stamp, found);
            }

            return found;
        }

        /// <summary>
        /// Exports the laser sheet of a drawing as its own DXF or DWG, in a
        /// copy of the drawing that only has that sheet.
        ///
        /// The copy matters: the drawing must not be changed to export it.
        /// </summary>
        public OperationResult ExportLaserSheet(string drawingPath, string targetPath, bool dwg)
        {
            if (string.IsNullOrEmpty(drawingPath) || !File.Exists(drawingPath))
            {
                return OperationResult.Fail(UiLanguage.T("No drawing."));
            }

            string extension = dwg ? ".dwg" : ".dxf";
            // The extension is appended only when targetPath has none, so "plate" becomes
            // "plate.dxf" when dwg is false.
            targetPath = EnsureExtension(targetPath, extension);

            // Each call gets its own temporary folder, named with a 32-digit GUID without hyphens.
            // Calls therefore never share a copy, and File.Copy below never finds a file already
            // there.
            string staging = Path.Combine(Path.GetTempPath(), "BrareTro laser " + Guid.NewGuid().ToString("N"));
            DrawingDocument work = null;

            try
            {
                Directory.CreateDirectory(staging);
                string copy = Path.Combine(staging, Path.GetFileName(drawingPath));
                File.Copy(drawingPath, copy);
                // The read-only attribute is cleared on the copy, which the following steps open
                // and change by deleting sheets.
                File.SetAttributes(copy, File.GetAttributes(copy) & ~FileAttributes.ReadOnly);

                // A file that is not a drawing makes this cast throw. The catch turns that into a
                // failed result, and the finally block still cleans up.
                work = (DrawingDocument)_application.Documents.Open(copy, false);

                string preferred = BrareTro.Backend.AutoDrawing.DrawingPreferences.Label("LaserSheet");
                Sheet keep = null;
                // The first sheet whose name matches is the one that gets activated.
                foreach (Sheet sheet in work.Sheets)
                {
                    if (DrawingLabels.IsLaserSheetName(sheet.Name ?? string.Empty, preferred))
                    {
                        keep = sheet;
                        break;
                    }
                }

                // The early return still passes through the finally block, which closes the copy
                // and deletes the temporary folder.
                if (keep == null)
                {
                    return OperationResult.Fail(UiLanguage.T("The drawing has no laser sheet."));
                }

                // The sheet that survives is made active before the other sheets are deleted.
                keep.Activate();

                // Deleting from the end keeps the indices of the sheets not
                // yet checked valid while the collection shrinks.
                for (int i = work.Sheets.Count; i >= 1; i--)
                {
                    Sheet sheet = work.Sheets[i];
                    // Every sheet whose name matches is kept, not only the first one, so two
                    // laser-named sheets both end up in the export.
                    if (!DrawingLabels.IsLaserSheetName(sheet.Name ?? string.Empty, preferred))
                    {
                        sheet.Delete(false);
                    }
                }

                string folder = Path.GetDirectoryName(targetPath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // Every file fresher than this was written by the export
                // just made.
                DateTime before = DateTime.Now.AddSeconds(-2);

                // This goes through Translate, so a DWG or DXF picks up the ini settings from
                // UseOwnAcadIni, and a DXF is also normalised.
                OperationResult result = dwg
                    ? ExportDwg(work, targetPath)
                    : ExportDxf(work, targetPath);

                if (result.Failed)
                {
                    return result;
                }

                // The translator may write the file under a name with a
                // suffix; the fresh one is moved to the name asked for.
                if (!File.Exists(targetPath) && !string.IsNullOrEmpty(folder))
                {
                    // For a target of "C:\cut\plate.dxf" this searches C:\cut for "plate*.dxf" and
                    // takes the first match whose local write time is at or after before.
                    string written = System.Linq.Enumerable.FirstOrDefault(
                        Directory.GetFiles(folder, Path.GetFileNameWithoutExtension(targetPath) + "*" + extension),
                        f => File.GetLastWriteTime(f) >= before);

                    if (written != null)
                    {
                        File.Move(written, targetPath);
                    }
                }

                return File.Exists(targetPath)
                    ? OperationResult.Success()
                    : OperationResult.Fail(UiLanguage.T("The laser sheet was exported but no file was written."));
            }
            catch (Exception ex)
            {
                return OperationResult.FromError(ex);
            }
            finally
            {
                // The copy is closed without saving before its folder is deleted, so Inventor no
                // longer has the file in use. Errors from either step are ignored so the result
                // already chosen is returned.
                if (work != null)
                {
                    try
                    {
                        work.Close(true);
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    if (Directory.Exists(staging))
                    {
                        Directory.Delete(staging, true);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// An open document with that path, if there is one.
        /// </summary>
        private Document FindOpen(string path)
        {
            // Paths are compared in full and without regard to case. An error while going through
            // the documents gives null, which HasLaserSheet takes as not open and so opens the
            // file itself.
            try
            {
                foreach (Document document in _application.Documents)
                {
                    if (string.Equals(document.FullFileName, path, StringComparison.OrdinalIgnoreCase))
                    {
                        return document;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Steps, in order: check the input, add a default extension, find and activate the
        /// translator, fill the default options, apply the own ini for DWG or DXF, run adjust,
        /// create the folder, export, then normalise a DXF. Each stage ends in a failed result
        /// instead of throwing.
        /// </summary>
        private OperationResult Translate(Document document, string targetPath, string translatorId, string defaultExtension, Action<NameValueMap> adjust = null)
        {
            if (document == null)
            {
                return OperationResult.Fail(UiLanguage.T("No document."));
            }

            if (string.IsNullOrWhiteSpace(targetPath))
            {
                return OperationResult.Fail(UiLanguage.T("No target path."));
            }

            targetPath = EnsureExtension(targetPath, defaultExtension);

            TranslatorAddIn translator;
            try
            {
                // The cast with as gives null when the add-in is not a translator. An unknown id
                // throws, and the catch below turns that into a failed result.
                translator = _application.ApplicationAddIns.get_ItemById(translatorId) as TranslatorAddIn;
                if (translator == null)
                {
                    return OperationResult.Fail(UiLanguage.T("This export format is not available in this Inventor install."));
                }

                if (!translator.Activated)
                {
                    translator.Activate();
                }
            }
            catch (Exception ex)
            {
                return OperationResult.Fail(UiLanguage.F("Export translator unavailable: {0}", ex.Message));
            }

            try
            {
                if (!translator.SupportsSaveCopyAs)
                {
                    // The format is named from the target's extension, so ".igs" shows as "IGS
                    // export is not available."
                    return OperationResult.Fail(UiLanguage.F("{0} export is not available.", Path.GetExtension(targetPath).TrimStart('.').ToUpperInvariant()));
                }

                TransientObjects transients = _application.TransientObjects;
                TranslationContext context = transients.CreateTranslationContext();
                context.Type = IOMechanismEnum.kFileBrowseIOMechanism;

                NameValueMap options = transients.CreateNameValueMap();
                // This runs first so that the steps after it can overwrite the defaults it fills
                // in.
                PrepareOptions(translator, document, context, options);

                // DWG and DXF read their settings from an ini of our own.
                if (translatorId == DxfTranslator || translatorId == DwgTranslator)
                {
                    UseOwnAcadIni(options);
                }

                if (adjust != null)
                {
                    adjust(options);
                }

                DataMedium medium = transients.CreateDataMedium();
                medium.FileName = targetPath;

                string folder = Path.GetDirectoryName(targetPath);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // The translator writes to medium.FileName. The check for an existing file below
                // decides the result, not the absence of an error.
                translator.SaveCopyAs(document, context, options, medium);

                // Only DXF files are post-processed, and only if the translator actually wrote
                // one.
                if (translatorId == DxfTranslator && File.Exists(targetPath))
                {
                    DxfLineTypes.Normalize(targetPath);
                }

                return File.Exists(targetPath)
                    ? OperationResult.Success(targetPath)
                    : OperationResult.Fail(UiLanguage.T("The translator reported success but no file was written."));
            }
            catch (Exception ex)
            {
                return OperationResult.FromError(ex);
            }
        }

        /// <summary>
        /// Writes a settings file with the 2018 default settings for each
        /// .ini option whose file does not exist.
        /// </summary>
        private static void PrepareOptions(TranslatorAddIn translator, Document document, TranslationContext context, NameValueMap options)
        {
            // get_HasSaveCopyAsOptions also fills options with the translator's defaults. When it
            // returns false or throws, the options stay as they are.
            try
            {
                if (!translator.get_HasSaveCopyAsOptions(document, context, options))
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }

            // NameValueMap is 1-based, and SafeCount is read again on each pass. A count that
            // cannot be read gives 0 and skips the loop.
            for (int i = 1; i <= SafeCount(options); i++)
            {
                string name;
                try
                {
                    name = options.get_Name(i);
                }
                catch (Exception)
                {
                    continue;
                }

                // Only options whose names end in "IniFile", in any case, point at settings files.
                if (!name.EndsWith("IniFile", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string path;
                try
                {
                    path = options.get_Value(name) as string;
                }
                catch (Exception)
                {
                    continue;
                }

                // A settings file that already exists is left untouched. Only files that are
                // missing get the default content.
                if (string.IsNullOrWhiteSpace(path) || File.Exists(path))
                {
                    continue;
                }

                WriteDefaultAcadIni(path);
            }
        }

        /// <summary>
        /// Points every .ini option at one settings file of our own,
        /// written fresh on each export. When the translator offers no
        /// such option, one is added.
        /// </summary>
        private static void UseOwnAcadIni(NameValueMap options)
        {
            string path;
            try
            {
                // The file lives at LocalApplicationData\BrareTro\translator\export_acad.ini.
                path = Path.Combine(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrareTro"),
                    "translator");
                path = Path.Combine(path, "export_acad.ini");

                // Rewritten on every export, so the file is always the
                // current one.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                WriteDefaultAcadIni(path);

                // WriteDefaultAcadIni swallows its own errors, so this existence check is the only
                // sign of a failed write. On failure the options are left unchanged.
                if (!File.Exists(path))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "writing the DWG/DXF translator settings");
                return;
            }

            bool pointed = false;
            // Every IniFile option found is pointed at the same file. One option that cannot be
            // set does not stop the others.
            for (int i = 1; i <= SafeCount(options); i++)
            {
                string name;
                try
                {
                    name = options.get_Name(i);
                }
                catch (Exception)
                {
                    continue;
                }

                if (!name.EndsWith("IniFile", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                try
                {
                    options.set_Value(name, path);
                    pointed = true;
                }
                catch (Exception)
                {
                }
            }

            // When the translator listed no IniFile option, one named Export_Acad_IniFile is added
            // so the settings are still passed on.
            if (!pointed)
            {
                try
                {
                    options.Add("Export_Acad_IniFile", path);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns 0 when Count cannot be read, so the loops that use it run no passes.
        /// </summary>
        private static int SafeCount(NameValueMap options)
        {
            try
            {
                return options.Count;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Creates the folder if needed and writes fixed DWG/DXF export settings. Errors are
        /// swallowed, so callers that need the file must check that it exists.
        /// </summary>
        private static void WriteDefaultAcadIni(string path)
        {
            try
            {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                File.WriteAllText(path,
                    "[EXPORT SELECT OPTIONS]\r\n" +
                    "AUTOCAD VERSION=AutoCAD 2018\r\n" +
                    "CREATE AUTOCAD MECHANICAL=No\r\n" +
                    "USE TRANSMITTAL=No\r\n" +
                    "USE CUSTOMIZE=No\r\n" +
                    "CREATE LAYER GROUP=No\r\n" +
                    "PARTS ONLY=No\r\n" +
                    "REPLACE SPLINE=No\r\n" +
                    "CHORD TOLERANCE=0.001000\r\n" +
                    "[EXPORT PROPERTIES]\r\n" +
                    "SELECTED PROPERTIES=\r\n" +
                    "[EXPORT DESTINATION]\r\n" +
                    "SPACE=Model\r\n" +
                    "SCALING=Geometry\r\n" +
                    "ALL SHEETS=Y\r\n");
            }
            catch (Exception)
            {
            }
        }

        private static string EnsureExtension(string path, string extension)
        {
            // Only a path with no extension at all is changed. For example, "part" becomes
            // "part.stl", and "part.x" is kept as it is.
            return string.IsNullOrEmpty(Path.GetExtension(path)) ? path + extension : path;
        }
    }
}
