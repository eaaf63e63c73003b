/*
 * A settings page that shows the values held in a ShellSettings object, and writes each change the
 * user makes back to it with Save straight away. The settings constructor fills every control
 * while _loading is set, so the change handlers ignore those programmatic changes. Size, font and
 * language changes are applied to the matching global helper and then hand a shell rebuild to the
 * host through _onAppearanceChanged, queued with BeginInvoke. A theme change only sets
 * Theme.Preference. Page ticks are passed to the PageVisibility delegates. Without settings, the
 * settings handlers return at once and the designer defaults stay on screen.
 */
using System;
using System.Windows.Forms;
using BrareTro.Ui;
using BrareTro.Settings;
using BrareTro.Diagnostics;

namespace BrareTro.Panels.Home
{
    public sealed class HomeSettingsPanelUc : UserControl
    {
        /// <summary>
        /// Null when the parameterless constructor is used or the host passes null; each handler
        /// that writes the file checks this first.
        /// </summary>
        private readonly ShellSettings _settings;
        /// <summary>
        /// Called after the log, reminder on/off and interval changes only; size, font, language,
        /// theme, assembly and auto-switch changes do not call it.
        /// </summary>
        private readonly Action _onChanged;
        /// <summary>
        /// Run only through RebuildShell. When null, size, font and language changes are still
        /// saved and applied to the global helpers, but the shell is not rebuilt.
        /// </summary>
        private readonly Action _onAppearanceChanged;
        // 0 follow Inventor, 1 light, 2 dark. Position is the only place that
        // fact lives, so keep it in step with the dropdown or the two desynchronize.
        private static readonly string[] ThemeIds = { "", "light", "dark" };

        // Null when the host never adopted the registry; the whole group is then disabled.
        private readonly BrareTro.Shell.PageVisibility _visibility;

        // Set while this page fills its controls from the settings, so the
        // change handlers neither write the file back nor rebuild the shell.
        private bool _loading;

        /// <summary>
        /// Builds the controls only and fits the groups to tableRoot. No fields are set, so every
        /// settings handler returns early.
        /// </summary>
        public HomeSettingsPanelUc() { InitializeComponent(); GroupFit.Attach(tableRoot); }

        public HomeSettingsPanelUc(ShellSettings settings, Action onChanged,
                                   Action onAppearanceChanged = null, BrareTro.Shell.PageVisibility visibility = null) : this()
        {
            _settings = settings; _onChanged = onChanged; _onAppearanceChanged = onAppearanceChanged;
            _visibility = visibility;
            // With no settings the controls keep their designer values (15 minutes, 500 ms,
            // auto-switch on), and the page list is never filled.
            if (_settings == null) return;
            // The flag covers every Load call too, since setting SelectedIndex or Value raises
            // their change events. The finally clears it even if one of them throws.
            _loading = true;
            try
            {
            checkLogActivity.Checked = _settings.LogActivity;

            checkOn.Checked = _settings.AutoSaveReminderOn;
            // The clamp keeps the assignment inside the designer's 1..240 range, where
            // NumericUpDown would otherwise throw; a stored 0 shows 1 and a stored 500 shows 240.
            // The stored value itself is left as it is.
            numericMinutes.Value = Clamp(_settings.AutoSaveIntervalMinutes, 1, 240);
            LoadUiScale();
            LoadFont();
            LoadLanguage();
            LoadTheme();
            numericTooltipDelay.Value = Clamp(_settings.TooltipDelayMs, RichToolTip.MinDelayMs, RichToolTip.MaxDelayMs);
            // The box shows the clamped delay, but the tooltip gets the raw stored value.
            RichToolTip.HoverDelayMs = _settings.TooltipDelayMs;
            // Theme.Changed is static, so the page unsubscribes on Disposed; without that the
            // event would keep a reference to this page and call into a disposed control.
            Theme.Changed += FollowThemeChange;
            Disposed += delegate { Theme.Changed -= FollowThemeChange; };
            LoadPages();
            checkAutoSwitch.Checked = _settings.AutoSwitchPanels;
            // This handler is attached in code after Checked is set. It saves without calling
            // _onChanged.
            checkAutoSwitch.CheckedChanged += delegate
            {
                if (_loading || _settings == null) return;
                _settings.AutoSwitchPanels = checkAutoSwitch.Checked;
                _settings.Save();
            };
            // Runs inside _loading, so the text and value assignments in LoadAssembly do not save.
            LoadAssembly();

            }
            finally { _loading = false; }
        }

        /// <summary>
        /// Called once, from the constructor. Each of the three fields gets its handler attached
        /// here, after its first value has been set.
        /// </summary>
        private void LoadAssembly()
        {
            // A null or empty stored value shows "-1". A whitespace-only stored value is shown as
            // it is.
            textMirrorSuffix.Text = string.IsNullOrEmpty(_settings.MirrorSuffix)
                ? "-1" : _settings.MirrorSuffix;
            // TextChanged fires on every keystroke, so each keystroke saves the file and refreshes
            // the hint.
            textMirrorSuffix.TextChanged += delegate { MirrorSuffixChanged(); };
            ShowMirrorExample();

            textPlaceholders.Text = string.IsNullOrWhiteSpace(_settings.PlaceholderMaterials)
                ? "Generic, Default" : _settings.PlaceholderMaterials;
            textPlaceholders.TextChanged += delegate
            {
                if (_loading || _settings == null) return;
                // A blank box stores the default list rather than an empty one. Otherwise the
                // whole text is trimmed, but its items are not split.
                _settings.PlaceholderMaterials = string.IsNullOrWhiteSpace(textPlaceholders.Text)
                    ? "Generic, Default" : textPlaceholders.Text.Trim();
                _settings.Save();
            };

            // Clamped to the designer's 1..99 range for the same reason as the minutes box.
            numericWaste.Value = Clamp(_settings.MachiningWastePercent, 1, 99);
            numericWaste.ValueChanged += delegate
            {
                if (_loading || _settings == null) return;
                _settings.MachiningWastePercent = (int)numericWaste.Value;
                _settings.Save();
            };
        }

        /// <summary>
        /// Stores the trimmed text, or "-1" when the box is blank, saves it, then refreshes the
        /// hint. Typing " _L " stores "_L".
        /// </summary>
        private void MirrorSuffixChanged()
        {
            if (_loading || _settings == null) return;
            string text = textMirrorSuffix.Text;
            _settings.MirrorSuffix = string.IsNullOrWhiteSpace(text) ? "-1" : text.Trim();
            _settings.Save();
            ShowMirrorExample();
        }

