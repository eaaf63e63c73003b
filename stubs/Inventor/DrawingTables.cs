// Stand-in for Autodesk Inventor's API: the tables and balloons of a sheet and the assembly BOM behind them.
// A hole table lists its view's holes (the curves the model file marks "hole"; with circular cuts every other full
// circle but the view's outline; with centre marks the view's marks), measured from the view's origin indicator. A
// parts list lists the structured BOM of its view's assembly; a balloon carries the item number of the part its
// curve belongs to. Tables are plain boxes: rows 6 mm high. Written by Save as holetable.*, partslist.*, balloon.*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Inventor
{
    public enum PartsListLevelEnum
    {
        kStructured
    }

    public enum HolePropertyEnum
    {
        kHoleTagHoleProperty,
        kXDimHoleProperty,
        kYDimHoleProperty,
        kSizeHoleProperty
    }

    public enum CustomPropertyPrecisionEnum
    {
        kTwoDecimalPlacesPrecision
    }

    /// <summary>A sheet's hole tables, 1-based.</summary>
    public partial class HoleTables : OneBasedList<HoleTable>
    {
        private readonly Sheet _sheet;

        internal HoleTables(Sheet sheet)
        {
            _sheet = sheet;
        }

        public HoleTable this[int index]
        {
            get { return Lists.Item(Items, index, "hole table"); }
        }

        /// <summary>A table of the view's holes whose top left corner is the point (cm).</summary>
        public HoleTable Add(DrawingView ViewOrOrigin, Point2d PlacementPoint, object HoleTableStyle = null, object Layer = null)
        {
            // HoleTableStyle and Layer are ignored in this stub, so every table gets the same four
            // fixed columns on no particular layer, whereas Inventor applies the given style and
            // layer to the new hole table.
            if (ViewOrOrigin == null || ViewOrOrigin.Deleted)
            {
                throw new ArgumentNullException("ViewOrOrigin");
            }
            if (PlacementPoint == null)
            {
                throw new ArgumentNullException("PlacementPoint");
            }
            var table = new HoleTable(_sheet, _sheet.Drawing.NextId(_sheet.Drawing.Sheets.Items.SelectMany(s => s.HoleTables.Items).Select(t => t.Id)),
                ViewOrOrigin, PlacementPoint.X, PlacementPoint.Y);
            Items.Add(table);
            _sheet.Drawing.MarkDirty();
            return table;
        }
    }

    /// <summary>A hole table: a row per hole of its view, tagged by size (A1, A2, B1 ...), measured from the origin.</summary>
    public partial class HoleTable : SheetPlaced
    {
        internal const double RowHeight = 0.6;
        private static readonly string[] Titles = { "HOLE", "XDIM", "YDIM", "SIZE" };
        private static readonly double[] Widths = { 1.5, 2.5, 2.5, 3.0 };
        private bool _cuts;
        private bool _marks;
        private bool _punches;

        internal HoleTable(Sheet sheet, string id, DrawingView view, double x, double y)
            : base(sheet, id, x, y)
        {
            ParentView = view;
            Columns = Enumerable.Range(0, Titles.Length).Select(i => new HoleTableColumn((HolePropertyEnum)i, Titles[i], Widths[i])).ToList();
        }



        internal List<HoleTableColumn> Columns { get; }

        public DrawingView ParentView { get; }

        /// <summary>Whether full circles that are not holes (cuts) are listed too.</summary>
        public bool IncludeCircularCuts
        {
            get { return _cuts; }
            set { _cuts = value; _sheet.Drawing.MarkDirty(); }
        }

        /// <summary>Whether the view's centre marks are listed too.</summary>
        public bool IncludeCentermarks
        {
            get { return _marks; }
            set { _marks = value; _sheet.Drawing.MarkDirty(); }
        }

        /// <summary>Kept; the stand-in has no punch centres.</summary>
        public bool IncludeRecoveredPunchCenters
        {
            get { return _punches; }
            set { _punches = value; _sheet.Drawing.MarkDirty(); }
        }

        public HoleTableRows HoleTableRows
        {
            get { return new HoleTableRows(Rows()); }
        }

        public HoleTableColumns HoleTableColumns
        {
            get { return new HoleTableColumns(Columns); }
        }


        public Box2d RangeBox
        {
            get
            {
                double width = Columns.Sum(c => c.Width);
                double height = (Rows().Count + 1) * RowHeight;
                return new Box2d(X, Y - height, X + width, Y);
            }
        }

        public void Delete()
        {
            _sheet.HoleTables.Items.Remove(this);
            _sheet.Drawing.MarkDirty();
        }

        internal void Load(bool cuts, bool marks)
        {
            _cuts = cuts;
            _marks = marks;
        }

        /// <summary>The rows now: the view's holes (and cuts, and marks), one per centre, sorted by size then place.</summary>
        internal List<HoleTableRow> Rows()
        {
            var found = new List<Tuple<object, Point2d, double>>();
            Func<Point2d, bool> listed = p => found.Any(f => Math.Abs(f.Item2.X - p.X) < 1e-4 && Math.Abs(f.Item2.Y - p.Y) < 1e-4);
            if (!ParentView.Deleted)
            {
                double width = ParentView.Width, height = ParentView.Height;
                foreach (DrawingCurve curve in ParentView.get_DrawingCurves(null))
                {
                    Shape2d shape = curve.Shape();
                    if (shape.Kind != ModelCurveKind.Circle)
                    {
                        continue;
                    }
                    bool outline = 2 * shape.N[2] >= width - 0.02 && 2 * shape.N[2] >= height - 0.02;
                    if (outline || !(curve.Curve.Hole || _cuts))
                    {
                        continue;
                    }
                    var centre = new Point2d(shape.N[0], shape.N[1]);
                    if (!listed(centre))
                    {
                        found.Add(Tuple.Create((object)curve, centre, 2 * shape.N[2] / ParentView.Scale));
                    }
                }
                if (_marks)
                {
                    foreach (Centermark mark in _sheet.Centermarks.Items)
                    {
                        Point2d centre = mark.Position;
                        if (centre != null && ReferenceEquals(mark.View, ParentView) && !listed(centre))
                        {
                            found.Add(Tuple.Create((object)mark, centre, 0.0));
                        }
                    }
                }
            }
            Point2d origin = ParentView.OriginIndicator != null && ParentView.OriginIndicator.Intent.Resolves
                ? ParentView.OriginIndicator.OnSheet()
                : new Point2d(ParentView.Left, ParentView.Top - ParentView.Height);
            var sizes = found.Select(f => Math.Round(f.Item3, 4)).Distinct().OrderBy(d => d).ToList();
            var rows = new List<HoleTableRow>();
            foreach (var group in found.GroupBy(f => Math.Round(f.Item3, 4)).OrderBy(g => g.Key))
            {
                int number = 1;
                foreach (var hole in group.OrderBy(f => f.Item2.X).ThenBy(f => f.Item2.Y))
                {
                    rows.Add(new HoleTableRow(this, hole.Item1, Tag(sizes.IndexOf(group.Key)) + number.ToString(CultureInfo.InvariantCulture),
                        (hole.Item2.X - origin.X) / ParentView.Scale, (hole.Item2.Y - origin.Y) / ParentView.Scale, hole.Item3));
                    number++;
                }
            }
            return rows;
        }

        private static string Tag(int index)
        {
            string tag = string.Empty;
            do
            {
                tag = (char)('A' + index % 26) + tag;
                index = index / 26 - 1;
            }
            while (index >= 0);
            return tag;
        }
    }

    /// <summary>A hole table's rows, 1-based.</summary>
    public partial class HoleTableRows : IEnumerable
    {
        private readonly List<HoleTableRow> _rows;

        internal HoleTableRows(List<HoleTableRow> rows)
        {
            _rows = rows;
        }

        public int Count
        {
            get { return _rows.Count; }
        }

        public HoleTableRow this[int index]
        {
            get { return Lists.Item(_rows, index, "row"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _rows.GetEnumerator();
        }
    }

    /// <summary>One hole: its tag, its place from the origin (model cm) and its diameter (cm; 0 for a centre mark).</summary>
    public partial class HoleTableRow
    {
        internal HoleTableRow(HoleTable table, object hole, string tag, double x, double y, double diameter)
        {
            Parent = table;
            ReferencedHole = hole;
            HoleTag = tag;
            X = x;
            Y = y;
            Diameter = diameter;
        }

        internal HoleTable Parent { get; }

        /// <summary>The hole's DrawingCurve (a Centermark for a mark).</summary>
        public object ReferencedHole { get; }

        internal string HoleTag { get; }

        internal double X { get; }
        internal double Y { get; }
        internal double Diameter { get; }

        /// <summary>The row as the file writes it: tag, X and Y in mm, and the diameter ("Ø6") or "mark".</summary>
        internal string Text
        {
            get
            {
                return HoleTag + " | " + (X * 10).ToString("0.##", CultureInfo.InvariantCulture) + " | "
                       + (Y * 10).ToString("0.##", CultureInfo.InvariantCulture) + " | "
                       + (Diameter > 0 ? "Ø" + (Diameter * 10).ToString("0.##", CultureInfo.InvariantCulture) : "mark");
            }
        }
    }

    /// <summary>A hole table's columns, 1-based.</summary>
    public partial class HoleTableColumns : IEnumerable
    {
        private readonly List<HoleTableColumn> _columns;

        internal HoleTableColumns(List<HoleTableColumn> columns)
        {
            _columns = columns;
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public HoleTableColumn this[int index]
        {
            get { return Lists.Item(_columns, index, "column"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _columns.GetEnumerator();
        }
    }

    public partial class HoleTableColumn
    {
        internal HoleTableColumn(HolePropertyEnum property, string title, double width)
        {
            PropertyType = property;
            Title = title;
            Width = width;
            UnitsFormatting = new UnitsFormatting();
        }

        public HolePropertyEnum PropertyType { get; }

        public string Title { get; }

        /// <summary>The column's width, cm.</summary>
        public double Width { get; set; }

        public UnitsFormatting UnitsFormatting { get; }
    }

    /// <summary>How a column shows lengths: its unit and decimal places.</summary>
    public partial class UnitsFormatting
    {
        internal UnitsFormatting()
        {
            Units = UnitsTypeEnum.kDefaultDisplayLengthUnits;
            Precision = CustomPropertyPrecisionEnum.kTwoDecimalPlacesPrecision;
        }

        public UnitsTypeEnum Units { get; set; }

        public CustomPropertyPrecisionEnum Precision { get; set; }
    }

    /// <summary>A sheet's parts lists, 1-based.</summary>
    public partial class PartsLists : OneBasedList<PartsList>
    {
        private readonly Sheet _sheet;

        internal PartsLists(Sheet sheet)
        {
            _sheet = sheet;
        }

        public PartsList this[int index]
        {
            get { return Lists.Item(Items, index, "parts list"); }
        }

        /// <summary>The parts list of the view's assembly (its structured BOM), its top right corner at the point (cm).</summary>
        public PartsList Add(DrawingView ViewOrModel, Point2d PlacementPoint, PartsListLevelEnum Level = PartsListLevelEnum.kStructured,
            object NumberingScheme = null, object NumberOfSections = null, object WrapLeft = null)
        {
            // Level, NumberingScheme, NumberOfSections and WrapLeft are ignored in this stub, so
            // the list is always the structured BOM in a single section, whereas in Inventor Level
            // selects the BOM level to list and NumberOfSections and WrapLeft split the list into
            // side-by-side sections.
            if (ViewOrModel == null || ViewOrModel.Deleted)
            {
                throw new ArgumentNullException("ViewOrModel");
            }
            if (PlacementPoint == null)
            {
                throw new ArgumentNullException("PlacementPoint");
            }
            var assembly = ViewOrModel.Link.Target as AssemblyDocument;
            if (assembly == null)
            {
                throw new ArgumentException("A parts list lists an assembly: the view shows none.", "ViewOrModel");
            }
            var list = new PartsList(_sheet, _sheet.Drawing.NextId(_sheet.Drawing.Sheets.Items.SelectMany(s => s.PartsLists.Items).Select(p => p.Id)),
                ViewOrModel, PlacementPoint.X, PlacementPoint.Y);
            Items.Add(list);
            _sheet.Drawing.MarkDirty();
            return list;
        }
    }

    /// <summary>A parts list: a row per row of the structured BOM (item, quantity, part number, description).</summary>
    public partial class PartsList : SheetPlaced
    {
        internal const double RowHeight = 0.6;
        private static readonly string[] Titles = { "ITEM", "QTY", "PART NUMBER", "DESCRIPTION" };
        private static readonly double[] Widths = { 1.5, 1.5, 4.0, 5.0 };
        private PartsListStyle _style;

        internal PartsList(Sheet sheet, string id, DrawingView view, double x, double y)
            : base(sheet, id, x, y)
        {
            View = view;
            Columns = Enumerable.Range(0, Titles.Length).Select(i => new PartsListColumn(sheet, Titles[i], Widths[i])).ToList();
            DataTextStyle = new TextStyle("Parts List Data", TextMetrics.Height, 1);
        }


        internal DrawingView View { get; }


        internal List<PartsListColumn> Columns { get; }

        public PartsListColumns PartsListColumns
        {
            get { return new PartsListColumns(Columns); }
        }

        public PartsListRows PartsListRows
        {
            get { return new PartsListRows(Rows()); }
        }

        public TextStyle DataTextStyle { get; }

        /// <summary>The style; the drawing's first parts list style until set.</summary>
        public PartsListStyle Style
        {
            get { return _style ?? _sheet.Drawing.StylesManager.PartsListStyles.Items.FirstOrDefault(); }
            set
            {
                _style = value;
                _sheet.Drawing.MarkDirty();
            }
        }


        public Box2d RangeBox
        {
            get
            {
                double width = Columns.Sum(c => c.Width);
                double height = (Rows().Count + 1) * RowHeight;
                return new Box2d(X - width, Y - height, X, Y);
            }
        }

        public void Delete()
        {
            _sheet.PartsLists.Items.Remove(this);
            _sheet.Drawing.MarkDirty();
        }

        internal void LoadStyle(PartsListStyle style)
        {
            _style = style;
        }

        internal List<PartsListRow> Rows()
        {
            var rows = new List<PartsListRow>();
            var assembly = View.Link.Target as AssemblyDocument;
            if (assembly == null)
            {
                return rows;
            }
            foreach (BOMRow bom in BOMView.Structured(assembly.ComponentDefinition))
            {
                var document = bom.Definition.Document as Document;
                PropertySet tracking = document == null ? null : document.PropertySets.Find("Design Tracking Properties");
                Func<string, string> property = name =>
                {
                    Property found = tracking == null ? null
                        : tracking.Cast<Property>().FirstOrDefault(q => string.Equals(q.Name, name, StringComparison.OrdinalIgnoreCase));
                    return found == null || found.Value == null ? string.Empty : Convert.ToString(found.Value, CultureInfo.InvariantCulture);
                };
                rows.Add(new PartsListRow(this, bom.ItemNumber, new[]
                {
                    bom.ItemNumber,
                    bom.ItemQuantity.ToString(CultureInfo.InvariantCulture),
                    property("Part Number"),
                    property("Description")
                }));
            }
            return rows;
        }
    }

    /// <summary>A parts list's columns, 1-based.</summary>
    public partial class PartsListColumns : IEnumerable
    {
        private readonly List<PartsListColumn> _columns;

        internal PartsListColumns(List<PartsListColumn> columns)
        {
            _columns = columns;
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public PartsListColumn this[int index]
        {
            get { return Lists.Item(_columns, index, "column"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _columns.GetEnumerator();
        }
    }

    public partial class PartsListColumn
    {
        private readonly Sheet _sheet;
        private double _width;

        internal PartsListColumn(Sheet sheet, string title, double width)
        {
            _sheet = sheet;
            Title = title;
            _width = width;
        }

        public string Title { get; }

        /// <summary>The column's width, cm.</summary>
        public double Width
        {
            get { return _width; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("A column width must be positive.");
                }
                _width = value;
                _sheet.Drawing.MarkDirty();
            }
        }
    }

    /// <summary>A parts list's rows, 1-based.</summary>
    public partial class PartsListRows : IEnumerable
    {
        private readonly List<PartsListRow> _rows;

        internal PartsListRows(List<PartsListRow> rows)
        {
            _rows = rows;
        }

        public int Count
        {
            get { return _rows.Count; }
        }

        public PartsListRow this[int index]
        {
            get { return Lists.Item(_rows, index, "row"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _rows.GetEnumerator();
        }
    }

    /// <summary>A row of a parts list: its cells by column (1-based), and whether a balloon on the sheet names it.</summary>
    public partial class PartsListRow
    {
        private readonly PartsList _list;
        private readonly string[] _cells;

        internal PartsListRow(PartsList list, string item, string[] cells)
        {
            _list = list;
            ItemNumber = item;
            _cells = cells;
        }

        internal string ItemNumber { get; }

        public PartsListCell this[object Index]
        {
            get
            {
                int column = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                if (column < 1 || column > _cells.Length)
                {
                    throw new ArgumentOutOfRangeException("Index", "The parts list has " + _cells.Length + " columns, numbered from 1.");
                }
                return new PartsListCell(_cells[column - 1]);
            }
        }

        /// <summary>
        /// Always true in this stub, whereas in Inventor a row's Visible can be set to false to
        /// hide that row from the parts list.
        /// </summary>
        public bool Visible
        {
            get { return true; }
        }

        public bool Ballooned
        {
            get
            {
                return _list.View.Sheet.Balloons.Items.Any(b => string.Equals(b.Value, ItemNumber, StringComparison.Ordinal));
            }
        }

        internal string Text
        {
            get { return string.Join(" | ", _cells); }
        }
    }

    public partial class PartsListCell
    {
        internal PartsListCell(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>A drawing style: its name.</summary>
    public partial class Style
    {
        internal Style(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public partial class PartsListStyle : Style
    {
        internal PartsListStyle(string name) : base(name)
        {
        }
    }

    /// <summary>A text style: font size (cm) and width scale.</summary>
    public partial class TextStyle : Style
    {
        internal TextStyle(string name, double fontSize, double widthScale) : base(name)
        {
            FontSize = fontSize;
            WidthScale = widthScale;
        }

        public double FontSize { get; }

        public double WidthScale { get; }
    }

    /// <summary>A drawing's parts list styles (partsliststyle.&lt;id&gt;=&lt;name&gt; in the file; else one, "Parts List"), 1-based.</summary>
    public partial class PartsListStyles : OneBasedList<PartsListStyle>
    {
        internal PartsListStyles()
        {
            Items.Add(new PartsListStyle("Parts List"));
        }

        public PartsListStyle this[int index]
        {
            get { return Lists.Item(Items, index, "parts list style"); }
        }
    }

    public partial class DrawingStylesManager
    {
        public PartsListStyles PartsListStyles { get; } = new PartsListStyles();
    }

    /// <summary>A sheet's balloons, 1-based.</summary>
    public partial class Balloons : OneBasedList<Balloon>
    {
        private readonly Sheet _sheet;

        internal Balloons(Sheet sheet)
        {
            _sheet = sheet;
        }

        public Balloon this[int index]
        {
            get { return Lists.Item(Items, index, "balloon"); }
        }

        /// <summary>
        /// A balloon at the first point (a Point2d), its leader ending on the last (an intent on a curve of an
        /// assembly's view): it carries the BOM item number of the top-level component that curve belongs to.
        /// </summary>
        public Balloon Add(ObjectCollection LeaderPoints, object VirtualComponent = null, object Level = null,
            object PartsListDefinition = null, object BalloonStyle = null, object Layer = null)
        {
            // Only the first and last leader points are read here, so any points between them are
            // dropped, and VirtualComponent, Level, PartsListDefinition, BalloonStyle and Layer
            // are ignored; in Inventor the middle points become vertices of the leader, and
            // BalloonStyle and Layer set the balloon's style and layer.
            if (LeaderPoints == null || LeaderPoints.Count < 2 || !(LeaderPoints[1] is Point2d))
            {
                throw new ArgumentException("A balloon needs its place (a Point2d) and what it points at.", "LeaderPoints");
            }
            var intent = LeaderPoints[LeaderPoints.Count] as GeometryIntent;
            if (intent == null || intent.Curve == null || !intent.Resolves)
            {
                throw new ArgumentException("A balloon's leader ends on a GeometryIntent on a drawn curve.", "LeaderPoints");
            }
            string item = ItemOf(intent.Curve);
            if (item == null)
            {
                throw new ArgumentException("The curve belongs to no component of the assembly's BOM.", "LeaderPoints");
            }
            var at = (Point2d)LeaderPoints[1];
            var balloon = new Balloon(_sheet, _sheet.Drawing.NextId(_sheet.Drawing.Sheets.Items.SelectMany(s => s.Balloons.Items).Select(b => b.Id)),
                item, at.X, at.Y, intent);
            Items.Add(balloon);
            _sheet.Drawing.MarkDirty();
            return balloon;
        }

        /// <summary>The item number of the top-level BOM row the curve's component sits under; null when none.</summary>
        private static string ItemOf(DrawingCurve curve)
        {
            var assembly = curve.Parent.Link.Target as AssemblyDocument;
            var proxy = curve.ModelGeometry as EdgeProxy;
            if (assembly == null || proxy == null)
            {
                return null;
            }
            ComponentOccurrence top = proxy.ContainingOccurrence;
            while (top.ParentOccurrence != null)
            {
                top = top.ParentOccurrence;
            }
            foreach (BOMRow row in BOMView.Structured(assembly.ComponentDefinition))
            {
                if (row.Occurrences.Any(o => ReferenceEquals(o, top.NativeOccurrence)))
                {
                    return row.ItemNumber;
                }
            }
            return null;
        }
    }

    /// <summary>A balloon: the item number it carries, where it stands and what it points at.</summary>
    public partial class Balloon : SheetPlaced
    {

        internal Balloon(Sheet sheet, string id, string value, double x, double y, GeometryIntent target)
            : base(sheet, id, x, y)
        {
            Value = value;
            Target = target;
        }

        internal string Value { get; }
        /// <summary>What the balloon points at (null for one read back whose curve is gone).</summary>
        internal GeometryIntent Target { get; set; }

        public BalloonValueSets BalloonValueSets
        {
            // Always a single value set holding the stored item number, whereas an Inventor
            // balloon can carry several value sets.
            get { return new BalloonValueSets(new List<BalloonValueSet> { new BalloonValueSet(Value) }); }
        }


        public void Delete()
        {
            _sheet.Balloons.Items.Remove(this);
            _sheet.Drawing.MarkDirty();
        }
    }

    /// <summary>The values a balloon carries, 1-based.</summary>
    public partial class BalloonValueSets : IEnumerable
    {
        private readonly List<BalloonValueSet> _sets;

        internal BalloonValueSets(List<BalloonValueSet> sets)
        {
            _sets = sets;
        }

        public int Count
        {
            get { return _sets.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _sets.GetEnumerator();
        }
    }

    public partial class BalloonValueSet
    {
        internal BalloonValueSet(string value)
        {
            Value = value;
        }

        /// <summary>The item number shown.</summary>
        public string Value { get; }
    }

    /// <summary>An assembly's bill of materials.</summary>
    public partial class BOM
    {
        private readonly AssemblyComponentDefinition _definition;

        internal BOM(AssemblyComponentDefinition definition)
        {
            _definition = definition;
        }

        /// <summary>Kept; the stand-in offers the structured view either way.</summary>
        public bool StructuredViewEnabled { get; set; }

        /// <summary>BOMViews["Structured"].</summary>
        public BOMViews BOMViews
        {
            get { return new BOMViews(_definition); }
        }
    }

    public partial class BOMViews
    {
        private readonly AssemblyComponentDefinition _definition;

        internal BOMViews(AssemblyComponentDefinition definition)
        {
            _definition = definition;
        }

        public BOMView this[object Index]
        {
            get
            {
                if (Index is string && string.Equals((string)Index, "Structured", StringComparison.OrdinalIgnoreCase)
                    || Index is int && (int)Index == 1)
                {
                    return new BOMView(_definition);
                }
                throw new ArgumentException("The stand-in's BOM has one view, \"Structured\".", "Index");
            }
        }
    }

    /// <summary>
    /// The structured BOM: a row per component placed at the top of the assembly, in the order first placed, items
    /// numbered 1, 2 ...; reference and suppressed occurrences are left out, a phantom's components take its place.
    /// </summary>
    public partial class BOMView
    {
        private readonly AssemblyComponentDefinition _definition;

        internal BOMView(AssemblyComponentDefinition definition)
        {
            _definition = definition;
        }

        public BOMRowsEnumerator BOMRows
        {
            get { return new BOMRowsEnumerator(Structured(_definition)); }
        }

        internal static List<BOMRow> Structured(AssemblyComponentDefinition definition)
        {
            var rows = new List<BOMRow>();
            Collect(definition, rows, 0);
            for (int i = 0; i < rows.Count; i++)
            {
                // Item numbers are recomputed on every call from the row order, 1, 2 and so on,
                // and cannot be set from outside this assembly. In Inventor a BOM row's ItemNumber
                // can be written, and the number stays with its row.
                rows[i].ItemNumber = (i + 1).ToString(CultureInfo.InvariantCulture);
            }
            return rows;
        }

        private static void Collect(AssemblyComponentDefinition definition, List<BOMRow> rows, int depth)
        {
            if (depth > 32)
            {
                return;
            }
            foreach (ComponentOccurrence occurrence in definition.Occurrences.Natives)
            {
                ComponentDefinition placed = occurrence.Definition;
                if (placed == null || occurrence.Suppressed || occurrence.BOMStructure == BOMStructureEnum.kReferenceBOMStructure)
                {
                    continue;
                }
                if (occurrence.BOMStructure == BOMStructureEnum.kPhantomBOMStructure && placed is AssemblyComponentDefinition)
                {
                    Collect((AssemblyComponentDefinition)placed, rows, depth + 1);
                    continue;
                }
                BOMRow row = rows.Find(r => ReferenceEquals(r.Definition, placed));
                if (row == null)
                {
                    row = new BOMRow(placed);
                    rows.Add(row);
                }
                row.Occurrences.Add(occurrence);
            }
        }
    }

    /// <summary>A BOM view's rows, 1-based.</summary>
    public partial class BOMRowsEnumerator : IEnumerable
    {
        private readonly List<BOMRow> _rows;

        internal BOMRowsEnumerator(List<BOMRow> rows)
        {
            _rows = rows;
        }

        public int Count
        {
            get { return _rows.Count; }
        }

        public BOMRow this[int index]
        {
            get { return Lists.Item(_rows, index, "BOM row"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _rows.GetEnumerator();
        }
    }

    /// <summary>A BOM row: its item number, how many, and the component it counts.</summary>
    public partial class BOMRow
    {
        internal BOMRow(ComponentDefinition definition)
        {
            Definition = definition;
        }

        internal ComponentDefinition Definition { get; }

        internal List<ComponentOccurrence> Occurrences { get; } = new List<ComponentOccurrence>();

        public string ItemNumber { get; internal set; }

        internal int ItemQuantity
        {
            get { return Occurrences.Count; }
        }

        public ComponentDefinitions ComponentDefinitions
        {
            get { return new ComponentDefinitions(new List<ComponentDefinition> { Definition }); }
        }
    }

    /// <summary>A list of component definitions, 1-based.</summary>
    public partial class ComponentDefinitions : IEnumerable
    {
        private readonly List<ComponentDefinition> _items;

        internal ComponentDefinitions(List<ComponentDefinition> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ComponentDefinition this[int index]
        {
            get { return Lists.Item(_items, index, "component definition"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public partial class AssemblyComponentDefinition
    {
        public BOM BOM
        {
            get { return _bom ?? (_bom = new BOM(this)); }
        }

        private BOM _bom;
    }
}
