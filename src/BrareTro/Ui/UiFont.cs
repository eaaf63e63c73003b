using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;

namespace BrareTro.Ui
{
    // The one user-chosen family every label, caption, button and list is drawn in.  Every window
    // is designed against Segoe UI, so an empty setting - and any family that is not installed -
    // keeps it.
    public static class UiFont
    {
        // What BrareTro is designed in.
        public const string DesignedFamily = "Segoe UI";

        // The families the drop-down offers, in a readable order.  Filtered to what is installed
        // before showing.
        private static readonly string[] Offered = new[]
        {
            "Segoe UI", "Tahoma", "Verdana", "Calibri", "Arial", "Microsoft Sans Serif", "Consolas"
        };

        private static string _family = string.Empty;

        // The installed family names; null until first asked.
        private static HashSet<string> _installed;

        // The per-user setting.  Setting a family that is not installed falls back to the
        // default.
        public static string Family
        {
            get { return _family; }
            set
            {
                string trimmed = (value ?? string.Empty).Trim();
                _family = trimmed.Length == 0 || !IsInstalled(trimmed) ? string.Empty : trimmed;
            }
        }

        // What the setting resolves to: the chosen family when set, else Segoe UI.
        public static string ResolvedFamily
        {
            get { return string.IsNullOrEmpty(_family) ? DesignedFamily : _family; }
        }

        public static bool IsDefault
        {
            get { return _family.Length == 0 || string.Equals(_family, DesignedFamily, StringComparison.OrdinalIgnoreCase); }
        }

        // The drop-down's contents: every offered family that is installed.  Never empty - if
        // none is present, the default still shows rather than a blank list.
        public static IList<string> AvailableFamilies()
        {
            var present = new List<string>();
            foreach (string candidate in Offered)
            {
                if (IsInstalled(candidate))
                {
                    present.Add(candidate);
                }
            }
            if (present.Count == 0)
            {
                present.Add(DesignedFamily);
            }
            return present;
        }

        public static bool IsInstalled(string family)
        {
            if (string.IsNullOrWhiteSpace(family))
            {
                return false;
            }
            HashSet<string> names = Installed();
            // When the installed fonts could not be listed, any named family is accepted.
            return names == null || names.Contains(family.Trim());
        }

        // The family `source` should actually be drawn in: a source in Segoe UI moves to the
        // chosen family, and a source that names any other family is left alone.
        public static string FamilyFor(Font source)
        {
            if (source == null)
            {
                return ResolvedFamily;
            }
            string current = source.FontFamily.Name;
            if (IsDefault)
            {
                return current;
            }

            return string.Equals(current, DesignedFamily, StringComparison.OrdinalIgnoreCase)
                ? ResolvedFamily
                : current;
        }

        // Probed on first ask.  If enumeration fails the answer is null and the probe is tried
        // again next time.
        private static HashSet<string> Installed()
        {
            if (_installed != null)
            {
                return _installed;
            }

            try
            {
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var collection = new InstalledFontCollection())
                {
                    foreach (FontFamily family in collection.Families)
                    {
                        names.Add(family.Name);
                    }
                }
                _installed = names;
            }
            catch (Exception) { }

            return _installed;
        }
    }
}
