/*
 * Turns Inventor's SilentOperation on when created through For and puts the earlier value back on
 * Dispose, so it belongs in a using block around the command.
 */
using System;
using BrareTro.Cad;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// Runs a command with Inventor's prompts turned off, and puts the setting back afterwards.
    /// </summary>
    public sealed class SilentSession : IDisposable
    {
        private readonly Inventor.Application _application;
        private readonly bool _previous;
        private readonly bool _changed;

        private SilentSession(Inventor.Application application)
        {
            _application = application;
            try
            {
                _previous = application.SilentOperation;
                application.SilentOperation = true;
                // This flag is set only after both the read and the write succeed; if either
                // throws, Dispose leaves the setting alone.
                _changed = true;
            }
            catch (Exception) { _changed = false; }
        }

        public static SilentSession For(Inventor.Application application)
        {
            return new SilentSession(application);
        }

        public void Dispose()
        {
            if (!_changed) return;
            // Restoring the captured value rather than false keeps an outer session's setting when
            // sessions nest.
            try { _application.SilentOperation = _previous; }
            catch (Exception) { }
        }
    }
}
