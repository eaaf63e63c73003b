using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Bom;

/// <summary>
/// The BOM panel's second page. From this page you add, remove and reorder the columns an
/// export writes, set each heading label in Excel, set each column's width and
/// switch columns off from the export without losing them.
/// </summary>
public sealed partial class BomColumnsPanelUc : UserControl
{
    // Column keys in the grid. Heading holds the Excel label, and what the user edits here.
    private const string ColumnField = "Field";
    private const string ColumnHeader = "Header";
    private const string ColumnWidth = "Width";
    private const string ColumnNumeric = "Number";
    private const string ColumnVisible = "Export";

    private readonly ShellSettings _settings;

    /// <summary>Set while the grid is being rebuilt, so loading it does not save it again.</summary>
    private bool _loading;

    /// <summary>For the designer.</summary>
    public BomColumnsPanelUc()
    {
        InitializeComponent();

        GroupFit.Attach(tableBottom);
    }

    public BomColumnsPanelUc(ShellSettings settings)
        : this()
    {
        // Assign _settings before anything below: setting checkOpenAfter.Checked can raise
        // CheckedChanged, whose handler saves these settings.
        _settings = settings;

        // The columns must exist before LoadRows, which fills rows by position in the order Field,
        // Heading, Width, Number, Export.
        BuildGridColumns();

        comboField.Items.AddRange(BomRow.KnownFields.Cast<object>().ToArray());
        // With no known fields nothing is selected, and Add then does nothing.
        if (comboField.Items.Count > 0) comboField.SelectedIndex = 0;

        checkOpenAfter.Checked = settings.BomOpenAfterExport;

        LoadRows();
    }

    // ---- Grid ----

    /// <summary>Adds the grid's five columns. Kept out of the designer so the header text can
    /// follow the UI language instead of freezing the English text the designer wrote.</summary>
    private void BuildGridColumns()
    {
        // Cleared first so a second call does not add the five columns twice.
        grid.Columns.Clear();

        grid.Columns.Add(new DataGridViewTextBoxColumn
        {
            Name = ColumnField,
            HeaderText = UiLanguage.T(ColumnField),
            Width = 120,
            ReadOnly = true
        });
        grid.Columns.Add(new DataGridViewTextBoxColumn
        {
            Name = ColumnHeader,
            HeaderText = UiLanguage.T("Heading in Excel"),
            Width = 150
        });
        grid.Columns.Add(new DataGridViewTextBoxColumn
        {
            Name = ColumnWidth,
            HeaderText = UiLanguage.T(ColumnWidth),
            Width = 58
        });
        grid.Columns.Add(new DataGridViewCheckBoxColumn
        {
            Name = ColumnNumeric,
            HeaderText = UiLanguage.T(ColumnNumeric),
            Width = 60
        });
        grid.Columns.Add(new DataGridViewCheckBoxColumn
        {
            Name = ColumnVisible,
            HeaderText = UiLanguage.T(ColumnVisible),
            Width = 56
        });
    }

