/*
 * Works on the selection of whichever document is active when each method runs, because every
 * method fetches ActiveDocument again and no selection state is kept between calls. Failures,
 * including exceptions thrown by Inventor, come back as OperationResult values. Count is the
 * exception: it reports zero instead.
 */
using System;
using System.Collections.Generic;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    public sealed class SelectionOperations
    {
        private readonly Inventor.Application _application;

        public SelectionOperations(Inventor.Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            _application = application;
        }

        public int Count()
        {
            try
            {
                Inventor.Document document = _application.ActiveDocument;
                // Zero covers no active document and any exception as well as an empty selection,
                // so a caller cannot tell these cases apart.
                return document == null ? 0 : document.SelectSet.Count;
            }
            catch (Exception) { return 0; }
        }

        public OperationResult<object> First()
        {
            try
            {
                Inventor.Document document = _application.ActiveDocument;
                // An empty selection fails here, whereas All reports the same case as a success
                // with an empty list.
                if (document == null || document.SelectSet.Count == 0)
                    return OperationResult<object>.Fail(UiLanguage.T("Nothing is selected."));
                // SelectSet is 1-indexed in Inventor.
                return OperationResult<object>.Success(document.SelectSet[1]);
            }
            catch (Exception ex) { return OperationResult<object>.FromError(ex); }
        }

        public OperationResult<IReadOnlyList<object>> All()
        {
            try
            {
                Inventor.Document document = _application.ActiveDocument;
                if (document == null) return OperationResult<IReadOnlyList<object>>.Fail(UiLanguage.T("No active document."));

                // The entities are copied into a new list, so the returned list stays as it is if
                // the selection changes later.
                List<object> buffer = new List<object>();
                foreach (object entity in document.SelectSet) buffer.Add(entity);
                return OperationResult<IReadOnlyList<object>>.Success(buffer);
            }
            catch (Exception ex) { return OperationResult<IReadOnlyList<object>>.FromError(ex); }
        }

        public OperationResult Clear()
        {
            try
            {
                Inventor.Document document = _application.ActiveDocument;
                // Unlike Count, Clear and Select fail when no document is active rather than
                // quietly doing nothing.
                if (document == null) return OperationResult.Fail(UiLanguage.T("No active document."));
                document.SelectSet.Clear();
                return OperationResult.Success();
            }
            catch (Exception ex) { return OperationResult.FromError(ex); }
        }

        public OperationResult Select(object entity)
        {
            // A null entity is rejected before the application is touched.
            if (entity == null) return OperationResult.Fail(UiLanguage.T("No entity."));
            try
            {
                Inventor.Document document = _application.ActiveDocument;
                if (document == null) return OperationResult.Fail(UiLanguage.T("No active document."));
                // Any exception thrown by Select is returned through FromError.
                document.SelectSet.Select(entity);
                return OperationResult.Success();
            }
            catch (Exception ex) { return OperationResult.FromError(ex); }
        }
    }
}
