using System;
using System.Threading.Tasks;

namespace BrareTro.Licensing
{
    /// <summary>
    /// One server check at a time: asking while one runs gets the running one. The owner's change
    /// event is raised when a check starts and when it ends, whatever its outcome.
    /// </summary>
    internal sealed class SingleCheck
    {
        private readonly object _gate = new object();
        private readonly Func<Task<string>> _ask;
        private readonly Action _changed;
        private Task<string> _running;

        public SingleCheck(Func<Task<string>> ask, Action changed)
        {
            _ask = ask;
            _changed = changed;
        }

        public bool Checking
        {
            get { lock (_gate) return _running != null; }
        }

        /// <summary>Null when the check succeeded, else the text to show the user.</summary>
        public Task<string> Run()
        {
            lock (_gate)
            {
                if (_running == null) _running = RunAsync();
                return _running;
            }
        }

        private async Task<string> RunAsync()
        {
            await Task.Yield();
            _changed();
            string error;
            try { error = await _ask().ConfigureAwait(false); }
            finally
            {
                lock (_gate) _running = null;
            }
            _changed();
            return error;
        }
    }
}
