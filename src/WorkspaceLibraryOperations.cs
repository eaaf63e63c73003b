using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Inventor;
using BrareTro.Cad;
using BrareTro.Ui;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrareTro.Backend
{
    /// <summary>
    /// Opens library files invisibly in Inventor and keeps the ones it opened itself in _opened.
    /// They stay there until CloseLibraryFile, ReleaseAllExcept or Dispose closes them without
    /// saving. A document the user already had open is used but never entered there.
    /// </summary>
    public sealed class WorkspaceLibraryOperations : IDisposable
    {
        /// <summary>
        /// Kept lower case, because IsComponentFile compares the lower-cased extension with these
        /// entries exactly.
        /// </summary>
        private static readonly string[] ComponentExtensions = { ".ipt", ".iam" };

        private readonly Application _application;
        private bool _disposed;

        /// <summary>
        /// Keyed by full path, ignoring case. Holds only documents this class opened itself.
        /// </summary>
        private readonly Dictionary<string, Document> _opened =
            new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);

        public WorkspaceLibraryOperations(Application application)
        {
            if (application == null) { throw new ArgumentNullException("application"); }
            _application = application;
        }

        public OperationResult<IReadOnlyList<WorkspaceFile>> ListFiles(string folder, bool includeSubfolders)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                return OperationResult<IReadOnlyList<WorkspaceFile>>.Fail(UiLanguage.T("No folder selected."));
            }
            if (!Directory.Exists(folder))
            {
                return OperationResult<IReadOnlyList<WorkspaceFile>>.Fail(UiLanguage.F("Folder not found: {0}", folder));
            }

            List<WorkspaceFile> files = new List<WorkspaceFile>();
            try
            {
                SearchOption scope = includeSubfolders
                    ? SearchOption.AllDirectories
                    : SearchOption.TopDirectoryOnly;

                // A file's exact extension matches only one entry, so the two passes never list a
                // file twice.
                foreach (string extension in ComponentExtensions)
                {
                    // A pattern such as "*.ipt", with a three-letter extension, also matches
                    // longer extensions that begin with it. Each hit is therefore checked again
                    // below for an exact extension.
                    foreach (string path in Directory.EnumerateFiles(folder, "*" + extension, scope))
                    {
                        if (!IsComponentFile(path)) { continue; }
                        // A file that disappears or cannot be read after enumeration is skipped
                        // rather than failing the list.
                        WorkspaceFile file = Describe(path);
                        if (file != null) { files.Add(file); }
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // One unreadable subfolder ends the whole listing with this message, and no
                // partial list is returned.
                return OperationResult<IReadOnlyList<WorkspaceFile>>.Fail(UiLanguage.F("No permission to read that folder: {0}", ex.Message));
            }
            catch (Exception ex)
            {
                return OperationResult<IReadOnlyList<WorkspaceFile>>.FromError(ex);
            }

            // Sorted once, after both passes, by file name only. Parts and assemblies are
            // therefore mixed alphabetically, and equal names from different subfolders have no
            // set order.
            files.Sort(delegate (WorkspaceFile a, WorkspaceFile b)
            {
                return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            });

            return OperationResult<IReadOnlyList<WorkspaceFile>>.Success(files);
        }

        public OperationResult<Image> Preview(string path, int maxWidth, int maxHeight)
        {
            // The document stays open in _opened after the preview, so another preview of the same
            // file reuses it.
            OperationResult<Document> open = OpenLibraryFile(path);
            if (open.Failed) { return OperationResult<Image>.Fail(open.Message); }

            try
            {
                // The thumbnail stored with the document is used where there is one; otherwise the
                // document is rendered.
                Image picture = DocumentThumbnail.Get(open.Value, maxWidth, maxHeight);
                if (picture != null) {
                    return OperationResult<Image>.Success(picture);
                }

                return OperationResult<Image>.Success(DocumentThumbnail.Render(_application, open.Value, maxWidth, maxHeight));
            }
            catch (Exception ex)
            {
                return OperationResult<Image>.FromError(ex);
            }
        }

        /// <summary>
        /// How many documents are holding a file, as Inventor's File Manager counts them.
        /// </summary>
        public int ReferencedCount(string path)
        {
            try
            {
                return _application.FileManager.ReferencedDocumentCount(path);
            }
            catch (Exception)
            {
                return -1;   // cannot tell; never report this as "nothing holds it"
            }
        }

        /// <summary>
        /// Places a file into the assembly that is open in Inventor. The active document has to be
        /// that assembly.
        /// </summary>
        public OperationResult<string> PlaceIntoAssembly(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return OperationResult<string>.Fail(UiLanguage.T("No file selected."));
            }
            if (!File.Exists(path))
            {
                return OperationResult<string>.Fail(UiLanguage.F("The file no longer exists: {0}", path));
            }

            AssemblyDocument assembly;
            try
            {
                assembly = _application.ActiveDocument as AssemblyDocument;
            }
            catch (Exception ex)
            {
                return OperationResult<string>.FromError(ex);
            }
            if (assembly == null)
            {
                return OperationResult<string>.Fail(
                    UiLanguage.T("Place needs an assembly as the active document. Open or activate a .iam and try again."));
            }

            // An assembly that was never saved has no file name here, so the check below is
            // skipped for it.
            string assemblyPath = SafeFullFileName(assembly);
            if (!string.IsNullOrEmpty(assemblyPath)
                && string.Equals(assemblyPath, path, StringComparison.OrdinalIgnoreCase))
            {
                return OperationResult<string>.Fail(UiLanguage.T("An assembly cannot be placed inside itself."));
            }

            try
            {
                // Added as a new occurrence at the origin.
                Matrix placed = _application.TransientGeometry.CreateMatrix();

                ComponentOccurrence occurrence = assembly.ComponentDefinition.Occurrences.Add(path, placed);
                // The occurrence name is the value. It is empty where the name cannot be read, and
                // the placement still counts as done.
                return OperationResult<string>.Success(SafeOccurrenceName(occurrence),
                    UiLanguage.F("Placed at the origin: {0}", Path.GetFileName(path)));
            }
            catch (Exception ex)
            {
                return OperationResult<string>.FromError(ex);
            }
        }

        /// <summary>
        /// The folder a copy belongs in when nobody chooses one: the folder of the document Inventor has
        /// open, or, with nothing open, the project's workspace.
        /// </summary>
        public string ResolveProjectFolder()
        {
            // The folder of the saved active document comes first.
            try
            {
                // A new, unsaved active document has an empty file name and falls through to the
                // project workspace.
                Document active = _application.ActiveDocument;
                if (active != null)
                {
                    string path = SafeFullFileName(active);
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        string folder = Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) { return folder; }
                    }
                }
            }
            catch (Exception)
            {
            }

            // A failure while reading the active document is ignored, and the workspace is tried
            // next.
            try
            {
                string workspace = _application.DesignProjectManager.ActiveDesignProject.WorkspacePath;
                if (!string.IsNullOrWhiteSpace(workspace) && Directory.Exists(workspace)) { return workspace; }
            }
            catch (Exception)
            {
            }

            // Null means neither gave a folder that exists. CopyComponentToCore then fails with
            // the message asking for a saved document or a workspace path.
            return null;
        }

        /// <summary>
        /// Copies a component into a project folder, without Content Center.
        /// </summary>
        /// <remarks>
        /// For an assembly every referenced model is copied as well, and every reference in the copies is
        /// pointed at its own copy. Drawings named after a copied model are copied next to it and pointed
        /// at the copy. What was done is written to a log in the target folder.
        /// </remarks>
        /// <param name="newBareName">Its new name, without extension. Null, empty or white space keeps the source's.</param>
        /// <param name="copyImported">
        /// Whether imported source files are copied too; when off, the copy keeps reading the originals.
        /// </param>
        public OperationResult<ProjectDuplicate> CopyComponentTo(
            string path, string targetFolder, string newBareName = null, bool deep = true, bool copyImported = true)
        {
            // The using ends the session however the copy returns, including on the early failures
            // and on any exception.
            using (SilentSession.For(_application)) {
                return CopyComponentToCore(path, targetFolder, newBareName, deep, copyImported);
            }
        }

        // The copy drives Inventor: it opens each file, points its references at their copies and saves
        // it again, so the whole of it runs in a silent session.
        private OperationResult<ProjectDuplicate> CopyComponentToCore(
            string path, string targetFolder, string newBareName = null, bool deep = true, bool copyImported = true)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return OperationResult<ProjectDuplicate>.Fail(UiLanguage.T("No file selected."));
            }
            if (!File.Exists(path))
            {
                return OperationResult<ProjectDuplicate>.Fail(UiLanguage.F("The file no longer exists: {0}", path));
            }
            if (string.IsNullOrWhiteSpace(targetFolder))
            {
                return OperationResult<ProjectDuplicate>.Fail(
                    UiLanguage.T("No destination folder. Open (and save) a document in the job you are working on, or set a workspace path in the Inventor project."));
            }
            if (!Directory.Exists(targetFolder))
            {
                return OperationResult<ProjectDuplicate>.Fail(UiLanguage.F("Folder not found: {0}", targetFolder));
            }

            string extension = Path.GetExtension(path);
            // The source's extension is always kept. Example: "C:\Lib\Bracket.ipt" with
            // newBareName "Bracket-B" becomes "Bracket-B.ipt". With newBareName null it stays
            // "Bracket.ipt".
            string fileName = string.IsNullOrWhiteSpace(newBareName)
                ? Path.GetFileName(path)
                : newBareName + extension;

            string target = Path.Combine(targetFolder, fileName);
            // An existing file is never overwritten. Nothing has been copied or logged yet when
            // this fails.
            if (File.Exists(target))
            {
                return OperationResult<ProjectDuplicate>.Fail(UiLanguage.F("A file called {0} is already in that folder.", fileName));
            }
            if (string.Equals(target, path, StringComparison.OrdinalIgnoreCase))
            {
                return OperationResult<ProjectDuplicate>.Fail(UiLanguage.T("That is the source file itself — give the copy another name or folder."));
            }

            // Closes the source only where this class opened it, for example for a preview. A
            // source the user has open stays open.
            CloseLibraryFile(path);

            ProjectDuplicate outcome = new ProjectDuplicate { NewPath = target };
            outcome.Log.Source = path;
            outcome.Log.Target = target;

            try
            {
                // Overwrite is off, so a file that appears after the check above throws here and
                // is reported through the IOException branch.
                File.Copy(path, target, false);
                // A read-only source would give a read-only copy. The flag is cleared because the
                // assembly copy is opened and saved again when its references are repointed.
                File.SetAttributes(target, File.GetAttributes(target) & ~FileAttributes.ReadOnly);
                outcome.Log.Copied(path, target);
            }
            catch (IOException ex)
            {
                // Failing here returns before any log is written, so no log and no tree are left
                // behind.
                return OperationResult<ProjectDuplicate>.Fail(UiLanguage.F("Could not copy the file (is it open elsewhere?): {0}", ex.Message));
            }
            catch (UnauthorizedAccessException ex)
            {
                return OperationResult<ProjectDuplicate>.Fail(UiLanguage.F("No permission to write into the project folder: {0}", ex.Message));
            }
            catch (Exception ex)
            {
                return OperationResult<ProjectDuplicate>.FromError(ex);
            }

            // Each model and its copy: the drawings are pointed at the copy their model became.
            Dictionary<string, string> placed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { path, target }
            };

            // A part, or an assembly with deep off, is copied as one file and keeps referring to
            // the originals it uses. Only the drawing step below still runs.
            if (deep && IsAssemblyFile(path))
            {
                try
                {
                    // Tree entries are added to the one for the top file, so CopyDrawings also
                    // looks for the drawing of every copied child.
                    foreach (KeyValuePair<string, string> copied in CopyTree(path, target, targetFolder, outcome, copyImported))
                    {
                        placed[copied.Key] = copied.Value;
                    }
                }
                catch (Exception ex)
                {
                    // Files copied before the failure stay in the folder. The failure is recorded
                    // as a problem, and the copy still returns Success.
                    outcome.Problems.Add(UiLanguage.F("Reference tree: {0}", ex.Message));
                }
            }

            try
            {
                // Runs after the tree, so every child copy is known, and before the log is
                // written, so the log includes the drawings.
                CopyDrawings(placed, targetFolder, outcome);
            }
            catch (Exception ex)
            {
                outcome.Problems.Add(UiLanguage.F("Drawings: {0}", ex.Message));
            }

            // Every problem goes into the log as well.
            foreach (string p in outcome.Problems)
            {
                outcome.Log.Note("Problem: " + p);
            }
            // The log takes the copy's name without extension, e.g. "Bracket-B" for
            // "Bracket-B.iam".
            outcome.LogPath = outcome.Log.WriteTo(targetFolder, Path.GetFileNameWithoutExtension(target));

            // Success is returned even when there are problems; callers read those from
            // outcome.Problems and the log.
            return OperationResult<ProjectDuplicate>.Success(outcome, outcome.Describe());
        }

        /// <summary>
        /// Each model's drawing, copied next to the file its model became and pointed at it.
        /// </summary>
        /// <remarks>
        /// The drawing is opened from a temporary copy, so the original is never modified. Only a drawing
        /// that shows exactly the one model it is named after is copied; for any other the log says why.
        /// </remarks>
        private void CopyDrawings(Dictionary<string, string> models, string targetFolder, ProjectDuplicate outcome)
        {
            foreach (KeyValuePair<string, string> copied in models)
            {
                // Null means the source model has no drawing.
                string drawing = CompanionFileLookup.Find(copied.Key, CompanionKind.Drawing);
                if (drawing == null) { continue; }

                // Named after the copy, with the drawing's own extension. Example: "Bracket.ipt"
                // copied to "C:\Job\Bracket_1.ipt", with drawing "Bracket.idw", gives
                // "C:\Job\Bracket_1.idw".
                string target = Path.Combine(targetFolder,
                    Path.GetFileNameWithoutExtension(copied.Value) + Path.GetExtension(drawing));
                // An existing drawing is never overwritten, and this one is counted as not copied.
                if (File.Exists(target))
                {
                    outcome.Log.NotCopied(drawing, "a file called " + Path.GetFileName(target)
                        + " is already in the target folder");
                    outcome.DrawingsNotCopied++;
                    continue;
                }

                // Each drawing gets a fresh folder. The staged file keeps the drawing's own name
                // and cannot collide with another staged copy.
                string staging = Path.Combine(Path.GetTempPath(), "BrareTro copy " + Guid.NewGuid().ToString("N"));
                string away = Path.Combine(staging, Path.GetFileName(drawing));
                Document sheet = null;
                string whyNot = null;

                try
                {
                    Directory.CreateDirectory(staging);
                    File.Copy(drawing, away);
                    // Cleared so that the staged copy can be saved after its reference is
                    // replaced.
                    File.SetAttributes(away, File.GetAttributes(away) & ~FileAttributes.ReadOnly);

                    sheet = _application.Documents.Open(away, false);

                    // Collected into a list before any reference is replaced.
                    List<FileDescriptor> shown = new List<FileDescriptor>();
                    foreach (FileDescriptor r in sheet.File.ReferencedFileDescriptors) { shown.Add(r); }

                    List<string> names = shown.Select(delegate (FileDescriptor r)
                    {
                        return Path.GetFileName(SafeName(r));
                    }).ToList();

                    // Each of these three cases sets a reason. The staged file is then left
                    // unsaved and is discarded below.
                    if (shown.Count == 0)
                    {
                        whyNot = "it shows no model";
                    }
                    else if (shown.Count > 1)
                    {
                        whyNot = "it shows " + shown.Count + " models (" + string.Join(", ", names.ToArray())
                            + "); a drawing of more than one model is not copied";
                    }
                    else if (!string.Equals(Path.GetFileNameWithoutExtension(names[0]),
                        Path.GetFileNameWithoutExtension(drawing), StringComparison.OrdinalIgnoreCase))
                    {
                        whyNot = "it shows " + names[0] + ", not the model it is named after";
                    }
                    else
                    {
                        FileDescriptor reference = shown[0];

                        // Only replaced where the drawing does not already point at the copy.
                        if (!string.Equals(SafeName(reference), copied.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            reference.ReplaceReference(copied.Value);
                        }
                        // Saved even where the reference already pointed at the copy. Only the
                        // staged copy is written.
                        sheet.Save();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while staging, opening, replacing or saving becomes the reason,
                    // so the staged copy is not moved.
                    whyNot = "it could not be pointed at the copy: " + ex.Message;
                }
                finally
                {
                    if (sheet != null)
                    {
                        // Closed without saving again, since what is kept was saved above. A
                        // failure to close is ignored so that the move and the cleanup still run.
                        try { sheet.Close(true); }
                        catch (Exception) { }
                    }
                }

                // The move comes only after the document is closed, since Inventor holds the file
                // while it is open.
                try
                {
                    if (whyNot == null)
                    {
                        // The move fails if a file of that name has appeared since the check
                        // above, and the drawing is then logged as not copied.
                        File.Move(away, target);
                        outcome.Log.DrawingCopied(drawing, target);
                        outcome.DrawingsCopied++;
                    }
                    else
                    {
                        outcome.Log.NotCopied(drawing, whyNot);
                        outcome.DrawingsNotCopied++;
                    }
                }
                catch (Exception ex)
                {
                    outcome.Log.NotCopied(drawing, ex.Message);
                    outcome.DrawingsNotCopied++;
                }
                finally
                {
                    // The staging folder is removed in every case, whether the drawing was moved
                    // out or not.
                    try { if (Directory.Exists(staging)) { Directory.Delete(staging, true); } }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>Its path, where there is one; empty where the drawing shows nothing to name.</summary>
        private static string SafeName(FileDescriptor reference)
        {
            // An empty name never matches a model's name, so a drawing like this is reported as
            // showing another model.
            try { return reference.FullFileName ?? string.Empty; }
            catch (Exception) { return string.Empty; }
        }

        /// <summary>
        /// Copies every model the assembly refers to, and every model those refer to, and points the
        /// copies and the assembly at each other. Returns each source path mapped to its copy; empty when
        /// there was nothing to copy.
        /// </summary>
        private Dictionary<string, string> CopyTree(
            string source, string assemblyCopy, string targetFolder, ProjectDuplicate outcome, bool copyImported)
        {
            // Maps each full source path to the full path of its copy, ignoring case. Imported
            // source files go in too, so the files that read them are pointed at their copies.
            Dictionary<string, string> copies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Design Accelerator files that are left where they are, by file name.
            Dictionary<string, string> accelerators = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            IReadOnlyList<ReferencedFile> references = ReferencedFilesOf(source);

            // Frame Generator members and skeletons share a frame id in their file names. Where any file of
            // a frame is already in the target folder, the whole frame takes one fresh id.
            Dictionary<string, string> recopiedFrames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Files whose names hold no frame id fall under the empty key and are skipped below.
            foreach (IGrouping<string, ReferencedFile> frame in references
                .Where(delegate (ReferencedFile r) { return r.FrameRole == "FrameMemberDoc" || r.FrameRole == "SkeletonDoc"; })
                .GroupBy(delegate (ReferencedFile r)
                {
                    return GeneratedComponents.FrameIdOf(Path.GetFileNameWithoutExtension(r.Path)) ?? string.Empty;
                }))
            {
                if (frame.Key.Length == 0) { continue; }

                // One file of the frame already in the target folder is enough to rename them all,
                // so members and skeleton go on sharing one id.
                bool needsFreshId = frame.Any(delegate (ReferencedFile r)
                {
                    return File.Exists(Path.Combine(targetFolder, Path.GetFileName(r.Path)));
                });
                if (!needsFreshId) { continue; }

                string freshId = GeneratedComponents.NewFrameId();
                foreach (ReferencedFile r in frame)
                {
                    // Holds a file name, not a path. FreeTargetPath still numbers it where even
                    // the renamed file is taken.
                    recopiedFrames[r.Path] = GeneratedComponents.WithFrameId(
                        Path.GetFileNameWithoutExtension(r.Path), freshId) + Path.GetExtension(r.Path);
                }
                outcome.Log.Note("Frame Generator frame id " + frame.Key + " is already in the target folder: this copy's members and skeleton take the new id " + freshId + ".");
            }

            // ReferencedFilesOf lists imported files first, so they are handled before the models
            // that read them.
            foreach (ReferencedFile reference in references)
            {
                // An imported source file is copied once however many parts read it. With copying
                // imported files off, the copy keeps reading the original and the log says so.
                if (reference.Imported)
                {
                    if (copies.ContainsKey(reference.Path)) { continue; }
                    if (!copyImported)
                    {
                        outcome.Log.NotCopied(reference.Path, "an imported component reads it; the copy keeps reading this file (the option to copy imported files was off)");
                        continue;
                    }
                }
                else if (!IsComponentFile(reference.Path) || !File.Exists(reference.Path))
                {
                    // Only existing .ipt and .iam files go on from here. Imported files skip this
                    // check whatever their extension.
                    continue;
                }

                if (copies.ContainsKey(reference.Path)) { continue; }

                // A Design Accelerator file is left where it is, and the copies keep using it.
                if (reference.Accelerator != null)
                {
                    // Keyed by file name, the way CopyOf looks it up. Of two accelerator files
                    // with one name, the later one in the list wins.
                    accelerators[Path.GetFileName(reference.Path)] = reference.Path;
                    outcome.AcceleratorLeft++;
                    outcome.Log.NotCopied(reference.Path, "Design Accelerator " + reference.Accelerator + "; the copy keeps using this file");
                    continue;
                }

                try
                {
                    // A frame file that needed a fresh id takes its new name; anything else keeps its own,
                    // numbered where the name is taken.
                    string recopied;
                    string name = recopiedFrames.TryGetValue(reference.Path, out recopied)
                        ? FreeTargetPath(targetFolder, recopied)
                        : FreeTargetPath(targetFolder, Path.GetFileName(reference.Path));

                    // Overwrite is off, so a name that was free at the check but is taken by now
                    // throws here and becomes a problem.
                    File.Copy(reference.Path, name, false);
                    File.SetAttributes(name, File.GetAttributes(name) & ~FileAttributes.ReadOnly);
                    copies[reference.Path] = name;
                    outcome.CopiedChildren++;
                    outcome.Log.Copied(reference.Path, name);
                    if (reference.FrameRole == "FrameDoc")
                    {
                        outcome.FramesCopied++;
                        outcome.Log.Note("Frame Generator frame " + Path.GetFileName(reference.Path) + ": copied with its members and skeleton; its members are re-pointed inside the copied frame assembly.");
                    }
                }
                catch (Exception ex)
                {
                    // A file that failed to copy is not in copies, so references to it stay on the
                    // original.
                    outcome.Problems.Add(Path.GetFileName(reference.Path) + ": " + ex.Message);
                }
            }

            // With nothing copied and nothing held, the assembly copy is not opened at all and
            // keeps its original references.
            if (copies.Count == 0 && accelerators.Count == 0) { return copies; }

            // The assembly copy comes first, then every child copy, so references at every level
            // point at copies.
            List<string> touched = new List<string> { assemblyCopy };
            touched.AddRange(copies.Values);

            foreach (string file in touched)
            {
                Repoint(file, copies, accelerators, outcome);
            }

            return copies;
        }

        /// <summary>
        /// Every file a document refers to: imported source files first, then every referenced model.
        /// Embedded documents are not listed.
        /// </summary>
        private IReadOnlyList<ReferencedFile> ReferencedFilesOf(string path)
        {
            List<ReferencedFile> references = new List<ReferencedFile>();

            // A file that cannot be opened gives an empty list, and so nothing to copy.
            OperationResult<Document> opened = OpenLibraryFile(path);
            if (opened.Failed) { return references; }

            try
            {
                // Design Accelerator documents, and for an accelerator assembly the files it is built
                // from, each with the name the log gives it.
                Dictionary<string, string> accelerators = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // AllReferencedDocuments covers references at every level, not only direct
                // children.
                foreach (Document referenced in opened.Value.AllReferencedDocuments)
                {
                    if (!GeneratedComponents.IsDesignAccelerator(referenced)) { continue; }

                    string acceleratorName = Path.GetFileName(SafeFullFileName(referenced));
                    // Keyed by full path. An accelerator's own name always wins over a "part of"
                    // name, because this line overwrites and the one below only fills gaps.
                    accelerators[SafeFullFileName(referenced)] = acceleratorName;

                    if (referenced.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
                    {
                        foreach (object built in referenced.AllReferencedDocuments)
                        {
                            string part = SafeFullFileName((Document)built);
                            if (!accelerators.ContainsKey(part))
                            {
                                accelerators[part] = "part of " + acceleratorName;
                            }
                        }
                    }
                }

                // Imported source files are collected from the document and every document it
                // references, each file once.
                List<Document> reaches = new List<Document>();
                reaches.Add(opened.Value);
                foreach (Document d in opened.Value.AllReferencedDocuments) { reaches.Add(d); }

                foreach (Document d in reaches)
                {
                    // Embedded documents are passed over, and their imported files are not listed.
                    if (ImportedFiles.IsEmbedded(SafeFullFileName(d))) { continue; }

                    foreach (string imported in ImportedFiles.SourcesOf(d))
                    {
                        // Compared ignoring case, so a file reached through several documents is
                        // listed once.
                        if (!references.Any(delegate (ReferencedFile r) { return string.Equals(r.Path, imported, StringComparison.OrdinalIgnoreCase); }))
                        {
                            references.Add(new ReferencedFile { Path = imported, Imported = true });
                        }
                    }
                }

                // Every referenced model, with its Design Accelerator name and its Frame Generator role.
                foreach (Document referenced in opened.Value.AllReferencedDocuments)
                {
                    string referencedPath = SafeFullFileName(referenced);
                    // A document without a file name, or an embedded one, is not listed.
                    if (string.IsNullOrEmpty(referencedPath) || ImportedFiles.IsEmbedded(referencedPath)) { continue; }

                    string accelerator;
                    accelerators.TryGetValue(referencedPath, out accelerator);

                    references.Add(new ReferencedFile { Path = referencedPath, Accelerator = accelerator,
                        FrameRole = GeneratedComponents.FrameRole(referenced) });
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Also runs after a failure, so what was gathered up to that point is returned,
                // and the source is closed where this class opened it.
                CloseLibraryFile(path);
            }

            return references;
        }

        /// <summary>
        /// Opens one file that has been copied, repoints every reference whose target has a copy at
        /// that copy, saves, closes.
        /// </summary>
        /// <param name="copyPath">Full path of the file to open and change.</param>
        /// <param name="copies">Map of full source path -> full path of the new copy, built with
        /// StringComparer.OrdinalIgnoreCase.</param>
        /// <param name="leftBehind">File name -> path of a file that is not copied; references to it
        /// are held to that path.</param>
        private void Repoint(string copyPath, Dictionary<string, string> copies,
            Dictionary<string, string> leftBehind, ProjectDuplicate outcome)
        {
            Document document = null;

            // Copies by file name, only where the name belongs to a single source file.
            Dictionary<string, string> byName = copies
                .GroupBy(delegate (KeyValuePair<string, string> pair) { return Path.GetFileName(pair.Key); }, StringComparer.OrdinalIgnoreCase)
                .Where(delegate (IGrouping<string, KeyValuePair<string, string>> group) { return group.Count() == 1; })
                .ToDictionary(delegate (IGrouping<string, KeyValuePair<string, string>> group) { return group.Key; }, delegate (IGrouping<string, KeyValuePair<string, string>> group) { return group.First().Value; }, StringComparer.OrdinalIgnoreCase);

            try
            {
                // If opening or saving fails, that is one problem entry, and the caller goes on
                // with the next file.
                document = _application.Documents.Open(copyPath, false);
                bool changed = false;

                // In an assembly each occurrence is replaced by its copy.
                if (document is AssemblyDocument assembly)
                {
                    foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences)
                    {
                        string current;
                        // An occurrence whose reference cannot be read is left as it is.
                        try { current = occurrence.ReferencedDocumentDescriptor.FullDocumentName; }
                        catch (Exception) { continue; }

                        string replacement = CopyOf(current, copies, byName, leftBehind);
                        if (replacement == null) { continue; }

                        try
                        {
                            // Only this occurrence is replaced, not all of them; every occurrence
                            // is visited in turn anyway.
                            occurrence.Replace(replacement, false);
                            outcome.Repointed++;
                            changed = true;
                        }
                        catch (Exception ex)
                        {
                            outcome.Problems.Add(Path.GetFileName(copyPath) + " → " + Path.GetFileName(replacement) + ": " + ex.Message);
                        }
                    }

                    // The files the assembly itself imports are pointed at their copies as well.
                    foreach (FileDescriptor reference in document.File.ReferencedFileDescriptors)
                    {
                        string filePath;
                        try { filePath = reference.FullFileName; }
                        catch (Exception) { continue; }
                        // Only import sources are handled here, because the model references were
                        // handled through the occurrences.
                        if (!ImportedFiles.IsImportSource(filePath)) { continue; }

                        string replacement = CopyOf(filePath, copies, byName, leftBehind);
                        if (replacement == null) { continue; }

                        try
                        {
                            reference.ReplaceReference(replacement);
                            outcome.Repointed++;
                            changed = true;
                        }
                        catch (Exception ex)
                        {
                            outcome.Problems.Add(Path.GetFileName(copyPath) + " → " + Path.GetFileName(replacement) + ": " + ex.Message);
                        }
                    }
                }
                else
                {
                // Anything else has no occurrences, so its file references are replaced directly.
                foreach (FileDescriptor reference in document.File.ReferencedFileDescriptors)
                {
                    string referencedPath;
                    try { referencedPath = reference.FullFileName; }
                    catch (Exception) { continue; }

                    string replacement = CopyOf(referencedPath, copies, byName, leftBehind);
                    if (replacement == null) { continue; }

                    try
                    {
                        reference.ReplaceReference(replacement);
                        outcome.Repointed++;
                        changed = true;
                    }
                    catch (Exception ex)
                    {
                        outcome.Problems.Add(Path.GetFileName(copyPath) + " → " + Path.GetFileName(replacement) + ": " + ex.Message);
                    }
                }
                }

                // Saved only when something was changed.
                if (changed) { MasterPositional.Save(document); }
            }
            catch (Exception ex)
            {
                outcome.Problems.Add(Path.GetFileName(copyPath) + ": " + ex.Message);
            }
            finally
            {
                if (document != null)
                {
                    // Closed without saving, so a change that was not saved is dropped.
                    try { document.Close(true); }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Returns the path a reference should point at, or null to leave it as it is.
        /// </summary>
        private static string CopyOf(string current, Dictionary<string, string> copies, Dictionary<string, string> byName, Dictionary<string, string> leftBehind)
        {
            if (string.IsNullOrEmpty(current)) { return null; }

            // A file the copy keeps on purpose is held to it instead of being pointed at a copy of its
            // own: a reference that exists nowhere is broken, which is what this step would have made it.
            string held;
            // The held check comes before the copies, so a held file name wins over any copy of
            // the same name. Example: with "Gear.ipt" held at "C:\Lib\DA\Gear.ipt", a reference to
            // that exact path returns null and is left alone. A reference to "C:\Old\Gear.ipt"
            // returns the held path.
            if (leftBehind.TryGetValue(Path.GetFileName(current), out held))
            {
                return string.Equals(current, held, StringComparison.OrdinalIgnoreCase) ? null : held;
            }

            string replacement;
            // The exact path is tried first, and byName catches a reference stored under another
            // folder. A name that two source files share is kept out of byName. Such a reference
            // is left alone unless its exact path matches.
            if (!copies.TryGetValue(current, out replacement) && !byName.TryGetValue(Path.GetFileName(current), out replacement))
            {
                return null;
            }

            // Equal means there is nothing to change, and writing the same name back would only dirty the
            // file.
            return string.Equals(current, replacement, StringComparison.OrdinalIgnoreCase) ? null : replacement;
        }

        /// <summary>
        /// Picks the first free name in folder for a file that is about to be copied in.
        /// Plain fileName first; otherwise NAME_1.EXT, NAME_2.EXT, ... up to NAME_999.EXT. Never
        /// overwrites - the caller copies to the returned path directly.
        /// </summary>
        /// <param name="folder">Destination folder for this copy tree.</param>
        /// <param name="fileName">Intended file name in folder.</param>
        /// <returns>Full path of an unused file name in folder (first candidate that does not exist).</returns>
        private static string FreeTargetPath(string folder, string fileName)
        {
            string target = Path.Combine(folder, fileName);
            if (!File.Exists(target)) { return target; }

            string stem = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);

            // Example: with "Pin.ipt" and "Pin_1.ipt" taken, "Pin_2.ipt" is returned.
            for (int index = 1; index < 1000; index++)
            {
                target = Path.Combine(folder, stem + "_" + index + extension);
                if (!File.Exists(target)) { return target; }
            }

            // This fails only the one file; CopyTree records it as a problem and goes on.
            throw new IOException("Could not find a free name for " + fileName + " in " + folder + " (tried 999 variations).");
        }

        private static bool IsComponentFile(string path)
        {
            // A null path gives a null extension, which is treated as none.
            string extension = (Path.GetExtension(path) ?? string.Empty).ToLowerInvariant();
            foreach (string known in ComponentExtensions)
            {
                if (extension == known) { return true; }
            }
            return false;
        }

        private static bool IsAssemblyFile(string path)
        {
            return string.Equals(Path.GetExtension(path), ".iam", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds one row for a component file, or returns null when the file cannot be read.
        /// </summary>
        /// <param name="path">Full path to the component file.</param>
        /// <returns>A <see cref="WorkspaceFile"/> describing name/size/modified/assembly flag.</returns>
        private static WorkspaceFile Describe(string path)
        {
            try
            {
                FileInfo info = new FileInfo(path);
                return new WorkspaceFile
                {
                    Path = path,
                    Name = info.Name,
                    SizeBytes = info.Length,
                    Modified = info.LastWriteTime,
                    IsAssembly = IsAssemblyFile(path)
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        private OperationResult<Document> OpenLibraryFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return OperationResult<Document>.Fail(UiLanguage.T("No file selected."));
            }
            // Checked before the cache, so a cached document is never returned for a file that has
            // since been deleted.
            if (!File.Exists(path))
            {
                return OperationResult<Document>.Fail(UiLanguage.F("File not found: {0}", path));
            }

            Document already;
            if (_opened.TryGetValue(path, out already))
            {
                return OperationResult<Document>.Success(already);
            }

            // If the user already has this exact file open in Inventor, reuse that view
            // instead of fighting the active-document rules with a second Open.
            Document userOpen = FindUserOpen(path);
            // A document the user opened is not entered in _opened, so CloseLibraryFile and
            // Dispose never close it.
            if (userOpen != null)
            {
                return OperationResult<Document>.Success(userOpen);
            }

            try
            {
                Document document = _application.Documents.Open(path, false);
                // Only documents opened here are cached.
                _opened[path] = document;
                return OperationResult<Document>.Success(document);
            }
            catch (Exception ex)
            {
                return OperationResult<Document>.Fail(UiLanguage.F("Could not open {0}: {1}", Path.GetFileName(path), ex.Message));
            }
        }

        /// <summary>
        /// Returns the already-open document whose path matches, or null when none of the
        /// open documents match. Matching is by full file path, ignoring case.
        /// </summary>
        private Document FindUserOpen(string path)
        {
            try
            {
                foreach (Document document in _application.Documents)
                {
                    if (string.Equals(SafeFullFileName(document), path, StringComparison.OrdinalIgnoreCase))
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
        /// Closes only the temp-opened document for path; documents the user opened themselves
        /// stay open.
        /// </summary>
        private void CloseLibraryFile(string path)
        {
            Document document;
            if (path == null || !_opened.TryGetValue(path, out document))
            {
                return;
            }

            _opened.Remove(path);
            try
            {
                document.Close(true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes every temp-opened document except the one for keepPath.
        /// </summary>
        public void ReleaseAllExcept(string keepPath)
        {
            // Keys are collected first because CloseLibraryFile removes entries from _opened, and
            // a dictionary cannot change while it is enumerated. A null keepPath closes every one.
            List<string> toClose = new List<string>();
            foreach (KeyValuePair<string, Document> pair in _opened)
            {
                if (!string.Equals(pair.Key, keepPath, StringComparison.OrdinalIgnoreCase))
                {
                    toClose.Add(pair.Key);
                }
            }

            foreach (string path in toClose)
            {
                CloseLibraryFile(path);
            }
        }

        private static string SafeOccurrenceName(ComponentOccurrence occurrence)
        {
            try
            {
                return occurrence.Name;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string SafeFullFileName(Document document)
        {
            try
            {
                return document.FullFileName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Each document is closed without saving. A failure is ignored so the rest still
            // close, and a second Dispose does nothing.
            foreach (Document document in new List<Document>(_opened.Values))
            {
                try
                {
                    document.Close(true);
                }
                catch (Exception)
                {
                }
            }
            _opened.Clear();
        }

        /// <summary>
        /// When Imported is true, Path is an imported source file and the other fields stay unset.
        /// Accelerator is null for anything not from Design Accelerator. FrameRole is compared with
        /// "FrameMemberDoc", "SkeletonDoc" and "FrameDoc".
        /// </summary>
        private sealed class ReferencedFile
        {
            public string Path;
            public string Accelerator;
            public string FrameRole;
            public bool Imported;
        }
    }
}
