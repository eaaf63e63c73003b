/*
 * Lists the batch-drawing candidates in a grid and lets the user choose which to draw. Each row
 * keeps its candidate in the row's Tag. Changing any kind switch re-ticks every row through
 * ApplyFilter, which asks a filter built from the current switches whether it takes each
 * candidate. A manual tick only triggers UpdateCount. The _filling flag mutes the change handlers
 * while the code itself writes cells, so a refill recounts once instead of once per row. After OK
 * the caller reads Chosen, Filter and Overwrite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Backend.AutoDrawing;
using BrareTro.Ui;

namespace BrareTro.Panels.Utilities {
    /// <summary>
    /// The batch-drawing dialog: which member kinds to draw, how existing drawings are handled,
    /// and the component list the kind switches (and the per-row ticks) fill in.
    /// </summary>
    sealed partial class BatchDrawingForm : Form {
        /// <summary>
        /// Candidates in display order; Fill adds one row per entry, and UpdateCount uses the total
        /// for the "of N" figure.
        /// </summary>
        readonly List<BatchDrawingCandidate> _candidates;
        /// <summary>
        /// True while the code itself writes switches or cells; the CheckedChanged and
        /// CellValueChanged handlers do nothing while it is set.
        /// </summary>
        bool _filling;

        /// <summary>Parameterless constructor for the WinForms designer; not used for real dialogs.</summary>
        public BatchDrawingForm() {
            InitializeComponent();
            UiScale.Apply(this);
        }

        public BatchDrawingForm(List<BatchDrawingCandidate> candidates, BatchDrawingFilter filter) : this() {
            _candidates = candidates ?? new List<BatchDrawingCandidate>();
            filter = filter ?? new BatchDrawingFilter();
            _filling = true;
            // The switches are set from the incoming filter before any handler is attached below,
            // so these writes trigger no refiltering.
            checkParts.Checked = filter.Parts;
            checkSheetMetal.Checked = filter.SheetMetal;
            checkSubAssemblies.Checked = filter.SubAssemblies;
            checkTopAssembly.Checked = filter.TopAssembly;
            checkStandard.Checked = filter.Standard;
            checkPurchased.Checked = filter.Purchased;
            checkPhantom.Checked = filter.Phantom;
            checkReference.Checked = filter.Reference;
            radioOverwrite.Checked = filter.Overwrite;
            radioKeep.Checked = !filter.Overwrite;
            _filling = false;

            // Any switch change re-ticks all rows from the switches, so ticks the user changed by
            // hand are lost.
            foreach (CheckBox r in Toggles()) r.CheckedChanged += (s, e) => { if (!_filling) ApplyFilter(); };
            // The existing-drawings choice changes only the count message and its colour, never
            // the ticks.
            radioOverwrite.CheckedChanged += (s, e) => UpdateCount();
            // Commit the checkbox cell on the first click (no double-click).
            grid.CurrentCellDirtyStateChanged += (s, e) => { if (grid.IsCurrentCellDirty) grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            // Fires for a hand tick once the commit above runs; refills skip it and recount once
            // at their end instead.
            grid.CellValueChanged += (s, e) => { if (!_filling) UpdateCount(); };
            // With nothing ticked the dialog stays open, even when Create is reached through the
            // Enter key.
            buttonCreate.Click += (s, e) => { if (Chosen.Count > 0) { DialogResult = DialogResult.OK; Close(); } };
            AcceptButton = buttonCreate;
            CancelButton = buttonCancel;
            // Fill must run first: ApplyFilter ticks rows by reading their Tag, and Fill adds
            // every row unticked.
            Fill();
            ApplyFilter();
            Shown += (s, e) => Activate();
        }

        /// <summary>
        /// Builds a new filter from the current control states on each read.
        /// </summary>
        public BatchDrawingFilter Filter {
            get {
                return new BatchDrawingFilter {
                    Parts = checkParts.Checked, SheetMetal = checkSheetMetal.Checked,
                    SubAssemblies = checkSubAssemblies.Checked, TopAssembly = checkTopAssembly.Checked,
                    Standard = checkStandard.Checked, Purchased = checkPurchased.Checked,
                    Phantom = checkPhantom.Checked, Reference = checkReference.Checked,
                    Overwrite = radioOverwrite.Checked
                };
            }
        }

        /// <summary>True when the choice should draw again over existing ones.</summary>
        public bool Overwrite { get { return radioOverwrite.Checked; } }

        /// <summary>The candidates ticked for drawing, in list order.</summary>
        public List<BatchDrawingCandidate> Chosen {
            get {
                // Equals against true treats a null or unticked cell as not chosen; rows without a
                // candidate Tag are skipped.
                return grid.Rows.Cast<DataGridViewRow>()
                    .Where(r => Equals(r.Cells[columnDraw.Index].Value, true))
                    .Select(r => r.Tag as BatchDrawingCandidate)
                    .Where(c => c != null).ToList();
            }
        }

        IEnumerable<CheckBox> Toggles() {
            return new CheckBox[] { checkParts, checkSheetMetal, checkSubAssemblies, checkTopAssembly,
                checkStandard, checkPurchased, checkPhantom, checkReference };
        }

        void Fill() {
            _filling = true;
            try {
                grid.Rows.Clear();
                foreach (BatchDrawingCandidate c in _candidates) {
                    // Values follow the column order: Draw, Component, Type, BOM, Qty, Features,
                    // Drawing. Assemblies show "-" for features.
                    int i = grid.Rows.Add(false, c.Name, c.KindText, c.BomText, c.Quantity,
                        c.IsAssembly ? "-" : c.FeatureCount.ToString(),
                        c.ExistingDrawing != null ? UiLanguage.T("Yes") : "-");
                    grid.Rows[i].Tag = c;
                }
            } finally { _filling = false; }
        }

        /// <summary>Ticks exactly the rows the current kind toggles allow; counts and the create button follow.</summary>
        void ApplyFilter() {
            BatchDrawingFilter f = Filter;
            _filling = true;
            try {
                foreach (DataGridViewRow row in grid.Rows) {
                    var c = row.Tag as BatchDrawingCandidate;
                    // A row without a candidate is always unticked.
                    row.Cells[columnDraw.Index].Value = c != null && f.Takes(c);
                }
            } finally { _filling = false; }
            UpdateCount();
        }

        void UpdateCount() {
            List<BatchDrawingCandidate> chosen = Chosen;
            int exists = chosen.Count(c => c.ExistingDrawing != null);
            if (chosen.Count == 0) {
                labelCount.ForeColor = Theme.Bad;
                labelCount.Text = UiLanguage.T("Nothing is ticked — tick a component or switch a kind on.");
                buttonCreate.Enabled = false;
                return;
            }
            buttonCreate.Enabled = true;
            // The warning colour is used only when overwriting and some ticked components already
            // have drawings. For example, 5 of 12 ticked with 2 drawn reads "5 of 12 component(s)
            // ticked; 2 already have a drawing — they will be drawn again."
            labelCount.ForeColor = exists > 0 && radioOverwrite.Checked ? Theme.Warn : Theme.Sub;
            labelCount.Text = UiLanguage.F("{0} of {1} component(s) ticked; {2} already have a drawing", chosen.Count, _candidates.Count, exists)
                + (exists == 0 ? "." : (radioOverwrite.Checked
                    ? UiLanguage.T(" — they will be drawn again.")
                    : UiLanguage.T(" — they are left as they are.")));
        }
    }
}
