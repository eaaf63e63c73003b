using System;
using System.Collections.Generic;
using BrareTro.Cad;
using BrareTro.Diagnostics;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// What a rename touched. The UI prints this.
    /// </summary>
    public sealed class RenameOutcome
    {
        public string NewPartPath { get; set; }
        public string NewDrawingPath { get; set; }

        // True when a drawing under the same name was found and its reference repointed.
        public bool DrawingProcessed { get; set; }
        /// <summary>
        /// Can be set together with DrawingProcessed when the drawing was saved but its views were
        /// not repointed.
        /// </summary>
        public string DrawingProblem { get; set; }
        /// <summary>
        /// Set only when a drawing was asked for and none was found beside the old part.
        /// </summary>
        public bool NoDrawingFound { get; set; }

        /// <summary>Files that use the part and were saved under the new reference.</summary>
        public int UsersSaved { get; set; }

        /// <summary>Files that use it and could NOT be saved. The user has to know, not assume.</summary>
        public List<string> UsersNotSaved { get; } = new List<string>();

        /// <summary>
        /// The main assembly named for this rename, so that it gets updated too. "Updated" means
        /// the reference inside it now points at the new file and the file has been saved.
        /// Null when no main assembly was given.
        /// </summary>
        public string MainAssembly { get; set; }

        /// <summary>False when the named file does not use the part at all and was left alone.</summary>
        public bool MainAssemblyUsesIt { get; set; }

        /// <summary>True when this rename opened the main assembly; it is closed again afterwards.</summary>
        public bool MainAssemblyOpened { get; set; }

        public override string ToString()
        {
            string line = UiLanguage.F("Part: {0}", System.IO.Path.GetFileName(NewPartPath));
            if (MainAssembly != null)
                line += MainAssemblyUsesIt
                    ? UiLanguage.F("  —  main assembly {0} updated.", System.IO.Path.GetFileName(MainAssembly))
                    : UiLanguage.F("  —  main assembly {0} does not use it.", System.IO.Path.GetFileName(MainAssembly));
            if (DrawingProcessed) line += UiLanguage.F("  +  Drawing: {0}", System.IO.Path.GetFileName(NewDrawingPath));
            if (DrawingProblem != null) line += UiLanguage.F("  —  drawing: {0}", DrawingProblem);
            if (NoDrawingFound) line += UiLanguage.T("  —  no drawing with its name was found beside it.");
            if (UsersSaved > 0) line += UiLanguage.F("  —  {0} open file(s) that use it saved.", UsersSaved);
            if (UsersNotSaved.Count > 0)
                line += UiLanguage.F("  —  NOT saved, still on the old file: {0}. Save them yourself.", string.Join(", ", UsersNotSaved));
            return line;
        }
    }

    /// <summary>
    /// What a duplicate touched: up to two new files (the part and its drawing) and the occurrence
    /// the user selected, which can now point at the part that was saved as a copy.
    /// </summary>
    public sealed class DuplicateOutcome
    {
        public string NewPartPath { get; set; }
        public string NewDrawingPath { get; set; }
        public bool DrawingCopied { get; set; }
        public bool OccurrenceReplaced { get; set; }

        public string DrawingProblem { get; set; }
        public string OccurrenceProblem { get; set; }

        public override string ToString()
        {
            string line = UiLanguage.F("Copy: {0}", System.IO.Path.GetFileName(NewPartPath));
            if (DrawingCopied) line += UiLanguage.F("  +  Drawing: {0}", System.IO.Path.GetFileName(NewDrawingPath));
            else if (DrawingProblem != null) line += UiLanguage.F("  (drawing: {0})", DrawingProblem);
            if (OccurrenceReplaced) line += UiLanguage.T("  —  the selected component now uses the copy.");
            // When the component was switched, a problem here comes from saving the files that use
            // the copy, hence the plainer wording.
            if (OccurrenceProblem != null)
                line += OccurrenceReplaced
                    ? UiLanguage.F("  —  {0}", OccurrenceProblem)
                    : UiLanguage.F("  —  component not switched: {0}", OccurrenceProblem);
            return line;
        }
    }

    /// <summary>
    /// Rename and duplicate a part document together with its companions, repairing the files that
    /// use it.
    /// </summary>
    public sealed class RenameOperations
    {
        private readonly Inventor.Application _application;

        public RenameOperations(Inventor.Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            _application = application;
        }

        // ------------------------------------------------------------------
        // Rename
        // ------------------------------------------------------------------

        /// <summary>
        /// Save the part under a new name and take the drawing made from it along.
        ///
        /// The drawing is opened, its references are repointed at the new part, and it is saved
        /// under the new name beside it.
        ///
        /// Any open file that uses the part is saved afterwards, or the reference stays on the old
        /// name. All of it runs inside a SilentSession.
        ///
        /// <paramref name="mainAssemblyPath"/> names the main assembly. It is opened (when it is
        /// not already open) so that its reference to the part is repointed and it is saved.
        /// </summary>
        /// <param name="stampPartNumber">
        /// Write the new name into the part's Part Number iProperty when it differs from the old
        /// file name.
        /// </param>
        public OperationResult<RenameOutcome> Rename(
            Inventor.Document document,
            string newBareName,
            string destinationFolder,
            bool processDrawing,
            bool saveUsers = true,
            string mainAssemblyPath = null,
            bool stampPartNumber = true)
        {
            // The session is disposed only after RenameCore has returned its result, on every
            // early failure too.
            using (SilentSession.For(_application))
                return RenameCore(document, newBareName, destinationFolder, processDrawing, saveUsers, mainAssemblyPath, stampPartNumber);
        }

        private OperationResult<RenameOutcome> RenameCore(
            Inventor.Document document,
            string newBareName,
            string destinationFolder,
            bool processDrawing,
            bool saveUsers = true,
            string mainAssemblyPath = null,
            bool stampPartNumber = true)
        {
            if (document == null) return OperationResult<RenameOutcome>.Fail(UiLanguage.T("No document."));
            if (string.IsNullOrWhiteSpace(newBareName)) return OperationResult<RenameOutcome>.Fail(UiLanguage.T("The new name is empty."));
            if (string.IsNullOrWhiteSpace(destinationFolder)) return OperationResult<RenameOutcome>.Fail(UiLanguage.T("No destination folder."));

            string oldPartPath;
            // Read in its own try. An empty name means the document has never been saved, so there
            // is no extension or folder to work from.
            try { oldPartPath = document.FullFileName; }
            catch (Exception ex) { return OperationResult<RenameOutcome>.FromError(ex); }
            if (string.IsNullOrEmpty(oldPartPath))
                return OperationResult<RenameOutcome>.Fail(UiLanguage.T("Save it once before renaming it."));

            try
            {
                // The folder is created before the name conflict is checked.
                if (!System.IO.Directory.Exists(destinationFolder))
                    System.IO.Directory.CreateDirectory(destinationFolder);

                // The extension comes from the old file: "C:\p\Bracket.ipt" renamed "Bracket-2"
                // into "D:\q" gives "D:\q\Bracket-2.ipt".
                string newPartPath = System.IO.Path.Combine(
                    destinationFolder,
                    newBareName + System.IO.Path.GetExtension(oldPartPath));

                // Checks the bare name with both .ipt and .iam in the destination, whatever the
                // part's own extension. So "Bracket-2" is refused in "D:\q" if
                // "D:\q\Bracket-2.iam" exists. Drawings are checked separately later.
                string conflict = FirstConflict(destinationFolder, newBareName);
                if (conflict != null)
                    return OperationResult<RenameOutcome>.Fail(
                        UiLanguage.F("A file with that name already exists: {0}", conflict));

                RenameOutcome outcome = new RenameOutcome { NewPartPath = newPartPath };

                // The main assembly is opened before anything is renamed, while every reference
                // still says what it said when it was built.
                Inventor.Document mainAssembly = null;
                // Only with saveUsers. Without it nothing would save the assembly, so it is not
                // opened at all.
                if (saveUsers && !string.IsNullOrWhiteSpace(mainAssemblyPath))
                {
                    // A problem with the main assembly fails the whole rename before the part is
                    // touched.
                    string problem = OpenMainAssembly(mainAssemblyPath, oldPartPath, outcome, out mainAssembly);
                    if (problem != null) return OperationResult<RenameOutcome>.Fail(problem);
                }

                try
                {
                    // An Express document has no geometry, so the files that use the part could
                    // not follow the new name. Refused before touching disk.
                    List<string> express = ExpressMode.ExpressUsersOf(_application, new[] { oldPartPath });
                    // Checked before SaveAs, so a refusal leaves every file as it was.
                    if (express.Count > 0)
                        return OperationResult<RenameOutcome>.Fail(
                            UiLanguage.F("Open in Express mode, so it may not follow the new name: {0}. Use Load Full on it and rename again.", string.Join(", ", express)));

                    // SaveAs, not Close-and-rename: the open document moves to the new file.
                    MasterPositional.SaveAs(document, newPartPath, false);

                    // The new name goes into Part Number unless it already matches the old file
                    // name. A read-only or absent property leaves the rename standing.
                    if (stampPartNumber
                        && !string.Equals(
                                System.IO.Path.GetFileNameWithoutExtension(oldPartPath),
                                newBareName, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // The same property set id is written in StampPartNumber. Both must
                            // name the same set for Rename and Duplicate to stamp the same
                            // property.
                            const string designTracking = "{32853F0F-3444-11D1-9E93-0060B03C1CA6}";
                            // Saved only when Write returns true; otherwise the document stays as
                            // SaveAs wrote it.
                            if (DocumentProperties.Write(document, designTracking, "Part Number", newBareName))
                                document.Save();
                        }
                        catch (Exception)
                        {
                            // Read-only or absent on this document: the rename stands without it.
                        }
                    }

                    if (processDrawing)
                    {
                        // Runs after SaveAs, so a drawing that is already open may reference the
                        // new path. RedirectReference matches either path.
                        string newDrawingPath = ProcessDrawing(oldPartPath, newPartPath, newBareName, destinationFolder, outcome);
                        if (newDrawingPath != null)
                        {
                            outcome.NewDrawingPath = newDrawingPath;
                            outcome.DrawingProcessed = true;
                        }
                    }

                    // The renamed part is passed as except and the new drawing as skip, since the
                    // drawing was already saved in ProcessDrawing. A null drawing path is ignored
                    // by SaveUsersOf.
                    if (saveUsers)
                        outcome.UsersSaved = SaveUsersOf(
                            new[] { newPartPath },
                            outcome.UsersNotSaved,
                            document,
                            outcome.NewDrawingPath);

                    return OperationResult<RenameOutcome>.Success(outcome);
                }
                finally
                {
                    // An assembly this rename opened is closed again, now that it has been saved.
                    if (mainAssembly != null && outcome.MainAssemblyOpened)
                    {
                        // Close(true) skips saving, so any save the assembly gets comes from
                        // SaveUsersOf before this point. An assembly that was already open is not
                        // closed, because MainAssemblyOpened stays false for it.
                        try { mainAssembly.Close(true); }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception ex) { return OperationResult<RenameOutcome>.FromError(ex); }
        }

        // ------------------------------------------------------------------
        // The main assembly
        // ------------------------------------------------------------------

        // Inventor writes the new reference inside the assembly as the file is saved under its
        // new name. Opening the main assembly is what lets SaveUsersOf find it among the open
        // documents and save it with the new reference.

        private string OpenMainAssembly(string path, string oldPartPath, RenameOutcome outcome,
                                        out Inventor.Document main)
        {
            main = null;

            if (!System.IO.File.Exists(path))
                return UiLanguage.F("The main assembly was not found: {0}", path);

            if (!string.Equals(System.IO.Path.GetExtension(path), ".iam", StringComparison.OrdinalIgnoreCase))
                return UiLanguage.F("The main assembly is not an assembly file: {0}", path);

            outcome.MainAssembly = path;

            // An assembly the user already has open is used as it is and is never closed by this
            // rename.
            main = FindOpen(path);
            if (main == null)
            {
                // Full even over a remembered Express request: the file has to be read to be
                // rewritten, and this runs under a silent session.
                try
                {
                    main = ExpressMode.OpenFull(_application, path);
                    outcome.MainAssemblyOpened = true;
                }
                catch (Exception ex)
                {
                    return UiLanguage.F("The main assembly could not be opened: {0}", ex.Message);
                }
            }

            // An Express assembly has its components but no file behind them, so it cannot be
            // updated.
            if (ExpressMode.IsExpress(main))
            {
                // Only a document opened here is closed; one the user had open stays open.
                if (outcome.MainAssemblyOpened)
                    try { main.Close(true); } catch (Exception) { }
                main = null;
                outcome.MainAssemblyOpened = false;
                return UiLanguage.F("The main assembly {0} is open in Express mode. Use Load Full on it and rename again.",
                    System.IO.Path.GetFileName(path));
            }

            // Whether the assembly names the part at all. When it does not there is nothing to
            // repair, and saying "not updated" would be a false alarm about a healthy assembly.
            try
            {
                // Covers the case where the main assembly is the very document being renamed.
                if (string.Equals(main.FullFileName, oldPartPath, StringComparison.OrdinalIgnoreCase))
                    outcome.MainAssemblyUsesIt = true;

                // AllReferencedDocuments reaches nested references too; the first match is enough.
                foreach (Inventor.Document referenced in main.AllReferencedDocuments)
                {
                    string referencedPath;
                    try { referencedPath = referenced.FullFileName; }
                    catch (Exception) { continue; }

                    if (string.Equals(referencedPath, oldPartPath, StringComparison.OrdinalIgnoreCase))
                    {
                        outcome.MainAssemblyUsesIt = true;
                        break;
                    }
                }
            }
            catch (Exception) { }

            // Null means the assembly can be used. MainAssemblyUsesIt stays false when its
            // references could not be read.
            return null;
        }

        private Inventor.Document FindOpen(string path)
        {
            foreach (Inventor.Document open in _application.Documents)
            {
                try
                {
                    if (string.Equals(open.FullFileName, path, StringComparison.OrdinalIgnoreCase))
                        return open;
                }
                catch (Exception) { }
            }
            return null;
        }

        // ------------------------------------------------------------------
        // Saving the files that use what was renamed
        // ------------------------------------------------------------------

        // Every open file that references any of the given paths is marked dirty and saved, so it
        // keeps the new reference. The targets themselves and the files in skip are left alone.
        //
        // Returns how many were saved; the ones that could not be saved go into notSaved.

        public int SaveUsersOf(ICollection<string> paths,
                               List<string> notSaved,
                               Inventor.Document except = null,
                               params string[] skip)
        {
            // Compared without case, as paths are on Windows.
            HashSet<string> targets = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);
            HashSet<string> excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Null or empty skip entries are dropped, so an absent drawing path can be passed
            // straight through.
            foreach (string s in skip) { if (!string.IsNullOrEmpty(s)) excluded.Add(s); }

            // Collected first, saved after: saving another document inside the loop can change
            // this collection.
            List<Inventor.Document> users = new List<Inventor.Document>();
            foreach (Inventor.Document open in _application.Documents)
            {
                // except is matched by object identity, before any path is read.
                if (except != null && ReferenceEquals(open, except)) continue;
                if (UsesAny(open, targets)) users.Add(open);
            }

            int saved = 0;
            foreach (Inventor.Document user in users)
            {
                string userPath = null;
                try { userPath = user.FullFileName; }
                catch (Exception) { }

                // A user whose path cannot be read is reported by display name and never saved.
                if (string.IsNullOrEmpty(userPath))
                {
                    notSaved.Add(SafeDisplayName(user));
                    continue;
                }

                // The renamed documents themselves, and companions already saved under their own
                // new names, are not edited again.
                if (excluded.Contains(userPath) || targets.Contains(userPath)) continue;

                try
                {
                    // Marked dirty first, or the save would find nothing to write.
                    user.Dirty = true;
                    MasterPositional.Save(user);
                    saved++;
                }
                catch (Exception ex)
                {
                    // Reported by file name, with the error written to the log. The loop carries
                    // on with the rest.
                    notSaved.Add(System.IO.Path.GetFileName(userPath));
                    ErrorLog.Write(ex, "saving a file that uses a renamed one");
                }
            }
            return saved;
        }

        private static bool UsesAny(Inventor.Document document, HashSet<string> targets)
        {
            try
            {
                // Only the file's direct references are checked, not nested ones.
                Inventor.FileDescriptors references = document.File.ReferencedFileDescriptors;
                // COM collections here are indexed from 1 up to Count.
                for (int i = 1; i <= references.Count; i++)
                {
                    string path;
                    try { path = references[i].FullFileName; }
                    catch (Exception) { continue; }

                    if (!string.IsNullOrEmpty(path) && targets.Contains(path))
                        return true;
                }
            }
            catch (Exception) { }
            // Any failure while reading the references counts as "does not use", so such a
            // document is neither saved nor reported.
            return false;
        }

        private static string SafeDisplayName(Inventor.Document document)
        {
            try { return document.DisplayName; }
            catch (Exception) { return "?"; }
        }

        private static readonly string[] ModelExtensions = { ".ipt", ".iam" };

        private static string FirstConflict(string folder, string bareName)
        {
            foreach (string extension in ModelExtensions)
            {
                string candidate = System.IO.Path.Combine(folder, bareName + extension);
                if (System.IO.File.Exists(candidate)) return candidate;
            }
            return null;
        }

        // Opens the part file, writes the name into its Part Number and saves it.
        private void StampPartNumber(string partPath, string bareName)
        {
            Inventor.Document document = null;
            try
            {
                // Opened without a window. The copy was written by SaveAs as a copy, so it is not
                // the document on screen.
                document = _application.Documents.Open(partPath, false);
                if (DocumentProperties.Write(document, "{32853F0F-3444-11D1-9E93-0060B03C1CA6}", "Part Number", bareName))
                    document.Save();
            }
            catch (Exception) { /* read-only or missing property: the rename stands without it */ }
            finally
            {
                // Close(true) skips saving; the save above is the only write.
                if (document != null) { try { document.Close(true); } catch (Exception) { } }
            }
        }

        // ------------------------------------------------------------------
        // Drawings
        // ------------------------------------------------------------------

        // The drawing found beside the old part is opened (or taken from the open documents), its
        // references are repointed at the new part, and it is updated and saved under the new
        // name in the destination folder.
        private string ProcessDrawing(string oldPartPath, string newPartPath, string newBareName, string destinationFolder, RenameOutcome outcome)
        {
            // Looked up beside the old part, because the drawing has not moved yet.
            string drawing = CompanionFileLookup.Find(oldPartPath, CompanionKind.Drawing);
            if (drawing == null)
            {
                outcome.NoDrawingFound = true;
                return null;
            }

            string newDrawingPath = System.IO.Path.Combine(
                destinationFolder,
                newBareName + System.IO.Path.GetExtension(drawing));

            // Refused rather than overwritten. The part rename stands, with the reason given in
            // DrawingProblem.
            if (System.IO.File.Exists(newDrawingPath))
            {
                outcome.DrawingProblem = "one with that name already exists";
                return null;
            }

            Inventor.DrawingDocument doc = null;
            bool openedHere = false;
            try
            {
                // A drawing the user has open is reused and stays open afterwards; only one opened
                // here is closed.
                doc = FindOpenDrawing(drawing);
                if (doc == null)
                {
                    doc = (Inventor.DrawingDocument)_application.Documents.Open(drawing, false);
                    openedHere = true;
                }

                int repointed = RedirectReference((Inventor.Document)doc, oldPartPath, newPartPath);

                // Updated before saving so the views reflect the repointed part.
                doc.Update();
                doc.SaveAs(newDrawingPath, false);

                // The new drawing still counts as processed, and this warning travels alongside
                // it.
                if (repointed == 0)
                    outcome.DrawingProblem = "saved under the new name, but its views still point at the source part";

                return newDrawingPath;
            }
            catch (Exception ex)
            {
                outcome.DrawingProblem = ex.Message;
                return null; // the part rename stands; a drawing problem must not undo it
            }
            finally
            {
                if (openedHere && doc != null)
                {
                    try { doc.Close(true); } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Two passes. The first matches the old or the new full path. Only when that repoints
        /// nothing does the second match on file name alone, in any folder: with old
        /// "C:\p\Bracket.ipt", a reference to "E:\lib\Bracket.ipt" also counts. Returns how many
        /// references were repointed.
        /// </summary>
        private static int RedirectReference(Inventor.Document drawing, string oldPartPath, string newPartPath)
        {
            // Exact path first (an open drawing has already followed the part to its new path), then the file name alone.
            int repointed = Repoint(drawing, newPartPath,
                current => string.Equals(current, oldPartPath, StringComparison.OrdinalIgnoreCase)
                           || string.Equals(current, newPartPath, StringComparison.OrdinalIgnoreCase));
            // A hit in the first pass keeps the looser file-name pass from running.
            if (repointed > 0) return repointed;

            string oldFileName = System.IO.Path.GetFileName(oldPartPath);
            return Repoint(drawing, newPartPath,
                current => string.Equals(System.IO.Path.GetFileName(current), oldFileName, StringComparison.OrdinalIgnoreCase));
        }

        private static int Repoint(Inventor.Document drawing, string newPartPath, Func<string, bool> matches)
        {
            Inventor.ReferencedFileDescriptors references = drawing.ReferencedFileDescriptors;
            int repointed = 0;

            // Indexed from 1 up to Count, like the other COM collections here.
            for (int i = 1; i <= references.Count; i++)
            {
                Inventor.ReferencedFileDescriptor reference = references[i];

                string current;
                try { current = reference.FullFileName; }
                catch (Exception) { continue; }

                // Unreadable or empty paths are skipped without being counted.
                if (string.IsNullOrEmpty(current) || !matches(current)) continue;

                // The file descriptor behind the reference, replaced directly when there is one.
                try
                {
                    Inventor.DocumentDescriptor descriptor = reference.DocumentDescriptor;
                    Inventor.FileDescriptor file = descriptor == null ? null : descriptor.ReferencedFileDescriptor;
                    if (file == null) throw new InvalidOperationException("No file descriptor.");

                    file.ReplaceReference(newPartPath);
                }
                catch (Exception)
                {
                    // Fallback: relink through the logical name, as a missing file gets fixed.
                    try { reference.PutLogicalFileNameUsingFull(newPartPath); }
                    catch (Exception) { continue; }
                }

                // Counted whichever route succeeded. A reference where both routes fail is skipped
                // and not counted.
                repointed++;
            }
            return repointed;
        }

        private Inventor.DrawingDocument FindOpenDrawing(string path)
        {
            try
            {
                foreach (Inventor.Document open in _application.Documents)
                {
                    // Only drawings are considered; a part or assembly at the same path is
                    // ignored. A document that throws ends the whole search with null.
                    if (open.DocumentType != Inventor.DocumentTypeEnum.kDrawingDocumentObject) continue;
                    if (string.Equals(open.FullFileName, path, StringComparison.OrdinalIgnoreCase))
                        return (Inventor.DrawingDocument)open;
                }
            }
            catch (Exception) { }
            return null;
        }

        // ------------------------------------------------------------------
        // Duplicate
        // ------------------------------------------------------------------

        /// <summary>
        /// Save the part under a new name as its own file and, when the user asked for it, a
        /// drawing made from it as well. The selected occurrence is then switched onto the new
        /// part, so what was selected is what ends up changed.
        ///
        /// The drawing is copied on disk and its references are repointed afterwards.
        /// </summary>
        public OperationResult<DuplicateOutcome> Duplicate(
            Inventor.Document document,
            string newBareName,
            string destinationFolder,
            bool copyDrawing,
            Inventor.ComponentOccurrence occurrenceToReplace)
        {
            // Same pattern as Rename: the session ends after DuplicateCore has returned.
            using (SilentSession.For(_application))
                return DuplicateCore(document, newBareName, destinationFolder, copyDrawing, occurrenceToReplace);
        }

        private OperationResult<DuplicateOutcome> DuplicateCore(
            Inventor.Document document,
            string newBareName,
            string destinationFolder,
            bool copyDrawing,
            Inventor.ComponentOccurrence occurrenceToReplace)
        {
            if (document == null) return OperationResult<DuplicateOutcome>.Fail(UiLanguage.T("No document."));
            if (string.IsNullOrWhiteSpace(newBareName)) return OperationResult<DuplicateOutcome>.Fail(UiLanguage.T("The new name is empty."));
            if (string.IsNullOrWhiteSpace(destinationFolder)) return OperationResult<DuplicateOutcome>.Fail(UiLanguage.T("No destination folder."));

            string oldPartPath;
            try { oldPartPath = document.FullFileName; }
            catch (Exception ex) { return OperationResult<DuplicateOutcome>.FromError(ex); }
            if (string.IsNullOrEmpty(oldPartPath))
                return OperationResult<DuplicateOutcome>.Fail(UiLanguage.T("Save it once before duplicating it."));

            try
            {
                if (!System.IO.Directory.Exists(destinationFolder))
                    System.IO.Directory.CreateDirectory(destinationFolder);

                string newPartPath = System.IO.Path.Combine(
                    destinationFolder,
                    newBareName + System.IO.Path.GetExtension(oldPartPath));

                string conflict = FirstConflict(destinationFolder, newBareName);
                if (conflict != null)
                    return OperationResult<DuplicateOutcome>.Fail(
                        UiLanguage.F("A file with that name already exists: {0}", conflict));

                // Saved as a copy: the open document stays on the original file.
                MasterPositional.SaveAs(document, newPartPath, true);

                DuplicateOutcome outcome = new DuplicateOutcome { NewPartPath = newPartPath };

                // Duplicate has no stampPartNumber switch and no name comparison, so the copy is
                // always stamped. The copy is opened from disk because the open document stayed on
                // the original.
                StampPartNumber(newPartPath, newBareName);

                // The drawing is copied before the occurrence is switched. A drawing problem is
                // recorded in outcome and does not stop the switch.
                if (copyDrawing)
                    CopyDrawing(oldPartPath, newPartPath, newBareName, destinationFolder, outcome);

                if (occurrenceToReplace != null)
                {
                    try
                    {
                        // Replace with false switches only this occurrence, not every occurrence
                        // of the same part.
                        occurrenceToReplace.Replace(newPartPath, false);
                        outcome.OccurrenceReplaced = true;
                    }
                    catch (Exception ex)
                    {
                        outcome.OccurrenceProblem = ex.Message;
                    }
                }

                return OperationResult<DuplicateOutcome>.Success(outcome);
            }
            catch (Exception ex) { return OperationResult<DuplicateOutcome>.FromError(ex); }
        }

        // ------------------------------------------------------------------
        // Rename with copy, aimed at one occurrence
        // ------------------------------------------------------------------

        /// <summary>
        /// Rename for the component that is selected in the assembly: its part is duplicated
        /// under the new name and the occurrence is switched onto the copy, so what was selected
        /// is what ends up changed. Open files that reference the new part are then saved.
        /// </summary>
        public OperationResult<DuplicateOutcome> RenameOccurrence(
            Inventor.ComponentOccurrence occurrence,
            string newBareName,
            string destinationFolder,
            bool copyDrawing)
        {
            using (SilentSession.For(_application))
                return RenameOccurrenceCore(occurrence, newBareName, destinationFolder, copyDrawing);
        }

        private OperationResult<DuplicateOutcome> RenameOccurrenceCore(
            Inventor.ComponentOccurrence occurrence,
            string newBareName,
            string destinationFolder,
            bool copyDrawing)
        {
            if (occurrence == null)
                return OperationResult<DuplicateOutcome>.Fail(UiLanguage.T("Select the component in the assembly, or turn on Rename all."));

            Inventor.Document document;
            // The part the occurrence shows, resolved through its descriptor. A failure here ends
            // the rename before any file is written.
            try { document = (Inventor.Document)occurrence.ReferencedDocumentDescriptor.ReferencedDocument; }
            catch (Exception ex) { return OperationResult<DuplicateOutcome>.FromError(ex); }

            // An Express document has no geometry, so it cannot be saved under a new name.
            // Refused before anything is made.
            List<string> express = ExpressMode.ExpressUsersOf(_application, new[] { SafeFullFileName(document) });
            if (express.Count > 0)
                return OperationResult<DuplicateOutcome>.Fail(
                    UiLanguage.F("Open in Express mode, so it may not follow the new name: {0}. Use Load Full on it and rename again.", string.Join(", ", express)));

            // This calls Duplicate, not DuplicateCore, so a second SilentSession is opened inside
            // the one this method already holds.
            OperationResult<DuplicateOutcome> result = Duplicate(document, newBareName, destinationFolder, copyDrawing, occurrence);

            // The files that use the new part are saved only when the occurrence really moved onto
            // it. A failed duplicate, or an occurrence that was not switched, comes back just as
            // Duplicate left it.
            if (result.Failed || !result.Value.OccurrenceReplaced)
                return result;

            // Open files that now reference the new part are saved so they keep it.
            List<string> notSaved = new List<string>();
            SaveUsersOf(new[] { result.Value.NewPartPath }, notSaved, null, result.Value.NewDrawingPath);

            // Reached only with OccurrenceReplaced true, and Duplicate sets OccurrenceProblem only
            // when the switch fails, so nothing earlier is overwritten. ToString then prints this
            // after a plain dash.
            if (notSaved.Count > 0)
                result.Value.OccurrenceProblem = UiLanguage.F(
                    "could not save {0}; save it yourself.", string.Join(", ", notSaved));

            return result;
        }

        private static string SafeFullFileName(Inventor.Document document)
        {
            try { return document.FullFileName; }
            catch (Exception) { return string.Empty; }
        }

        private void CopyDrawing(
            string oldPartPath,
            string newPartPath,
            string newBareName,
            string destinationFolder,
            DuplicateOutcome outcome)
        {
            // As with rename, a missing drawing beside the old part is reported in DrawingProblem,
            // not as a failure.
            string source = CompanionFileLookup.Find(oldPartPath, CompanionKind.Drawing);
            if (source == null)
            {
                outcome.DrawingProblem = "the part has none";
                return;
            }

            string target = System.IO.Path.Combine(
                destinationFolder,
                newBareName + System.IO.Path.GetExtension(source));

            if (System.IO.File.Exists(target))
            {
                outcome.DrawingProblem = "one with that name already exists";
                return;
            }

            Inventor.DrawingDocument doc = null;
            try
            {
                // File.Copy without overwrite throws if the target has appeared since the check
                // above, and that lands in the catch.
                System.IO.File.Copy(source, target);

                // Always opened here, so always closed in finally.
                doc = (Inventor.DrawingDocument)_application.Documents.Open(target, false);
                int repointed = RedirectReference((Inventor.Document)doc, oldPartPath, newPartPath);

                doc.Update();
                // Save, not SaveAs: the file already has its new name.
                doc.Save();

                outcome.NewDrawingPath = target;
                outcome.DrawingCopied = true;

                // DrawingCopied stays true alongside this warning.
                if (repointed == 0)
                    outcome.DrawingProblem = "copied, but its views still point at the source part";
            }
            catch (Exception ex)
            {
                outcome.DrawingProblem = ex.Message;
            }
            finally
            {
                if (doc != null) { try { doc.Close(true); } catch (Exception) { } }
            }
        }
    }
}
