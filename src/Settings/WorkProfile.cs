/*
 * Describes a display profile whose settings are all optional. It can be written as "key=value"
 * pairs joined by ";" and read back, and summed up in readable words. Serialize always writes the
 * name and writes only the fields that are set. Deserialize fills a case-insensitive map, requires
 * a non-blank name, and turns each absent or unparsable value into null, which means "leave
 * alone". Describe builds the summary line and uses Words to split enum names. CreateBuiltIns
 * returns the shipped profiles.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BrareTro.Settings
{
    /// <summary>
    /// A named bundle of display settings. Applying one sets only the fields it carries,
    /// so switching profiles never resets something the profile did not ask about.
    /// </summary>
    public sealed class WorkProfile
    {
        public WorkProfile()
        {
            Name = "New profile";
        }

        public string Name { get; set; }
        /// <summary>
        /// Written to the stored form only when it is true, so its absence reads back as false.
        /// </summary>
        public bool IsBuiltIn { get; set; }

        // Each field is nullable: "leave this alone" must be representable, otherwise
        // choosing Presentation would silently undo whatever is dark about the theme.
        public string ColorSchemeName { get; set; }
        public BackgroundKind? Background { get; set; }
        public AppTheme? Theme { get; set; }
        public bool? Perspective { get; set; }
        public DisplayQualityKind? Quality { get; set; }
        public DisplayModeKind? DisplayMode { get; set; }
        public bool? Textures { get; set; }
        public bool? ZoomToFit { get; set; }

        /// <summary>
        /// Every field is a string, a bool or a nullable value type, so the copy shares nothing
        /// mutable with the original.
        /// </summary>
        public WorkProfile Clone()
        {
            return new WorkProfile
            {
                Name = Name, IsBuiltIn = IsBuiltIn, ColorSchemeName = ColorSchemeName,
                Background = Background, Theme = Theme, Perspective = Perspective,
                Quality = Quality, DisplayMode = DisplayMode, Textures = Textures,
                ZoomToFit = ZoomToFit
            };
        }

        /// <summary>One line naming what the profile changes, for the list under the combo.</summary>
        public string Describe()
        {
            var bits = new List<string>();
            if (!string.IsNullOrWhiteSpace(ColorSchemeName)) bits.Add("scheme " + ColorSchemeName);
            // The whole background name is lowercased, so OneColor reads "one color".
            if (Background.HasValue) bits.Add("background " + Words(Background.Value).ToLowerInvariant());
            if (Theme.HasValue) bits.Add(Theme.Value + " theme");
            if (Perspective.HasValue) bits.Add(Perspective.Value ? "perspective" : "orthographic");
            if (Quality.HasValue) bits.Add(Quality.Value + " quality");
            if (DisplayMode.HasValue) bits.Add(Words(DisplayMode.Value));
            if (Textures.HasValue) bits.Add(Textures.Value ? "textures on" : "textures off");
            // Only an explicit true is mentioned. ZoomToFit set to false is left out of the
            // summary even though Serialize stores it.
            if (ZoomToFit.HasValue && ZoomToFit.Value) bits.Add("zoom to fit");
            // The Review profile, for example, reads "Light theme, orthographic, Smooth quality,
            // Shaded with edges".
            return bits.Count == 0
                ? BrareTro.Ui.UiLanguage.T("(changes nothing)")
                : string.Join(", ", bits);
        }

        /// <summary>
        /// Splits an enum name before each upper-case letter after the first and lowercases that
        /// letter. ShadedWithHiddenEdges becomes "Shaded with hidden edges". Consecutive capitals
        /// each split, so "ABC" gives "A b c", and a value with no name prints as its digits
        /// unchanged.
        /// </summary>
        public static string Words(Enum value)
        {
            string raw = value.ToString();
            var builder = new StringBuilder(raw.Length + 8);
            for (int index = 0; index < raw.Length; index++)
            {
                char symbol = raw[index];
                if (index > 0 && char.IsUpper(symbol))
                {
                    builder.Append(' ').Append(char.ToLowerInvariant(symbol));
                }
                else
                {
                    builder.Append(symbol);
                }
            }
            return builder.ToString();
        }

        public string Serialize()
        {
            // The name is written even when blank, as "name=". Deserialize rejects such a string
            // and returns null.
            var fields = new List<string> { "name=" + Escape(Name) };
            if (IsBuiltIn) fields.Add("builtin=1");
            if (!string.IsNullOrWhiteSpace(ColorSchemeName)) fields.Add("scheme=" + Escape(ColorSchemeName));
            // Enums are stored by member name and read back case-insensitively, so renaming an
            // enum member makes older stored values read as null.
            if (Background.HasValue) fields.Add("background=" + Background.Value);
            if (Theme.HasValue) fields.Add("theme=" + Theme.Value);
            if (Perspective.HasValue) fields.Add("perspective=" + (Perspective.Value ? "1" : "0"));
            if (Quality.HasValue) fields.Add("quality=" + Quality.Value);
            if (DisplayMode.HasValue) fields.Add("displaymode=" + DisplayMode.Value);
            if (Textures.HasValue) fields.Add("textures=" + (Textures.Value ? "1" : "0"));
            if (ZoomToFit.HasValue) fields.Add("zoomfit=" + (ZoomToFit.Value ? "1" : "0"));
            return string.Join(";", fields);
        }

        public static WorkProfile Deserialize(string raw)
        {
            // Returns null, not a default profile, for blank input or a missing or blank name, so
            // callers must check for null.
            if (string.IsNullOrWhiteSpace(raw)) return null;
            var fields = raw.Split(';');
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var field in fields)
            {
                int split = field.IndexOf('=');
                // Parts with no "=" or with an empty key are skipped. Only the first "=" splits a
                // part, and a repeated key keeps its last value.
                if (split <= 0) continue;
                map[field.Substring(0, split).Trim()] = field.Substring(split + 1).Trim();
            }
            string name;
            if (!map.TryGetValue("name", out name) || string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            var profile = new WorkProfile
            {
                Name = Unescape(name),
                IsBuiltIn = Read(map, "builtin") == "1",
                ColorSchemeName = map.ContainsKey("scheme") ? Unescape(map["scheme"]) : null,
                Background = ParseEnum<BackgroundKind>(Read(map, "background")),
                Theme = ParseEnum<AppTheme>(Read(map, "theme")),
                Quality = ParseEnum<DisplayQualityKind>(Read(map, "quality")),
                DisplayMode = ParseEnum<DisplayModeKind>(Read(map, "displaymode")),
                Perspective = ParseBool(Read(map, "perspective")),
                Textures = ParseBool(Read(map, "textures")),
                ZoomToFit = ParseBool(Read(map, "zoomfit"))
            };
            return profile;
        }

        private static string Read(IDictionary<string, string> map, string key)
        {
            string value;
            return map.TryGetValue(key, out value) ? value : null;
        }

        private static TEnum? ParseEnum<TEnum>(string raw) where TEnum : struct
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            TEnum value;
            // Enum.TryParse also accepts a numeric string, so "2" parses to the member with that
            // underlying value.
            return Enum.TryParse(raw, true, out value) ? value : (TEnum?)null;
        }

        private static bool? ParseBool(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            // Only "1" or "true" in any case is true. Any other non-blank text, such as "yes",
            // reads as false.
            return raw == "1" || string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static string Escape(string value)
        {
            // Separators inside a value are replaced and never restored, so a name "a;b" comes
            // back as "a,b". Unescape only trims.
            return (value ?? string.Empty).Replace(";", ",").Replace("=", "-");
        }

        private static string Unescape(string value)
        {
            return (value ?? string.Empty).Trim();
        }

        /// <summary>The profiles that ship with the add-in. Values only; no document is touched.</summary>
        public static IEnumerable<WorkProfile> CreateBuiltIns()
        {
            // A new array is built on every call, so a caller can change the returned profiles
            // without affecting later calls. Presentation and Screenshot differ only in name and
            // in Screenshot leaving textures alone.
            return new[]
            {
                new WorkProfile { Name = "Review", IsBuiltIn = true, Theme = AppTheme.Light,
                    DisplayMode = DisplayModeKind.ShadedWithEdges, Quality = DisplayQualityKind.Smooth, Perspective = false },
                new WorkProfile { Name = "Presentation", IsBuiltIn = true, ColorSchemeName = "Presentation", Background = BackgroundKind.OneColor,
                    Perspective = true, Quality = DisplayQualityKind.Smoother, DisplayMode = DisplayModeKind.Shaded, Textures = true, ZoomToFit = true },
                new WorkProfile { Name = "Screenshot", IsBuiltIn = true, ColorSchemeName = "Presentation", Background = BackgroundKind.OneColor,
                    Perspective = true, Quality = DisplayQualityKind.Smoother, DisplayMode = DisplayModeKind.Shaded, ZoomToFit = true },
                new WorkProfile { Name = "Night", IsBuiltIn = true, Theme = AppTheme.Dark, ColorSchemeName = "Dark" },
                new WorkProfile { Name = "Light", IsBuiltIn = true, Theme = AppTheme.Light, ColorSchemeName = "Light" },
                new WorkProfile { Name = "Work Hard", IsBuiltIn = true, Quality = DisplayQualityKind.Rough,
                    DisplayMode = DisplayModeKind.Shaded, Textures = false, Perspective = false },
                new WorkProfile { Name = "Drawing", IsBuiltIn = true, Theme = AppTheme.Light, Background = BackgroundKind.OneColor, Perspective = false },
                new WorkProfile { Name = "Design Control", IsBuiltIn = true, DisplayMode = DisplayModeKind.ShadedWithHiddenEdges,
                    Quality = DisplayQualityKind.Smooth, Perspective = false }
            };
        }
    }
}
