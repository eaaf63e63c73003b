namespace BrareTro.Backend
{
    /// <summary>Where a long run reports how far it is, and asks whether the user stopped it.</summary>
    public interface IProgressSink
    {
        void Report(int done, int total, string what);

        bool Cancelled { get; }
    }
}
