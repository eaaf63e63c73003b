/*
 * Adds a derived component, built from a part or assembly file on disk, into an Inventor part
 * document. Derive checks the inputs in order: a path was given, the file exists, the target is a
 * PartDocument, and the target is not the source file itself. It then chooses the assembly or part
 * collection of derived components from the file extension. Checks that fail return a failed
 * OperationResult, and exceptions from the Inventor calls become one through FromError. The
 * SafeName and SafeFullFileName helpers read properties that may throw and fall back to an empty
 * string or null.
 */
using System;
using System.IO;
using Inventor;
using BrareTro.Ui;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrareTro.Backend
{
    /// <summary>
    /// Derive: a part built out of the geometry of another part or
    /// assembly.
    /// </summary>
    public sealed class DerivePartOperations
    {
        private readonly Application _application;

        public DerivePartOperations(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            _application = application;
        }

        /// <summary>
        /// Adds a derived component of the document behind
        /// <paramref name="sourcePath"/> into the active part. The source
        /// may be a part or an assembly.
        /// </summary>
        public OperationResult<string> Derive(Document target, string sourcePath)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                return OperationResult<string>.Fail(UiLanguage.T("No reference file was chosen."));
            }

            if (!File.Exists(sourcePath))
            {
                return OperationResult<string>.Fail(UiLanguage.F("The reference file no longer exists: {0}", sourcePath));
            }

            var part = target as PartDocument;
            if (part == null)
            {
                return OperationResult<string>.Fail(UiLanguage.T("Derive needs a part as the active document. Open or activate a .ipt and try again."));
            }

            // SafeFullFileName gives null when reading the name throws, and a null or empty name
            // skips the self-derive check instead of failing it. The comparison ignores case, so
            // C:\A.ipt and c:\a.ipt count as the same file.
            var name = SafeFullFileName(target);
            if (!string.IsNullOrEmpty(name) && string.Equals(name, sourcePath, StringComparison.OrdinalIgnoreCase))
            {
                return OperationResult<string>.Fail(UiLanguage.T("A part cannot be derived into itself."));
            }

            try
            {
                var references = part.ComponentDefinition.ReferenceComponents;

                // Only a .iam extension takes the assembly branch. Any other extension is derived
                // as a part, and so is a path with no extension, where GetExtension returns an
                // empty string.
                if (string.Equals(Path.GetExtension(sourcePath) ?? string.Empty, ".iam", StringComparison.OrdinalIgnoreCase))
                {
                    var assemblies = references.DerivedAssemblyComponents;
                    var definition = assemblies.CreateDefinition(sourcePath);
                    return OperationResult<string>.Success(SafeName(assemblies.Add(definition)), UiLanguage.F("Derived assembly added: {0}", Path.GetFileName(sourcePath)));
                }

                var parts = references.DerivedPartComponents;
                var partDefinition = parts.CreateDefinition(sourcePath);
                // IncludeAll is called on the part definition before Add, and the assembly branch
                // makes no such call on its definition.
                partDefinition.IncludeAll();

                return OperationResult<string>.Success(SafeName(parts.Add((DerivedPartDefinition)partDefinition)), UiLanguage.F("Derived part added: {0}", Path.GetFileName(sourcePath)));
            }
            catch (Exception ex)
            {
                return OperationResult<string>.FromError(ex);
            }
        }

        /// <summary>
        /// A successful add still reports success with an empty name if reading the component name
        /// throws.
        /// </summary>
        private static string SafeName(DerivedPartComponent component)
        {
            try
            {
                return component.Name;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string SafeName(DerivedAssemblyComponent component)
        {
            try
            {
                return component.Name;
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
                return null;
            }
        }
    }
}
