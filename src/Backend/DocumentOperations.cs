/*
 * Wraps the Inventor application's document calls so that each one returns an OperationResult
 * instead of throwing. Bad input (a null document, a blank path, a file that is not on disk) is
 * checked before Inventor is called and gives a translated message. Exceptions from Inventor are
 * turned into results through FromError. ActiveOfType builds on Active and uses NotA to word its
 * failure. Describe is a static helper that gives the translated UI name of a document type.
 */
using System;
using System.Collections.Generic;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    public sealed class DocumentOperations
    {
        private readonly Application _application;

        /// <summary>
        /// The constructor throws on a null application, unlike the methods, because every later
        /// call goes through it.
        /// </summary>
        public DocumentOperations(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            _application = application;
        }

        /// <summary>
        /// Reading ActiveDocument can throw when Inventor is busy or closing. Both a thrown error
        /// and a null document end up as a failed result, never as an exception.
        /// </summary>
        public OperationResult<Document> Active()
        {
            try
            {
                var document = _application.ActiveDocument;

                return document == null
                    ? OperationResult<Document>.Fail(UiLanguage.T("No active document."))
                    : OperationResult<Document>.Success(document);
            }
            catch (Exception ex)
            {
                return OperationResult<Document>.FromError(ex);
            }
        }

        /// <summary>
        /// Calls Active first, so its failures ("No active document." or a caught error) reach the
        /// caller unchanged. For example, with a drawing active and type set to part, the result
        /// fails with "The active document is not a part."
        /// </summary>
        public OperationResult<Document> ActiveOfType(DocumentTypeEnum type)
        {
            var active = Active();
            if (active.Failed)
            {
                return active;
            }

            try
            {
                // On a match the result from Active is returned as it is, holding the same
                // document.
                return active.Value.DocumentType == type
                    ? active
                    : OperationResult<Document>.Fail(NotA(type));
            }
            catch (Exception ex)
            {
                return OperationResult<Document>.FromError(ex);
            }
        }

        /// <summary>
        /// With visible set to false the document is opened without a window, which the hidden
        /// opens in ExportOperations rely on.
        /// </summary>
        public OperationResult<Document> Open(string path, bool visible = true)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return OperationResult<Document>.Fail(UiLanguage.T("No path given."));
            }

            // Checking the file first gives the user a readable "File not found" message instead
            // of a COM error from Documents.Open.
            if (!System.IO.File.Exists(path))
            {
                return OperationResult<Document>.Fail(UiLanguage.F("File not found: {0}", path));
            }

            try
            {
                return OperationResult<Document>.Success(_application.Documents.Open(path, visible));
            }
            catch (Exception ex)
            {
                return OperationResult<Document>.FromError(ex);
            }
        }

        public OperationResult Save(Document document)
        {
            if (document == null)
            {
                return OperationResult.Fail(UiLanguage.T("No document."));
            }

            try
            {
                // A document without changes is not written at all, and the call still reports
                // success.
                if (document.Dirty)
                {
                    document.Save();
                }

                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.FromError(ex);
            }
        }

        public OperationResult SaveCopyAs(Document document, string targetPath)
        {
            if (document == null)
            {
                return OperationResult.Fail(UiLanguage.T("No document."));
            }

            if (string.IsNullOrWhiteSpace(targetPath))
            {
                return OperationResult.Fail(UiLanguage.T("No target path."));
            }

            try
            {
                // The second argument asks Inventor for a copy, so the open document stays tied to
                // its own file and the copy is written at targetPath.
                document.SaveAs(targetPath, true);
                return OperationResult.Success(targetPath);
            }
            catch (Exception ex)
            {
                return OperationResult.FromError(ex);
            }
        }

        /// <summary>
        /// skipSave defaults to true, so a plain Close(doc) throws away any unsaved changes.
        /// </summary>
        public OperationResult Close(Document document, bool skipSave = true)
        {
            if (document == null)
            {
                return OperationResult.Fail(UiLanguage.T("No document."));
            }

            try
            {
                document.Close(skipSave);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.FromError(ex);
            }
        }

        public OperationResult<IReadOnlyList<Document>> AllOpen()
        {
            try
            {
                var results = new List<Document>();
                // The documents are copied into a new list, so the returned list does not change
                // as documents are later opened or closed.
                foreach (Document document in _application.Documents)
                {
                    results.Add(document);
                }

                return OperationResult<IReadOnlyList<Document>>.Success(results);
            }
            catch (Exception ex)
            {
                return OperationResult<IReadOnlyList<Document>>.FromError(ex);
            }
        }

        /// <summary>
        /// Both a null document and a failure to read Dirty count as not dirty.
        /// </summary>
        public bool IsDirty(Document document)
        {
            try
            {
                return document != null && document.Dirty;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public OperationResult Update(Document document)
        {
            if (document == null)
            {
                return OperationResult.Fail(UiLanguage.T("No document."));
            }

            try
            {
                document.Update();
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.FromError(ex);
            }
        }

        /// <summary>
        /// Only part, assembly and drawing get their own wording. Any other type gets the generic
        /// sentence.
        /// </summary>
        private static string NotA(DocumentTypeEnum type)
        {
            switch (type)
            {
                case DocumentTypeEnum.kPartDocumentObject:
                    return UiLanguage.T("The active document is not a part.");
                case DocumentTypeEnum.kAssemblyDocumentObject:
                    return UiLanguage.T("The active document is not an assembly.");
                case DocumentTypeEnum.kDrawingDocumentObject:
                    return UiLanguage.T("The active document is not a drawing.");
                default:
                    return UiLanguage.T("The active document is not the right kind.");
            }
        }

        /// <summary>
        /// Unlike NotA, this also names presentations. Any other type is called a "document".
        /// </summary>
        public static string Describe(DocumentTypeEnum type)
        {
            switch (type)
            {
                case DocumentTypeEnum.kPartDocumentObject:
                    return UiLanguage.T("part");
                case DocumentTypeEnum.kAssemblyDocumentObject:
                    return UiLanguage.T("assembly");
                case DocumentTypeEnum.kDrawingDocumentObject:
                    return UiLanguage.T("drawing");
                case DocumentTypeEnum.kPresentationDocumentObject:
                    return UiLanguage.T("presentation");
                default:
                    return UiLanguage.T("document");
            }
        }
    }
}
