using System;
using System.Collections.Generic;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// A fixed text the drawing writes onto the sheet — a view title, the laser
    /// sheet's block captions.
    ///
    /// All of them are data, so the user can change them; the defaults
    /// reproduce the old look, and drawings made with them do not change.
    /// </summary>
    public sealed class DrawingLabel
    {
        public DrawingLabel(string key, string defaultText, string description)
        {
            Key = key;
            DefaultText = defaultText;
            Description = description;
        }

        public string Key { get; private set; }
        public string DefaultText { get; private set; }
        public string Description { get; private set; }
    }

    public static class DrawingLabels
    {
        public const string FlatPattern = "FlatPattern";
        public const string Normal = "Normal";
        public const string Mirrored = "Mirrored";
        public const string Thickness = "Thickness";
        public const string LaserSheet = "LaserSheet";
        public const string LaserDrawingNo = "LaserDrawingNo";
        public const string LaserMaterial = "LaserMaterial";
        public const string LaserThickness = "LaserThickness";
        public const string LaserScale = "LaserScale";
        public const string LaserQuantity = "LaserQuantity";

        public static readonly IReadOnlyList<DrawingLabel> All = new[]
        {
            new DrawingLabel(FlatPattern, "FLAT PATTERN", "Title over the flat pattern view"),
            new DrawingLabel(Normal, "NORMAL", "Title over the part's isometric when its mirror is shown too"),
            new DrawingLabel(Mirrored, "MIRRORED", "Title over the mirrored part's isometric"),
            new DrawingLabel(Thickness, "Kalınlık :", "Thickness note in the frame's corner"),
            new DrawingLabel(LaserSheet, "LASER", "Name of the laser cutting sheet (and file suffix)"),
            new DrawingLabel(LaserDrawingNo, "DRAWING NO:", "Laser sheet: drawing number"),
            new DrawingLabel(LaserMaterial, "MATERIAL:", "Laser sheet: material"),
            new DrawingLabel(LaserThickness, "THICKNESS:", "Laser sheet: thickness"),
            new DrawingLabel(LaserScale, "SCALE:", "Laser sheet: scale"),
            new DrawingLabel(LaserQuantity, "QTY:", "Laser DXF text: quantity"),
        };

        public static string Default(string key)
        {
            foreach (DrawingLabel label in All)
                if (label.Key == key) return label.DefaultText;
            return string.Empty;
        }

        /// <summary>True when a sheet or sheet format name marks the laser sheet: it holds the laser label, or one
        /// of the laser sheet's earlier names.</summary>
        public static bool IsLaserSheetName(string sheetName, string label)
        {
            if (string.IsNullOrEmpty(sheetName)) return false;
            if (!string.IsNullOrEmpty(label) && sheetName.IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            // A template can have used earlier names for its laser sheet.
            foreach (string name in EarlierLaserSheetNames)
                if (sheetName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            return false;
        }

        /// <summary>The laser sheet's former names, kept so templates that use them are still recognised.</summary>
        private static readonly string[] EarlierLaserSheetNames = { "LAZER", "LASER" };
    }
}
