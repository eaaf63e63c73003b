using System;
using System.Collections.Generic;
using System.Drawing;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// A library block's name alongside its preview image (a <see cref="Image"/> the caller owns and disposes).
    /// </summary>
    public sealed class BlockPreview : IDisposable
    {
        public BlockPreview(string name, Image preview)
        {
            Name = name;
            Preview = preview;
        }

        public string Name { get; private set; }
        public Image Preview { get; private set; }

        public void Dispose()
        {
            if (Preview == null) return;
            try { Preview.Dispose(); } catch (Exception) { }
            Preview = null;
        }
    }

    /// <summary>
    /// Reads sketch blocks from an external reference part, copies them into a target part, and
    /// sends blocks from the active part back into a library part.
    ///
    /// Reference parts opened here stay open between calls so blocks can be listed and previewed
    /// repeatedly without reopening them. Call <see cref="ReleaseAllExcept"/> before switching
    /// references so stale documents are not left open in Inventor.
    /// </summary>
    public sealed class BlockLibraryOperations : IDisposable
    {
        private readonly Application _application;
        private bool _disposed;
        private readonly Dictionary<string, PartDocument> _opened =
            new Dictionary<string, PartDocument>(StringComparer.OrdinalIgnoreCase);

        public BlockLibraryOperations(Application application)
        {
            if (application == null) throw new ArgumentNullException("application");
            _application = application;
        }

        public OperationResult<IReadOnlyList<string>> ListBlocks(string referencePath)
        {
            var document = OpenReference(referencePath);
            if (document.Failed) return OperationResult<IReadOnlyList<string>>.Fail(document.Message);

            try
            {
                return OperationResult<IReadOnlyList<string>>.Success(BlockNames(document.Value));
            }
            catch (Exception ex)
            {
                return OperationResult<IReadOnlyList<string>>.FromError(ex);
            }
        }

        /// <summary>
        /// Every block of the reference file with its preview image. A block whose name cannot be
        /// read is skipped so it never hides the rest.
        /// </summary>
        public OperationResult<IReadOnlyList<BlockPreview>> ListBlockPreviews(string referencePath, int previewSize)
        {
            var document = OpenReference(referencePath);
            if (document.Failed) return OperationResult<IReadOnlyList<BlockPreview>>.Fail(document.Message);

            var result = new List<BlockPreview>();
            try
            {
                foreach (SketchBlockDefinition block in document.Value.ComponentDefinition.SketchBlockDefinitions)
                {
                    string name;
                    try { name = block.Name; }
                    catch (Exception) { continue; }

                    result.Add(new BlockPreview(name, Cad.SketchBlockPreview.Render(block, previewSize, previewSize)));
                }
                return OperationResult<IReadOnlyList<BlockPreview>>.Success(result);
            }
            catch (Exception ex)
            {
                foreach (BlockPreview made in result) made.Dispose();  // do not leak half a gallery
                return OperationResult<IReadOnlyList<BlockPreview>>.FromError(ex);
            }
        }

        /// <summary>
        /// Block names of a given part document. Live read, no reference handling.
        /// </summary>
        public OperationResult<IReadOnlyList<string>> ListBlocksIn(PartDocument part)
        {
            if (part == null) return OperationResult<IReadOnlyList<string>>.Fail(UiLanguage.T("No part document."));

            try
            {
                return OperationResult<IReadOnlyList<string>>.Success(BlockNames(part));
            }
            catch (Exception ex)
            {
                return OperationResult<IReadOnlyList<string>>.FromError(ex);
            }
        }

        /// <summary>
        /// The mirror of CheckOut: copies the chosen blocks from the source part into the library and
        /// saves it. Blocks are copied as-is, without renaming.
        ///
        /// Names already in the library are skipped, not overwritten. The caller is told what was skipped.
        /// </summary>
        public OperationResult<int> SendToLibrary(PartDocument source, IEnumerable<string> blockNames,
                                                  string libraryPath)
        {
            if (source == null) return OperationResult<int>.Fail(UiLanguage.T("No active part to take blocks from."));
            if (string.IsNullOrWhiteSpace(libraryPath)) return OperationResult<int>.Fail(UiLanguage.T("Select a library file."));

            var wanted = new List<string>();
            if (blockNames != null)
                foreach (string name in blockNames)
                    if (!string.IsNullOrWhiteSpace(name)) wanted.Add(name);
            if (wanted.Count == 0) return OperationResult<int>.Fail(UiLanguage.T("Tick at least one block to send."));

            // writing INTO the open part you are sending FROM is the one loop that can only hurt
            string active = SafeFullFileName(source);
            if (!string.IsNullOrEmpty(active) &&
                string.Equals(active, libraryPath, StringComparison.OrdinalIgnoreCase))
            {
                return OperationResult<int>.Fail(
                    UiLanguage.T("The active part is that library file — pick a different destination."));
            }

            // A library that is already open in the session is used in its live state; the save
            // below writes that state to disk.
            var target = OpenReference(libraryPath);
            if (target.Failed) return OperationResult<int>.Fail(target.Message);

            PartDocument library = target.Value;
            bool ownedHere = _opened.ContainsKey(libraryPath);

            var skippedExisting = new List<string>();
            var notFound = new List<string>();
            int copied = 0;
            try
            {
                foreach (string name in wanted)
                {
                    SketchBlockDefinition definition = FindBlock(source, name);
                    if (definition == null)
                    {
                        notFound.Add(name);
                        continue;
                    }
                    if (BlockExistsIn(library, name))
                    {
                        skippedExisting.Add(name);
                        continue;
                    }

                    definition.CopyTo(library, /*UseDetails*/ false);
                    copied++;
                }
            }
            catch (Exception ex)
            {
                return OperationResult<int>.FromError(ex);
            }

            string libraryFile = System.IO.Path.GetFileName(libraryPath);
            if (copied == 0)
            {
                return OperationResult<int>.Success(0, UiLanguage.F("Nothing was sent.{0}", Skipped(skippedExisting, notFound)));
            }

            try
            {
                library.Save();
            }
            catch (Exception ex)
            {
                // only discard a library this class opened itself; one the user has open stays as it is
                if (ownedHere) CloseReference(libraryPath);
                return OperationResult<int>.Fail(UiLanguage.F(
                    "Could not save {0}: {1}{2}",
                    libraryFile,
                    ex.Message,
                    ownedHere
                        ? UiLanguage.T(" Nothing was written — the file on disk is unchanged.")
                        : UiLanguage.T(" You have that file open; the copies are in your session but not on disk.")));
            }

            return OperationResult<int>.Success(copied,
                UiLanguage.F("{0} block(s) written to {1}.{2}", copied, libraryFile,
                    Skipped(skippedExisting, notFound)));
        }

        private static string Skipped(List<string> alreadyThere, List<string> missing)
        {
            string text = string.Empty;
            if (alreadyThere.Count > 0)
                text += UiLanguage.F(" Skipped (already in the library, not overwritten): {0}.", string.Join(", ", alreadyThere.ToArray()));
            if (missing.Count > 0)
                text += UiLanguage.F(" Not found in the active part: {0}.", string.Join(", ", missing.ToArray()));
            return text;
        }

        private static IReadOnlyList<string> BlockNames(PartDocument part)
        {
            var names = new List<string>();
            foreach (SketchBlockDefinition block in part.ComponentDefinition.SketchBlockDefinitions)
            {
                try { names.Add(block.Name); }
                catch (Exception) { }
            }
            return names;
        }

        /// <summary>
        /// Copies the named block from the reference part INTO <paramref name="targetPart"/>'s own
        /// sketch-block definitions.
        /// </summary>
        public OperationResult CheckOut(string referencePath, string blockName, PartDocument targetPart)
        {
            if (targetPart == null) return OperationResult.Fail(UiLanguage.T("No active part to add the block to."));
            if (string.IsNullOrWhiteSpace(blockName)) return OperationResult.Fail(UiLanguage.T("No block selected."));

            var document = OpenReference(referencePath);
            if (document.Failed) return OperationResult.Fail(document.Message);

            try
            {
                SketchBlockDefinition found = FindBlock(document.Value, blockName);
                if (found == null)
                {
                    return OperationResult.Fail(UiLanguage.F(
                        "Block not found in the reference file: {0}", blockName));
                }

                if (BlockExistsIn(targetPart, blockName))
                {
                    return OperationResult.Fail(UiLanguage.F(
                        "A block named '{0}' is already in this part.", blockName));
                }

                found.CopyTo(targetPart, /*UseDetails*/ false);

                return OperationResult.Success(UiLanguage.F(
                    "'{0}' added to {1}", blockName, SafeName(targetPart)));
            }
            catch (Exception ex)
            {
                return OperationResult.FromError(ex);
            }
        }

        public OperationResult<PartDocument> ActivePart()
        {
            try
            {
                var part = _application.ActiveDocument as PartDocument;
                return part == null
                    ? OperationResult<PartDocument>.Fail(UiLanguage.T("Open a part document to add blocks to."))
                    : OperationResult<PartDocument>.Success(part);
            }
            catch (Exception ex)
            {
                return OperationResult<PartDocument>.FromError(ex);
            }
        }

        /// <summary>Close every reference part except the named one (call before switching).</summary>
        public void ReleaseAllExcept(string keepPath)
        {
            var toClose = new List<string>();
            foreach (KeyValuePair<string, PartDocument> entry in _opened)
            {
                if (!string.Equals(entry.Key, keepPath, StringComparison.OrdinalIgnoreCase))
                    toClose.Add(entry.Key);
            }
            foreach (string path in toClose) CloseReference(path);
        }

        private OperationResult<PartDocument> OpenReference(string referencePath)
        {
            if (string.IsNullOrWhiteSpace(referencePath))
                return OperationResult<PartDocument>.Fail(UiLanguage.T("No reference file."));
            if (!System.IO.File.Exists(referencePath))
            {
                return OperationResult<PartDocument>.Fail(UiLanguage.F(
                    "Reference file not found: {0}", referencePath));
            }

            PartDocument cached;
            if (_opened.TryGetValue(referencePath, out cached))
                return OperationResult<PartDocument>.Success(cached);

            // If the same file is already open in this Inventor session, reuse it instead of opening a
            // second copy — and NEVER release (close) that copy later, because we did not open it.
            PartDocument already = FindUserOpen(referencePath);
            if (already != null)
                return OperationResult<PartDocument>.Success(already);

            try
            {
                var document = (PartDocument)_application.Documents.Open(referencePath, /*Visible*/ false);
                _opened[referencePath] = document;
                return OperationResult<PartDocument>.Success(document);
            }
            catch (Exception ex)
            {
                return OperationResult<PartDocument>.Fail(UiLanguage.F(
                    "Could not open reference (is it a part file?): {0}", ex.Message));
            }
        }

        private void CloseReference(string path)
        {
            PartDocument document;
            if (!_opened.TryGetValue(path, out document)) return;
            _opened.Remove(path);
            try { document.Close(/*SkipSave*/ true); } catch (Exception) { }
        }

        private PartDocument FindUserOpen(string path)
        {
            try
            {
                foreach (Document open in _application.Documents)
                {
                    if (open.DocumentType == DocumentTypeEnum.kPartDocumentObject &&
                        string.Equals(open.FullFileName, path, StringComparison.OrdinalIgnoreCase))
                    {
                        return (PartDocument)open;
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        private static SketchBlockDefinition FindBlock(PartDocument part, string blockName)
        {
            foreach (SketchBlockDefinition block in part.ComponentDefinition.SketchBlockDefinitions)
            {
                try
                {
                    if (string.Equals(block.Name, blockName, StringComparison.OrdinalIgnoreCase))
                        return block;
                }
                catch (Exception) { }
            }
            return null;
        }

        private static bool BlockExistsIn(PartDocument part, string blockName)
        {
            return FindBlock(part, blockName) != null;
        }

        private static string SafeName(Document document)
        {
            try { return document.DisplayName; }
            catch (Exception) { return "the part"; }
        }

        private static string SafeFullFileName(Document document)
        {
            try { return document.FullFileName; }
            catch (Exception) { return string.Empty; }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            foreach (PartDocument document in new List<PartDocument>(_opened.Values))
            {
                try { document.Close(/*SkipSave*/ true); } catch (Exception) { }
            }
            _opened.Clear();
        }
    }
}
