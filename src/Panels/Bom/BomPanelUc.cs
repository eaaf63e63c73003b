/*
 * Shows the active assembly's bill of materials in a grid and exports it to Excel. The constructor
 * builds the grid columns from `BomColumns` first, then reads rows, because filling looks up each
 * row's text by the grid column names. `ReadRows` resets `_rows` and `_assemblyPath` together,
 * asks `BomOperations` for the rows and notes the active document's path. Export hands those rows,
 * the column layout and a path derived from that assembly to `BomExportOperations`. Both the list
 * and export steps report through the status label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Diagnostics;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Bom;

/// <summary>
/// The BOM panel's List page: the active assembly's bill of materials, read as the <c>Bom*</c>
/// settings ask, in the visible columns of the layout the Columns page edits. Export writes the
/// same rows and columns to an Excel workbook.
/// </summary>
public sealed class BomPanelUc : UserControl
{
    /// <summary>
    /// Matched without regard to case by `IsPicture`; a column with this field becomes an image
    /// column whose cells come from `Picture`.
    /// </summary>
    private const string PictureField = "Thumbnail";

    // An Excel column width counts characters; the grid wants pixels.
    private const int PixelsPerCharacter = 7;

    private readonly Inventor.Application _application;
    private readonly ShellSettings _settings;
    private readonly BomOperations _bom;
    private readonly BomExportOperations _export = new BomExportOperations();

    /// <summary>The rows last read, and the assembly they were read from; null when the read failed.</summary>
    private List<BomRow> _rows;
    private string _assemblyPath;

    private FlowLayoutPanel flowButtons;
    private ThemedButton buttonRefresh;
    private ThemedButton buttonExport;
    private ThemedGrid gridBom;
    private Label labelStatus;

    /// <summary>For the designer.</summary>
    public BomPanelUc()
    {
        InitializeComponent();
    }

    public BomPanelUc(Inventor.Application application, ShellSettings settings)
        : this()
    {
        _application = application;
        _settings = settings;
        // Without an Inventor application `_bom` stays null, and `ReadRows` only shows "(no
        // Inventor)".
        if (application != null) _bom = new BomOperations(application);

        BuildGridColumns();
        ReadRows();
    }

    // ---- List ----

    /// <summary>One grid column for each column the export writes, in the same order.</summary>
    private void BuildGridColumns()
    {
        gridBom.Columns.Clear();
        foreach (BomColumn column in _settings.BomColumns.Where(c => c != null && c.Visible && !string.IsNullOrWhiteSpace(c.Field)))
        {
            DataGridViewColumn gridColumn = IsPicture(column)
                ? new DataGridViewImageColumn { ImageLayout = DataGridViewImageCellLayout.Zoom }
                : new DataGridViewTextBoxColumn();
            gridColumn.Name = column.Field;
            gridColumn.HeaderText = column.EffectiveHeader;
            // A width of 12.5 characters gives 87.5, which `Math.Round` turns into 88 pixels
            // before `UiScale.Scale` adjusts it for the screen.
            gridColumn.Width = UiScale.Scale((int)Math.Round(column.Width * PixelsPerCharacter));
            gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            if (column.Numeric) gridColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            gridBom.Columns.Add(gridColumn);
        }
    }

    private void ReadRows()
    {
        // Cleared before reading, so after a failed read `_rows` and `_assemblyPath` are both null
        // and `OutputPath` returns null.
        _rows = null;
        _assemblyPath = null;
        ClearGrid();
        if (_bom == null)
        {
            Warn(UiLanguage.T("(no Inventor)"));
            return;
        }

        // The previous cursor is restored in the finally block, on the early return after a failed
        // read as well.
        Cursor previous = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            OperationResult<List<BomRow>> read = _bom.Read(_settings);
            if (read.Failed)
            {
                Warn(read.Message);
                return;
            }

            _rows = read.Value;
            // Taken after a successful read from whatever document is active then; the export
            // later names its file after this path.
            _assemblyPath = ActiveAssemblyPath();
            Fill(_rows);
            Info(read.Message);
        }
        finally
        {
            Cursor.Current = previous;
        }
    }

    private string ActiveAssemblyPath()
    {
        try
        {
            Inventor.Document active = _application.ActiveDocument;
            return active == null ? null : active.FullFileName;
        }
        catch (Exception error)
        {
            ErrorLog.Write(error, "reading the active assembly's file name");
            return null;
        }
    }

    private void Fill(List<BomRow> rows)
    {
        foreach (BomRow row in rows)
        {
            // One cell per grid column, in grid order; each column's `Name` holds its field, so
            // the cell text is `row.Text` of that field.
            var cells = new object[gridBom.Columns.Count];
            for (int c = 0; c < gridBom.Columns.Count; c++)
            {
                string field = gridBom.Columns[c].Name;
                cells[c] = gridBom.Columns[c] is DataGridViewImageColumn ? Picture(row) : (object)row.Text(field);
            }
            gridBom.Rows.Add(cells);
        }
    }

    private static Image Picture(BomRow row)
    {
        if (row.Thumbnail == null) return null;
        try
        {
            using (var png = new MemoryStream(row.Thumbnail.PngBytes))
            using (Image image = Image.FromStream(png))
            {
                // The image from `Image.FromStream` needs its stream kept open, and the stream is
                // disposed when these using blocks end, so a separate `Bitmap` copy goes to the
                // grid.
                return new Bitmap(image);
            }
        }
        catch (Exception error)
        {
            ErrorLog.Write(error, "showing the picture of " + row.FilePath);
            // A picture that cannot be decoded leaves an empty cell and a log entry, and the row
            // is still added.
            return null;
        }
    }

    /// <summary>Empties the grid, disposing the pictures it showed.</summary>
    private void ClearGrid()
    {
        // The grid holds the bitmaps `Picture` created; disposing them here frees them before each
        // refresh replaces the rows.
        foreach (DataGridViewRow row in gridBom.Rows)
        {
            foreach (DataGridViewCell cell in row.Cells)
            {
                var image = cell.Value as Image;
                if (image != null) image.Dispose();
            }
        }
        gridBom.Rows.Clear();
    }

    private void buttonRefresh_Click(object sender, EventArgs e)
    {
        ReadRows();
    }

    // ---- Export ----

    private void buttonExport_Click(object sender, EventArgs e)
    {
        // Uses the rows and path from the last read, not the grid contents; after a failed read
        // both arguments are null.
        OperationResult<string> export = _export.Export(_rows, _settings.BomColumns, OutputPath());
        if (export.Failed)
        {
            Warn(export.Message);
            return;
        }

        Info(export.Message);
        if (!_settings.BomOpenAfterExport) return;

        // The opened file is `export.Value`; if opening fails, the export message stays in the
        // status label ahead of the open error.
        OperationResult open = CompanionFileLookup.OpenWithShell(export.Value);
        if (open.Failed) Warn(export.Message + " " + open.Message);
    }

    /// <summary>
    /// <c>BomOutputFolder</c>/<c>BomFileName</c>; an empty folder is the assembly's own, an empty
    /// name the assembly's name with "_BOM". Null without a listed assembly.
    /// </summary>
    private string OutputPath()
    {
        if (string.IsNullOrEmpty(_assemblyPath)) return null;

        string folder = (_settings.BomOutputFolder ?? string.Empty).Trim();
        // With both settings empty, an assembly `Frame.iam` in folder `Work` gives
        // `Work\Frame_BOM.xlsx`.
        if (folder.Length == 0) folder = Path.GetDirectoryName(_assemblyPath);

        string name = (_settings.BomFileName ?? string.Empty).Trim();
        if (name.Length == 0) name = Path.GetFileNameWithoutExtension(_assemblyPath) + "_BOM";
        // A name "Parts" becomes "Parts.xlsx"; "Parts.XLSX" is kept as written.
        if (!name.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)) name += ".xlsx";

        return Path.Combine(folder, name);
    }

    private static bool IsPicture(BomColumn column)
    {
        return string.Equals(column.Field, PictureField, StringComparison.OrdinalIgnoreCase);
    }

    // ---- Status ----

    private void Info(string message)
    {
        // Each status message is also written to the activity log, with "info" or "warn" as its
        // level.
        ErrorLog.Activity("info", message);
        labelStatus.ForeColor = Theme.Sub;
        labelStatus.Text = message;
    }

    private void Warn(string message)
    {
        ErrorLog.Activity("warn", message);
        labelStatus.ForeColor = Theme.Warn;
        labelStatus.Text = message;
    }

    private void InitializeComponent()
    {
        flowButtons = new FlowLayoutPanel();
        buttonRefresh = new ThemedButton();
        buttonExport = new ThemedButton();
        gridBom = new ThemedGrid();
        labelStatus = new Label();
        flowButtons.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)gridBom).BeginInit();
        SuspendLayout();

        flowButtons.AutoSize = true;
        flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        flowButtons.Controls.Add(buttonRefresh);
        flowButtons.Controls.Add(buttonExport);
        flowButtons.Dock = DockStyle.Top;
        flowButtons.Name = "flowButtons";
        flowButtons.Padding = new Padding(8, 8, 8, 4);
        flowButtons.TabIndex = 0;

        buttonRefresh.AutoSize = true;
        buttonRefresh.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        buttonRefresh.Glyph = "\uE72C";
        buttonRefresh.Margin = new Padding(0, 0, 8, 0);
        buttonRefresh.MinimumSize = new Size(80, 25);
        buttonRefresh.Name = "buttonRefresh";
        buttonRefresh.TabIndex = 0;
        buttonRefresh.Text = "Refresh";
        buttonRefresh.Click += buttonRefresh_Click;

        buttonExport.AutoSize = true;
        buttonExport.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        buttonExport.Glyph = "\uE74E";
        buttonExport.Margin = new Padding(0);
        buttonExport.MinimumSize = new Size(100, 25);
        buttonExport.Name = "buttonExport";
        buttonExport.Primary = true;
        buttonExport.TabIndex = 1;
        buttonExport.Text = "Export to Excel";
        buttonExport.Click += buttonExport_Click;

        gridBom.AllowUserToAddRows = false;
        gridBom.AllowUserToDeleteRows = false;
        gridBom.BorderStyle = BorderStyle.FixedSingle;
        gridBom.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        gridBom.Dock = DockStyle.Fill;
        gridBom.Name = "gridBom";
        gridBom.ReadOnly = true;
        gridBom.RowHeadersVisible = false;
        gridBom.RowTemplate.Height = 36;
        gridBom.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        gridBom.TabIndex = 1;

        labelStatus.AutoSize = false;
        labelStatus.Dock = DockStyle.Bottom;
        labelStatus.Height = 40;
        labelStatus.Name = "labelStatus";
        labelStatus.Padding = new Padding(8, 4, 8, 4);
        labelStatus.TabIndex = 2;

        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add(gridBom);
        Controls.Add(labelStatus);
        Controls.Add(flowButtons);
        MinimumSize = new Size(300, 300);
        Name = "BomPanelUc";
        Size = new Size(460, 570);
        flowButtons.ResumeLayout(false);
        flowButtons.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)gridBom).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
