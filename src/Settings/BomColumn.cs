/*
 * Describes one exportable BOM column and round-trips it through a single pipe-separated string of
 * field, header, width, numeric flag and visibility. Serialize and Deserialize must stay in step:
 * each value has a fixed position. Deserialize accepts strings with fewer positions and keeps the
 * constructor defaults for the missing ones. CreateDefaults and MassColumns build new preset
 * arrays on every call, so callers can edit the returned columns without changing later presets.
 */
using System;
using System.Globalization;

namespace BrareTro.Settings
{
    // ---------------------------------------------------------------------
    //  BOM column
    // ---------------------------------------------------------------------
    /// <summary>
    /// One exportable BOM column. Visibility, header and width are persisted
    /// through <see cref="Serialize"/> and <see cref="Deserialize"/>.
    /// </summary>
    public sealed class BomColumn
    {
        public BomColumn() { Width = 18; Visible = true; }

        /// <summary>Source field key, e.g. "PartNumber".</summary>
        public string Field { get; set; }

        /// <summary>Column header text; the field key is used when empty.</summary>
        public string Header { get; set; }

        /// <summary>Column width.</summary>
        public double Width { get; set; }

        /// <summary>Whether the column holds numeric values such as quantity or mass.</summary>
        public bool Numeric { get; set; }

        public bool Visible { get; set; }

        public string EffectiveHeader
        {
            // Whitespace counts as empty, so a header of spaces also falls back to the field key.
            get { return string.IsNullOrWhiteSpace(Header) ? Field : Header; }
        }

        public string Serialize()
        {
            // Width is written with at most two decimals in the invariant culture, so 12.5 becomes
            // "12.5" and 18 becomes "18" on any machine; the flags are written as "1" or "0".
            return string.Join("|", Escape(Field), Escape(Header), Width.ToString("0.##", CultureInfo.InvariantCulture),
                               Numeric ? "1" : "0", Visible ? "1" : "0");
        }

        public static BomColumn Deserialize(string raw)
        {
            // Returns null for blank input or a blank field key, so callers must skip null
            // results.
            if (string.IsNullOrWhiteSpace(raw)) return null;
            string[] p = raw.Split('|');
            if (p.Length < 1 || string.IsNullOrWhiteSpace(p[0])) return null;

            BomColumn c = new BomColumn { Field = p[0].Trim() };
            if (p.Length > 1) c.Header = p[1].Trim();
            double width;
            // A width that fails to parse, or is zero or negative, keeps the default of 18 from
            // the constructor.
            if (p.Length > 2 && double.TryParse(p[2], NumberStyles.Any, CultureInfo.InvariantCulture, out width) && width > 0)
                c.Width = width;
            c.Numeric = p.Length > 3 && p[3] == "1";
            // With four parts or fewer the column stays visible, as in the constructor; with a
            // fifth part, only the exact text "1" keeps it visible.
            c.Visible = p.Length > 4 ? p[4] == "1" : true;
            return c;
        }

        public BomColumn Clone()
        {
            return new BomColumn { Field = Field, Header = Header, Width = Width, Numeric = Numeric, Visible = Visible };
        }

        /// <summary>Default exported BOM column set.</summary>
        public static BomColumn[] CreateDefaults()
        {
            return new[]
            {
                new BomColumn { Field = "Thumbnail", Header = "Preview", Width = 12 },
                new BomColumn { Field = "PartNumber", Header = "Part Number", Width = 20 },
                new BomColumn { Field = "Description", Header = "Description", Width = 42 },
                new BomColumn { Field = "Quantity", Header = "Qty", Width = 8, Numeric = true },
                new BomColumn { Field = "Mass", Header = "Mass (kg)", Width = 12, Numeric = true },
                new BomColumn { Field = "TotalMass", Header = "Total (kg)", Width = 12, Numeric = true },
                new BomColumn { Field = "MassStatus", Header = "Mass check", Width = 16 },
                new BomColumn { Field = "Material", Header = "Material", Width = 22 },
                new BomColumn { Field = "ComponentType", Header = "Type", Width = 14 },
                new BomColumn { Field = "BomStructure", Header = "BOM", Width = 12 },
                new BomColumn { Field = "Authority", Header = "Authority", Width = 16 },
                new BomColumn { Field = "CostCenter", Header = "Cost Center", Width = 16 }
            };
        }

        /// <summary>The standalone mass report's default column set.</summary>
        public static BomColumn[] MassColumns()
        {
            return new[]
            {
                new BomColumn { Field = "Mass", Header = "Mass (kg)", Width = 12, Numeric = true },
                new BomColumn { Field = "TotalMass", Header = "Total (kg)", Width = 12, Numeric = true },
                new BomColumn { Field = "MassStatus", Header = "Mass check", Width = 16 }
            };
        }

        /// <summary>
        /// Replaces a pipe with a slash so a header such as "Mass|kg" cannot add a part to the
        /// serialized string; the change is one-way, so the header reads back as "Mass/kg".
        /// </summary>
        private static string Escape(string value) { return (value ?? string.Empty).Replace("|", "/"); }

        /// <summary>
        /// Anything that displays the column through ToString shows its header, or its field key
        /// when the header is blank.
        /// </summary>
        public override string ToString() { return EffectiveHeader; }
    }
}