        // A blank box shows the default suffix.
        private void ShowMirrorExample()
        {
            // Uses the same normalisation as MirrorSuffixChanged, so the box "_L" shows
            // BRACKET_L.ipt.
            string suffix = string.IsNullOrWhiteSpace(textMirrorSuffix.Text)
                ? "-1" : textMirrorSuffix.Text.Trim();
            labelMirrorHint.Text = UiLanguage.F(
                "Mirroring BRACKET.ipt creates BRACKET{0}.ipt, beside the original.", suffix);
        }

        // A stored value outside the presets is kept in the list rather than
        // silently rewritten to 100 — _settings is still the source of truth,
        // so the next open reads the same value back.
        private void LoadUiScale()
        {
            // Items are "<n> %" strings that SelectedPercent parses back, so this format and that
            // parser must agree.
            comboUiScale.Items.Clear();
            foreach (int percent in UiScale.Presets)
                comboUiScale.Items.Add(percent + " %");

            // The stored value is clamped first and then looked up among the presets. A clamped
            // 110 that is not a preset would be added as a last item "110 %" and selected.
            int current = UiScale.Clamp(_settings.UiScalePercent);
            int index = Array.IndexOf(UiScale.Presets, current);
            if (index < 0)
            {
                comboUiScale.Items.Add(current + " %");
                index = comboUiScale.Items.Count - 1;
            }
            comboUiScale.SelectedIndex = index;
        }

        // An applied font missing from the list falls back to the first entry.
        private void LoadFont()
        {
            comboFont.Items.Clear();
            foreach (string family in UiFont.AvailableFamilies())
                comboFont.Items.Add(family);

            // The default font is matched as "Segoe UI", the family the designer sets. When no
            // match is found, item 0 is selected; under _loading that selection is not saved.
            string applied = UiFont.IsDefault ? "Segoe UI" : UiFont.Family;
            int index = comboFont.Items.IndexOf(applied);
            comboFont.SelectedIndex = index >= 0 ? index : 0;
        }
        /// <summary>
        /// Called from the constructor and again after a language change, so the page names are
        /// shown in the new language. A null IsEnabled shows every page as ticked.
        /// </summary>
        private void LoadPages()
        {
            checkedListPages.Items.Clear();
            if (_visibility == null) { groupPanels.Enabled = false; return; }
            foreach (BrareTro.Shell.TogglablePage page in _visibility.Pages)
            {
                bool on = _visibility.IsEnabled == null || _visibility.IsEnabled(page.PageId);
                checkedListPages.Items.Add(page, on);
            }
        }

