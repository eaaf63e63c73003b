namespace BrareTro.Backend
{
    /// <summary>A progress sink that reports nowhere and is never cancelled.</summary>
    public sealed class NoProgress : IProgressSink
    {
        public static readonly NoProgress Instance = new NoProgress();

        private NoProgress()
        {
        }

        public void Report(int done, int total, string what)
        {
        }

        public bool Cancelled
        {
            get { return false; }
        }
    }
}
