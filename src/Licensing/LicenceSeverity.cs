namespace BrareTro.Licensing
{
    /// <summary>How the licence state is shown: green, amber or red.</summary>
    public enum LicenceSeverity
    {
        Ok,
        Notice,
        Locked
    }
}