        /// <summary>
        /// ItemCheck fires before the list commits the new state, so the handler reads e.NewValue.
        /// The host refresh is queued with BeginInvoke so that it runs after this event has
        /// finished.
        /// </summary>
        private void checkedListPages_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_visibility == null) return;
            var page = checkedListPages.Items[e.Index] as BrareTro.Shell.TogglablePage;
            if (page == null) return;
            bool on = e.NewValue == CheckState.Checked;
            if (_visibility.SetEnabled != null) _visibility.SetEnabled(page.PageId, on);
            // BeginInvoke needs a window handle. Before the page has one, the tick is still stored
            // through SetEnabled, and only the refresh is skipped.
            if (!IsHandleCreated) return;
            // The host decides how a tick takes effect — rebuild at once, or
            // mark the interface and let the Home page do it.
            BeginInvoke((MethodInvoker)delegate
            {
                if (_visibility.RefreshShell != null) _visibility.RefreshShell();
            });
        }

        private void checkLogActivity_CheckedChanged(object sender, EventArgs e)
        {
            if (_settings == null || _loading) return;
            _settings.LogActivity = checkLogActivity.Checked;
            _settings.Save();
            // Applies the new choice to the running log at once, not only on the next start.
            ErrorLog.RecordActivity = _settings.LogActivity;
            if (_onChanged != null) _onChanged();
        }

        private void buttonOpenLog_Click(object sender, EventArgs e)
        {
            try
            {
                // Creates the folder first, so it exists even before any log has been written.
                // With UseShellExecute the shell opens the path. Any failure is logged and the
                // path is shown in a message instead.
                System.IO.Directory.CreateDirectory(ErrorLog.Folder);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ErrorLog.Folder) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "opening the log folder");
                MessageBox.Show(this, UiLanguage.F(
                    "Could not open the folder. It is here:{0}{1}{2}",
                    Environment.NewLine, Environment.NewLine, ErrorLog.Folder), UiLanguage.T("BrareTro log"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void buttonPrivacy_Click(object sender, EventArgs e)
        {
            // Shows privacy.txt in a dialog under a translated title.
            TextDocumentDialog.Show(this, "privacy.txt", UiLanguage.T("BrareTro — Privacy policy"));
        }

        private void checkOn_CheckedChanged(object sender, EventArgs e)
        {
            if (_settings == null) return;
            if (_loading) return;
            _settings.AutoSaveReminderOn = checkOn.Checked;
            _settings.Save();
            if (_onChanged != null) _onChanged();
        }

        /// <summary>
        /// NumericUpDown holds a decimal. The designer range of 1..240 with whole steps keeps the
        /// int cast exact.
        /// </summary>
        private void numericMinutes_ValueChanged(object sender, EventArgs e)
        {
            if (_settings == null) return;
            if (_loading) return;
            _settings.AutoSaveIntervalMinutes = (int)numericMinutes.Value;
            _settings.Save();
            if (_onChanged != null) _onChanged();
        }

        // A size or font change cannot amend controls already built — their
        // fonts, margins and measured sizes are fixed — so the host rebuilds
        // the opened panel. Failure there is logged and the stored value is
        // kept, since the remaining shells and tabs have not applied it at
        // all and the next open retries.
       private void comboUiScale_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_settings == null) return;
            if (_loading) return;
            // SelectedPercent returns 0 for an item it cannot parse, and the handler returns in
            // that case.
            int percent = SelectedPercent();
            if (percent <= 0) return;
            // Re-selecting the same value must not touch the file. Reloading the
            // page lands here with an unchanged selection.
            if (percent == _settings.UiScalePercent) return;
            _settings.UiScalePercent = percent;
            _settings.Save();
            // The global scale is set before the rebuild so that the rebuilt controls use it.
            UiScale.Percent = percent;
            RebuildShell();
        }

        private void comboFont_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_settings == null) return;
            if (_loading) return;
            // Only string items are accepted. A null selection returns without changes.
            string name = comboFont.SelectedItem as string;
            if (string.IsNullOrEmpty(name)) return;
            UiFont.Family = name;
            // The family UiFont actually resolved is what gets stored, and only
            // when it differs from the stored one.
            if (string.Equals(UiFont.Family, _settings.UiFontFamily ?? string.Empty, StringComparison.Ordinal)) return;
            _settings.UiFontFamily = UiFont.Family;
            _settings.Save();
            RebuildShell();
        }

        /// <summary>
        /// Language codes are matched without regard to case. When nothing matches, index stays 0,
        /// the first entry of UiLanguage.All.
        /// </summary>
        private void LoadLanguage()
        {
            comboLanguage.Items.Clear();
            int index = 0;
            foreach (UiLanguage.Language language in UiLanguage.All)
            {
                comboLanguage.Items.Add(language);
                if (string.Equals(language.Code, _settings.UiLanguage, StringComparison.OrdinalIgnoreCase))
                    index = comboLanguage.Items.Count - 1;
            }
            comboLanguage.SelectedIndex = index;
        }

        /// <summary>
        /// The three items must stay in ThemeIds order. The stored id is lowercased before the
        /// lookup: null becomes "" and index 0, "Dark" becomes index 2, and an unknown id falls
        /// back to 0.
        /// </summary>
        private void LoadTheme()
        {
            comboTheme.Items.Clear();
            comboTheme.Items.Add(UiLanguage.T("Automatic (follow Inventor)"));
            comboTheme.Items.Add(UiLanguage.T("Light"));
            comboTheme.Items.Add(UiLanguage.T("Dark"));
            int index = Array.IndexOf(ThemeIds, (_settings.UiTheme ?? string.Empty).ToLowerInvariant());
            comboTheme.SelectedIndex = index < 0 ? 0 : index;
        }

        // Refills the theme list when the theme changes, without writing the settings.
        private void FollowThemeChange(object sender, EventArgs e)
        {
            // The refill sets SelectedIndex, so _loading stops comboTheme_SelectedIndexChanged
            // from saving it again.
            if (IsDisposed || _settings == null) return;
            _loading = true;
            try { LoadTheme(); } finally { _loading = false; }
        }

        private void numericTooltipDelay_ValueChanged(object sender, EventArgs e)
        {
            if (_settings == null || _loading) return;
            _settings.TooltipDelayMs = (int)numericTooltipDelay.Value;
            _settings.Save();
            RichToolTip.HoverDelayMs = _settings.TooltipDelayMs;
            // No rebuild: the next tooltip uses the new delay.
        }

        private void comboTheme_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_settings == null || _loading) return;
            if (comboTheme.SelectedIndex < 0) return;
            // The index maps straight to an id: index 2 gives "dark". The comparison ignores case,
            // so a stored "Dark" is not rewritten.
            string theme = ThemeIds[comboTheme.SelectedIndex];
            if (string.Equals(theme, _settings.UiTheme ?? string.Empty, StringComparison.OrdinalIgnoreCase)) return;
            _settings.UiTheme = theme;
            _settings.Save();
            Theme.Preference = theme;
        }

        private void comboLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_settings == null) return;
            if (_loading) return;
            var language = comboLanguage.SelectedItem as UiLanguage.Language;
            // A selection that is not a Language falls back to "en".
            string code = language != null ? language.Code : "en";
            if (string.Equals(code, _settings.UiLanguage ?? string.Empty, StringComparison.OrdinalIgnoreCase)) return;
            _settings.UiLanguage = code;
            _settings.Save();
            UiLanguage.Select(code);
            // The page names are shown in the chosen language, so the list is refilled.
            LoadPages();
            // The open panel is rebuilt so it picks up the new language, the
            // same way a size or font change is applied.
            RebuildShell();
        }

        /// <summary>
        /// The rebuild is queued with BeginInvoke so that it runs after the current change event
        /// and combo box have finished. Errors are logged rather than thrown, and the saved value
        /// stays. Without a window handle nothing is queued.
        /// </summary>
        private void RebuildShell()
        {
            if (_onAppearanceChanged == null) return;
            if (!IsHandleCreated) return;
            BeginInvoke((MethodInvoker)delegate
            {
                try { _onAppearanceChanged(); }
                catch (Exception ex) { ErrorLog.Write(ex, "rebuilding the shell after a settings change"); }
            });
        }

        // 0 means the selected text is not a number.
        private int SelectedPercent()
        {
            // "125 %" becomes "125" and then 125. A null item or text such as "abc" gives 0.
            string text = comboUiScale.SelectedItem as string;
            if (string.IsNullOrEmpty(text)) return 0;
            text = text.Replace("%", string.Empty).Trim();
            int percent;
            return int.TryParse(text, out percent) ? percent : 0;
        }

        /// <summary>
        /// Returns decimal so the result can be assigned to NumericUpDown.Value directly, and it
        /// relies on min &lt;= max. Clamp(300, 1, 240): Min gives 240, then Max(1, 240) gives 240.
        /// </summary>
        private static decimal Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

                #region Component Designer generated code
        private System.Windows.Forms.TableLayoutPanel tableRoot;
        private BrareTro.Ui.SectionBox groupAutoSave;
        private System.Windows.Forms.TableLayoutPanel tableAutoSave;
        private BrareTro.Ui.ToggleSwitch checkOn;
        private System.Windows.Forms.FlowLayoutPanel flowInterval;
        private System.Windows.Forms.Label labelEvery;
        private System.Windows.Forms.NumericUpDown numericMinutes;
        private System.Windows.Forms.Label labelMinutes;
        private BrareTro.Ui.SectionBox groupAppearance;
        private System.Windows.Forms.TableLayoutPanel tableAppearance;
        private System.Windows.Forms.Label labelSize;
        private BrareTro.Ui.ThemedComboBox comboUiScale;
        private System.Windows.Forms.Label labelFont;
        private BrareTro.Ui.ThemedComboBox comboFont;
        private System.Windows.Forms.Label labelAppearanceHint;
        private System.Windows.Forms.Label labelLanguage;
        private BrareTro.Ui.ThemedComboBox comboLanguage;
        private System.Windows.Forms.Label labelTheme;
        private BrareTro.Ui.ThemedComboBox comboTheme;
        private System.Windows.Forms.Label labelTooltipDelay;
        private System.Windows.Forms.TableLayoutPanel tableTooltipDelay;
        private System.Windows.Forms.NumericUpDown numericTooltipDelay;
        private System.Windows.Forms.Label labelTooltipMs;
        private BrareTro.Ui.SectionBox groupPanels;
        private System.Windows.Forms.TableLayoutPanel tablePanels;
        private BrareTro.Ui.ThemedCheckedList checkedListPages;
        private System.Windows.Forms.Label labelPanelsHint;
        private BrareTro.Ui.ToggleSwitch checkAutoSwitch;
        private System.Windows.Forms.Label labelAutoSwitchHint;
        private BrareTro.Ui.SectionBox groupAssembly;
        private System.Windows.Forms.TableLayoutPanel tableAssembly;
        private System.Windows.Forms.Label labelMirrorSuffix;
        private BrareTro.Ui.ThemedTextBox textMirrorSuffix;
        private System.Windows.Forms.Label labelMirrorHint;
        private System.Windows.Forms.Label labelWaste;
        private System.Windows.Forms.NumericUpDown numericWaste;
        private System.Windows.Forms.Label labelWasteHint;
        private System.Windows.Forms.Label labelPlaceholders;
        private BrareTro.Ui.ThemedTextBox textPlaceholders;
        private System.Windows.Forms.Label labelPlaceholdersHint;
        private BrareTro.Ui.SectionBox groupSupport;
        private System.Windows.Forms.TableLayoutPanel tableSupport;
        private System.Windows.Forms.Label labelLogExplains;
        private BrareTro.Ui.ThemedButton buttonOpenLog;
        private System.Windows.Forms.FlowLayoutPanel flowSupport;
        private BrareTro.Ui.ThemedButton buttonPrivacy;
        private BrareTro.Ui.ToggleSwitch checkLogActivity;
