/*
 * A dialog for editing a list of naming profiles: each profile has name, description, suffix and
 * option fields plus an ordered list of name segments shown in a grid. The constructor fills the
 * working list `_profiles` with clones from ShellSettings, or with built-in defaults, and the list
 * box mirrors that list index for index. Selecting an entry makes it `_currentProfile`, and
 * `DisplayCurrentProfile` copies its fields into the controls. Later edits in the text boxes,
 * check boxes and grid are written straight back into `_currentProfile`, and the sample preview is
 * refreshed. `_suppressEvents` stops those write-backs while code is filling controls, and only
 * the save button replaces the settings' profile list and calls Save.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Rename
{
    /// <summary>
    /// Form subclass whose state lives in `_profiles` and `_currentProfile`; the controls only show
    /// and edit that state.
    /// </summary>
    public sealed class NamingProfileEditorDialog : Form
    {
        /// <summary>
        /// Working copy of all profiles being edited. List box item i always shows
        /// `_profiles[i].Name`, because `RefreshProfileList` rebuilds the items from this list in
        /// order.
        /// </summary>
        private readonly List<NamingProfile> _profiles = new List<NamingProfile>();
        private readonly ShellSettings _settings;
        /// <summary>
        /// An element of `_profiles`, not a separate copy, so edits made through the controls
        /// change the list entry directly.
        /// </summary>
        private NamingProfile _currentProfile;
        /// <summary>
        /// Set while code writes into controls, so that change handlers and
        /// `SaveGridToCurrentProfile` ignore the resulting events instead of feeding half-filled
        /// values back into the profile.
        /// </summary>
        private bool _suppressEvents;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer split;
        private System.Windows.Forms.TableLayoutPanel panelProfiles;
        private System.Windows.Forms.Label labelProfilesTitle;
        private BrareTro.Ui.ThemedListBox listProfiles;
        private System.Windows.Forms.TableLayoutPanel panelProfileButtons;
        private BrareTro.Ui.ThemedButton buttonNew;
        private BrareTro.Ui.ThemedButton buttonDuplicate;
        private BrareTro.Ui.ThemedButton buttonDelete;
        private BrareTro.Ui.ThemedButton buttonReset;
        private System.Windows.Forms.TableLayoutPanel panelDetails;
        private System.Windows.Forms.TableLayoutPanel tableMeta;
        private System.Windows.Forms.Label labelName;
        private BrareTro.Ui.ThemedTextBox textName;
        private System.Windows.Forms.Label labelDesc;
        private BrareTro.Ui.ThemedTextBox textDesc;
        private System.Windows.Forms.Label labelMirror;
        private BrareTro.Ui.ThemedTextBox textMirror;
        private System.Windows.Forms.Label labelRevision;
        private BrareTro.Ui.ThemedTextBox textRevision;
        private System.Windows.Forms.CheckBox checkDrawings;
        private System.Windows.Forms.CheckBox checkStandard;
        private System.Windows.Forms.Label labelSegments;
        private System.Windows.Forms.DataGridView gridSegments;
        private System.Windows.Forms.DataGridViewTextBoxColumn colIndex;
        private System.Windows.Forms.DataGridViewComboBoxColumn colKind;
        private System.Windows.Forms.DataGridViewTextBoxColumn colValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPad;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSeparator;
        private System.Windows.Forms.TableLayoutPanel panelSegButtons;
        private BrareTro.Ui.ThemedButton buttonAddSeg;
        private BrareTro.Ui.ThemedButton buttonRemoveSeg;
        private BrareTro.Ui.ThemedButton buttonMoveUp;
        private BrareTro.Ui.ThemedButton buttonMoveDown;
        private System.Windows.Forms.Label labelPreview;
        private BrareTro.Ui.ThemedTextBox textPreview;
        private System.Windows.Forms.TableLayoutPanel panelBottom;
        private BrareTro.Ui.ThemedButton buttonSave;
        private BrareTro.Ui.ThemedButton buttonCancel;

        /// <summary>
        /// Only builds and scales the controls; without the settings overload the kind column and
        /// profile list stay empty. The other constructors run this one first.
        /// </summary>
        public NamingProfileEditorDialog()
        {
            InitializeComponent();
            UiScale.Apply(this);
        }

        public NamingProfileEditorDialog(ShellSettings settings)
            : this(settings, null, false)
        {
        }

        /// <summary>
        /// `PopulateKindCombo` must run before `LoadProfiles`, because loading selects a profile
        /// and adds grid rows whose kind text has to be among the combo column's items already.
        /// </summary>
        public NamingProfileEditorDialog(ShellSettings settings, string selectProfileId, bool createNew)
            : this()
        {
            _settings = settings;
            PopulateKindCombo();
            LoadProfiles();

            // Commit combo box changes immediately upon selection
            gridSegments.CurrentCellDirtyStateChanged += (s, ev) =>
            {
                // A combo cell otherwise keeps its new choice uncommitted until focus leaves the
                // cell; committing here raises CellValueChanged, so the segments and preview
                // update as soon as a kind is picked.
                if (gridSegments.IsCurrentCellDirty && gridSegments.CurrentCell is DataGridViewComboBoxCell)
                {
                    gridSegments.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            };

            // Creating a new profile takes precedence, and `selectProfileId` is ignored in that
            // case.
            if (createNew)
            {
                buttonNew_Click(this, EventArgs.Empty);
            }
            else if (!string.IsNullOrEmpty(selectProfileId))
            {
                int index = _profiles.FindIndex(p => string.Equals(p.Id, selectProfileId, StringComparison.OrdinalIgnoreCase));
                // The index found in `_profiles` is valid for the list box because both hold the
                // same profiles in the same order.
                if (index >= 0 && index < listProfiles.Items.Count)
                {
                    listProfiles.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// These texts must match the ones in `KindToFriendly` exactly, because grid cells hold the
        /// translated text and `FriendlyToKind` maps it back by string comparison.
        /// </summary>
        private void PopulateKindCombo()
        {
            colKind.Items.Clear();
            colKind.Items.Add(UiLanguage.T("Constant Text"));
            colKind.Items.Add(UiLanguage.T("Project Code"));
            colKind.Items.Add(UiLanguage.T("Document Type (01/02/03)"));
            colKind.Items.Add(UiLanguage.T("Assembly Number"));
            colKind.Items.Add(UiLanguage.T("SubAssembly 1"));
            colKind.Items.Add(UiLanguage.T("SubAssembly 2"));
            colKind.Items.Add(UiLanguage.T("Part Number (Numeric)"));
            colKind.Items.Add(UiLanguage.T("Part Sequence (Letters A, B, C)"));
            colKind.Items.Add(UiLanguage.T("iProperty"));
            colKind.Items.Add(UiLanguage.T("Company Code"));
        }

        /// <summary>
        /// Any kind not listed falls back to the Constant Text label, which `FriendlyToKind` then
        /// reads back as ConstantText.
        /// </summary>
        private static string KindToFriendly(SegmentKind kind)
        {
            switch (kind)
            {
                case SegmentKind.ConstantText: return UiLanguage.T("Constant Text");
                case SegmentKind.ProjectCode: return UiLanguage.T("Project Code");
                case SegmentKind.DocumentType: return UiLanguage.T("Document Type (01/02/03)");
                case SegmentKind.AssemblyNumber: return UiLanguage.T("Assembly Number");
                case SegmentKind.SubAssemblyNumber1: return UiLanguage.T("SubAssembly 1");
                case SegmentKind.SubAssemblyNumber2: return UiLanguage.T("SubAssembly 2");
                case SegmentKind.PartSequenceNumeric: return UiLanguage.T("Part Number (Numeric)");
                case SegmentKind.PartSequenceLetters: return UiLanguage.T("Part Sequence (Letters A, B, C)");
                case SegmentKind.IProperty: return UiLanguage.T("iProperty");
                case SegmentKind.CompanyCode: return UiLanguage.T("Company Code");
                default: return UiLanguage.T("Constant Text");
            }
        }

        /// <summary>
        /// Reverses `KindToFriendly` by comparing against each translated label; a null or unknown
        /// text, or the Constant Text label itself, yields ConstantText. For example,
        /// PartSequenceLetters becomes "Part Sequence (Letters A, B, C)" and comes back as
        /// PartSequenceLetters.
        /// </summary>
        private static SegmentKind FriendlyToKind(string friendly)
        {
            if (friendly == UiLanguage.T("Project Code")) return SegmentKind.ProjectCode;
            if (friendly == UiLanguage.T("Document Type (01/02/03)")) return SegmentKind.DocumentType;
            if (friendly == UiLanguage.T("Assembly Number")) return SegmentKind.AssemblyNumber;
            if (friendly == UiLanguage.T("SubAssembly 1")) return SegmentKind.SubAssemblyNumber1;
            if (friendly == UiLanguage.T("SubAssembly 2")) return SegmentKind.SubAssemblyNumber2;
            if (friendly == UiLanguage.T("Part Number (Numeric)")) return SegmentKind.PartSequenceNumeric;
            if (friendly == UiLanguage.T("Part Sequence (Letters A, B, C)")) return SegmentKind.PartSequenceLetters;
            if (friendly == UiLanguage.T("iProperty")) return SegmentKind.IProperty;
            if (friendly == UiLanguage.T("Company Code")) return SegmentKind.CompanyCode;
            return SegmentKind.ConstantText;
        }

        /// <summary>
        /// Uses the stored profiles when settings exist and hold at least one, otherwise the
        /// defaults. It then selects the profile whose Id matches `ActiveNamingProfileId`
        /// (case-insensitive), or the first one.
        /// </summary>
        private void LoadProfiles()
        {
            _profiles.Clear();
            if (_settings != null && _settings.NamingProfiles.Count > 0)
            {
                foreach (NamingProfile p in _settings.NamingProfiles)
                {
                    _profiles.Add(p.Clone());
                }
            }
            else
            {
                _profiles.AddRange(NamingProfile.CreateDefaultProfiles());
            }

            RefreshProfileList();
            int selectedIndex = 0;
            if (_settings != null && !string.IsNullOrEmpty(_settings.ActiveNamingProfileId))
            {
                int found = _profiles.FindIndex(p => string.Equals(p.Id, _settings.ActiveNamingProfileId, StringComparison.OrdinalIgnoreCase));
                if (found >= 0) selectedIndex = found;
            }

            // Skips selection when the list is empty, since index 0 would be out of range.
            if (listProfiles.Items.Count > selectedIndex)
            {
                listProfiles.SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Clearing the items resets the selection to -1; any handler call from that is ignored.
        /// Callers then set `SelectedIndex` with suppression off, and that change loads the chosen
        /// profile into the details.
        /// </summary>
        private void RefreshProfileList()
        {
            _suppressEvents = true;
            try
            {
                listProfiles.BeginUpdate();
                listProfiles.Items.Clear();
                foreach (NamingProfile p in _profiles)
                {
                    listProfiles.Items.Add(p.Name);
                }
                listProfiles.EndUpdate();
            }
            finally
            {
                _suppressEvents = false;
            }
        }

        /// <summary>
        /// Copies the current profile into the controls under suppression, one grid row per segment
        /// in segment order, numbered from 1 in the first column.
        /// </summary>
        private void DisplayCurrentProfile()
        {
            if (_currentProfile == null) return;

            _suppressEvents = true;
            try
            {
                textName.Text = _currentProfile.Name;
                textDesc.Text = _currentProfile.Description;
                textMirror.Text = _currentProfile.MirrorSuffix;
                textRevision.Text = _currentProfile.RevisionSuffix;
                checkDrawings.Checked = _currentProfile.IncludeDrawings;
                checkStandard.Checked = _currentProfile.AllowStandardParts;

                gridSegments.Rows.Clear();
                for (int i = 0; i < _currentProfile.Segments.Count; i++)
                {
                    NamingSegment seg = _currentProfile.Segments[i];
                    // The value column holds `PropertyName` for iProperty segments and
                    // `ConstantValue` for the others; DocumentType overrides both below.
                    string val = seg.Kind == SegmentKind.IProperty ? seg.PropertyName : seg.ConstantValue;
                    if (seg.Kind == SegmentKind.DocumentType)
                    {
                        // Packs the three codes into one cell, e.g. welded "01", assembly "02",
                        // part "03" give "W:01 A:02 P:03"; `SaveGridToCurrentProfile` parses this
                        // text back.
                        val = UiLanguage.F("W:{0} A:{1} P:{2}", seg.WeldedCode, seg.NormalAssemblyCode, seg.PartCode);
                    }

                    gridSegments.Rows.Add(
                        (i + 1).ToString(),
                        KindToFriendly(seg.Kind),
                        val,
                        seg.Padding.ToString(),
                        seg.Separator
                    );
                }
            }
            finally
            {
                _suppressEvents = false;
            }

            UpdatePreview();
        }

        /// <summary>
        /// Shows one line per sample name, with the key left-aligned in a 20-character column so
        /// the values line up in the fixed-width preview box.
        /// </summary>
        private void UpdatePreview()
        {
            if (_currentProfile == null)
            {
                textPreview.Text = string.Empty;
                return;
            }

            Dictionary<string, string> samples = _currentProfile.GenerateSampleNames(null, null);
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in samples)
            {
                sb.AppendLine(UiLanguage.F("{0,-20} : {1}", kvp.Key, kvp.Value));
            }
            textPreview.Text = sb.ToString();
        }

        /// <summary>
        /// Rebuilds the whole segment list from the grid rows, top to bottom. A missing or
        /// non-numeric digit count, or one of zero or less, becomes 2: "abc" and "0" give 2, while
        /// "4" stays 4. A missing kind becomes ConstantText.
        /// </summary>
        private void SaveGridToCurrentProfile()
        {
            if (_currentProfile == null || _suppressEvents) return;

            _currentProfile.Segments.Clear();
            for (int i = 0; i < gridSegments.Rows.Count; i++)
            {
                DataGridViewRow row = gridSegments.Rows[i];
                string friendlyKind = row.Cells[1].Value?.ToString();
                string val = row.Cells[2].Value?.ToString() ?? string.Empty;
                string padStr = row.Cells[3].Value?.ToString() ?? "2";
                string sep = row.Cells[4].Value?.ToString() ?? string.Empty;

                int pad;
                if (!int.TryParse(padStr, out pad) || pad <= 0) pad = 2;

                SegmentKind kind = FriendlyToKind(friendlyKind);
                NamingSegment seg = new NamingSegment
                {
                    Kind = kind,
                    Padding = pad,
                    Separator = sep
                };

                // The value text goes to exactly one field, chosen by kind. A DocumentType cell
                // without all three markers is stored as ConstantValue, and its codes keep the new
                // segment's defaults.
                if (kind == SegmentKind.IProperty)
                {
                    seg.PropertyName = val;
                }
                else if (kind == SegmentKind.DocumentType && val.Contains("W:") && val.Contains("A:") && val.Contains("P:"))
                {
                    // Parse out welded/normal/part from friendly text if possible
                    try
                    {
                        // Splits on spaces and reads each token by prefix, so "W:01 A:02 P:03"
                        // sets the three codes to "01", "02" and "03"; a code containing a space
                        // keeps only its first word.
                        string[] parts = val.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string p in parts)
                        {
                            if (p.StartsWith("W:")) seg.WeldedCode = p.Substring(2);
                            if (p.StartsWith("A:")) seg.NormalAssemblyCode = p.Substring(2);
                            if (p.StartsWith("P:")) seg.PartCode = p.Substring(2);
                        }
                    }
                    catch { }
                }
                else
                {
                    seg.ConstantValue = val;
                }

                _currentProfile.Segments.Add(seg);
            }
        }

        /// <summary>
        /// Ignores the -1 index that occurs while items are being rebuilt, and any index outside
        /// `_profiles`.
        /// </summary>
        private void listProfiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_suppressEvents) return;
            int idx = listProfiles.SelectedIndex;
            if (idx >= 0 && idx < _profiles.Count)
            {
                _currentProfile = _profiles[idx];
                DisplayCurrentProfile();
            }
        }

        /// <summary>
        /// Every change to any metadata control rewrites all six fields from the controls.
        /// </summary>
        private void Meta_Changed(object sender, EventArgs e)
        {
            if (_suppressEvents || _currentProfile == null) return;

            _currentProfile.Name = textName.Text;
            _currentProfile.Description = textDesc.Text;
            _currentProfile.MirrorSuffix = textMirror.Text;
            _currentProfile.RevisionSuffix = textRevision.Text;
            _currentProfile.IncludeDrawings = checkDrawings.Checked;
            _currentProfile.AllowStandardParts = checkStandard.Checked;

            // Renames the list entry in place. The assignment is suppressed so that any selection
            // event it raises does not reload the profile while it is being edited.
            int idx = listProfiles.SelectedIndex;
            if (idx >= 0)
            {
                _suppressEvents = true;
                listProfiles.Items[idx] = _currentProfile.Name;
                _suppressEvents = false;
            }
            UpdatePreview();
        }

        /// <summary>
        /// Any cell edit rebuilds the entire segment list, not just the changed segment.
        /// </summary>
        private void gridSegments_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_suppressEvents || _currentProfile == null) return;
            SaveGridToCurrentProfile();
            UpdatePreview();
        }

        /// <summary>
        /// The name uses the current count, so with three profiles the new one is "Profile 4";
        /// after deletions the number can repeat an existing name. The profile starts with a
        /// project code segment and a 3-digit numeric part segment.
        /// </summary>
        private void buttonNew_Click(object sender, EventArgs e)
        {
            NamingProfile p = new NamingProfile
            {
                Name = UiLanguage.F("Profile {0}", _profiles.Count + 1),
                Description = "Custom Naming Profile"
            };
            p.Segments.Add(new NamingSegment { Kind = SegmentKind.ProjectCode, ConstantValue = "PRJ", Separator = "-" });
            p.Segments.Add(new NamingSegment { Kind = SegmentKind.PartSequenceNumeric, Padding = 3, Separator = "" });

            _profiles.Add(p);
            RefreshProfileList();
            listProfiles.SelectedIndex = _profiles.Count - 1;
        }

        /// <summary>
        /// The copy gets a fresh GUID written as 32 hex digits without dashes, so Id lookups can
        /// tell it apart from the original.
        /// </summary>
        private void buttonDuplicate_Click(object sender, EventArgs e)
        {
            if (_currentProfile == null) return;
            NamingProfile dup = _currentProfile.Clone();
            dup.Id = System.Guid.NewGuid().ToString("N");
            dup.Name = _currentProfile.Name + " (Copy)";
            _profiles.Add(dup);
            RefreshProfileList();
            listProfiles.SelectedIndex = _profiles.Count - 1;
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (_currentProfile == null) return;
            // At least one profile must always remain.
            if (_profiles.Count <= 1)
            {
                MessageBox.Show(this, UiLanguage.T("At least one naming profile must remain."), UiLanguage.T("Naming Profiles"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            int idx = listProfiles.SelectedIndex;
            _profiles.RemoveAt(idx);
            RefreshProfileList();
            // Keeps the same position, or moves to the new last entry: deleting index 2 of 3
            // selects `Math.Min(2, 1)` = 1.
            listProfiles.SelectedIndex = Math.Min(idx, _profiles.Count - 1);
        }

        /// <summary>
        /// Replaces the working list only; the settings stay unchanged unless Save is pressed
        /// afterwards.
        /// </summary>
        private void buttonReset_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, UiLanguage.T("Reset all profiles to standard defaults?"), UiLanguage.T("Naming Profiles"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                _profiles.Clear();
                _profiles.AddRange(NamingProfile.CreateDefaultProfiles());
                RefreshProfileList();
                listProfiles.SelectedIndex = 0;
            }
        }

        private void buttonAddSeg_Click(object sender, EventArgs e)
        {
            if (_currentProfile == null) return;
            // New rows are always appended at the end, numbered one past the current last row.
            int n = gridSegments.Rows.Count + 1;
            // Default row: numeric part segment, value "001", 3 digits, separator "-". The value
            // text is stored as ConstantValue when the row is saved.
            gridSegments.Rows.Add(n.ToString(), KindToFriendly(SegmentKind.PartSequenceNumeric), "001", "3", "-");
            SaveGridToCurrentProfile();
            UpdatePreview();
        }

        /// <summary>
        /// After the removal the first column is renumbered so it stays 1-based and gapless; for
        /// example, removing row 2 of 4 leaves rows numbered 1 to 3.
        /// </summary>
        private void buttonRemoveSeg_Click(object sender, EventArgs e)
        {
            if (gridSegments.SelectedRows.Count == 0) return;
            int index = gridSegments.SelectedRows[0].Index;
            gridSegments.Rows.RemoveAt(index);

            // Recount index col
            for (int i = 0; i < gridSegments.Rows.Count; i++)
            {
                gridSegments.Rows[i].Cells[0].Value = (i + 1).ToString();
            }
            SaveGridToCurrentProfile();
            UpdatePreview();
        }

        /// <summary>
        /// Moves the same row object by removing it and inserting it one place higher. It is
        /// reselected afterwards so repeated clicks keep moving the same segment; the top row
        /// cannot move.
        /// </summary>
        private void buttonMoveUp_Click(object sender, EventArgs e)
        {
            if (gridSegments.SelectedRows.Count == 0) return;
            int index = gridSegments.SelectedRows[0].Index;
            if (index <= 0) return;

            DataGridViewRow row = gridSegments.Rows[index];
            gridSegments.Rows.RemoveAt(index);
            gridSegments.Rows.Insert(index - 1, row);

            for (int i = 0; i < gridSegments.Rows.Count; i++)
            {
                gridSegments.Rows[i].Cells[0].Value = (i + 1).ToString();
            }
            gridSegments.ClearSelection();
            row.Selected = true;
            SaveGridToCurrentProfile();
            UpdatePreview();
        }

        /// <summary>
        /// Mirror of move up; the bottom row cannot move down.
        /// </summary>
        private void buttonMoveDown_Click(object sender, EventArgs e)
        {
            if (gridSegments.SelectedRows.Count == 0) return;
            int index = gridSegments.SelectedRows[0].Index;
            if (index >= gridSegments.Rows.Count - 1) return;

            DataGridViewRow row = gridSegments.Rows[index];
            gridSegments.Rows.RemoveAt(index);
            gridSegments.Rows.Insert(index + 1, row);

            for (int i = 0; i < gridSegments.Rows.Count; i++)
            {
                gridSegments.Rows[i].Cells[0].Value = (i + 1).ToString();
            }
            gridSegments.ClearSelection();
            row.Selected = true;
            SaveGridToCurrentProfile();
            UpdatePreview();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Commits any cell still being edited, so its text is part of the grid when the
            // segments are rebuilt.
            gridSegments.EndEdit();
            SaveGridToCurrentProfile();

            // Replaces the stored profiles with clones of the working list, in list order. The
            // profile shown at save time becomes the active profile; with no settings nothing is
            // stored, but the dialog still closes with OK.
            if (_settings != null)
            {
                _settings.NamingProfiles.Clear();
                foreach (NamingProfile p in _profiles)
                {
                    _settings.NamingProfiles.Add(p.Clone());
                }
                if (_currentProfile != null)
                {
                    _settings.ActiveNamingProfileId = _currentProfile.Id;
                }
                _settings.Save();
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Disposes the designer component container when it exists, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a split container with the profile list and its buttons in a fixed
        /// 210-pixel left panel and the details in the right panel, above a bottom row of Save and
        /// Cancel. Cancel is the form's CancelButton, so Escape closes the dialog with Cancel and
        /// leaves the settings unchanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.split = new System.Windows.Forms.SplitContainer();
            this.panelProfiles = new System.Windows.Forms.TableLayoutPanel();
            this.labelProfilesTitle = new System.Windows.Forms.Label();
            this.listProfiles = new BrareTro.Ui.ThemedListBox();
            this.panelProfileButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonNew = new BrareTro.Ui.ThemedButton();
            this.buttonDuplicate = new BrareTro.Ui.ThemedButton();
            this.buttonDelete = new BrareTro.Ui.ThemedButton();
            this.buttonReset = new BrareTro.Ui.ThemedButton();
            this.panelDetails = new System.Windows.Forms.TableLayoutPanel();
            this.tableMeta = new System.Windows.Forms.TableLayoutPanel();
            this.labelName = new System.Windows.Forms.Label();
            this.textName = new BrareTro.Ui.ThemedTextBox();
            this.labelDesc = new System.Windows.Forms.Label();
            this.textDesc = new BrareTro.Ui.ThemedTextBox();
            this.labelMirror = new System.Windows.Forms.Label();
            this.textMirror = new BrareTro.Ui.ThemedTextBox();
            this.labelRevision = new System.Windows.Forms.Label();
            this.textRevision = new BrareTro.Ui.ThemedTextBox();
            this.checkDrawings = new System.Windows.Forms.CheckBox();
            this.checkStandard = new System.Windows.Forms.CheckBox();
            this.labelSegments = new System.Windows.Forms.Label();
            this.gridSegments = new System.Windows.Forms.DataGridView();
            this.colIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colKind = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPad = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSeparator = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panelSegButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonAddSeg = new BrareTro.Ui.ThemedButton();
            this.buttonRemoveSeg = new BrareTro.Ui.ThemedButton();
            this.buttonMoveUp = new BrareTro.Ui.ThemedButton();
            this.buttonMoveDown = new BrareTro.Ui.ThemedButton();
            this.labelPreview = new System.Windows.Forms.Label();
            this.textPreview = new BrareTro.Ui.ThemedTextBox();
            this.panelBottom = new System.Windows.Forms.TableLayoutPanel();
            this.buttonSave = new BrareTro.Ui.ThemedButton();
            this.buttonCancel = new BrareTro.Ui.ThemedButton();
            ((System.ComponentModel.ISupportInitialize)(this.split)).BeginInit();
            this.split.Panel1.SuspendLayout();
            this.split.Panel2.SuspendLayout();
            this.split.SuspendLayout();
            this.panelProfiles.SuspendLayout();
            this.panelProfileButtons.SuspendLayout();
            this.panelDetails.SuspendLayout();
            this.tableMeta.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSegments)).BeginInit();
            this.panelSegButtons.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // split
            // 
            this.split.Dock = System.Windows.Forms.DockStyle.Fill;
            this.split.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.split.Location = new System.Drawing.Point(8, 8);
            this.split.Name = "split";
            // 
            // split.Panel1
            // 
            this.split.Panel1.Controls.Add(this.panelProfiles);
            // 
            // split.Panel2
            // 
            this.split.Panel2.Controls.Add(this.panelDetails);
            this.split.Size = new System.Drawing.Size(684, 494);
            this.split.SplitterDistance = 210;
            this.split.TabIndex = 0;
            // 
            // panelProfiles
            // 
            this.panelProfiles.ColumnCount = 1;
            this.panelProfiles.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelProfiles.Controls.Add(this.labelProfilesTitle, 0, 0);
            this.panelProfiles.Controls.Add(this.listProfiles, 0, 1);
            this.panelProfiles.Controls.Add(this.panelProfileButtons, 0, 2);
            this.panelProfiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelProfiles.Location = new System.Drawing.Point(0, 0);
            this.panelProfiles.Margin = new System.Windows.Forms.Padding(0);
            this.panelProfiles.Name = "panelProfiles";
            this.panelProfiles.RowCount = 3;
            this.panelProfiles.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelProfiles.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelProfiles.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelProfiles.Size = new System.Drawing.Size(210, 494);
            this.panelProfiles.TabIndex = 0;
            // 
            // labelProfilesTitle
            // 
            this.labelProfilesTitle.AutoSize = true;
            this.labelProfilesTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelProfilesTitle.Location = new System.Drawing.Point(0, 0);
            this.labelProfilesTitle.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelProfilesTitle.Name = "labelProfilesTitle";
            this.labelProfilesTitle.Size = new System.Drawing.Size(92, 15);
            this.labelProfilesTitle.TabIndex = 0;
            this.labelProfilesTitle.Text = "Naming Profiles";
            // 
            // listProfiles
            // 
            this.listProfiles.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listProfiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listProfiles.IntegralHeight = false;
            this.listProfiles.Location = new System.Drawing.Point(0, 19);
            this.listProfiles.Margin = new System.Windows.Forms.Padding(0, 0, 4, 4);
            this.listProfiles.Name = "listProfiles";
            this.listProfiles.Size = new System.Drawing.Size(206, 439);
            this.listProfiles.TabIndex = 1;
            this.listProfiles.SelectedIndexChanged += new System.EventHandler(this.listProfiles_SelectedIndexChanged);
            // 
            // panelProfileButtons
            // 
            this.panelProfileButtons.AutoSize = true;
            this.panelProfileButtons.ColumnCount = 2;
            this.panelProfileButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.panelProfileButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.panelProfileButtons.Controls.Add(this.buttonNew, 0, 0);
            this.panelProfileButtons.Controls.Add(this.buttonDuplicate, 1, 0);
            this.panelProfileButtons.Controls.Add(this.buttonDelete, 0, 1);
            this.panelProfileButtons.Controls.Add(this.buttonReset, 1, 1);
            this.panelProfileButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelProfileButtons.Location = new System.Drawing.Point(0, 462);
            this.panelProfileButtons.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.panelProfileButtons.Name = "panelProfileButtons";
            this.panelProfileButtons.RowCount = 2;
            this.panelProfileButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelProfileButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelProfileButtons.Size = new System.Drawing.Size(206, 32);
            this.panelProfileButtons.TabIndex = 2;
            // 
            // buttonNew
            // 
            this.buttonNew.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonNew.Height = 26;
            this.buttonNew.Location = new System.Drawing.Point(0, 0);
            this.buttonNew.Margin = new System.Windows.Forms.Padding(0, 0, 2, 2);
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.Size = new System.Drawing.Size(101, 26);
            this.buttonNew.TabIndex = 0;
            this.buttonNew.Text = "New";
            this.buttonNew.UseVisualStyleBackColor = true;
            this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
            // 
            // buttonDuplicate
            // 
            this.buttonDuplicate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonDuplicate.Height = 26;
            this.buttonDuplicate.Location = new System.Drawing.Point(105, 0);
            this.buttonDuplicate.Margin = new System.Windows.Forms.Padding(2, 0, 0, 2);
            this.buttonDuplicate.Name = "buttonDuplicate";
            this.buttonDuplicate.Size = new System.Drawing.Size(101, 26);
            this.buttonDuplicate.TabIndex = 1;
            this.buttonDuplicate.Text = "Duplicate";
            this.buttonDuplicate.UseVisualStyleBackColor = true;
            this.buttonDuplicate.Click += new System.EventHandler(this.buttonDuplicate_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonDelete.Height = 26;
            this.buttonDelete.Location = new System.Drawing.Point(0, 28);
            this.buttonDelete.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(101, 26);
            this.buttonDelete.TabIndex = 2;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonReset
            // 
            this.buttonReset.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonReset.Height = 26;
            this.buttonReset.Location = new System.Drawing.Point(105, 28);
            this.buttonReset.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(101, 26);
            this.buttonReset.TabIndex = 3;
            this.buttonReset.Text = "Defaults";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // panelDetails
            // 
            this.panelDetails.ColumnCount = 1;
            this.panelDetails.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelDetails.Controls.Add(this.tableMeta, 0, 0);
            this.panelDetails.Controls.Add(this.labelSegments, 0, 1);
            this.panelDetails.Controls.Add(this.gridSegments, 0, 2);
            this.panelDetails.Controls.Add(this.panelSegButtons, 0, 3);
            this.panelDetails.Controls.Add(this.labelPreview, 0, 4);
            this.panelDetails.Controls.Add(this.textPreview, 0, 5);
            this.panelDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDetails.Location = new System.Drawing.Point(0, 0);
            this.panelDetails.Margin = new System.Windows.Forms.Padding(0);
            this.panelDetails.Name = "panelDetails";
            this.panelDetails.RowCount = 6;
            this.panelDetails.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelDetails.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelDetails.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.panelDetails.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelDetails.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelDetails.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.panelDetails.Size = new System.Drawing.Size(470, 494);
            this.panelDetails.TabIndex = 0;
            // 
            // tableMeta
            // 
            this.tableMeta.AutoSize = true;
            this.tableMeta.ColumnCount = 2;
            this.tableMeta.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMeta.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableMeta.Controls.Add(this.labelName, 0, 0);
            this.tableMeta.Controls.Add(this.textName, 1, 0);
            this.tableMeta.Controls.Add(this.labelDesc, 0, 1);
            this.tableMeta.Controls.Add(this.textDesc, 1, 1);
            this.tableMeta.Controls.Add(this.labelMirror, 0, 2);
            this.tableMeta.Controls.Add(this.textMirror, 1, 2);
            this.tableMeta.Controls.Add(this.labelRevision, 0, 3);
            this.tableMeta.Controls.Add(this.textRevision, 1, 3);
            this.tableMeta.Controls.Add(this.checkDrawings, 1, 4);
            this.tableMeta.Controls.Add(this.checkStandard, 1, 5);
            this.tableMeta.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableMeta.Location = new System.Drawing.Point(0, 0);
            this.tableMeta.Margin = new System.Windows.Forms.Padding(0, 0, 0, 6);
            this.tableMeta.Name = "tableMeta";
            this.tableMeta.RowCount = 6;
            this.tableMeta.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMeta.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMeta.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMeta.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMeta.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMeta.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMeta.Size = new System.Drawing.Size(470, 126);
            this.tableMeta.TabIndex = 0;
            // 
            // labelName
            //
            this.labelName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(0, 5);
            this.labelName.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(79, 15);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "Profile Name:";
            // 
            // textName
            // 
            this.textName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textName.Location = new System.Drawing.Point(85, 1);
            this.textName.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.textName.Name = "textName";
            this.textName.Size = new System.Drawing.Size(385, 23);
            this.textName.TabIndex = 1;
            this.textName.TextChanged += new System.EventHandler(this.Meta_Changed);
            // 
            // labelDesc
            // 
            this.labelDesc.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelDesc.AutoSize = true;
            this.labelDesc.Location = new System.Drawing.Point(0, 31);
            this.labelDesc.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.labelDesc.Name = "labelDesc";
            this.labelDesc.Size = new System.Drawing.Size(70, 15);
            this.labelDesc.TabIndex = 2;
            this.labelDesc.Text = "Description:";
            // 
            // textDesc
            // 
            this.textDesc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textDesc.Location = new System.Drawing.Point(85, 27);
            this.textDesc.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.textDesc.Name = "textDesc";
            this.textDesc.Size = new System.Drawing.Size(385, 23);
            this.textDesc.TabIndex = 3;
            this.textDesc.TextChanged += new System.EventHandler(this.Meta_Changed);
            // 
            // labelMirror
            // 
            this.labelMirror.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelMirror.AutoSize = true;
            this.labelMirror.Location = new System.Drawing.Point(0, 57);
            this.labelMirror.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.labelMirror.Name = "labelMirror";
            this.labelMirror.Size = new System.Drawing.Size(77, 15);
            this.labelMirror.TabIndex = 4;
            this.labelMirror.Text = "Mirror Suffix:";
            // 
            // textMirror
            // 
            this.textMirror.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textMirror.Location = new System.Drawing.Point(85, 53);
            this.textMirror.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.textMirror.Name = "textMirror";
            this.textMirror.Size = new System.Drawing.Size(385, 23);
            this.textMirror.TabIndex = 5;
            this.textMirror.TextChanged += new System.EventHandler(this.Meta_Changed);
            // 
            // labelRevision
            // 
            this.labelRevision.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelRevision.AutoSize = true;
            this.labelRevision.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.labelRevision.Name = "labelRevision";
            this.labelRevision.Size = new System.Drawing.Size(92, 15);
            this.labelRevision.TabIndex = 5;
            this.labelRevision.Text = "Revision Suffix:";
            // 
            // textRevision
            // 
            this.textRevision.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textRevision.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.textRevision.Name = "textRevision";
            this.textRevision.Size = new System.Drawing.Size(385, 23);
            this.textRevision.TabIndex = 5;
            this.textRevision.TextChanged += new System.EventHandler(this.Meta_Changed);
            // 
            // checkDrawings
            // 
            this.checkDrawings.AutoSize = true;
            this.checkDrawings.Checked = true;
            this.checkDrawings.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkDrawings.Location = new System.Drawing.Point(85, 80);
            this.checkDrawings.Margin = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.checkDrawings.Name = "checkDrawings";
            this.checkDrawings.Size = new System.Drawing.Size(188, 19);
            this.checkDrawings.TabIndex = 6;
            this.checkDrawings.Text = "Include drawings (.idw / .dwg)";
            this.checkDrawings.UseVisualStyleBackColor = true;
            this.checkDrawings.CheckedChanged += new System.EventHandler(this.Meta_Changed);
            // 
            // checkStandard
            // 
            this.checkStandard.AutoSize = true;
            this.checkStandard.Location = new System.Drawing.Point(85, 103);
            this.checkStandard.Margin = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.checkStandard.Name = "checkStandard";
            this.checkStandard.Size = new System.Drawing.Size(225, 19);
            this.checkStandard.TabIndex = 7;
            this.checkStandard.Text = "Allow standard / Content Center parts";
            this.checkStandard.UseVisualStyleBackColor = true;
            this.checkStandard.CheckedChanged += new System.EventHandler(this.Meta_Changed);
            // 
            // labelSegments
            // 
            this.labelSegments.AutoSize = true;
            this.labelSegments.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelSegments.Location = new System.Drawing.Point(0, 132);
            this.labelSegments.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelSegments.Name = "labelSegments";
            this.labelSegments.Size = new System.Drawing.Size(155, 15);
            this.labelSegments.TabIndex = 1;
            this.labelSegments.Text = "Segments / Digits Scheme:";
            // 
            // gridSegments
            // 
            this.gridSegments.AllowUserToAddRows = false;
            this.gridSegments.AllowUserToDeleteRows = false;
            this.gridSegments.AllowUserToResizeRows = false;
            this.gridSegments.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridSegments.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridSegments.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.gridSegments.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridSegments.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colIndex,
            this.colKind,
            this.colValue,
            this.colPad,
            this.colSeparator});
            this.gridSegments.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSegments.Location = new System.Drawing.Point(0, 151);
            this.gridSegments.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.gridSegments.MultiSelect = false;
            this.gridSegments.Name = "gridSegments";
            this.gridSegments.RowHeadersVisible = false;
            this.gridSegments.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridSegments.Size = new System.Drawing.Size(470, 138);
            this.gridSegments.TabIndex = 2;
            this.gridSegments.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridSegments_CellValueChanged);
            // 
            // colIndex
            // 
            this.colIndex.FillWeight = 20F;
            this.colIndex.HeaderText = "#";
            this.colIndex.Name = "colIndex";
            this.colIndex.ReadOnly = true;
            // 
            // colKind
            // 
            this.colKind.FillWeight = 85F;
            this.colKind.HeaderText = "Segment Type";
            this.colKind.Name = "colKind";
            // 
            // colValue
            // 
            this.colValue.FillWeight = 75F;
            this.colValue.HeaderText = "Value / Code";
            this.colValue.Name = "colValue";
            // 
            // colPad
            // 
            this.colPad.FillWeight = 35F;
            this.colPad.HeaderText = "Digits";
            this.colPad.Name = "colPad";
            // 
            // colSeparator
            // 
            this.colSeparator.FillWeight = 40F;
            this.colSeparator.HeaderText = "Separator";
            this.colSeparator.Name = "colSeparator";
            // 
            // panelSegButtons
            // 
            this.panelSegButtons.AutoSize = true;
            this.panelSegButtons.ColumnCount = 4;
            this.panelSegButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.panelSegButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.panelSegButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.panelSegButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.panelSegButtons.Controls.Add(this.buttonAddSeg, 0, 0);
            this.panelSegButtons.Controls.Add(this.buttonRemoveSeg, 1, 0);
            this.panelSegButtons.Controls.Add(this.buttonMoveUp, 2, 0);
            this.panelSegButtons.Controls.Add(this.buttonMoveDown, 3, 0);
            this.panelSegButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSegButtons.Location = new System.Drawing.Point(0, 293);
            this.panelSegButtons.Margin = new System.Windows.Forms.Padding(0, 0, 0, 6);
            this.panelSegButtons.Name = "panelSegButtons";
            this.panelSegButtons.RowCount = 1;
            this.panelSegButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelSegButtons.Size = new System.Drawing.Size(470, 28);
            this.panelSegButtons.TabIndex = 3;
            // 
            // buttonAddSeg
            // 
            this.buttonAddSeg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonAddSeg.Height = 26;
            this.buttonAddSeg.Location = new System.Drawing.Point(0, 0);
            this.buttonAddSeg.Margin = new System.Windows.Forms.Padding(0, 0, 2, 2);
            this.buttonAddSeg.Name = "buttonAddSeg";
            this.buttonAddSeg.Size = new System.Drawing.Size(115, 26);
            this.buttonAddSeg.TabIndex = 0;
            this.buttonAddSeg.Text = "+ Add Segment";
            this.buttonAddSeg.UseVisualStyleBackColor = true;
            this.buttonAddSeg.Click += new System.EventHandler(this.buttonAddSeg_Click);
            // 
            // buttonRemoveSeg
            // 
            this.buttonRemoveSeg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonRemoveSeg.Height = 26;
            this.buttonRemoveSeg.Location = new System.Drawing.Point(119, 0);
            this.buttonRemoveSeg.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
            this.buttonRemoveSeg.Name = "buttonRemoveSeg";
            this.buttonRemoveSeg.Size = new System.Drawing.Size(113, 26);
            this.buttonRemoveSeg.TabIndex = 1;
            this.buttonRemoveSeg.Text = "- Remove";
            this.buttonRemoveSeg.UseVisualStyleBackColor = true;
            this.buttonRemoveSeg.Click += new System.EventHandler(this.buttonRemoveSeg_Click);
            // 
            // buttonMoveUp
            // 
            this.buttonMoveUp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonMoveUp.Height = 26;
            this.buttonMoveUp.Location = new System.Drawing.Point(236, 0);
            this.buttonMoveUp.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
            this.buttonMoveUp.Name = "buttonMoveUp";
            this.buttonMoveUp.Size = new System.Drawing.Size(113, 26);
            this.buttonMoveUp.TabIndex = 2;
            this.buttonMoveUp.Text = "▲ Move Up";
            this.buttonMoveUp.UseVisualStyleBackColor = true;
            this.buttonMoveUp.Click += new System.EventHandler(this.buttonMoveUp_Click);
            // 
            // buttonMoveDown
            // 
            this.buttonMoveDown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonMoveDown.Height = 26;
            this.buttonMoveDown.Location = new System.Drawing.Point(353, 0);
            this.buttonMoveDown.Margin = new System.Windows.Forms.Padding(2, 0, 0, 2);
            this.buttonMoveDown.Name = "buttonMoveDown";
            this.buttonMoveDown.Size = new System.Drawing.Size(117, 26);
            this.buttonMoveDown.TabIndex = 3;
            this.buttonMoveDown.Text = "▼ Move Down";
            this.buttonMoveDown.UseVisualStyleBackColor = true;
            this.buttonMoveDown.Click += new System.EventHandler(this.buttonMoveDown_Click);
            // 
            // labelPreview
            // 
            this.labelPreview.AutoSize = true;
            this.labelPreview.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelPreview.Location = new System.Drawing.Point(0, 327);
            this.labelPreview.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.labelPreview.Name = "labelPreview";
            this.labelPreview.Size = new System.Drawing.Size(135, 15);
            this.labelPreview.TabIndex = 4;
            this.labelPreview.Text = "Sample Names Preview:";
            // 
            // textPreview
            // 
            this.textPreview.BackColor = System.Drawing.Color.FromArgb(250, 250, 250);
            this.textPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textPreview.Font = new System.Drawing.Font("Consolas", 9F);
            this.textPreview.Location = new System.Drawing.Point(0, 346);
            this.textPreview.Margin = new System.Windows.Forms.Padding(0);
            this.textPreview.Multiline = true;
            this.textPreview.Name = "textPreview";
            this.textPreview.ReadOnly = true;
            this.textPreview.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textPreview.Size = new System.Drawing.Size(470, 92);
            this.textPreview.TabIndex = 5;
            // 
            // panelBottom
            // 
            this.panelBottom.AutoSize = true;
            this.panelBottom.ColumnCount = 3;
            this.panelBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelBottom.Controls.Add(this.buttonSave, 1, 0);
            this.panelBottom.Controls.Add(this.buttonCancel, 2, 0);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(8, 502);
            this.panelBottom.Margin = new System.Windows.Forms.Padding(0);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.panelBottom.RowCount = 1;
            this.panelBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelBottom.Size = new System.Drawing.Size(684, 38);
            this.panelBottom.TabIndex = 1;
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonSave.AutoSize = true;
            this.buttonSave.Height = 32;
            this.buttonSave.Location = new System.Drawing.Point(472, 6);
            this.buttonSave.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(110, 32);
            this.buttonSave.TabIndex = 0;
            this.buttonSave.Text = "Save and Close";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Height = 32;
            this.buttonCancel.Location = new System.Drawing.Point(588, 6);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(96, 32);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // NamingProfileEditorDialog
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(700, 548);
            this.Controls.Add(this.split);
            this.Controls.Add(this.panelBottom);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(600, 480);
            this.Name = "NamingProfileEditorDialog";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Naming Profile Editor";
            this.split.Panel1.ResumeLayout(false);
            this.split.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split)).EndInit();
            this.split.ResumeLayout(false);
            this.panelProfiles.ResumeLayout(false);
            this.panelProfiles.PerformLayout();
            this.panelProfileButtons.ResumeLayout(false);
            this.panelDetails.ResumeLayout(false);
            this.panelDetails.PerformLayout();
            this.tableMeta.ResumeLayout(false);
            this.tableMeta.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSegments)).EndInit();
            this.panelSegButtons.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
