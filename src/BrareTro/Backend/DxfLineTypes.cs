using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BrareTro.Backend
{
    /// <summary>
    /// Rescales line type patterns in a DXF's LTYPE table whose first length is too short to
    /// read, so that the pattern spans <see cref="PatternMm"/> in the file's own unit.
    /// </summary>
    public static class DxfLineTypes
    {
        /// <summary>The pattern length short patterns are scaled up to, in millimetres.</summary>
        public const double PatternMm = 10;

        /// <summary>Rewrites the definitions in <paramref name="path"/>; the number changed. Binary files pass through.</summary>
        public static int Normalize(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return 0;
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length < 22 || Encoding.ASCII.GetString(bytes, 0, 22).StartsWith("AutoCAD Binary DXF", StringComparison.Ordinal)) return 0;
            var encoding = DxfAnnotator.EncodingFor(DxfAnnotator.HeaderValue(Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 4096)), "$ACADVER"));
            var text = encoding.GetString(bytes);
            var newline = text.Contains("\r\n") ? "\r\n" : "\n";
            var lines = new List<string>(text.Split(new[] { newline }, StringSplitOptions.None));
            var n = Normalize(lines);
            if (n > 0) File.WriteAllBytes(path, encoding.GetBytes(string.Join(newline, lines)));
            return n;
        }

        public static int Normalize(List<string> lines)
        {
            // 10 mm, in the file's own drawing unit - mm, cm, m or inch.
            var target = PatternMm * DxfAnnotator.UnitsPerMm(DxfAnnotator.HeaderInt(lines, "$INSUNITS"));

            int tablePos = DxfAnnotator.IndexOf(lines, "2", "LTYPE", 0);
            if (tablePos < 0) return 0;
            int tableEnd = DxfAnnotator.IndexOf(lines, "0", "ENDTAB", tablePos);
            if (tableEnd < 0) return 0;
            int changed = 0;
            for (int i = tablePos; i + 1 < tableEnd;)
            {
                if (lines[i].Trim() != "0" || lines[i + 1].Trim() != "LTYPE") { i += 2; continue; }
                int first = i + 2, end = first;
                while (end + 1 < tableEnd && lines[end].Trim() != "0") end += 2;
                int length = -1;
                double current = 0;
                for (int j = first; j + 1 < end; j += 2)
                    if (lines[j].Trim() == "40" && double.TryParse(lines[j + 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out current)) { length = j; break; }
                // Only a pattern shorter than a third of the target is scaled; groups 40/49/44/45/46 scale with it.
                if (length >= 0 && current > 1e-9 && current < target / 3)
                {
                    double scale = target / current;
                    for (int j = first; j + 1 < end; j += 2)
                    {
                        var code = lines[j].Trim();
                        if (code != "40" && code != "49" && code != "44" && code != "45" && code != "46") continue; // angles, counts and flags
                        double v;
                        if (double.TryParse(lines[j + 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                            lines[j + 1] = (v * scale).ToString("0.0###########", CultureInfo.InvariantCulture);
                    }
                    changed++;
                }
                i = end;
            }
            return changed;
        }
    }
}
