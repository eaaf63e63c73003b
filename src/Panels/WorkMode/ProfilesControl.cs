/*
 * Lists the work profiles stored in the shell settings, describes the selected one, shows the
 * workspace state currently in force, and applies a profile on double-click or Apply. New, Edit,
 * Copy, Delete and Restore each change the settings' profile list, save it, then call Reload to
 * rebuild the list box. The list box holds only names, in the same order as the settings list.
 * That lets the selected index double as the index into the settings list, and every edit path
 * relies on it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Cad;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.WorkMode
{
    /// <summary>
    /// The Profiles part of the Work mode: a list of work profiles and one-click
    /// apply.
    /// </summary>
    internal sealed class ProfilesControl : UserControl
    {
        private readonly ShellSettings _settings;
        private readonly WorkspaceEnvironment _environment;

        private System.ComponentModel.IContainer components;
        private BrareTro.Ui.ThemedListBox listProfiles;
        private System.Windows.Forms.TableLayoutPanel panelDescription;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.TableLayoutPanel panelStatus;
        private System.Windows.Forms.Label labelStatus;
        private TileFlow buttonStrip;
        private ThemedButton buttonApply;
        private ThemedButton buttonNew;
        private ThemedButton buttonEdit;
        private ThemedButton buttonCopy;
        private ThemedButton buttonDelete;
        private ThemedButton buttonRestore;
        private System.Windows.Forms.Label labelCurrent;

        public ProfilesControl(Inventor.Application application, ShellSettings settings)
        {
            _settings = settings;
            // Built per control from the host application. It is used for applying a profile, for
            // the current-state text and for the colour scheme names offered to the editor.
            _environment = new WorkspaceEnvironment(application);

            InitializeComponent();
            listProfiles.SelectedIndexChanged += (s, e) => ShowDescription();
            listProfiles.DoubleClick += (s, e) => ApplySelected();
            buttonApply.Click += (s, e) => ApplySelected();
            buttonNew.Click += (s, e) => AddProfile();
            buttonEdit.Click += (s, e) => EditProfile();
            buttonCopy.Click += (s, e) => DuplicateProfile();
            buttonDelete.Click += (s, e) => DeleteProfile();
            buttonRestore.Click += (s, e) => RestoreBuiltIns();
            // Sizes the label to one line of text. With padding of 5 top and 4 bottom and a font
            // height of 15, this gives 24, replacing the designer's 26.
            labelCurrent.Height = labelCurrent.Font.Height + labelCurrent.Padding.Vertical;

            Reload();
            RefreshCurrentState();
        }

        /// <summary>Redraws the profile list from the settings.</summary>
        private void Reload()
        {
            // Remembered by name, since Clear drops the selection. IndexOf finds the first item
            // with that name, so when two profiles share a name the first one is reselected.
            var previous = listProfiles.SelectedItem;
            listProfiles.BeginUpdate();
            listProfiles.Items.Clear();
            foreach (var profile in _settings.WorkProfiles)
                listProfiles.Items.Add(profile.Name);
            listProfiles.EndUpdate();

            if (previous != null)
            {
                int index = listProfiles.Items.IndexOf(previous);
                if (index >= 0) listProfiles.SelectedIndex = index;
            }
            // Falls back to the first profile, for example after a delete removed the selected
            // name.
            if (listProfiles.SelectedIndex < 0 && listProfiles.Items.Count > 0)
                listProfiles.SelectedIndex = 0;

            // Called explicitly because setting SelectedIndex may not raise a change, and an empty
            // list must still clear the text.
            ShowDescription();
        }

        /// <returns>The profile that's selected, or null if there isn't one.</returns>
        private WorkProfile Selected
        {
            get
            {
                int index = listProfiles.SelectedIndex;
                // The index maps straight into WorkProfiles because Reload adds names in list
                // order. The bounds check covers no selection (-1) and a list changed without a
                // Reload.
                return index < 0 || index >= _settings.WorkProfiles.Count
                    ? null : _settings.WorkProfiles[index];
            }
        }

        private void ShowDescription()
        {
            labelDescription.Text = Selected?.Describe() ?? string.Empty;
        }

        /// <summary>Shows the workspace state that's actually in force right now.</summary>
        private void RefreshCurrentState()
        {
            try
            {
                // Any exception from querying the workspace shows a fixed fallback text instead of
                // escaping into the event that called this.
                labelCurrent.Text = UiLanguage.F("Now: {0}", _environment.DescribeCurrentState());
            }
            catch (Exception)
            {
                labelCurrent.Text = UiLanguage.T("Now: (unavailable)");
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // Refreshed each time the control is attached to a parent, so the line reflects
            // changes made while it had none; skipped on detach.
            if (Parent != null) RefreshCurrentState();
        }

        private void ApplySelected()
        {
            var profile = Selected;
            if (profile == null) return;

            var result = _environment.Apply(profile);
            labelStatus.Text = profile.Name + ": " + result.Summarize();
            // Uses the warning colour if any step failed, even when others succeeded.
            labelStatus.ForeColor = result.Failed.Count > 0 ? Theme.Warn : Theme.Ok;
            RefreshCurrentState();
        }

        private void AddProfile()
        {
            var profile = new WorkProfile { Name = "New profile" };
            using (var editor = new WorkProfileEditorForm(profile, _environment.GetColorSchemeNames()))
            {
                // Cancel leaves the settings untouched. Only the editor's Result is stored, not
                // the seed profile.
                if (editor.ShowDialog(this) != DialogResult.OK) return;
                _settings.WorkProfiles.Add(editor.Result);
                _settings.Save();
                Reload();
                // The new profile was appended, so it is the last item; this overrides whatever
                // Reload reselected.
                listProfiles.SelectedIndex = listProfiles.Items.Count - 1;
            }
        }

        private void EditProfile()
        {
            var profile = Selected;
            if (profile == null) return;

            // Captured before the dialog, because after a rename Reload cannot find the old name
            // and would select the first profile.
            int index = listProfiles.SelectedIndex;
            using (var editor = new WorkProfileEditorForm(profile, _environment.GetColorSchemeNames()))
            {
                if (editor.ShowDialog(this) != DialogResult.OK) return;
                // Replaces the entry at the same position, keeping the list order.
                _settings.WorkProfiles[index] = editor.Result;
                _settings.Save();
                Reload();
                listProfiles.SelectedIndex = index;
            }
        }

        private void DuplicateProfile()
        {
            var profile = Selected;
            if (profile == null) return;

            var copy = profile.Clone();
            // For example, "Basic" becomes "Basic (copy)". Clearing IsBuiltIn lets the copy be
            // deleted and keeps it through Restore built-ins.
            copy.Name = profile.Name + " (copy)";
            copy.IsBuiltIn = false;
            _settings.WorkProfiles.Add(copy);
            _settings.Save();
            Reload();
            listProfiles.SelectedIndex = listProfiles.Items.Count - 1;
        }

        private void DeleteProfile()
        {
            var profile = Selected;
            if (profile == null) return;

            // Built-ins are refused before any confirmation is asked.
            if (profile.IsBuiltIn)
            {
                MessageBox.Show(this,
                    UiLanguage.T("Built-in profiles cannot be deleted.\n\nYou can edit this one, or use Copy to make your own version."),
                    UiLanguage.T("Built-in profile"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (MessageBox.Show(this, UiLanguage.F("Delete profile '{0}'?", profile.Name),
                    UiLanguage.T("Delete profile"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
                    != DialogResult.OK)
                return;

            // Reload then falls back to the first profile, unless another profile shares the
            // deleted name.
            _settings.WorkProfiles.Remove(profile);
            _settings.Save();
            Reload();
        }

        /// <summary>Puts the built-in profiles back to their defaults, keeping the user's own.</summary>
        private void RestoreBuiltIns()
        {
            if (MessageBox.Show(this,
                    UiLanguage.T("Reset the built-in profiles to their defaults?\n\nProfiles you created yourself are kept."),
                    UiLanguage.T("Restore built-ins"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
                    != DialogResult.OK)
                return;

            // User profiles are copied out before Clear empties the list. Afterwards the built-ins
            // come first and the user's profiles follow in their old order; any edits made to
            // built-ins are lost.
            var own = _settings.WorkProfiles.Where(p => !p.IsBuiltIn).ToList();
            _settings.WorkProfiles.Clear();
            _settings.WorkProfiles.AddRange(WorkProfile.CreateBuiltIns());
            _settings.WorkProfiles.AddRange(own);
            _settings.Save();
            Reload();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Docking is laid out starting from the last-added control. labelCurrent takes the top
        /// edge and the button strip sits beneath it. panelStatus takes the bottom edge with
        /// panelDescription above it, and the list fills what remains.
        /// </summary>
        private void InitializeComponent()
        {
            listProfiles = new BrareTro.Ui.ThemedListBox();
            panelDescription = new System.Windows.Forms.TableLayoutPanel();
            labelDescription = new System.Windows.Forms.Label();
            panelStatus = new System.Windows.Forms.TableLayoutPanel();
            labelStatus = new System.Windows.Forms.Label();
            buttonStrip = new BrareTro.Ui.TileFlow();
            buttonApply = new BrareTro.Ui.ThemedButton();
            buttonNew = new BrareTro.Ui.ThemedButton();
            buttonEdit = new BrareTro.Ui.ThemedButton();
            buttonCopy = new BrareTro.Ui.ThemedButton();
            buttonDelete = new BrareTro.Ui.ThemedButton();
            buttonRestore = new BrareTro.Ui.ThemedButton();
            labelCurrent = new System.Windows.Forms.Label();
            panelDescription.SuspendLayout();
            panelStatus.SuspendLayout();
            buttonStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // listProfiles
            // 
            listProfiles.BorderStyle = System.Windows.Forms.BorderStyle.None;
            listProfiles.Dock = System.Windows.Forms.DockStyle.Fill;
            listProfiles.IntegralHeight = false;
            listProfiles.ItemHeight = 20;
            listProfiles.Name = "listProfiles";
            listProfiles.TabIndex = 1;
            // 
            // panelDescription
            // 
            panelDescription.AutoSize = true;
            panelDescription.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            panelDescription.BackColor = System.Drawing.SystemColors.ControlLightLight;
            panelDescription.ColumnCount = 1;
            panelDescription.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            panelDescription.Controls.Add(labelDescription, 0, 0);
            panelDescription.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelDescription.Name = "panelDescription";
            panelDescription.Padding = new System.Windows.Forms.Padding(8, 4, 8, 4);
            panelDescription.RowCount = 1;
            panelDescription.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            panelDescription.TabIndex = 3;
            // 
            // labelDescription
            // 
            labelDescription.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelDescription.AutoSize = true;
            labelDescription.ForeColor = System.Drawing.SystemColors.GrayText;
            labelDescription.Margin = new System.Windows.Forms.Padding(0);
            labelDescription.MinimumSize = new System.Drawing.Size(0, 32);
            labelDescription.Name = "labelDescription";
            labelDescription.TabIndex = 0;
            // 
            // panelStatus
            // 
            panelStatus.AutoSize = true;
            panelStatus.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            panelStatus.ColumnCount = 1;
            panelStatus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            panelStatus.Controls.Add(labelStatus, 0, 0);
            panelStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelStatus.Name = "panelStatus";
            panelStatus.Padding = new System.Windows.Forms.Padding(8, 4, 8, 4);
            panelStatus.RowCount = 1;
            panelStatus.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            panelStatus.TabIndex = 4;
            // 
            // labelStatus
            // 
            labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelStatus.AutoSize = true;
            labelStatus.Margin = new System.Windows.Forms.Padding(0);
            labelStatus.Name = "labelStatus";
            labelStatus.TabIndex = 0;
            labelStatus.Text = "Double-click a profile, or select it and press Apply.";
            // 
            // buttonStrip
            // 
            buttonStrip.BackColor = System.Drawing.SystemColors.Control;
            buttonStrip.Controls.Add(buttonApply);
            buttonStrip.Controls.Add(buttonNew);
            buttonStrip.Controls.Add(buttonEdit);
            buttonStrip.Controls.Add(buttonCopy);
            buttonStrip.Controls.Add(buttonDelete);
            buttonStrip.Controls.Add(buttonRestore);
            buttonStrip.Dock = System.Windows.Forms.DockStyle.Top;
            buttonStrip.Name = "buttonStrip";
            buttonStrip.Columns = 3;
            buttonStrip.Padding = new System.Windows.Forms.Padding(6, 6, 6, 2);
            buttonStrip.TabIndex = 0;
            // 
            // buttonApply
            // 
            buttonApply.Name = "buttonApply";
            buttonApply.Kind = ButtonKind.Tile;
            buttonApply.Margin = new System.Windows.Forms.Padding(0);
            buttonApply.Glyph = "\uE768";
            buttonApply.Primary = true;
            buttonApply.TabIndex = 0;
            buttonApply.Text = "Apply";
            buttonApply.UseVisualStyleBackColor = true;
            // 
            // buttonNew
            // 
            buttonNew.Name = "buttonNew";
            buttonNew.Kind = ButtonKind.Tile;
            buttonNew.Margin = new System.Windows.Forms.Padding(0);
            buttonNew.Glyph = "\uE710";
            buttonNew.TabIndex = 1;
            buttonNew.Text = "New";
            buttonNew.UseVisualStyleBackColor = true;
            // 
            // buttonEdit
            // 
            buttonEdit.Name = "buttonEdit";
            buttonEdit.Kind = ButtonKind.Tile;
            buttonEdit.Margin = new System.Windows.Forms.Padding(0);
            buttonEdit.Glyph = "\uE70F";
            buttonEdit.TabIndex = 2;
            buttonEdit.Text = "Edit";
            buttonEdit.UseVisualStyleBackColor = true;
            // 
            // buttonCopy
            // 
            buttonCopy.Name = "buttonCopy";
            buttonCopy.Kind = ButtonKind.Tile;
            buttonCopy.Margin = new System.Windows.Forms.Padding(0);
            buttonCopy.Glyph = "\uE8C8";
            buttonCopy.TabIndex = 3;
            buttonCopy.Text = "Copy";
            buttonCopy.UseVisualStyleBackColor = true;
            // 
            // buttonDelete
            // 
            buttonDelete.Name = "buttonDelete";
            buttonDelete.Kind = ButtonKind.Tile;
            buttonDelete.Margin = new System.Windows.Forms.Padding(0);
            buttonDelete.Glyph = "\uE74D";
            buttonDelete.TabIndex = 4;
            buttonDelete.Text = "Delete";
            buttonDelete.UseVisualStyleBackColor = true;
            // 
            // buttonRestore
            // 
            buttonRestore.Name = "buttonRestore";
            buttonRestore.Kind = ButtonKind.Tile;
            buttonRestore.Margin = new System.Windows.Forms.Padding(0);
            buttonRestore.Glyph = "\uE72C";
            buttonRestore.TabIndex = 5;
            buttonRestore.Text = "Restore built-ins";
            buttonRestore.UseVisualStyleBackColor = true;
            // 
            // labelCurrent
            // 
            labelCurrent.AutoEllipsis = true;
            labelCurrent.BackColor = System.Drawing.SystemColors.ControlLightLight;
            labelCurrent.Dock = System.Windows.Forms.DockStyle.Top;
            labelCurrent.ForeColor = System.Drawing.SystemColors.Highlight;
            labelCurrent.Name = "labelCurrent";
            labelCurrent.Padding = new System.Windows.Forms.Padding(8, 5, 8, 4);
            labelCurrent.Size = new System.Drawing.Size(380, 26);
            labelCurrent.TabIndex = 2;
            // 
            // ProfilesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(listProfiles);
            this.Controls.Add(panelDescription);
            this.Controls.Add(panelStatus);
            this.Controls.Add(buttonStrip);
            this.Controls.Add(labelCurrent);
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Name = "ProfilesControl";
            this.Size = new System.Drawing.Size(380, 520);
            panelDescription.ResumeLayout(false);
            panelDescription.PerformLayout();
            panelStatus.ResumeLayout(false);
            panelStatus.PerformLayout();
            buttonStrip.ResumeLayout(false);
            buttonStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