private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the component container, if there is one. The base call disposes the child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree. tableRoot has eight rows, with the groups in rows 0-3 and 6 and
        /// the last row taking the spare height. The Minimum and Maximum values set on the number
        /// boxes are the ranges the constructor clamps to. Most handlers are wired here, but the
        /// auto-switch, mirror, placeholder and waste handlers are attached in code. The Value
        /// assignments here run before any settings exist, so their handlers return early.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableRoot = new System.Windows.Forms.TableLayoutPanel();
            this.groupAutoSave = new BrareTro.Ui.SectionBox();
            this.tableAutoSave = new System.Windows.Forms.TableLayoutPanel();
            this.checkOn = new BrareTro.Ui.ToggleSwitch();
            this.flowInterval = new System.Windows.Forms.FlowLayoutPanel();
            this.labelEvery = new System.Windows.Forms.Label();
            this.numericMinutes = new System.Windows.Forms.NumericUpDown();
            this.labelMinutes = new System.Windows.Forms.Label();
            this.groupAppearance = new BrareTro.Ui.SectionBox();
            this.tableAppearance = new System.Windows.Forms.TableLayoutPanel();
            this.labelSize = new System.Windows.Forms.Label();
            this.comboUiScale = new BrareTro.Ui.ThemedComboBox();
            this.labelFont = new System.Windows.Forms.Label();
            this.comboFont = new BrareTro.Ui.ThemedComboBox();
            this.labelAppearanceHint = new System.Windows.Forms.Label();
            this.labelLanguage = new System.Windows.Forms.Label();
            this.comboLanguage = new BrareTro.Ui.ThemedComboBox();
            this.labelTheme = new System.Windows.Forms.Label();
            this.comboTheme = new BrareTro.Ui.ThemedComboBox();
            this.labelTooltipDelay = new System.Windows.Forms.Label();
            this.tableTooltipDelay = new System.Windows.Forms.TableLayoutPanel();
            this.numericTooltipDelay = new System.Windows.Forms.NumericUpDown();
            this.labelTooltipMs = new System.Windows.Forms.Label();
            this.groupPanels = new BrareTro.Ui.SectionBox();
            this.tablePanels = new System.Windows.Forms.TableLayoutPanel();
            this.checkedListPages = new BrareTro.Ui.ThemedCheckedList();
            this.labelPanelsHint = new System.Windows.Forms.Label();
            this.checkAutoSwitch = new BrareTro.Ui.ToggleSwitch();
            this.labelAutoSwitchHint = new System.Windows.Forms.Label();
            this.groupAssembly = new BrareTro.Ui.SectionBox();
            this.tableAssembly = new System.Windows.Forms.TableLayoutPanel();
            this.labelMirrorSuffix = new System.Windows.Forms.Label();
            this.textMirrorSuffix = new BrareTro.Ui.ThemedTextBox();
            this.labelMirrorHint = new System.Windows.Forms.Label();
            this.labelWaste = new System.Windows.Forms.Label();
            this.numericWaste = new System.Windows.Forms.NumericUpDown();
            this.labelWasteHint = new System.Windows.Forms.Label();
            this.labelPlaceholders = new System.Windows.Forms.Label();
            this.textPlaceholders = new BrareTro.Ui.ThemedTextBox();
            this.labelPlaceholdersHint = new System.Windows.Forms.Label();
            this.groupSupport = new BrareTro.Ui.SectionBox();
            this.tableSupport = new System.Windows.Forms.TableLayoutPanel();
            this.labelLogExplains = new System.Windows.Forms.Label();
            this.buttonOpenLog = new BrareTro.Ui.ThemedButton();
            this.flowSupport = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonPrivacy = new BrareTro.Ui.ThemedButton();
            this.checkLogActivity = new BrareTro.Ui.ToggleSwitch();
            
            this.tableRoot.SuspendLayout();
            this.groupAutoSave.SuspendLayout();
            this.tableAutoSave.SuspendLayout();
            this.flowInterval.SuspendLayout();
            this.groupAppearance.SuspendLayout();
            this.tableAppearance.SuspendLayout();
            this.groupPanels.SuspendLayout();
            this.tablePanels.SuspendLayout();
            this.groupAssembly.SuspendLayout();
            this.tableAssembly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTooltipDelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWaste)).BeginInit();
            this.groupSupport.SuspendLayout();
            this.tableSupport.SuspendLayout();
            this.flowSupport.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericMinutes)).BeginInit();
            this.SuspendLayout();
            // 
            // tableRoot
            // 
            this.tableRoot.AutoSize = true;
            this.tableRoot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableRoot.ColumnCount = 1;
            this.tableRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.Controls.Add(this.groupAutoSave, 0, 0);
            this.tableRoot.Controls.Add(this.groupAppearance, 0, 1);
            this.tableRoot.Controls.Add(this.groupPanels, 0, 2);
            this.tableRoot.Controls.Add(this.groupAssembly, 0, 3);
            this.tableRoot.Controls.Add(this.groupSupport, 0, 6);
            this.tableRoot.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableRoot.Name = "tableRoot";
            this.tableRoot.Padding = new System.Windows.Forms.Padding(8);
            this.tableRoot.RowCount = 8;
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.Size = new System.Drawing.Size(320, 440);
            this.tableRoot.TabIndex = 0;
            // 
            // groupAutoSave
            // 
            this.groupAutoSave.AutoSize = true;
            this.groupAutoSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupAutoSave.Controls.Add(this.tableAutoSave);
            this.groupAutoSave.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupAutoSave.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupAutoSave.Margin = new System.Windows.Forms.Padding(0, 0, 0, 16);
            this.groupAutoSave.Name = "groupAutoSave";
            this.groupAutoSave.Padding = new System.Windows.Forms.Padding(8);
            this.groupAutoSave.TabIndex = 0;
            this.groupAutoSave.TabStop = false;
            this.groupAutoSave.Text = "AutoSave reminder";
            // 
            // tableAutoSave
            // 
            this.tableAutoSave.AutoSize = true;
            this.tableAutoSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableAutoSave.ColumnCount = 1;
            this.tableAutoSave.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableAutoSave.Controls.Add(this.checkOn, 0, 0);
            this.tableAutoSave.Controls.Add(this.flowInterval, 0, 1);
            this.tableAutoSave.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableAutoSave.Margin = new System.Windows.Forms.Padding(0);
            this.tableAutoSave.Name = "tableAutoSave";
            this.tableAutoSave.RowCount = 2;
            this.tableAutoSave.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAutoSave.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAutoSave.TabIndex = 0;
            // 
            // checkOn
            // 
            this.checkOn.AutoSize = true;
            this.checkOn.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.checkOn.Name = "checkOn";
            this.checkOn.TabIndex = 0;
            this.checkOn.Text = "Remind me to save the open document";
            this.checkOn.UseVisualStyleBackColor = true;
            this.checkOn.CheckedChanged += new System.EventHandler(this.checkOn_CheckedChanged);
            // 
            // flowInterval
            // 
            this.flowInterval.AutoSize = true;
            this.flowInterval.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowInterval.Controls.Add(this.labelEvery);
            this.flowInterval.Controls.Add(this.numericMinutes);
            this.flowInterval.Controls.Add(this.labelMinutes);
            this.flowInterval.Margin = new System.Windows.Forms.Padding(0);
            this.flowInterval.Name = "flowInterval";
            this.flowInterval.TabIndex = 1;
            this.flowInterval.WrapContents = false;
            // 
            // labelEvery
            // 
            this.labelEvery.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelEvery.AutoSize = true;
            this.labelEvery.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.labelEvery.Name = "labelEvery";
            this.labelEvery.TabIndex = 0;
            this.labelEvery.Text = "Every";
            // 
            // numericMinutes
            // 
            this.numericMinutes.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.numericMinutes.Maximum = new decimal(new int[] { 240, 0, 0, 0 });
            this.numericMinutes.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericMinutes.MinimumSize = new System.Drawing.Size(64, 0);
            this.numericMinutes.Name = "numericMinutes";
            this.numericMinutes.Size = new System.Drawing.Size(64, 23);
            this.numericMinutes.TabIndex = 1;
            this.numericMinutes.Value = new decimal(new int[] { 15, 0, 0, 0 });
            this.numericMinutes.ValueChanged += new System.EventHandler(this.numericMinutes_ValueChanged);
            // 
            // labelMinutes
            // 
            this.labelMinutes.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelMinutes.AutoSize = true;
            this.labelMinutes.Margin = new System.Windows.Forms.Padding(0);
            this.labelMinutes.Name = "labelMinutes";
            this.labelMinutes.TabIndex = 2;
            this.labelMinutes.Text = "minutes";
            // 
            // groupAppearance
            // 
            this.groupAppearance.AutoSize = true;
            this.groupAppearance.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupAppearance.Controls.Add(this.tableAppearance);
            this.groupAppearance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupAppearance.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupAppearance.Margin = new System.Windows.Forms.Padding(0, 0, 0, 16);
            this.groupAppearance.Name = "groupAppearance";
            this.groupAppearance.Padding = new System.Windows.Forms.Padding(8);
            this.groupAppearance.TabIndex = 1;
            this.groupAppearance.TabStop = false;
            this.groupAppearance.Text = "Appearance";
            // 
            // tableAppearance
            // 
            this.tableAppearance.AutoSize = true;
            this.tableAppearance.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableAppearance.ColumnCount = 2;
            this.tableAppearance.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAppearance.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableAppearance.Controls.Add(this.labelSize, 0, 0);
            this.tableAppearance.Controls.Add(this.comboUiScale, 1, 0);
            this.tableAppearance.Controls.Add(this.labelFont, 0, 1);
            this.tableAppearance.Controls.Add(this.comboFont, 1, 1);
            this.tableAppearance.Controls.Add(this.labelLanguage, 0, 2);
            this.tableAppearance.Controls.Add(this.comboLanguage, 1, 2);
            this.tableAppearance.Controls.Add(this.labelTheme, 0, 3);
            this.tableAppearance.Controls.Add(this.comboTheme, 1, 3);
            this.tableAppearance.Controls.Add(this.labelTooltipDelay, 0, 4);
            this.tableAppearance.Controls.Add(this.tableTooltipDelay, 1, 4);
            this.tableAppearance.Controls.Add(this.labelAppearanceHint, 0, 5);
            this.tableAppearance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableAppearance.Margin = new System.Windows.Forms.Padding(0);
            this.tableAppearance.Name = "tableAppearance";
            this.tableAppearance.RowCount = 6;
            this.tableAppearance.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAppearance.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAppearance.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAppearance.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAppearance.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAppearance.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAppearance.TabIndex = 0;
            // 
            // labelSize
            // 
            this.labelSize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSize.AutoSize = true;
            this.labelSize.Margin = new System.Windows.Forms.Padding(0, 0, 8, 8);
            this.labelSize.Name = "labelSize";
            this.labelSize.TabIndex = 0;
            this.labelSize.Text = "Size";
            // 
            // comboUiScale
            // 
            this.comboUiScale.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboUiScale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboUiScale.FormattingEnabled = true;
            this.comboUiScale.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.comboUiScale.MinimumSize = new System.Drawing.Size(96, 0);
            this.comboUiScale.Name = "comboUiScale";
            this.comboUiScale.Size = new System.Drawing.Size(96, 23);
            this.comboUiScale.TabIndex = 1;
            this.comboUiScale.SelectedIndexChanged += new System.EventHandler(this.comboUiScale_SelectedIndexChanged);
            // 
            // labelFont
            // 
            this.labelFont.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelFont.AutoSize = true;
            this.labelFont.Margin = new System.Windows.Forms.Padding(0, 0, 8, 8);
            this.labelFont.Name = "labelFont";
            this.labelFont.TabIndex = 2;
            this.labelFont.Text = "Font";
            // 
            // comboFont
            // 
            this.comboFont.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboFont.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFont.FormattingEnabled = true;
            this.comboFont.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.comboFont.MinimumSize = new System.Drawing.Size(100, 0);
            this.comboFont.Name = "comboFont";
            this.comboFont.Size = new System.Drawing.Size(176, 23);
            this.comboFont.TabIndex = 3;
            this.comboFont.SelectedIndexChanged += new System.EventHandler(this.comboFont_SelectedIndexChanged);
            // 
            // labelLanguage
            // 
            this.labelLanguage.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelLanguage.AutoSize = true;
            this.labelLanguage.Margin = new System.Windows.Forms.Padding(0, 0, 8, 8);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.TabIndex = 5;
            this.labelLanguage.Text = "Language";
            // 
            // comboLanguage
            // 
            this.comboLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLanguage.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.comboLanguage.MinimumSize = new System.Drawing.Size(100, 0);
            this.comboLanguage.Name = "comboLanguage";
            this.comboLanguage.Size = new System.Drawing.Size(176, 23);
            this.comboLanguage.TabIndex = 6;
            this.comboLanguage.SelectedIndexChanged += new System.EventHandler(this.comboLanguage_SelectedIndexChanged);
            // 
            // labelTheme
            // 
            this.labelTheme.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelTheme.AutoSize = true;
            this.labelTheme.Margin = new System.Windows.Forms.Padding(0, 0, 8, 8);
            this.labelTheme.Name = "labelTheme";
            this.labelTheme.TabIndex = 7;
            this.labelTheme.Text = "Theme";
            // 
            // comboTheme
            // 
            this.comboTheme.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTheme.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.comboTheme.MinimumSize = new System.Drawing.Size(100, 0);
            this.comboTheme.Name = "comboTheme";
            this.comboTheme.Size = new System.Drawing.Size(176, 23);
            this.comboTheme.TabIndex = 8;
            this.comboTheme.SelectedIndexChanged += new System.EventHandler(this.comboTheme_SelectedIndexChanged);
            // 
            // labelTooltipDelay
            // 
            this.labelTooltipDelay.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelTooltipDelay.AutoSize = true;
            this.labelTooltipDelay.Margin = new System.Windows.Forms.Padding(0, 0, 8, 8);
            this.labelTooltipDelay.MaximumSize = new System.Drawing.Size(96, 0);
            this.labelTooltipDelay.Name = "labelTooltipDelay";
            this.labelTooltipDelay.TabIndex = 9;
            this.labelTooltipDelay.Text = "Tooltip delay";
            // 
            // tableTooltipDelay
            // 
            this.tableTooltipDelay.AutoSize = true;
            this.tableTooltipDelay.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableTooltipDelay.ColumnCount = 2;
            this.tableTooltipDelay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableTooltipDelay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableTooltipDelay.Controls.Add(this.numericTooltipDelay, 0, 0);
            this.tableTooltipDelay.Controls.Add(this.labelTooltipMs, 1, 0);
            this.tableTooltipDelay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableTooltipDelay.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.tableTooltipDelay.Name = "tableTooltipDelay";
            this.tableTooltipDelay.RowCount = 1;
            this.tableTooltipDelay.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableTooltipDelay.TabIndex = 10;
            // 
            // numericTooltipDelay
            // 
            this.numericTooltipDelay.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.numericTooltipDelay.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            this.numericTooltipDelay.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.numericTooltipDelay.Maximum = new decimal(new int[] { 5000, 0, 0, 0 });
            this.numericTooltipDelay.Minimum = new decimal(new int[] { 50, 0, 0, 0 });
            this.numericTooltipDelay.Name = "numericTooltipDelay";
            this.numericTooltipDelay.Size = new System.Drawing.Size(70, 23);
            this.numericTooltipDelay.TabIndex = 0;
            this.numericTooltipDelay.Value = new decimal(new int[] { 500, 0, 0, 0 });
            this.numericTooltipDelay.ValueChanged += new System.EventHandler(this.numericTooltipDelay_ValueChanged);
            // 
            // labelTooltipMs
            // 
            this.labelTooltipMs.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelTooltipMs.AutoSize = true;
            this.labelTooltipMs.Margin = new System.Windows.Forms.Padding(0);
            this.labelTooltipMs.Name = "labelTooltipMs";
            this.labelTooltipMs.TabIndex = 1;
            this.labelTooltipMs.Text = "ms";
            // 
            // labelAppearanceHint
            // 
            this.labelAppearanceHint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAppearanceHint.AutoSize = true;
            this.tableAppearance.SetColumnSpan(this.labelAppearanceHint, 2);
            this.labelAppearanceHint.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelAppearanceHint.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelAppearanceHint.Name = "labelAppearanceHint";
            this.labelAppearanceHint.TabIndex = 4;
            this.labelAppearanceHint.Text = "Size enlarges panels, buttons and dialogs on high-resolution screens. Only fonts" +
    " installed on this computer are listed. The open page is rebuilt when you chan" +
    "ge any of them.";
            // 
            // groupPanels
            // 
            this.groupPanels.AutoSize = true;
            this.groupPanels.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupPanels.Controls.Add(this.tablePanels);
            this.groupPanels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupPanels.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupPanels.Margin = new System.Windows.Forms.Padding(0, 0, 0, 16);
            this.groupPanels.Name = "groupPanels";
            this.groupPanels.Padding = new System.Windows.Forms.Padding(8);
            this.groupPanels.TabIndex = 2;
            this.groupPanels.TabStop = false;
            this.groupPanels.Text = "Panels";
            // 
            // tablePanels
            // 
            this.tablePanels.AutoSize = true;
            this.tablePanels.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tablePanels.ColumnCount = 1;
            this.tablePanels.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tablePanels.Controls.Add(this.checkedListPages, 0, 0);
            this.tablePanels.Controls.Add(this.labelPanelsHint, 0, 1);
            this.tablePanels.Controls.Add(this.checkAutoSwitch, 0, 2);
            this.tablePanels.Controls.Add(this.labelAutoSwitchHint, 0, 3);
            this.tablePanels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tablePanels.Margin = new System.Windows.Forms.Padding(0);
            this.tablePanels.Name = "tablePanels";
            this.tablePanels.RowCount = 4;
            this.tablePanels.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tablePanels.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tablePanels.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tablePanels.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tablePanels.TabIndex = 0;
            // 
            // checkedListPages
            // 
            this.checkedListPages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.checkedListPages.CheckOnClick = true;
            this.checkedListPages.FormattingEnabled = true;
            this.checkedListPages.IntegralHeight = false;
            this.checkedListPages.Margin = new System.Windows.Forms.Padding(0);
            this.checkedListPages.Name = "checkedListPages";
            this.checkedListPages.Size = new System.Drawing.Size(260, 148);
            this.checkedListPages.TabIndex = 0;
            this.checkedListPages.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListPages_ItemCheck);
            // 
            // labelPanelsHint
            // 
            this.labelPanelsHint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPanelsHint.AutoSize = true;
            this.labelPanelsHint.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelPanelsHint.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelPanelsHint.Name = "labelPanelsHint";
            this.labelPanelsHint.TabIndex = 1;
            this.labelPanelsHint.Text = "Unticked panels are hidden from the icon bar. Nothing is disabled, this only cont" +
    "rols what is shown, and the choice is kept for every session.";
            // 
            // checkAutoSwitch
            // 
            this.checkAutoSwitch.AutoSize = true;
            this.checkAutoSwitch.Checked = true;
            this.checkAutoSwitch.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkAutoSwitch.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.checkAutoSwitch.Name = "checkAutoSwitch";
            this.checkAutoSwitch.TabIndex = 2;
            this.checkAutoSwitch.Text = "Follow the active document";
            this.checkAutoSwitch.UseVisualStyleBackColor = true;

            // 
            // labelAutoSwitchHint
            // 
            this.labelAutoSwitchHint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAutoSwitchHint.AutoSize = true;
            this.labelAutoSwitchHint.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelAutoSwitchHint.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.labelAutoSwitchHint.Name = "labelAutoSwitchHint";
            this.labelAutoSwitchHint.TabIndex = 3;
            this.labelAutoSwitchHint.Text = "An open panel switches with the document: an assembly opens Selection, a part o" +
    "pens Blocks. A collapsed panel stays collapsed, and Linked Params, which works" +
    " across documents, is never left.";
            this.labelWaste.AutoSize = true;
            this.labelWaste.MaximumSize = new System.Drawing.Size(150, 0);
            this.labelWaste.Margin = new System.Windows.Forms.Padding(0, 9, 8, 0);
            this.labelWaste.Name = "labelWaste";
            this.labelWaste.TabIndex = 3;
            this.labelWaste.Text = "Machining waste %";
            this.numericWaste.Maximum = new decimal(new int[] { 99, 0, 0, 0 });
            this.numericWaste.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericWaste.Margin = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.numericWaste.Name = "numericWaste";
            this.numericWaste.TabIndex = 4;
            this.numericWaste.Width = 60;
            this.labelWasteHint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelWasteHint.AutoSize = true;
            this.tableAssembly.SetColumnSpan(this.labelWasteHint, 2);
            this.labelWasteHint.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelWasteHint.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelWasteHint.Name = "labelWasteHint";
            this.labelWasteHint.TabIndex = 5;
            this.labelWasteHint.Text = "How much of the billet a machined part may cut away before the Machining check fl" +
    "ags it. Some parts have to be machined from solid, so this is a prompt, not a r" +
    "ule.";

            this.labelPlaceholders.AutoSize = true;
            this.labelPlaceholders.Margin = new System.Windows.Forms.Padding(0, 9, 8, 0);
            this.labelPlaceholders.Name = "labelPlaceholders";
            this.labelPlaceholders.TabIndex = 6;
            this.labelPlaceholders.Text = "Placeholder materials";
            this.textPlaceholders.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textPlaceholders.Margin = new System.Windows.Forms.Padding(0, 5, 0, 4);
            this.textPlaceholders.Name = "textPlaceholders";
            this.textPlaceholders.TabIndex = 7;
            this.labelPlaceholdersHint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPlaceholdersHint.AutoSize = true;
            this.tableAssembly.SetColumnSpan(this.labelPlaceholdersHint, 2);
            this.labelPlaceholdersHint.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelPlaceholdersHint.Margin = new System.Windows.Forms.Padding(0);
            this.labelPlaceholdersHint.Name = "labelPlaceholdersHint";
            this.labelPlaceholdersHint.TabIndex = 8;
            this.labelPlaceholdersHint.Text = "Comma-separated. Material names that mean nobody chose one. Add the name your ow" +
    "n template starts with — the displayed name is translated, so a Turkish Invento" +
    "r does not say \"Generic\".";
            // 
            // groupAssembly
            // 
            this.groupAssembly.AutoSize = true;
            this.groupAssembly.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupAssembly.Controls.Add(this.tableAssembly);
            this.groupAssembly.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupAssembly.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupAssembly.Margin = new System.Windows.Forms.Padding(0, 0, 0, 16);
            this.groupAssembly.Name = "groupAssembly";
            this.groupAssembly.Padding = new System.Windows.Forms.Padding(8);
            this.groupAssembly.TabIndex = 3;
            this.groupAssembly.TabStop = false;
            this.groupAssembly.Text = "Assembly tools";
            // 
            // tableAssembly
            // 
            this.tableAssembly.AutoSize = true;
            this.tableAssembly.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableAssembly.ColumnCount = 2;
            this.tableAssembly.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAssembly.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableAssembly.Controls.Add(this.labelMirrorSuffix, 0, 0);
            this.tableAssembly.Controls.Add(this.textMirrorSuffix, 1, 0);
            this.tableAssembly.Controls.Add(this.labelMirrorHint, 0, 1);
            this.tableAssembly.Controls.Add(this.labelWaste, 0, 2);
            this.tableAssembly.Controls.Add(this.numericWaste, 1, 2);
            this.tableAssembly.Controls.Add(this.labelWasteHint, 0, 3);
            this.tableAssembly.Controls.Add(this.labelPlaceholders, 0, 4);
            this.tableAssembly.Controls.Add(this.textPlaceholders, 1, 4);
            this.tableAssembly.Controls.Add(this.labelPlaceholdersHint, 0, 5);
            this.tableAssembly.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableAssembly.Name = "tableAssembly";
            this.tableAssembly.RowCount = 6;
            this.tableAssembly.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAssembly.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAssembly.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAssembly.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAssembly.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAssembly.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableAssembly.TabIndex = 0;
            // 
            // labelMirrorSuffix
            // 
            this.labelMirrorSuffix.AutoSize = true;
            this.labelMirrorSuffix.Margin = new System.Windows.Forms.Padding(0, 5, 8, 0);
            this.labelMirrorSuffix.Name = "labelMirrorSuffix";
            this.labelMirrorSuffix.TabIndex = 0;
            this.labelMirrorSuffix.Text = "Mirror suffix";
            // 
            // textMirrorSuffix
            // 
            this.textMirrorSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textMirrorSuffix.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.textMirrorSuffix.Name = "textMirrorSuffix";
            this.textMirrorSuffix.TabIndex = 1;
            // 
            // labelMirrorHint
            // 
            this.labelMirrorHint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMirrorHint.AutoSize = true;
            this.tableAssembly.SetColumnSpan(this.labelMirrorHint, 2);
            this.labelMirrorHint.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelMirrorHint.Margin = new System.Windows.Forms.Padding(0);
            this.labelMirrorHint.Name = "labelMirrorHint";
            this.labelMirrorHint.TabIndex = 2;

            // 
            // groupSupport
            // 
            this.groupSupport.AutoSize = true;
            this.groupSupport.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupSupport.Controls.Add(this.tableSupport);
            this.groupSupport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupSupport.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupSupport.Margin = new System.Windows.Forms.Padding(0, 16, 0, 0);
            this.groupSupport.Name = "groupSupport";
            this.groupSupport.Padding = new System.Windows.Forms.Padding(8);
            this.groupSupport.TabIndex = 5;
            this.groupSupport.TabStop = false;
            this.groupSupport.Text = "Support";
            // 
            // tableSupport
            // 
            this.tableSupport.AutoSize = true;
            this.tableSupport.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableSupport.ColumnCount = 1;
            this.tableSupport.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableSupport.Controls.Add(this.labelLogExplains, 0, 0);
            this.tableSupport.Controls.Add(this.checkLogActivity, 0, 1);
            this.tableSupport.Controls.Add(this.flowSupport, 0, 2);
            this.tableSupport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableSupport.Margin = new System.Windows.Forms.Padding(0);
            this.tableSupport.Name = "tableSupport";
            this.tableSupport.RowCount = 3;
            this.tableSupport.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableSupport.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableSupport.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableSupport.TabIndex = 0;
            // 
            // labelLogExplains
            // 
            this.labelLogExplains.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLogExplains.AutoSize = true;
            this.labelLogExplains.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelLogExplains.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelLogExplains.Name = "labelLogExplains";
            this.labelLogExplains.TabIndex = 0;
            this.labelLogExplains.Text = "BrareTro writes failures to a log file on this computer. Nothing is sent anywhere." +
    " Seven days are kept.";
            // 
            // flowSupport
            // 
            this.flowSupport.AutoSize = true;
            this.flowSupport.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowSupport.Controls.Add(this.buttonOpenLog);
            this.flowSupport.Controls.Add(this.buttonPrivacy);
            this.flowSupport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowSupport.Margin = new System.Windows.Forms.Padding(0);
            this.flowSupport.Name = "flowSupport";
            this.flowSupport.TabIndex = 2;
            this.flowSupport.WrapContents = true;
            // 
            // checkLogActivity
            // 
            this.checkLogActivity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.checkLogActivity.AutoSize = true;

            this.checkLogActivity.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.checkLogActivity.Name = "checkLogActivity";
            this.checkLogActivity.TabIndex = 1;
            this.checkLogActivity.Text = "Also record what ran, not only what failed";
            this.checkLogActivity.UseVisualStyleBackColor = true;
            this.checkLogActivity.CheckedChanged += new System.EventHandler(this.checkLogActivity_CheckedChanged);
            // 
            // buttonPrivacy
            // 
            this.buttonPrivacy.AutoSize = true;
            this.buttonPrivacy.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonPrivacy.Margin = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.buttonPrivacy.MinimumSize = new System.Drawing.Size(0, 24);
            this.buttonPrivacy.Name = "buttonPrivacy";
            this.buttonPrivacy.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.buttonPrivacy.TabIndex = 1;
            this.buttonPrivacy.Text = "Privacy policy";
            this.buttonPrivacy.UseVisualStyleBackColor = true;
            this.buttonPrivacy.Click += new System.EventHandler(this.buttonPrivacy_Click);
            // 
            // buttonOpenLog
            // 
            this.buttonOpenLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOpenLog.AutoSize = true;
            this.buttonOpenLog.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonOpenLog.Margin = new System.Windows.Forms.Padding(0);
            this.buttonOpenLog.MinimumSize = new System.Drawing.Size(0, 24);
            this.buttonOpenLog.Name = "buttonOpenLog";
            this.buttonOpenLog.Glyph = "\uED25";
            this.buttonOpenLog.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.buttonOpenLog.TabIndex = 1;
            this.buttonOpenLog.Text = "Open log folder";
            this.buttonOpenLog.UseVisualStyleBackColor = true;
            this.buttonOpenLog.Click += new System.EventHandler(this.buttonOpenLog_Click);
            // 
            // HomeSettingsPanelUc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableRoot);
            this.Name = "HomeSettingsPanelUc";
            this.Size = new System.Drawing.Size(320, 440);
            this.tableRoot.ResumeLayout(false);
            this.tableRoot.PerformLayout();
            this.groupAutoSave.ResumeLayout(false);
            this.groupAutoSave.PerformLayout();
            this.tableAutoSave.ResumeLayout(false);
            this.tableAutoSave.PerformLayout();
            this.flowInterval.ResumeLayout(false);
            this.flowInterval.PerformLayout();
            this.groupAppearance.ResumeLayout(false);
            this.groupAppearance.PerformLayout();
            this.tableAppearance.ResumeLayout(false);
            this.tableAppearance.PerformLayout();
            this.groupPanels.ResumeLayout(false);
            this.groupPanels.PerformLayout();
            this.tablePanels.ResumeLayout(false);
            this.tablePanels.PerformLayout();
            this.groupAssembly.ResumeLayout(false);
            this.groupAssembly.PerformLayout();
            this.tableAssembly.ResumeLayout(false);
            this.tableAssembly.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTooltipDelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWaste)).EndInit();
            this.groupSupport.ResumeLayout(false);
            this.groupSupport.PerformLayout();
            this.flowSupport.ResumeLayout(false);
            this.flowSupport.PerformLayout();
            this.tableSupport.ResumeLayout(false);
            this.tableSupport.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericMinutes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
#endregion
    }
}
