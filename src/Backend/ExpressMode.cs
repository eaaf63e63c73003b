using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Backend
{
    /// <summary>
    /// Express mode is how Inventor opens a large assembly: its parts are
    /// left unbuilt, so the file opens quickly. Anything that has to read
    /// the part list has to open the file fully instead.
    /// </summary>
    public static class ExpressMode
    {
        public static bool IsExpress(Document document)
        {
            try
            {
                AssemblyDocument assembly = document as AssemblyDocument;
                return assembly != null && assembly.IsOpenExpress;
            }
            catch (Exception)
            {
                // A document that cannot be queried counts as not express.
                return false;
            }
        }

        /// <summary>
        /// Opens an assembly with every part built, hidden.
        /// </summary>
        public static Document OpenFull(Application application, string path)
        {
            NameValueMap options = application.TransientObjects.CreateNameValueMap();
            // This forces a full load even where Inventor would otherwise open the assembly in
            // express mode.
            options.Add("ExpressModeBehavior", "OpenFull");
            return application.Documents.OpenWithOptions(path, options, false);
        }

        /// <summary>
        /// Open express assemblies that use any of the given files, so the
        /// user can be told what is about to fail rather than meeting it as a
        /// wrong answer.
        /// </summary>
        public static List<string> ExpressUsersOf(Application application, ICollection<string> paths)
        {
            // Paths are matched ignoring case, and duplicate inputs collapse into one entry.
            HashSet<string> wanted = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);
            List<string> users = new List<string>();

            foreach (Document document in application.Documents)
            {
                if (!IsExpress(document))
                {
                    continue;
                }

                // An assembly whose reference list cannot be read is left out of the result.
                try
                {
                    // File here is Inventor's file object, because this file does not alias it to
                    // System.IO.File.
                    foreach (File file in document.File.AllReferencedFiles)
                    {
                        string path;
                        try
                        {
                            path = file.FullFileName;
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(path) && wanted.Contains(path))
                        {
                            users.Add(document.DisplayName);
                            // Each assembly is listed once, at its first matching reference.
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return users;
        }
    }
}
