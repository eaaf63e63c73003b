namespace BrareTro.Backend.AutoDrawing
{
    // Choices and outcomes of the drawing generator. Their names are written to settings.ini or
    // printed in reports, so a name must not change.

    /// <summary>Where a sheet-metal drawing's laser sheet goes.</summary>
    public enum LaserSheetPlacement
    {
        // A second sheet in the same drawing.
        SecondSheet,

        // A drawing of its own beside the part's drawing.
        SeparateIdw,

        // The back side of the drawing's sheet.
        BackSide
    }

    /// <summary>The kind of drawing the generator made for a model.</summary>
    public enum DrawingKind
    {
        Plate,
        SheetMetal,
        Shaft,
        Assembly
    }

    /// <summary>What a plain part is classed as for its drawing: a plate (plaka), a shaft (mil) or a profile (profil).</summary>
    public enum PartSinifi
    {
        Plaka,
        Mil,
        Profil
    }

    /// <summary>What a batch drawing run did with one model.</summary>
    public enum BatchDrawingStatus
    {
        NotRun,
        Created,
        Kept,
        Skipped,
        Failed
    }

    /// <summary>A drawing rule finding's severity, from harmless to serious (findings are sorted by it).</summary>
    public enum RuleLevel
    {
        Ok,
        Advice,
        Warning,
        Error
    }
}
