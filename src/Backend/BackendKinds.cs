namespace BrareTro.Backend
{
    // Choices the backend is driven by. Their names are written to settings.ini, printed in
    // reports or used as folder names, so a name must not change.

    /// <summary>
    /// One manufacturing export command; its name, upper-cased, is the folder it writes into.
    /// </summary>
    public enum ManufacturingJob
    {
        Step,
        Pdf,
        Dxf,
        Dwg
    }

    /// <summary>The file kind a batch export writes.</summary>
    public enum BatchFormat
    {
        Step,
        Pdf,
        Dxf,
        Dwg
    }

    /// <summary>Where a laser export puts the flat patterns (stored by name in settings.ini).</summary>
    public enum LaserFileMethod
    {
        // Every flat pattern in the job's folder.
        OneFolder,

        // One folder per sheet thickness.
        ThicknessFolders,

        // One nesting DWG per sheet thickness.
        NestingDwg
    }

    /// <summary>A parameter's kind, in the order parameter lists are sorted by.</summary>
    public enum ParameterKind
    {
        User,
        Model,
        Reference,
        Other
    }

    /// <summary>An origin plane: the mirror plane of a mirrored part, or a plane to flush.</summary>
    public enum MirrorPlaneChoice
    {
        Xy,
        Xz,
        Yz
    }

    /// <summary>The constraint put between two selected faces.</summary>
    public enum FaceConstraintKind
    {
        Flush,
        Mate
    }

    /// <summary>How a property value is compared when components are picked by a property.</summary>
    public enum PropertyMatch
    {
        Equals,
        Contains,
        NotEquals,
        Empty
    }
}
