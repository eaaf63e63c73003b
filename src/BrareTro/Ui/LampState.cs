namespace BrareTro.Ui
{
    // What a LampIndicator shows.
    public enum LampState
    {
        // Nothing to tell: an empty ring.
        Unknown,

        // Dim: the thing it stands for is absent.
        Off,

        // Lit in the palette's OK colour.
        On
    }
}
