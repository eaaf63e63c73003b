/*
 * Defines the Workspace shell page with a Library sub-page and a Folders sub-page, plus the
 * Folders panel behind the latter. The panel edits the folder list held in the shared settings
 * object. Adding goes through a folder browser and removing works on the selected list item. Each
 * change saves the settings and then calls Reload, which rebuilds the list box from settings and
 * refreshes the status line. The status line reports how many folders there are, or which ones
 * cannot currently be reached on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Shell;
using BrareTro.Ui;

namespace BrareTro.Panels.Workspace
{
    public sealed partial class WorkspaceFoldersPanelUc : UserControl
    {
        /// <summary>
        /// Null when the panel is built with the parameterless constructor. Reload, UpdateStatus,
        /// AddFolder and Remove then return at once, so the list stays empty.
        /// </summary>
        private readonly ShellSettings _settings;

        public WorkspaceFoldersPanelUc()
        {
            InitializeComponent();
        }

        public WorkspaceFoldersPanelUc(ShellSettings settings)
            : this()
        {
            _settings = settings;
            // Fills the list and status as soon as settings are known, so the panel is populated
            // before it is shown.
            Reload();
        }

        private void buttonAdd_Click(object sender, EventArgs e) { AddFolder(); }
        private void buttonRemove_Click(object sender, EventArgs e) { Remove(); }
        private void buttonOpen_Click(object sender, EventArgs e) { OpenInExplorer(); }

        private void Reload()
        {
            if (_settings == null) return;
            // Clearing first makes the list box mirror the settings list exactly, with no leftover
            // entries after a removal.
            listFolders.Items.Clear();
            foreach (string folder in _settings.WorkspaceFolders) listFolders.Items.Add(folder);
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            if (_settings == null) return;

            // Every folder is checked on disk on each refresh. Blank entries, and any check that
            // throws, count as missing.
            List<string> missing = _settings.WorkspaceFolders.Where(f => !SafeDirectoryExists(f)).ToList();
            if (missing.Count == 0)
            {
                labelStatus.ForeColor = Theme.Sub;
                // With zero folders a hint is shown instead of a count. Three reachable folders
                // give "3 folder(s)."
                labelStatus.Text = _settings.WorkspaceFolders.Count == 0
                    ? UiLanguage.T("No folders yet. Add the folder you keep reusable parts in.")
                    : UiLanguage.F("{0} folder(s).", _settings.WorkspaceFolders.Count);
            }
            else
            {
                labelStatus.ForeColor = Theme.Warn;
                // Only the last path segment of each missing folder is listed. Missing
                // C:\Parts\Bolts and D:\Lib give "2 folder(s) cannot be reached right now: Bolts,
                // Lib".
                labelStatus.Text = UiLanguage.F("{0} folder(s) cannot be reached right now: {1}", missing.Count,
                    string.Join(", ", missing.Select(Path.GetFileName).ToArray()));
            }
        }

        /// <summary>
        /// Turns blank input and any exception into false, so callers can treat the result as a
        /// plain yes or no.
        /// </summary>
        private static bool SafeDirectoryExists(string folder)
        {
            try { return !string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder); }
            catch (Exception) { return false; }
        }

        private void AddFolder()
        {
            if (_settings == null) return;
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = UiLanguage.T("Choose a folder of reusable components (.ipt / .iam)");
                dialog.ShowNewFolderButton = true;

                // Cancelling the dialog leaves the settings and the status line untouched.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                string folder = dialog.SelectedPath;
                if (string.IsNullOrWhiteSpace(folder)) return;

                // Refuse duplicates rather than listing the same folder twice.
                if (_settings.WorkspaceFolders.Any(f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase)))
                {
                    labelStatus.ForeColor = Theme.Warn;
                    labelStatus.Text = UiLanguage.T("That folder is already in the list.");
                    return;
                }

                // The folder is saved before Reload, and Reload's status replaces any earlier
                // warning.
                _settings.WorkspaceFolders.Add(folder);
                _settings.Save();
                Reload();
            }
        }

        private void Remove()
        {
            if (_settings == null) return;
            string folder = listFolders.SelectedItem as string;
            if (folder == null) return;

            // Case-insensitive removal also drops any stored case variants of the selected path,
            // matching the rule AddFolder uses for duplicates.
            _settings.WorkspaceFolders.RemoveAll(f =>
                string.Equals(f, folder, StringComparison.OrdinalIgnoreCase));
            _settings.Save();
            Reload();
        }

        private void OpenInExplorer()
        {
            // Works only from the selected list item and does not need settings, so it has no
            // null-settings guard.
            string folder = listFolders.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(folder)) return;

            if (!SafeDirectoryExists(folder))
            {
                labelStatus.ForeColor = Theme.Bad;
                labelStatus.Text = UiLanguage.F("Folder not found: {0}", folder);
                return;
            }

            try
            {
                // The quotes keep a path that contains spaces as a single argument to Explorer.
                System.Diagnostics.Process.Start("explorer.exe", "\"" + folder + "\"");
            }
            catch (Exception ex)
            {
                labelStatus.ForeColor = Theme.Bad;
                labelStatus.Text = UiLanguage.F("Could not open the folder: {0}", ex.Message);
            }
        }
    }

    public sealed class WorkspacePage : ShellPageBase
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;

        public WorkspacePage(Inventor.Application application, ShellSettings settings)
            : base("workspace", "Workspace", "\uE8B7")
        {
            _application = application;
            _settings = settings;
            AddSubPage(new WorkspaceMainSubPage(application, settings));
            AddSubPage(new WorkspaceFoldersSubPage(settings));
        }

        public override string Description { get { return "Reuse components from your own folders."; } }
        public override int PreferredWidth { get { return 440; } }

        public override UserControl CreateContent()
        {
            // The page's own content is the same library panel that the Library sub-page creates.
            return new WorkspacePanelUc(_application, _settings);
        }
    }

    sealed class WorkspaceMainSubPage : ShellPageBase
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;

        public WorkspaceMainSubPage(Inventor.Application application, ShellSettings settings)
            : base("workspace.main", "Library", "\uE8B7")
        {
            _application = application;
            _settings = settings;
        }

        public override UserControl CreateContent()
        {
            return new WorkspacePanelUc(_application, _settings);
        }
    }

    sealed class WorkspaceFoldersSubPage : ShellPageBase
    {
        private readonly ShellSettings _settings;

        public WorkspaceFoldersSubPage(ShellSettings settings)
            : base("workspace.folders", "Folders", "\uE713")
        {
            _settings = settings;
        }

        public override UserControl CreateContent()
        {
            return new WorkspaceFoldersPanelUc(_settings);
        }
    }
}