    private void LoadRows()
    {
        // Keeps CellValueChanged from saving while rows are filled in.
        _loading = true;
        try
        {
            grid.Rows.Clear();
            foreach (BomColumn column in _settings.BomColumns)
            {
                // Values go in column order. Width shows at most two decimals, invariant: 18 shows
                // as 18 and 12.345 as 12.35, and the next save stores the rounded text.
                grid.Rows.Add(
                    column.Field,
                    column.Header,
                    column.Width.ToString("0.##", CultureInfo.InvariantCulture),
                    column.Numeric,
                    column.Visible);
            }
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// A checkbox edit only reaches the grid's value once the cell is committed; without this
    /// the CellValueChanged handler would see the value the cell had when it was entered.
    /// </summary>
    private void grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        // Only checkboxes commit at once; text cells still commit when the user leaves them.
        if (grid.IsCurrentCellDirty && grid.CurrentCell is DataGridViewCheckBoxCell)
        {
            grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
    }

    private void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        // A negative row index is the header row.
        if (_loading || e.RowIndex < 0) return;
        SaveFromGrid();
    }

    /// <summary>
    /// Rebuilds the layout from the grid. Every handler ends here: the settings are the one
    /// thing the BOM export reads, so there is no separate "Apply" step to forget.
    /// </summary>
    private void SaveFromGrid()
    {
        // The whole list is built before the settings change, so they are only replaced once every
        // row has been read.
        var columns = new List<BomColumn>();
        foreach (DataGridViewRow row in grid.Rows)
        {
            string field = CellText(row, ColumnField);
            // Rows without a field are left out of the saved layout.
            if (string.IsNullOrWhiteSpace(field)) continue;

            // A comma counts as the decimal point, so "12,5" gives 12.5. Text that does not parse,
            // zero and negatives fall back to 18, and Math.Min below caps the width at 255, so
            // "300" saves as 255.
            if (!double.TryParse(
                    CellText(row, ColumnWidth).Replace(',', '.'),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out double width) || width <= 0)
            {
                width = 18; // keep an unusable width from reaching the worksheet
            }

            columns.Add(new BomColumn
            {
                Field = field,
                Header = CellText(row, ColumnHeader),
                Width = Math.Min(width, 255),
                Numeric = Flag(row, ColumnNumeric),
                Visible = Flag(row, ColumnVisible)
            });
        }

        _settings.BomColumns.Clear();
        _settings.BomColumns.AddRange(columns);
        _settings.Save();
    }

    private static string CellText(DataGridViewRow row, string columnName)
    {
        object value = row.Cells[columnName].Value;
        // Null gives an empty string, and whitespace-only text also ends up empty.
        return value == null ? string.Empty : value.ToString().Trim();
    }

    private static bool Flag(DataGridViewRow row, string columnName)
    {
        object value = row.Cells[columnName].Value;
        // Null or any non-bool value counts as unticked.
        return value is bool flag && flag;
    }

    // ---- Toolbar ----

    private void buttonAdd_Click(object sender, EventArgs e)
    {
        // An item that is not a string gives null, and nothing is added.
        string field = comboField.SelectedItem as string;
        if (string.IsNullOrWhiteSpace(field)) return;

        // Two columns may not share a field -- a BOM has one "Quantity", not two.
        bool exists = grid.Rows.Cast<DataGridViewRow>()
            .Any(r => string.Equals(CellText(r, ColumnField), field, StringComparison.OrdinalIgnoreCase));
        // The check ignores case, so "quantity" matches an existing "Quantity".
        if (exists)
        {
            MessageBox.Show(this, UiLanguage.T("That field is already in the list."),
                UiLanguage.T("BOM columns"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // _loading is set around Rows.Add, so the new row is written once, by the SaveFromGrid
        // below.
        _loading = true;
        try
        {
            // A Quantity column defaults to numeric; everything else defaults to text.
            grid.Rows.Add(field, field, "18",
                field.Equals("Quantity", StringComparison.OrdinalIgnoreCase),
                true);
        }
        finally
        {
            _loading = false;
        }

        SaveFromGrid();
    }

    private void buttonRemove_Click(object sender, EventArgs e)
    {
        DataGridViewRow row = SelectedRow();
        if (row == null) return;

        grid.Rows.Remove(row);
        SaveFromGrid();
    }

    private void buttonUp_Click(object sender, EventArgs e) => MoveSelected(-1);

    private void buttonDown_Click(object sender, EventArgs e) => MoveSelected(1);

    private void MoveSelected(int delta)
    {
        DataGridViewRow row = SelectedRow();
        if (row == null) return;

        int from = row.Index;
        int to = from + delta;
        // Up on the first row or Down on the last does nothing.
        if (to < 0 || to >= grid.Rows.Count) return;

        _loading = true;
        try
        {
            // The index counts after the removal: moving row 2 down removes it and inserts it at 3
            // among the rest, so it ends at index 3.
            grid.Rows.RemoveAt(from);
            grid.Rows.Insert(to, row);
            grid.ClearSelection();
            grid.Rows[to].Selected = true;
            // The moved row stays current, so SelectedRow finds it again on the next Up or Down.
            grid.CurrentCell = grid.Rows[to].Cells[ColumnHeader];
        }
        finally
        {
            _loading = false;
        }

        SaveFromGrid();
    }

    private void buttonReset_Click(object sender, EventArgs e)
    {
        DialogResult result = MessageBox.Show(this,
            UiLanguage.T("Replace the column layout with the defaults?"),
            UiLanguage.T("BOM columns"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (result != DialogResult.Yes) return;

        // The defaults are saved first; LoadRows then shows them with _loading set, so the reload
        // does not save again.
        _settings.BomColumns.Clear();
        _settings.BomColumns.AddRange(BomColumn.CreateDefaults());
        _settings.Save();

        LoadRows();
    }

    // ---- Options ----

    private void checkOpenAfter_CheckedChanged(object sender, EventArgs e)
    {
        // Null under the parameterless constructor.
        if (_settings == null) return;
        _settings.BomOpenAfterExport = checkOpenAfter.Checked;
        _settings.Save();
    }

    /// <summary>The selected row, or the focused one when no row selection exists.</summary>
    private DataGridViewRow SelectedRow()
    {
        // CurrentRow covers the case with no selected row and can be null, which every caller
        // checks.
        if (grid.SelectedRows.Count > 0) return grid.SelectedRows[0];
        return grid.CurrentRow;
    }
}
