using System.Collections.Generic;
using System.IO;

namespace BrareTro.Backend
{
    /// <summary>
    /// What a laser export writes: the file naming, whether sheet-metal flat patterns are in one
    /// folder or in folders named by thickness, whether bend and tangent lines are kept, and the
    /// text marked onto each drawing.
    /// </summary>
    public sealed class LaserExportOptions
    {
        /// <summary>
        /// Translator options that give the bend, bend-up, bend-down and tangent layers a dashed line type.
        /// </summary>
        public const string DashedBendLayers = "&BendLayerLineType=37634&BendUpLayerLineType=37634&BendDownLayerLineType=37634&TangentLayerLineType=37634";

        public LaserFileMethod Method { get; set; }
        public bool SuffixThickness { get; set; }
        public bool SuffixQuantity { get; set; }
        public bool TextThickness { get; set; }
        public bool TextQuantity { get; set; }
        public bool TextMaterial { get; set; }
        public bool TextScale { get; set; }
        public bool TextPartNumber { get; set; }

        /// <summary>A drawing label, translated - falls back to the default drawing label.</summary>
        public string Label(string key)
        {
            string v;
            return Labels != null && Labels.TryGetValue(key, out v) && !string.IsNullOrWhiteSpace(v)
                ? v.Trim() : AutoDrawing.DrawingLabels.Default(key);
        }

        /// <summary>Bend and tangent lines to keep. On by default.</summary>
        public bool BendLines { get; set; } = true;

        /// <summary>The drawing's words, keyed by <see cref="AutoDrawing.DrawingLabels"/>. A missing or blank entry uses the default label.</summary>
        public IDictionary<string, string> Labels { get; set; } = new Dictionary<string, string>();

        public bool AnyText { get { return TextThickness || TextQuantity || TextMaterial || TextScale || TextPartNumber; } }

        public static LaserExportOptions Default { get { return new LaserExportOptions(); } }

        public static LaserExportOptions From(Settings.ShellSettings s)
        {
            if (s == null) return Default;
            LaserFileMethod method;
            if (!System.Enum.TryParse(s.LaserMethod ?? string.Empty, out method)) method = LaserFileMethod.OneFolder;
            return new LaserExportOptions
            {
                Method = method,
                SuffixThickness = s.LaserSuffixThickness,
                SuffixQuantity = s.LaserSuffixQuantity,
                TextThickness = s.LaserTextThickness,
                TextQuantity = s.LaserTextQuantity,
                TextMaterial = s.LaserTextMaterial,
                TextScale = s.LaserTextScale,
                TextPartNumber = s.LaserTextPartNumber,
                BendLines = s.LaserBendLines,
                Labels = new Dictionary<string, string>(s.DrawingLabels)
            };
        }

        /// <summary>
        /// The layers to drop from the output; ';' separates. Empty when bend lines are kept.
        /// </summary>
        public string InvisibleLayers
        {
            get { return BendLines ? string.Empty : "IV_BEND;IV_BEND_DOWN;IV_BEND_UP;IV_TANGENT"; }
        }
    }

    /// <summary>What the naming needs out of a part - the bits behind <see cref="LaserNaming"/>.</summary>
    public sealed class LaserPartFacts
    {
        public string Name { get; set; }
        public double ThicknessMm { get; set; }
        public int Quantity { get; set; } = 1;
        public string Material { get; set; }

        /// <summary>The part's own number; the name stands in when it is null.</summary>
        public string PartNumber { get; set; }
    }

    public static class LaserNaming
    {
        public static string Thickness(double mm)
        {
            return mm.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string FileName(LaserPartFacts part, LaserExportOptions o, string extension)
        {
            var name = new System.Text.StringBuilder(part.Name);
            if (o.SuffixThickness && part.ThicknessMm > 0) name.Append('_').Append(Thickness(part.ThicknessMm)).Append("mm");
            if (o.SuffixQuantity) name.Append('_').Append(System.Math.Max(1, part.Quantity)).Append("pcs");
            return name.Append(extension).ToString();
        }

        public static string Folder(string jobFolder, LaserPartFacts part, LaserExportOptions o)
        {
            return o.Method == LaserFileMethod.ThicknessFolders && part.ThicknessMm > 0
                ? System.IO.Path.Combine(jobFolder, Thickness(part.ThicknessMm) + "mm")
                : jobFolder;
        }

        /// <summary>Stale exports of the same part: the unsuffixed file and any suffixed variants.</summary>
        public static bool IsFileOf(string fileName, string partName, string extension)
        {
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(partName)) return false;
            return System.Text.RegularExpressions.Regex.IsMatch(
                fileName, "^" + System.Text.RegularExpressions.Regex.Escape(partName) + "(_\\d+(\\.\\d+)?mm)?(_\\d+pcs)?" + System.Text.RegularExpressions.Regex.Escape(extension) + "$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        }
    }
}
