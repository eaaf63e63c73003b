/*
 * Describes one iProperty row of the Selection page and turns it into a single '|'-separated line
 * and back. Serialize writes six fields in a fixed order (set, name, display name, category,
 * editable flag, choices), and Deserialize reads them back by position. Escape turns any '|'
 * inside a value into '/', so such a value comes back with '/' after a round trip. Deserialize
 * accepts shorter lines, giving missing trailing fields empty or false values, and returns null
 * when no property name can be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareTro.Settings
{
    // ---------------------------------------------------------------------
    //  Selection property row
    // ---------------------------------------------------------------------
    /// <summary>
    /// One iProperty the Selection page shows, persisted through
    /// <see cref="Serialize"/> and <see cref="Deserialize"/>.
    /// </summary>
    public sealed class PropertyDisplayEntry
    {
        public string PropertySet { get; set; }
        public string PropertyName { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public bool Editable { get; set; }

        /// <summary>Values offered in the drop-down, separated by ';'.</summary>
        public string Choices { get; set; }

        public string EffectiveDisplayName
        {
            // A blank or whitespace DisplayName falls back to PropertyName.
            get { return string.IsNullOrWhiteSpace(DisplayName) ? PropertyName : DisplayName; }
        }

        public IEnumerable<string> ChoiceList
        {
            get
            {
                // A null Choices gives no items; otherwise parts are trimmed and empty ones
                // dropped, e.g. "A; b;;a " gives "A" and "b".
                return (Choices ?? string.Empty).Split(';').Select(c => c.Trim()).Where(c => c.Length > 0)
                    .Distinct(StringComparer.CurrentCultureIgnoreCase);
            }
        }

        public string Serialize()
        {
            // The field order here is the position order Deserialize reads; Editable is written as
            // "1" or "0".
            return string.Join("|", Escape(PropertySet), Escape(PropertyName), Escape(DisplayName), Escape(Category),
                               Editable ? "1" : "0", Escape(Choices));
        }

        public static PropertyDisplayEntry Deserialize(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            string[] p = raw.Split('|');
            // A line needs at least a set and a non-blank name, so "Set|Name" gives an entry with
            // empty display name, category and choices and Editable false.
            if (p.Length < 2 || string.IsNullOrWhiteSpace(p[1])) return null;

            return new PropertyDisplayEntry
            {
                PropertySet = p[0].Trim(),
                PropertyName = p[1].Trim(),
                DisplayName = p.Length > 2 ? p[2].Trim() : string.Empty,
                Category = p.Length > 3 ? p[3].Trim() : string.Empty,
                Editable = p.Length > 4 && p[4] == "1",
                Choices = p.Length > 5 ? p[5].Trim() : string.Empty
            };
        }

        private static string Escape(string value) { return (value ?? string.Empty).Replace("|", "/"); }

        public override string ToString() { return EffectiveDisplayName; }
    }
}
