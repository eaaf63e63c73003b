/*
 * Searches a folder tree for files in one of two ways: by reading each file's text for a phrase,
 * or by matching the phrase against file names. Both public methods check their inputs, build a
 * search pattern from the extension the same way, and use EnumerateSafely, which walks folders one
 * at a time and yields paths lazily. Failures come back as OperationResult values rather than
 * exceptions. A missing folder or missing text gives Fail, and anything thrown during the search
 * gives FromError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// Scans the text of every file in a folder for a word or phrase, or finds files whose name
    /// contains it. Shell-free - the search is plain file IO, returning the matching paths for the
    /// caller to show.
    /// </summary>
    public sealed class FileSearchOperations
    {
        public OperationResult<IReadOnlyList<string>> FindContaining(string folder, string searchText, string extension = "*", bool recursive = true)
        {
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                return OperationResult<IReadOnlyList<string>>.Fail(UiLanguage.F("Folder not found: {0}", folder));
            if (string.IsNullOrEmpty(searchText))
                return OperationResult<IReadOnlyList<string>>.Fail(UiLanguage.T("No search text."));

            try
            {
                // Turns the extension into a pattern: "*" and "*.dwg" pass through as given, while
                // ".dwg" and "dwg" both become "*.dwg".
                string pattern = extension == "*" || extension.StartsWith("*") ? extension : "*" + (extension.StartsWith(".") ? extension : "." + extension);
                var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                var hits = new List<string>();
                foreach (string file in EnumerateSafely(folder, pattern, option))
                {
                    try
                    {
                        // The whole file is read into memory and compared ordinally, ignoring
                        // case, so "Bolt" matches "BOLT". A file that cannot be read or decoded is
                        // dropped without ending the search.
                        if (File.ReadAllText(file).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            hits.Add(file);
                    }
                    catch (Exception) { } // unreadable file - skip
                }
                return OperationResult<IReadOnlyList<string>>.Success(hits);
            }
            catch (Exception e)
            {
                return OperationResult<IReadOnlyList<string>>.FromError(e);
            }
        }

        public OperationResult<IReadOnlyList<string>> FindByName(string folder, string nameText, string extension = "*", bool recursive = true)
        {
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                return OperationResult<IReadOnlyList<string>>.Fail(UiLanguage.F("Folder not found: {0}", folder));
            try
            {
                string pattern = extension == "*" || extension.StartsWith("*") ? extension : "*" + (extension.StartsWith(".") ? extension : "." + extension);
                var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                // An empty nameText keeps every file that matches the pattern. ToList runs the
                // lazy walk here, inside the try, so errors reach FromError.
                return OperationResult<IReadOnlyList<string>>.Success(
                    EnumerateSafely(folder, pattern, option).Where(f => string.IsNullOrEmpty(nameText) || Path.GetFileName(f).IndexOf(nameText, StringComparison.OrdinalIgnoreCase) >= 0).ToList());
            }
            catch (Exception e)
            {
                return OperationResult<IReadOnlyList<string>>.FromError(e);
            }
        }

        // Directory.EnumerateFiles throws on the first subfolder it cannot open, losing every file
        // after it; walk directory by directory so a locked or protected folder is skipped alone.
        private static System.Collections.Generic.IEnumerable<string> EnumerateSafely(string folder, string pattern, SearchOption option)
        {
            System.Collections.Generic.IEnumerable<string> files;
            // Only the enumerator is created inside the try, because C# forbids yield return
            // inside a try block that has a catch. A folder that cannot be listed yields nothing.
            try { files = Directory.EnumerateFiles(folder, pattern, SearchOption.TopDirectoryOnly); }
            catch (Exception) { yield break; }
            foreach (var f in files) yield return f;
            if (option != SearchOption.AllDirectories) yield break;
            System.Collections.Generic.IEnumerable<string> dirs;
            try { dirs = Directory.EnumerateDirectories(folder); }
            catch (Exception) { yield break; }
            // Each subfolder is walked by this same method, so a folder's own files come before
            // its subfolders' files, depth first.
            foreach (var d in dirs)
                foreach (var f in EnumerateSafely(d, pattern, option)) yield return f;
        }
    }
}
