using System;
using System.IO;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// Ensures the bearing block library exists before anyone opens it.
    ///
    /// The library ships with the add-in (BrareTro Bearings.ipt, next to the .dll) and is copied into
    /// a per-user folder.
    /// </summary>
    public static class BearingLibraryOperations
    {
        public const string FileName = "BrareTro Bearings.ipt";

        /// <summary>Per-user copy; the shipped original is never written to.</summary>
        public static string DefaultPath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "BrareTro", "Blocks", FileName);
            }
        }

        /// <summary>The library file that shipped next to the add-in, or null if it did not.</summary>
        public static string BundledPath()
        {
            try
            {
                string dir = Path.GetDirectoryName(typeof(BearingLibraryOperations).Assembly.Location);
                string candidate = Path.Combine(dir, FileName);
                return File.Exists(candidate) ? candidate : null;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Creates the per-user library by copying the shipped one. Returns what happened in human terms.
        ///
        /// Deliberately does not touch a file that already exists.
        /// </summary>
        public static OperationResult Install(string path)
        {
            if (File.Exists(path))
            {
                return OperationResult.Success(UiLanguage.F("Already exists: {0}", path));
            }

            string bundled = BundledPath();
            if (bundled == null)
            {
                return OperationResult.Fail(UiLanguage.T("The bearing library is not installed. Run the BrareTro setup again to add it."));
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(bundled, path, /*overwrite*/ false);
                // a copy from a read-only source would come out read-only
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
                return OperationResult.Success(UiLanguage.F("Bearing library copied to {0}", path));
            }
            catch (Exception ex)
            {
                return OperationResult.Fail(UiLanguage.F("The bearing library could not be copied: {0}", ex.Message));
            }
        }
    }
}
