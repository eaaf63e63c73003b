/*
 * Periodically asks the user whether to save the active Inventor document when it has unsaved
 * changes, driven by a Windows Forms timer. The interval and on/off switch come from
 * ShellSettings. They are read only in Reconfigure, so that method has to be called again after
 * the settings change. On each tick the backend supplies the active document and its dirty state,
 * and a top-most yes/no dialog decides whether Save is called.
 */
using System;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Services
{
    /// <summary>
    /// A reminder to save, not an autosave. It never writes a document on its own.
    /// At an interval it checks whether the active document has unsaved changes and,
    /// if so, asks whether to save it.
    /// </summary>
    public sealed class AutoSaveReminder : IDisposable
    {
        private const int MinMinutes = 1;
        private const int MaxMinutes = 240;

        private readonly InventorBackend _backend;
        private readonly ShellSettings _settings;
        private readonly Timer _timer;
        /// <summary>
        /// A Windows Forms Timer ticks on the UI thread, and a modal dialog keeps pumping messages,
        /// so Tick can fire again while the dialog is open. This flag stops a second prompt from
        /// stacking on the first.
        /// </summary>
        private bool _prompting;
        private bool _disposed;

        public AutoSaveReminder(InventorBackend backend, ShellSettings settings)
        {
            _backend = backend;
            _settings = settings;
            _timer = new Timer();
            _timer.Tick += OnTick;
            Reconfigure();
        }

        public void Reconfigure()
        {
            if (_disposed) return;
            _timer.Stop();
            // When the reminder is switched off or there are no settings, the timer stays stopped.
            if (_settings == null || !_settings.AutoSaveReminderOn) return;
            // The interval is clamped to the range of 1 to 240 minutes. A setting of 0 becomes
            // 60,000 ms, and 500 becomes 240 minutes, which is 14,400,000 ms and well within int.
            int minutes = Clamp(_settings.AutoSaveIntervalMinutes, MinMinutes, MaxMinutes);
            _timer.Interval = minutes * 60 * 1000;
            _timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (_prompting) return;

            OperationResult<global::Inventor.Document> active = _backend.Documents.Active();
            // A failed lookup of the active document, or a document with no changes, means no
            // prompt is shown.
            if (active.Failed || !_backend.Documents.IsDirty(active.Value)) return;

            _prompting = true;
            try
            {
                DialogResult choice = TopMostDialogs.Show(
                    "AutoSave reminder\n\nThe open document has unsaved changes. Save it now?",
                    "BrareTro AutoSave", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (choice == DialogResult.Yes)
                {
                    _backend.Documents.Save(active.Value);
                }
            }
            catch (Exception)
            {
                // A failed reminder must not take the timer down with it.
            }
            finally
            {
                _prompting = false;
            }
        }

        private static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public void Dispose()
        {
            if (_disposed) return;
            // The flag is set before the teardown, so a later Reconfigure does nothing and a
            // second Dispose returns at once.
            _disposed = true;
            try
            {
                _timer.Stop();
                _timer.Tick -= OnTick;
                _timer.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
