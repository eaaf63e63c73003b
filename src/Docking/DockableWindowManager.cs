/*
 * Creates and controls Inventor dockable windows for the panels in a registry. CreateAll walks the
 * registry in order and reuses or adds a window for each panel id. It hosts the panel's WinForms
 * control there, applies a layout and records a PanelHost under that id. Runtime methods find
 * windows only through those hosts. Inventor failures are caught and added to a shared diagnostic
 * list instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Inventor;

namespace BrareTro.Docking
{
    public sealed class DockableWindowManager : IDisposable
    {
        private readonly Inventor.Application _application;
        private readonly string _clientId;
        private readonly DockablePanelRegistry _registry;
        /// <summary>
        /// Holds only panels whose window was fully set up; keys are case-insensitive, as in the
        /// registry.
        /// </summary>
        private readonly Dictionary<string, PanelHost> _hosts =
            new Dictionary<string, PanelHost>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _diagnostics = new List<string>();
        private bool _disposed;

        public DockableWindowManager(Inventor.Application application, string clientId, DockablePanelRegistry registry)
        {
            if (application == null) throw new ArgumentNullException("application");
            if (string.IsNullOrWhiteSpace(clientId)) throw new ArgumentException("ClientId must not be empty.", "clientId");
            if (registry == null) throw new ArgumentNullException("registry");

            _application = application;
            _clientId = clientId;
            _registry = registry;
        }

        public IReadOnlyList<string> Diagnostics
        {
            get { return _diagnostics.ToList(); }
        }

        /// <summary>
        /// panelId olan panele ait <see cref="DockableWindow"/> COM nesnesini
        /// döndürür. Panel henüz oluşturulmadıysa veya id bilinmiyorsa null.
        /// </summary>
        public DockableWindow GetWindow(string panelId)
        {
            PanelHost host;
            // Null maps to the empty key, which no host has because registered ids cannot be
            // blank, so the result is null.
            return _hosts.TryGetValue(panelId ?? string.Empty, out host) ? host.Window : null;
        }

        /// <summary>
        /// Kayıtlı TÜM panelleri açar.
        /// <para>
        /// <paramref name="firstTime"/> true ise panelin önerilen yerleşim/boyutu
        /// uygulanır; false ise kullanıcının son düzeni korunur.
        /// </para>
        /// Tek bir panelin açılması başarısız olsa bile diğerlerinin açılması
        /// devam eder; hatalar <see cref="Diagnostics"/> üzerinden okunur.
        /// </summary>
        public void CreateAll(bool firstTime)
        {
            foreach (var panel in _registry.GetAll())
            {
                try
                {
                    CreateOne(panel, firstTime);
                }
                catch (Exception ex)
                {
                    _diagnostics.Add("Could not open panel '" + panel.PanelId + "' (" + panel.DisplayName + "): " + ex.Message);
                }
            }
        }

        private void CreateOne(IDockablePanel panel, bool firstTime)
        {
            // Panels already hosted are skipped, so calling CreateAll again only retries the ones
            // that failed earlier.
            if (_hosts.ContainsKey(panel.PanelId)) return; // idempotent

            string internalName = panel.PanelId;

            // A window already known under the same internal name, such as one from a failed
            // earlier attempt, is reused; a new one is added under this client id only when the
            // lookup yields null.
            DockableWindow window = FindExisting(internalName)
                                    ?? _application.UserInterfaceManager.DockableWindows.Add(_clientId, internalName, panel.DisplayName);

            window.Title = panel.DisplayName;
            // Clearing drops any child a reused window still holds before the new control is
            // attached.
            window.Clear();

            UserControl child = panel.CreatePanelControl();
            if (child == null)
                throw new InvalidOperationException("CreatePanelControl() returned null.");

            // Forcing control creation gives the control a valid window handle to pass to
            // AddChild.
            child.CreateControl();
            window.AddChild(child.Handle);

            window.ShowVisibilityCheckBox = true;
            window.DisableCloseButton = !panel.AllowUserClose;
            // The minimum height is fixed at 120; only the minimum width comes from the panel.
            window.SetMinimumSize(panel.MinimumWidth, 120);

            ApplyLayout(window, panel, firstTime);

            // The host is recorded only after every step has succeeded, so an exception leaves no
            // entry and the panel can be retried.
            _hosts[panel.PanelId] = new PanelHost
            {
                Panel = panel,
                Window = window,
                Control = child
            };
        }

        private void ApplyLayout(DockableWindow window, IDockablePanel panel, bool firstTime)
        {
            bool isCustomized;
            try
            {
                isCustomized = window.IsCustomized;
            }
            catch (Exception)
            {
                // If the flag cannot be read, a first run assumes there is no user layout and a
                // later run assumes there is one.
                isCustomized = !firstTime;
            }

            // Example: firstTime true, a window that is not customized and the base defaults dock
            // the panel right at 320 by 480 and show it; any other combination restores the last
            // known docking.
            if (firstTime && !isCustomized)
            {
                window.DockingState = ToDockingState(panel.PreferredSide);
                if (panel.PreferredWidth > 0) window.Width = panel.PreferredWidth;
                if (panel.PreferredHeight > 0) window.Height = panel.PreferredHeight;
                window.Visible = panel.VisibleByDefault;
            }
            else
            {
                // Var olan bir özelleştirme (IsCustomized) ya da daha önceki bir
                // pencere örneği varsa kullanıcının son yerleşimi geri yüklenir.
                window.DockingState = DockingStateEnum.kDockLastKnown;
            }
        }

        private static DockingStateEnum ToDockingState(PanelDockSide side)
        {
            switch (side)
            {
                case PanelDockSide.Left: return DockingStateEnum.kDockLeft;
                case PanelDockSide.Top: return DockingStateEnum.kDockTop;
                case PanelDockSide.Bottom: return DockingStateEnum.kDockBottom;
                case PanelDockSide.Floating: return DockingStateEnum.kFloat;
                default: return DockingStateEnum.kDockRight;
            }
        }

        private DockableWindow FindExisting(string internalName)
        {
            try
            {
                // Any exception from the lookup, such as one for an unknown name, becomes null so
                // the caller adds a new window.
                return _application.UserInterfaceManager.DockableWindows[internalName];
            }
            catch (Exception)
            {
                return null;
            }
        }

        // -----------------------------------------------------------------
        // Çalışma zamanı kontrolü (görünürlük, boyut)
        // -----------------------------------------------------------------

        public void SetWidth(string panelId, int width)
        {
            var window = GetWindow(panelId);
            // Unknown panels and non-positive widths are ignored without a diagnostic.
            if (window == null || width <= 0) return;
            try
            {
                window.Width = width;
            }
            catch (Exception ex)
            {
                _diagnostics.Add("Could not resize '" + panelId + "': " + ex.Message);
            }
        }

        public int GetWidth(string panelId)
        {
            var window = GetWindow(panelId);
            if (window == null) return 0;
            try { return window.Width; }
            catch (Exception) { return 0; }
        }

        public bool IsVisible(string panelId)
        {
            var window = GetWindow(panelId);
            return window != null && window.Visible;
        }

        public bool TryShow(string panelId)
        {
            return SetVisible(panelId, true);
        }

        public bool TryHide(string panelId)
        {
            return SetVisible(panelId, false);
        }

        public bool Toggle(string panelId)
        {
            // For an unknown panel IsVisible is false, so Toggle tries to show it and SetVisible
            // returns false.
            return SetVisible(panelId, !IsVisible(panelId));
        }

        /// <summary>
        /// Returns true only when Visible was set without error; an unknown panel returns false
        /// without a diagnostic, while a failed change is also logged.
        /// </summary>
        private bool SetVisible(string panelId, bool visible)
        {
            var window = GetWindow(panelId);
            if (window == null) return false;
            try
            {
                window.Visible = visible;
                return true;
            }
            catch (Exception ex)
            {
                _diagnostics.Add("Could not change visibility of '" + panelId + "': " + ex.Message);
                return false;
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            foreach (var host in _hosts.Values)
            {
                // Each step has its own try block, so a failing window still lets its control be
                // disposed and the loop continue to the remaining hosts.
                try
                {
                    if (host.Window != null)
                    {
                        host.Window.Visible = false;
                        host.Window.Clear();
                    }
                }
                catch (Exception) { }

                try
                {
                    if (host.Control != null) host.Control.Dispose();
                }
                catch (Exception) { }
            }
            // Once the hosts are cleared, GetWindow returns null, so later runtime calls do
            // nothing and report false or zero.
            _hosts.Clear();
        }

        /// <summary>
        /// Bundles the panel with its Inventor window and the control hosted in it, so Dispose can
        /// release both.
        /// </summary>
        private sealed class PanelHost
        {
            public IDockablePanel Panel;
            public DockableWindow Window;
            public UserControl Control;
        }
    }
}
