// Stand-in for Autodesk Inventor's API: sheet metal parts, their style and flat pattern.
// The thickness, the style and the flat extents come from the document file (sheetmetal.*, flat.*); Unfold of a
// part without flat extents lays the range box's two longest sides flat. DataIO writes a plain text DXF of the
// flat outline.
using System;
using System.Globalization;

namespace Inventor
{
    /// <summary>A sheet metal part (kind=sheetmetal in the file).</summary>
    public partial class SheetMetalComponentDefinition : PartComponentDefinition
    {
        private bool _useStyleThickness = true;

        internal SheetMetalComponentDefinition(PartDocument document) : base(document)
        {
            Thickness = Parameters.Load(ParameterTypeEnum.kModelParameter, "Thickness", "1 mm", "mm");
            StyleName = "Default";
        }

        /// <summary>The sheet thickness, a model parameter (sheetmetal.thickness in the file).</summary>
        public Parameter Thickness { get; }

        internal string StyleName { get; set; }

        /// <summary>The style's own thickness expression; null: the same as the part's.</summary>
        internal string StyleThickness { get; set; }

        internal FlatPattern Flat { get; set; }

        public SheetMetalStyle ActiveSheetMetalStyle
        {
            get { return new SheetMetalStyle(StyleName, StyleThickness ?? Thickness.Expression); }
        }

        /// <summary>Whether the part takes its thickness from the style (the stand-in does not tie them).</summary>
        public bool UseSheetMetalStyleThickness
        {
            get { return _useStyleThickness; }
            set
            {
                _useStyleThickness = value;
                OwnerDocument.MarkDirty();
            }
        }

        public bool HasFlatPattern
        {
            get { return Flat != null; }
        }

        /// <summary>The flat pattern; null until there is one.</summary>
        public FlatPattern FlatPattern
        {
            get { return Flat; }
        }

        internal void LoadUseStyleThickness(bool value)
        {
            _useStyleThickness = value;
        }

        /// <summary>Makes the flat pattern when there is none (the range box's two longest sides) and edits it.</summary>
        public void Unfold()
        {
            if (Flat == null)
            {
                Box box = RangeBox;
                double[] sides =
                {
                    box.Max[0] - box.Min[0],
                    box.Max[1] - box.Min[1],
                    box.Max[2] - box.Min[2]
                };
                Array.Sort(sides);
                Flat = new FlatPattern(this, sides[2], sides[1]);
                OwnerDocument.MarkDirty();
            }
            ((PartDocument)Document).ActivatedObject = Flat;
        }
    }

    /// <summary>A sheet metal style: its name and thickness expression (sheetmetal.style=name|thickness).</summary>
    public partial class SheetMetalStyle
    {
        internal SheetMetalStyle(string name, string thickness)
        {
            Name = name;
            Thickness = thickness;
        }

        public string Name { get; }

        /// <summary>The thickness as an expression, e.g. "2 mm".</summary>
        public string Thickness { get; }
    }

    /// <summary>The flat pattern of a sheet metal part: width by length (cm), one sheet thick.</summary>
    public partial class FlatPattern
    {
        private readonly SheetMetalComponentDefinition _definition;

        internal FlatPattern(SheetMetalComponentDefinition definition, double width, double length)
        {
            _definition = definition;
            Width = width;
            Length = length;
            DataIO = new DataIO(this);
        }

        /// <summary>The extent across, cm.</summary>
        public double Width { get; }

        /// <summary>The extent along, cm.</summary>
        public double Length { get; }

        /// <summary>From the origin: Width along X, Length along Y, the sheet thickness along Z.</summary>
        public Box RangeBox
        {
            get
            {
                double thickness = 0;
                try
                {
                    thickness = _definition.Thickness.ModelValue;
                }
                catch (Exception)
                {
                    // A thickness that does not evaluate leaves the pattern flat.
                }
                return new Box(new double[3], new[] { Width, Length, thickness });
            }
        }

        public DataIO DataIO { get; }

        internal SheetMetalComponentDefinition Definition
        {
            get { return _definition; }
        }

        /// <summary>Leaves the flat pattern edit.</summary>
        public void ExitEdit()
        {
            var part = (PartDocument)_definition.Document;
            if (ReferenceEquals(part.ActivatedObject, this))
            {
                part.ActivatedObject = null;
            }
        }
    }

    /// <summary>Writes a flat pattern out: "FLAT PATTERN DXF[?options]" or "FLAT PATTERN DWG[?options]".</summary>
    public partial class DataIO
    {
        private readonly FlatPattern _flat;

        internal DataIO(FlatPattern flat)
        {
            _flat = flat;
        }

        public void WriteDataToFile(string Format, string FileName)
        {
            if (string.IsNullOrWhiteSpace(FileName))
            {
                throw new ArgumentException("No file name given.", "FileName");
            }
            string kind = (Format ?? string.Empty).Split('?')[0].Trim().ToUpperInvariant();
            bool dwg;
            if (kind == "FLAT PATTERN DXF")
            {
                dwg = false;
            }
            else if (kind == "FLAT PATTERN DWG")
            {
                dwg = true;
            }
            else
            {
                throw new ArgumentException("Unknown format '" + Format + "': FLAT PATTERN DXF or FLAT PATTERN DWG.", "Format");
            }

            var drawing = new Exporters.Drawing2D();
            double w = _flat.Width * 10, l = _flat.Length * 10;
            drawing.Rectangle("IV_OUTER_PROFILE", 0, 0, w, l);
            Exporters.WriteDxf(FileName, drawing, dwg);
        }
    }
}
