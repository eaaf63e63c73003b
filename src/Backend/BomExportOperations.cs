/*
 * Turns bill-of-materials rows into a one-sheet workbook. It keeps the visible columns that name a
 * field, maps each to a sheet column, builds one sheet row per BOM row with text values and
 * pictures keyed by column index, then hands everything to XlsxWriter.Write. Empty rows, no path
 * or no visible column fail before any file is touched, and cancelling while rows are built also
 * fails with nothing written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareTro.Diagnostics;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// Writes the bill of materials to an Excel workbook: the visible columns in their order,
    /// under their headings and widths, numeric columns as numbers, the thumbnail column as
    /// pictures.
    /// </summary>
    public sealed class BomExportOperations
    {
        private const string PictureField = "Thumbnail";

        public OperationResult<string> Export(IList<BomRow> rows, IEnumerable<BomColumn> columns, string path,
            IProgressSink progress = null)
        {
            progress = progress ?? NoProgress.Instance;
            if (rows == null || rows.Count == 0) return OperationResult<string>.Fail(UiLanguage.T("The bill of materials is empty."));
            if (string.IsNullOrWhiteSpace(path)) return OperationResult<string>.Fail(UiLanguage.T("No output file."));

            // A null column list counts as empty, and a column without a field is dropped, so a
            // list with no usable column ends in the failure below.
            List<BomColumn> visible = (columns ?? Enumerable.Empty<BomColumn>())
                .Where(c => c != null && c.Visible && !string.IsNullOrWhiteSpace(c.Field))
                .ToList();
            if (visible.Count == 0) return OperationResult<string>.Fail(UiLanguage.T("No BOM column is switched on for the export."));

            // Index c means the same column in visible, sheetColumns and each row's values array,
            // so a picture keyed by c lands in the matching sheet column.
            var sheetColumns = visible.Select(c => IsPicture(c)
                    ? new XlsxColumn(c.EffectiveHeader, c.Width, false, true, 0)
                    : new XlsxColumn(c.EffectiveHeader, c.Width, c.Numeric))
                .ToList();

            var sheetRows = new List<XlsxRow>();
            for (int r = 0; r < rows.Count; r++)
            {
                if (progress.Cancelled) return OperationResult<string>.Fail(UiLanguage.T("Cancelled."));
                progress.Report(r + 1, rows.Count, rows[r].PartNumber);

                // A picture cell leaves its slot in values null, so the writer puts no text there.
                // A row whose thumbnail is null has no entry in pictures and shows an empty cell.
                var values = new string[visible.Count];
                var pictures = new Dictionary<int, XlsxPicture>();
                for (int c = 0; c < visible.Count; c++)
                {
                    if (IsPicture(visible[c]))
                    {
                        if (rows[r].Thumbnail != null) pictures[c] = rows[r].Thumbnail;
                        continue;
                    }
                    values[c] = rows[r].Text(visible[c].Field);
                }
                sheetRows.Add(new XlsxRow(values, pictures));
            }

            try
            {
                // GetFullPath resolves a relative path first, so even a bare file name yields a
                // folder to create. A failure here or while writing is logged and returned as a
                // failed result rather than thrown.
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                XlsxWriter.Write(path, "BOM", sheetColumns, sheetRows);
            }
            catch (Exception error)
            {
                ErrorLog.Write(error, "writing the BOM to " + path);
                return OperationResult<string>.Fail(UiLanguage.F("Could not write {0}: {1}", path, error.Message));
            }

            return OperationResult<string>.Success(path, UiLanguage.F("{0} BOM row(s) written to {1}", rows.Count, Path.GetFileName(path)));
        }

        /// <summary>
        /// The comparison ignores case, so a column whose field is "thumbnail" is also treated as
        /// the picture column.
        /// </summary>
        private static bool IsPicture(BomColumn column)
        {
            return string.Equals(column.Field, PictureField, StringComparison.OrdinalIgnoreCase);
        }
    }
}
