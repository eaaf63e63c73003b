/*
 * Runs the add-in for Inventor. Activate loads the settings, hands them to the static logging,
 * language, font, scale, tooltip, theme, licence and update services, builds every page and the
 * shell over them, creates the dockable windows and subscribes to document activation. The full
 * page list is shared: the shell asks EnabledPages for what to show, and the home page's
 * visibility toggles write page flags back to the settings. When a document becomes active,
 * OnActivateDocument may move the shell to the selection page for an assembly or the blocks page
 * for a part. Deactivate detaches that handler, disposes the reminder and windows, stops the theme
 * and saves the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Diagnostics;
using BrareTro.DocCapture;
using BrareTro.Docking;
using BrareTro.Licensing;
using BrareTro.Panels;
using BrareTro.Services;
using BrareTro.Settings;
using BrareTro.Shell;
using BrareTro.Ui;
using Inventor;

namespace BrareTro
{
    /// <summary>
    /// The class Inventor starts: it reads the settings, builds the pages into the shell's dockable
    /// window and takes them down again when Inventor unloads the add-in.
    /// </summary>
    [Guid("6B1B5D8E-2F4C-4E1A-9C3D-7A2E5B9F1C40")]
    [ComVisible(true)]
    public sealed class StandardAddInServer : ApplicationAddInServer
    {
        /// <summary>
        /// The class GUID in braces, passed to the window manager as its client id.
        /// </summary>
        public const string ClientId = "{6B1B5D8E-2F4C-4E1A-9C3D-7A2E5B9F1C40}";

        // What AutoSwitchPanels opens for the active document, and the page it never leaves.
        private const string AssemblyPageId = "selection";
        private const string PartPageId = "blocks";
        private const string CrossDocumentPageId = "linkedparams";

        private Inventor.Application _app;
        private ShellSettings _settings;
        private InventorBackend _backend;
        private AutoSaveReminder _reminder;
        /// <summary>
        /// Holds every page, enabled or not; EnabledPages filters it on each call, so a toggle
        /// needs no change to this list.
        /// </summary>
        private readonly List<IShellPage> _pages = new List<IShellPage>();
        private MainShellPanel _shell;
        private DockableWindowManager _windows;
        private ApplicationEvents _events;
        private UiBridge _bridge;

        public void Activate(ApplicationAddInSite site, bool firstTime)
        {
            _app = site.Application;
            _settings = ShellSettings.Load();
            // A save error already recorded on the loaded settings is shown at start; failures
            // from later saves are reported by the SaveFailed handler.
            if (_settings.LastSaveError != null)
                TopMostDialogs.Show(_settings.LastSaveError, "BrareTro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            _settings.SaveFailed += (s, e) =>
                TopMostDialogs.Show(e.Message, "BrareTro", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            // The static UI services get their settings before any page or control is made, so the
            // first panels already use the chosen language, font, scale and tooltip delay.
            ErrorLog.RecordActivity = _settings.LogActivity;
            UiLanguage.Select(_settings.UiLanguage);
            UiFont.Family = _settings.UiFontFamily;
            UiScale.Percent = _settings.UiScalePercent;
            RichToolTip.HoverDelayMs = _settings.TooltipDelayMs;

            Theme.Initialize(_app, _settings.UiTheme);
            Theme.StartWatching();
            LicenceGate.Start(_settings.LicenceServerUrl);
            UpdateCheck.Start(_settings.UpdateUrl);

            _backend = new InventorBackend(_app);
            _reminder = new AutoSaveReminder(_backend, _settings);

            // The home page gets the two change callbacks, so edits made there reach the reminder
            // and the open shell.
            HomePage home = new HomePage(_settings, OnSettingsChanged, OnAppearanceChanged, _app);
            _pages.Add(home);
            _pages.Add(new Panels.Selection.SelectionPage(_app, _settings));
            _pages.Add(new Panels.Workspace.WorkspacePage(_app, _settings));
            _pages.Add(new Panels.Rename.RenamePage(_app, _settings));
            _pages.Add(new Panels.Bom.BomPage(_app, _settings));
            _pages.Add(new Panels.DesignReport.DesignReportPage(_app, _settings));
            _pages.Add(new Panels.AssemblyTools.AssemblyToolsPage(_app, _settings));
            _pages.Add(new Panels.EngTools.EngineeringPage());
            _pages.Add(new Panels.Blocks.BlocksPage(_app, _settings));
            _pages.Add(new Panels.SingleExport.SingleExportPage(_app, _settings));
            _pages.Add(new Panels.Utilities.UtilitiesPage(_app, _settings));
            // The shell gets EnabledPages as a delegate rather than a fixed list, together with
            // the home page's id.
            _shell = new MainShellPanel(EnabledPages, home.PageId);
            // Only pages that are not AlwaysAvailable can be toggled; each toggle is saved at
            // once, and RefreshShell reuses OnAppearanceChanged to refresh the open shell.
            home.AttachPageVisibility(new PageVisibility
            {
                Pages = _pages.Where(p => !p.AlwaysAvailable).Select(p => new TogglablePage(p)).ToList(),
                IsEnabled = _settings.IsPageEnabled,
                SetEnabled = (pageId, on) =>
                {
                    _settings.SetPageEnabled(pageId, on);
                    _settings.Save();
                },
                RefreshShell = OnAppearanceChanged
            });

            // The events object is kept so Deactivate can detach the same handler from it.
            _events = _app.ApplicationEvents;
            _events.OnActivateDocument += OnActivateDocument;

            // Both the shell and the data list panel are registered, and the window manager
            // creates their windows, passing firstTime on; its diagnostic lines go to the error
            // log.
            DockablePanelRegistry registry = new DockablePanelRegistry().Register(_shell).Register(new DataListPanel());
            _windows = new DockableWindowManager(_app, ClientId, registry);
            _windows.CreateAll(firstTime);
            foreach (string line in _windows.Diagnostics)
                ErrorLog.Note(line);

            // The automation bridge is built only when the environment variable has a non-empty
            // value; otherwise Automation returns null.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable(UiBridge.EnvironmentSwitch)))
                _bridge = UiBridge.CreateIfEnabled(_shell, _windows);
        }

        /// <summary>
        /// The activation handler is detached first, before the windows holding the shell are
        /// disposed; the settings are saved after the windows are gone.
        /// </summary>
        public void Deactivate()
        {
            if (_events != null) _events.OnActivateDocument -= OnActivateDocument;
            _events = null;
            if (_reminder != null) _reminder.Dispose();
            _reminder = null;
            _backend = null;
            if (_windows != null) _windows.Dispose();
            _windows = null;
            Theme.Shutdown();
            if (_settings != null) _settings.Save();
            _bridge = null;
            _app = null;
        }

        public void ExecuteCommand(int commandID)
        {
        }

        public object Automation
        {
            get { return _bridge; }
        }

        /// <summary>
        /// AlwaysAvailable pages are shown whatever their flag in the settings says.
        /// </summary>
        private IEnumerable<IShellPage> EnabledPages()
        {
            return _pages.Where(p => p.AlwaysAvailable || _settings.IsPageEnabled(p.PageId));
        }

        // The AutoSave interval takes effect at once; logging reads its setting itself.
        private void OnSettingsChanged()
        {
            if (_reminder != null) _reminder.Reconfigure();
        }

        // A size, font, language or page change rebuilds the open shell.
        private void OnAppearanceChanged()
        {
            if (_shell != null && _shell.Host != null) _shell.Host.ApplyUiScale();
        }

        /// <summary>
        /// Reports not handled in every case, so Inventor carries on with its own handling.
        /// </summary>
        private void OnActivateDocument(_Document documentObject, EventTimingEnum beforeOrAfter,
            NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
            // Acts only after activation, with AutoSwitchPanels on and Inventor not in silent
            // operation.
            if (beforeOrAfter != EventTimingEnum.kAfter || !_settings.AutoSwitchPanels || _app.SilentOperation) return;
            ShellHostControl host = _shell.Host;
            // With no shell open, no page open, or the cross-document page open, the current page
            // stays.
            if (host == null || host.ActivePageId == null || host.ActivePageId == CrossDocumentPageId) return;

            // E.g. activating an assembly while Rename is open opens selection, if the shell has
            // it; a document that is neither an assembly nor a part changes nothing.
            string pageId = documentObject is AssemblyDocument ? AssemblyPageId
                : documentObject is PartDocument ? PartPageId : null;
            if (pageId != null && host.HasPage(pageId)) host.OpenPage(pageId);
        }
    }
}
