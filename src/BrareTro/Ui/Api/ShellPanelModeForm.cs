/*
 * Shows a modal editor for a cloned copy of the panel settings, with check boxes for thumbnail,
 * selection and dashboard options and a six-column grid listing the document properties the panel
 * displays. The constructor fills the controls from the copy, and OK's click handler copies the
 * controls and grid rows back into it; callers then read the edited copy through Result. Add opens
 * a property picker on Inventor's active document, while Remove, Up, Down and Defaults change the
 * grid directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Selection
{
    /// <summary>Settings dialog for the Selection panel.</summary>
    public sealed partial class SelectionSettingsForm : Form
    {
        /// <summary>
        /// Private copy that every control reads from and writes back to; the caller's object is
        /// not touched by any handler here.
        /// </summary>
        private readonly ShellSettings _working;
        private readonly Inventor.Application _application;

        /// <summary>Initializes a new instance of the <see cref="SelectionSettingsForm" /> class.</summary>
        /// <param name="settings">Settings to edit (cloned internally).</param>
        /// <param name="application">The Inventor application (used to read the active document's properties).</param>
        public SelectionSettingsForm(ShellSettings settings, global::Inventor.Application application)
        {
            // Only settings is checked; a null application is allowed and just makes AddProperty
            // report that no document is open.
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            _application = application;
            _working = settings.Clone();
            InitializeComponent();
            // The columns must exist before ReloadGrid adds rows, because each row passes six cell
            // values in column order and other methods look cells up by these column names.
            BuildGridColumns();
            LoadFromWorking();
            buttonAdd.Click += (s, e) => AddProperty();
            buttonRemove.Click += (s, e) => RemoveProperty();
            buttonUp.Click += (s, e) => MoveSelectedRow(-1);
            buttonDown.Click += (s, e) => MoveSelectedRow(1);
            buttonDefaults.Click += (s, e) => RestoreDefaults();
            // OK only copies values into the copy; Cancel applies nothing from the controls or
            // grid.
            buttonOk.Click += (s, e) => ApplyToWorking();
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            ReloadGrid();
            UiScale.Apply(this);
        }

        private void BuildGridColumns()
        {
            // Set and property name are read-only because they identify the property; label,
            // group, editable and choices stay open for editing in the grid.
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "set", HeaderText = UiLanguage.T("Property set"), ReadOnly = true, FillWeight = 130f });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "name", HeaderText = UiLanguage.T("Property"), ReadOnly = true, FillWeight = 110f });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "label", HeaderText = UiLanguage.T("Label"), FillWeight = 110f });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "category", HeaderText = UiLanguage.T("Group"), FillWeight = 90f });
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "editable", HeaderText = UiLanguage.T("Editable"), AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "choices", HeaderText = UiLanguage.T("Choices"), FillWeight = 140f, ToolTipText = UiLanguage.T("Values offered in this property's drop-down, separated by ';' (for example: S235JR; S355JR). The values the selected parts already carry are added after them.") });
        }

        private void LoadFromWorking()
        {
            checkShowThumbnail.Checked = _working.ShowThumbnail;
            // A stored height outside 60–400 is pulled to the nearest bound, so 500 shows as 400
            // and 30 as 60.
            numericThumbnailHeight.Value = Clamp(_working.ThumbnailHeight, 60, 400);
            checkMultiSelect.Checked = _working.MultiSelect;
            checkShowModeButtons.Checked = _working.ShowSelectionModeButtons;
            checkDashboardOn.Checked = _working.DashboardOn;
            checkDashIdw.Checked = _working.DashboardShowIdw;
            checkDashPdf.Checked = _working.DashboardShowPdf;
            checkDashStep.Checked = _working.DashboardShowStep;
            checkDashDxf.Checked = _working.DashboardShowDxf;
        }

        /// <summary>Gets the result.</summary>
        public ShellSettings Result => _working;

        /// <summary>
        /// Returns decimal so the result can go straight into the numeric control's Value.
        /// </summary>
        private static decimal Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));

        private void ReloadGrid()
        {
            // Rebuilds the grid from the copy's list, so any grid edits not yet applied are lost.
            grid.Rows.Clear();
            foreach (var entry in _working.DisplayProperties)
                grid.Rows.Add(new object[] { entry.PropertySet, entry.PropertyName, entry.DisplayName, entry.Category, entry.Editable, entry.Choices });
        }

        private void ApplyToWorking()
        {
            _working.ShowThumbnail = checkShowThumbnail.Checked;
            _working.ThumbnailHeight = (int)numericThumbnailHeight.Value;
            _working.MultiSelect = checkMultiSelect.Checked;
            _working.ShowSelectionModeButtons = checkShowModeButtons.Checked;
            _working.DashboardOn = checkDashboardOn.Checked;
            _working.DashboardShowIdw = checkDashIdw.Checked;
            _working.DashboardShowPdf = checkDashPdf.Checked;
            _working.DashboardShowStep = checkDashStep.Checked;
            _working.DashboardShowDxf = checkDashDxf.Checked;

            var displayProperties = new List<PropertyDisplayEntry>();
            // Cells are read by column name, so the row order in the grid becomes the saved
            // display order.
            foreach (DataGridViewRow row in grid.Rows)
            {
                // Skips the grid's blank entry row, which holds no property.
                if (row.IsNewRow)
                    continue;
                displayProperties.Add(new PropertyDisplayEntry
                {
                    PropertySet = Convert.ToString(row.Cells["set"].Value),
                    PropertyName = Convert.ToString(row.Cells["name"].Value),
                    DisplayName = Convert.ToString(row.Cells["label"].Value),
                    Category = Convert.ToString(row.Cells["category"].Value),
                    Editable = row.Cells["editable"].Value is bool editable && editable,
                    Choices = Convert.ToString(row.Cells["choices"].Value)
                });
            }

            _working.DisplayProperties.Clear();
            // Rows whose property name is null, empty or whitespace are dropped rather than saved.
            _working.DisplayProperties.AddRange(displayProperties.Where(e => !string.IsNullOrWhiteSpace(e.PropertyName)));
        }

        private void AddProperty()
        {
            global::Inventor.Document document = null;
            // Any exception while reading the active document is treated the same as having no
            // document.
            try
            {
                if (_application != null)
                    document = _application.ActiveDocument;
            }
            catch
            {
                document = null;
            }

            if (document == null)
            {
                MessageBox.Show(this, UiLanguage.T("Open a document in Inventor first.\n\nThe list of available properties is read from the active document."), UiLanguage.T("No active document"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (var picker = new PropertyPickerForm(document))
            {
                if (picker.ShowDialog(this) != DialogResult.OK)
                    return;
                foreach (var selected in picker.SelectedProperties)
                {
                    // Set and name are compared ignoring case, so picking a property already
                    // listed adds no second row.
                    bool alreadyListed = grid.Rows.Cast<DataGridViewRow>().Any(r =>
                        string.Equals(Convert.ToString(r.Cells["set"].Value), selected.PropertySet, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(Convert.ToString(r.Cells["name"].Value), selected.PropertyName, StringComparison.OrdinalIgnoreCase));
                    if (!alreadyListed)
                        grid.Rows.Add(new object[] { selected.PropertySet, selected.PropertyName, selected.PropertyName, UiLanguage.T("Properties"), true });
                }
            }
        }

        private void RemoveProperty()
        {
            // The selection is copied to a list first, because removing rows changes the
            // SelectedRows collection being looped over.
            foreach (DataGridViewRow row in grid.SelectedRows.Cast<DataGridViewRow>().ToList())
            {
                if (!row.IsNewRow)
                    grid.Rows.Remove(row);
            }
        }

        private void MoveSelectedRow(int delta)
        {
            // Moving works on exactly one selected row; no selection or several selected rows do
            // nothing.
            if (grid.SelectedRows.Count != 1)
                return;
            DataGridViewRow row = grid.SelectedRows[0];
            int newIndex = row.Index + delta;
            // For example, the first row moved up gives -1 and is left where it is.
            if (newIndex < 0 || newIndex >= grid.Rows.Count)
                return;
            grid.Rows.Remove(row);
            grid.Rows.Insert(newIndex, row);
            // Selection is reset so the moved row, not whatever now sits at its old index, stays
            // selected for repeated clicks.
            grid.ClearSelection();
            row.Selected = true;
        }

        private void RestoreDefaults()
        {
            if (MessageBox.Show(this, UiLanguage.T("Replace the current list with the default properties?"), UiLanguage.T("Restore defaults"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;
            // The defaults go straight into the copy's list, so they stay there even if the dialog
            // is then cancelled, while the check box values are kept.
            _working.DisplayProperties.Clear();
            _working.DisplayProperties.AddRange(ShellSettings.CreateDefaultProperties());
            ReloadGrid();
        }
    }
}
