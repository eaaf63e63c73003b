namespace BrareTro.Settings
{
    // Work-profile choices: stored by name in settings.ini, so a name must not change.
    public enum AppTheme { Light, Dark }

    public enum BackgroundKind { OneColor, Gradient, Image }

    public enum DisplayQualityKind { Rough, Medium, Smooth, Smoother }

    public enum DisplayModeKind
    {
        Shaded,
        ShadedWithEdges,
        ShadedWithHiddenEdges,
        Wireframe,
        HiddenEdge,
        Realistic,
        Monochrome,
        Illustration,
        TechnicalIllustration,
        Watercolor
    }

    /// <summary>
    /// A naming segment's kind. Stored as its number, in the order the naming-profile editor lists them.
    /// </summary>
    public enum SegmentKind
    {
        ConstantText,
        ProjectCode,
        DocumentType,
        AssemblyNumber,
        SubAssemblyNumber1,
        SubAssemblyNumber2,
        PartSequenceNumeric,
        PartSequenceLetters,
        IProperty,
        CompanyCode
    }
}
