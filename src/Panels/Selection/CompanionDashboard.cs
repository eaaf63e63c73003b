using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Selection
{
    /// <summary>
    /// Live Assembly Dashboard: one lamp per companion format (drawing, PDF,
    /// STEP, DXF) beside the active document, lit by whether the file exists.
    /// Clicking a lamp asks the host to open that file.
    /// </summary>
    public sealed partial class CompanionDashboard : UserControl
    {
        private readonly ShellSettings _settings;
        private string _documentPath;
        private readonly List<KeyValuePair<CompanionKind, LampIndicator>> _lamps
            = new List<KeyValuePair<CompanionKind, LampIndicator>>();
        private readonly ToolTip _tips = new ToolTip();

        /// <summary>Raised when the user clicks a lamp; host opens the file.</summary>
        public event EventHandler<CompanionOpenEventArgs> OpenRequested;

        public CompanionDashboard() { InitializeComponent(); }

        public CompanionDashboard(ShellSettings settings) : this()
        {
            _settings = settings;
            Disposed += (s, e) => _tips.Dispose();
            Rebuild();
        }

        /// <summary>Regenerate the lamps from current settings (toggles, format set).</summary>
        public void Rebuild()
        {
            flowLamps.SuspendLayout();

            var old = new Control[flowLamps.Controls.Count];
            flowLamps.Controls.CopyTo(old, 0);
            foreach (Control c in old) c.Dispose();
            flowLamps.Controls.Clear();
            _lamps.Clear();

            Visible = _settings != null && _settings.DashboardOn;
            if (!Visible)
            {
                flowLamps.ResumeLayout();
                return;
            }

            AddLamp(CompanionKind.Drawing, _settings.DashboardShowIdw);
            AddLamp(CompanionKind.Pdf, _settings.DashboardShowPdf);
            AddLamp(CompanionKind.Step, _settings.DashboardShowStep);
            AddLamp(CompanionKind.Dxf, _settings.DashboardShowDxf);

            flowLamps.ResumeLayout();
            FitHeight();
        }

        // Fit the dock height to the lamps (single row).
        private void FitHeight()
        {
            int w = Math.Max(1, DisplayRectangle.Width);
            int need = flowLamps.GetPreferredSize(new System.Drawing.Size(w, 0)).Height;
            int h = Math.Max(20, need + Padding.Vertical);
            if (Height != h) Height = h;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (Visible) FitHeight();
        }

        private void AddLamp(CompanionKind kind, bool show)
        {
            if (!show) return;                       // toggled off: omit entirely
            // Label + lamp as a pair: the text names the format the lamp
            // stands for, always visible.
            var label = new Label
            {
                Text = kind.Label,
                AutoSize = true,
                Margin = new Padding(0, 3, 3, 0),
                ForeColor = Theme.Sub,
            };
            var lamp = new LampIndicator
            {
                Margin = new Padding(0, 2, 12, 0),
            };
            label.Cursor = Cursors.Hand;
            lamp.Cursor = Cursors.Hand;
            label.Click += (s, e) => RequestOpen(kind);
            lamp.Click += (s, e) => RequestOpen(kind);
            flowLamps.Controls.Add(label);
            flowLamps.Controls.Add(lamp);
            _lamps.Add(new KeyValuePair<CompanionKind, LampIndicator>(kind, lamp));
        }

        /// <summary>Re-check on-disk truth for the active document.</summary>
        public void Update(string documentPath)
        {
            _documentPath = string.IsNullOrEmpty(documentPath) ? null : documentPath;
            if (!Visible) return;   // skip the stat calls while the strip is off
            foreach (var kv in _lamps)
            {
                bool exists = _documentPath != null
                    && CompanionFileLookup.Exists(_documentPath, kv.Key, null);
                kv.Value.State = _documentPath == null ? LampState.Unknown
                               : exists ? LampState.On : LampState.Off;
                _tips.SetToolTip(kv.Value, _documentPath == null ? ""
                    : exists ? UiLanguage.F("Open the {0}", kv.Key.Label)
                             : UiLanguage.F("No {0} beside this file", kv.Key.Label));
            }
        }

        private void RequestOpen(CompanionKind kind)
        {
            if (_documentPath == null) return;
            var handler = OpenRequested;
            if (handler != null)
                handler(this, new CompanionOpenEventArgs(kind, CompanionFileLookup.Find(_documentPath, kind, null)));
        }
    }

    public sealed class CompanionOpenEventArgs : EventArgs
    {
        public CompanionOpenEventArgs(CompanionKind kind, string path)
        {
            Kind = kind; Path = path;
        }

        public CompanionKind Kind { get; private set; }
        public string Path { get; private set; }
    }
}
