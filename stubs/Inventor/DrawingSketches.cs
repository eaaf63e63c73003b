// Stand-in for Autodesk Inventor's API: sketches of a drawing: those drawn on a view (in the view's own space: cm of
// the model from the view's centre, so sheet = centre + scale × sketch), the sketch of a sheet's border, sketched
// symbol definitions and the symbols placed from them, and the sheet's border and title block (the drawing's
// border= margins and titleblock= size). A sketch constraint is recorded, not solved: nothing moves by it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Inventor
{
    /// <summary>The sketches drawn on a view (viewsketch.&lt;id&gt; in the file), 1-based.</summary>
    public partial class DrawingSketches : OneBasedList<DrawingSketch>
    {
        private readonly DrawingView _view;

        internal DrawingSketches(DrawingView view)
        {
            _view = view;
        }

        public DrawingSketch this[int index]
        {
            get { return Lists.Item(Items, index, "sketch"); }
        }

        /// <summary>A new, empty sketch on the view.</summary>
        public DrawingSketch Add()
        {
            DrawingDocument drawing = _view.Sheet.Drawing;
            var sketch = new DrawingSketch(drawing, _view, drawing.NextId(drawing.Sheets.Items
                .SelectMany(s => s.DrawingViews.Items).SelectMany(v => v.Sketches.Items).Select(k => k.Id)));
            Items.Add(sketch);
            drawing.MarkDirty();
            return sketch;
        }
    }

    /// <summary>
    /// A drawing sketch: lines, points and texts (and the constraints recorded on them). On a view its space is the
    /// view's (model cm from the view's centre); a border's or a symbol definition's is the sheet's or the symbol's.
    /// </summary>
    public partial class DrawingSketch
    {
        private readonly DrawingDocument _drawing;

        internal DrawingSketch(DrawingDocument drawing, DrawingView view, string id)
        {
            _drawing = drawing;
            View = view;
            Id = id;
        }

        internal string Id { get; set; }

        /// <summary>The view the sketch is drawn on; null for a border's or symbol's sketch.</summary>
        internal DrawingView View { get; }

        /// <summary>The sketch's lines, points and texts in order (block items, cm).</summary>
        internal List<BlockItem> Items { get; } = new List<BlockItem>();

        /// <summary>Constraints as written: "vertical 1", "horizontal 2", "coincident 3 1" (entity numbers).</summary>
        internal List<string> Constraints { get; } = new List<string>();

        internal bool Editing { get; private set; }

        /// <summary>Opens the sketch for changes.</summary>
        public void Edit()
        {
            Editing = true;
        }

        /// <summary>Closes the sketch.</summary>
        public void ExitEdit()
        {
            Editing = false;
        }

        public SketchLines SketchLines
        {
            get { return new SketchLines(this); }
        }

        public GeometricConstraints GeometricConstraints
        {
            get { return new GeometricConstraints(this); }
        }

        public TextBoxes TextBoxes
        {
            get { return new TextBoxes(Items, Changed); }
        }

        /// <summary>A sheet point in the sketch's space.</summary>
        public Point2d SheetToSketchSpace(Point2d SheetPoint)
        {
            if (SheetPoint == null)
            {
                throw new ArgumentNullException("SheetPoint");
            }
            if (View == null)
            {
                return SheetPoint.Copy();
            }
            Point2d centre = View.Position;
            return new Point2d((SheetPoint.X - centre.X) / View.Scale, (SheetPoint.Y - centre.Y) / View.Scale);
        }

        internal Point2d SketchToSheetSpace(Point2d point)
        {
            if (View == null)
            {
                return point.Copy();
            }
            Point2d centre = View.Position;
            return new Point2d(centre.X + point.X * View.Scale, centre.Y + point.Y * View.Scale);
        }

        /// <summary>
        /// Brings an object into the sketch: a centre mark (or a GeometryIntent with a point) as a sketch point, a view's
        /// line as a sketch line.
        /// </summary>
        public object AddByProjectingEntity(object Entity)
        {
            Point2d point = null;
            var mark = Entity as Centermark;
            var intent = Entity as GeometryIntent;
            var curve = Entity as DrawingCurve;
            if (mark != null)
            {
                point = mark.Position;
            }
            else if (intent != null)
            {
                point = intent.PointOnSheet;
            }
            if (point != null)
            {
                Point2d at = SheetToSketchSpace(point);
                return AddPoint(at.X, at.Y);
            }
            if (curve != null && curve.TryShape() != null && curve.Shape().Kind == ModelCurveKind.Line)
            {
                Point2d a = SheetToSketchSpace(curve.StartPoint), b = SheetToSketchSpace(curve.EndPoint);
                return AddLine(a.X, a.Y, b.X, b.Y);
            }
            throw new ArgumentException("The stand-in projects centre marks, points and lines into a sketch.", "Entity");
        }

        /// <summary>The first line of the sketch (a section's cut line); null when it has none.</summary>
        internal SketchLine FirstLine
        {
            get
            {
                BlockItem item = Items.Find(i => i.Kind == BlockItemKind.Line);
                return item == null ? null : new SketchLine(this, item);
            }
        }

        internal SketchLine AddLine(double x1, double y1, double x2, double y2)
        {
            var item = new BlockItem { Kind = BlockItemKind.Line, Numbers = new[] { x1, y1, x2, y2 }, Id = NextNumber() };
            Items.Add(item);
            Changed();
            return new SketchLine(this, item);
        }

        internal SketchPoint AddPoint(double x, double y)
        {
            var item = new BlockItem { Kind = BlockItemKind.Point, Numbers = new[] { x, y }, Id = NextNumber() };
            Items.Add(item);
            Changed();
            return new SketchPoint(this, item, -1);
        }

        internal void Changed()
        {
            if (_drawing != null)
            {
                _drawing.MarkDirty();
            }
        }

        private string NextNumber()
        {
            return (Items.Count + 1).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A sketch's lines, 1-based.</summary>
    public partial class SketchLines : IEnumerable
    {
        private readonly DrawingSketch _sketch;

        internal SketchLines(DrawingSketch sketch)
        {
            _sketch = sketch;
        }

        private List<SketchLine> Lines()
        {
            return _sketch.Items.Where(i => i.Kind == BlockItemKind.Line).Select(i => new SketchLine(_sketch, i)).ToList();
        }

        public int Count
        {
            get { return Lines().Count; }
        }

        public SketchLine this[int index]
        {
            get { return Lists.Item(Lines(), index, "line"); }
        }

        public IEnumerator GetEnumerator()
        {
            return Lines().GetEnumerator();
        }

        /// <summary>A line between two points of the sketch's space.</summary>
        public SketchLine AddByTwoPoints(object StartPoint, object EndPoint)
        {
            Point2d a = PointOf(StartPoint, "StartPoint"), b = PointOf(EndPoint, "EndPoint");
            return _sketch.AddLine(a.X, a.Y, b.X, b.Y);
        }

        private static Point2d PointOf(object point, string name)
        {
            var plain = point as Point2d;
            if (plain != null)
            {
                return plain;
            }
            var sketchPoint = point as SketchPoint;
            if (sketchPoint != null)
            {
                return sketchPoint.Geometry;
            }
            throw new ArgumentException("A line runs between Point2d or SketchPoint ends.", name);
        }
    }

    /// <summary>A line of a sketch, with its two end points.</summary>
    public partial class SketchLine : SketchEntity
    {
        internal SketchLine(DrawingSketch sketch, BlockItem item) : base(item)
        {
            Sketch = sketch;
        }

        internal DrawingSketch Sketch { get; }

        public SketchPoint StartSketchPoint
        {
            get { return new SketchPoint(Sketch, Item, 0); }
        }

        public SketchPoint EndSketchPoint
        {
            get { return new SketchPoint(Sketch, Item, 1); }
        }
    }

    /// <summary>A point of a sketch: a point of its own, or one end of a line.</summary>
    public partial class SketchPoint : SketchEntity
    {
        private readonly DrawingSketch _sketch;
        private readonly int _end;

        internal SketchPoint(DrawingSketch sketch, BlockItem item, int end) : base(item)
        {
            _sketch = sketch;
            _end = end;
        }

        /// <summary>Where the point is, in the sketch's space.</summary>
        public new Point2d Geometry
        {
            get
            {
                double[] n = Item.Numbers;
                return _end == 1 ? new Point2d(n[2], n[3]) : new Point2d(n[0], n[1]);
            }
        }

        /// <summary>Moves the point (a line's end moves that end of the line).</summary>
        public void MoveTo(Point2d Point)
        {
            if (Point == null)
            {
                throw new ArgumentNullException("Point");
            }
            int at = _end == 1 ? 2 : 0;
            Item.Numbers[at] = Point.X;
            Item.Numbers[at + 1] = Point.Y;
            if (_sketch != null)
            {
                _sketch.Changed();
            }
        }
    }

    /// <summary>Records constraints on a sketch's entities (the stand-in does not solve them).</summary>
    public partial class GeometricConstraints
    {
        private readonly DrawingSketch _sketch;

        internal GeometricConstraints(DrawingSketch sketch)
        {
            _sketch = sketch;
        }

        public object AddVertical(SketchEntity Line, bool Driven = false)
        {
            return Record("vertical", Line);
        }

        public object AddHorizontal(SketchEntity Line, bool Driven = false)
        {
            return Record("horizontal", Line);
        }

        public object AddCoincident(SketchEntity EntityOne, SketchEntity EntityTwo)
        {
            return Record("coincident", EntityOne, EntityTwo);
        }

        private object Record(string kind, params SketchEntity[] entities)
        {
            var numbers = new List<string>();
            foreach (SketchEntity entity in entities)
            {
                if (entity == null || !_sketch.Items.Contains(entity.Item))
                {
                    throw new ArgumentException("The entity is not in this sketch.");
                }
                numbers.Add(entity.Item.Id);
            }
            string constraint = kind + " " + string.Join(" ", numbers);
            _sketch.Constraints.Add(constraint);
            _sketch.Changed();
            return constraint;
        }
    }

    /// <summary>A drawing's sketched symbol definitions (symboldef.&lt;name&gt;.&lt;n&gt; in the file), 1-based.</summary>
    public partial class SketchedSymbolDefinitions : OneBasedList<SketchedSymbolDefinition>
    {
        private readonly DrawingDocument _drawing;

        internal SketchedSymbolDefinitions(DrawingDocument drawing)
        {
            _drawing = drawing;
        }

        public SketchedSymbolDefinition this[object Index]
        {
            get
            {
                var name = Index as string;
                if (name != null)
                {
                    SketchedSymbolDefinition found = Items.Find(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (found == null)
                    {
                        throw new ArgumentException("No sketched symbol named '" + name + "'.", "Index");
                    }
                    return found;
                }
                return Lists.Item(Items, Convert.ToInt32(Index, CultureInfo.InvariantCulture), "sketched symbol");
            }
        }

        /// <summary>A new, empty symbol definition of a free name.</summary>
        public SketchedSymbolDefinition Add(string Name)
        {
            if (string.IsNullOrWhiteSpace(Name) || Name.Contains("."))
            {
                throw new ArgumentException("A sketched symbol needs a name without a dot.", "Name");
            }
            if (Items.Exists(d => string.Equals(d.Name, Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("The drawing has a sketched symbol named '" + Name + "' already.", "Name");
            }
            var definition = new SketchedSymbolDefinition(_drawing, Name.Trim());
            Items.Add(definition);
            _drawing.MarkDirty();
            return definition;
        }
    }

    /// <summary>A sketched symbol definition: a name and its sketch (texts; &lt;Prompt&gt; tags take the symbol's prompts).</summary>
    public partial class SketchedSymbolDefinition
    {
        internal SketchedSymbolDefinition(DrawingDocument drawing, string name)
        {
            Name = name;
            Sketch = new DrawingSketch(drawing, null, name);
        }

        public string Name { get; }

        internal DrawingSketch Sketch { get; }

        /// <summary>Opens the definition's sketch for changes.</summary>
        public void Edit(out DrawingSketch DrawingSketch)
        {
            Sketch.Edit();
            DrawingSketch = Sketch;
        }

        /// <summary>Closes the sketch; the stand-in keeps the changes either way.</summary>
        public void ExitEdit(bool SaveChanges = true)
        {
            Sketch.ExitEdit();
        }
    }

    /// <summary>A sheet's sketched symbols (symbol.&lt;id&gt;.* in the file), 1-based.</summary>
    public partial class SketchedSymbols : OneBasedList<SketchedSymbol>
    {
        private readonly Sheet _sheet;

        internal SketchedSymbols(Sheet sheet)
        {
            _sheet = sheet;
        }

        public SketchedSymbol this[int index]
        {
            get { return Lists.Item(Items, index, "sketched symbol"); }
        }

        /// <summary>Places a symbol at a point (cm), turned (radians) and scaled, with the strings for its prompts.</summary>
        public SketchedSymbol Add(object SketchedSymbolDefinition, Point2d Position, double Rotation = 0, double Scale = 1,
            object PromptStrings = null)
        {
            var definition = SketchedSymbolDefinition as SketchedSymbolDefinition;
            if (definition == null)
            {
                var name = SketchedSymbolDefinition as string;
                definition = name == null ? null : _sheet.Drawing.SketchedSymbolDefinitions.Items
                    .Find(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
            }
            if (definition == null)
            {
                throw new ArgumentException("A sketched symbol is placed from a definition of the drawing.", "SketchedSymbolDefinition");
            }
            if (Position == null)
            {
                throw new ArgumentNullException("Position");
            }
            if (Scale <= 0)
            {
                throw new ArgumentException("The scale must be positive.", "Scale");
            }
            var prompts = new List<string>();
            var many = PromptStrings as IEnumerable;
            if (PromptStrings is string)
            {
                prompts.Add((string)PromptStrings);
            }
            else if (many != null)
            {
                foreach (object prompt in many)
                {
                    prompts.Add(Convert.ToString(prompt, CultureInfo.InvariantCulture));
                }
            }
            var symbol = new SketchedSymbol(_sheet, _sheet.Drawing.NextId(_sheet.Drawing.Sheets.Items.SelectMany(s => s.SketchedSymbols.Items).Select(y => y.Id)),
                definition, Position.X, Position.Y, Rotation, Scale, prompts);
            Items.Add(symbol);
            _sheet.Drawing.MarkDirty();
            return symbol;
        }
    }

    /// <summary>A symbol placed on a sheet.</summary>
    public partial class SketchedSymbol : SheetPlaced
    {

        internal SketchedSymbol(Sheet sheet, string id, SketchedSymbolDefinition definition, double x, double y, double rotation, double scale, List<string> prompts)
            : base(sheet, id, x, y)
        {
            Definition = definition;
            Rotation = rotation;
            Scale = scale;
            Prompts = prompts;
        }

        internal List<string> Prompts { get; }

        internal SketchedSymbolDefinition Definition { get; }

        internal double Rotation { get; }

        internal double Scale { get; }


        public void Delete()
        {
            _sheet.SketchedSymbols.Items.Remove(this);
            _sheet.Drawing.MarkDirty();
        }
    }

    /// <summary>A sheet's border: the frame the drawing's border= margins inset from the sheet's edges.</summary>
    public partial class Border
    {
        private readonly Sheet _sheet;

        internal Border(Sheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>The frame (min and max corner on the sheet, cm).</summary>
        internal double[] Frame
        {
            get
            {
                double[] m = _sheet.Drawing.BorderMargins;
                return new[] { m[0], m[1], _sheet.Width - m[2], _sheet.Height - m[3] };
            }
        }

        public BorderDefinition Definition
        {
            get
            {
                double[] f = Frame;
                var sketch = new DrawingSketch(null, null, "border");
                sketch.AddLine(f[0], f[1], f[2], f[1]);
                sketch.AddLine(f[2], f[1], f[2], f[3]);
                sketch.AddLine(f[2], f[3], f[0], f[3]);
                sketch.AddLine(f[0], f[3], f[0], f[1]);
                return new BorderDefinition(sketch);
            }
        }

        public Box2d RangeBox
        {
            get
            {
                double[] f = Frame;
                return new Box2d(f[0], f[1], f[2], f[3]);
            }
        }
    }

    /// <summary>A border's definition: the sketch of its frame (sheet cm).</summary>
    public partial class BorderDefinition
    {
        internal BorderDefinition(DrawingSketch sketch)
        {
            Sketch = sketch;
        }

        public DrawingSketch Sketch { get; }
    }

    /// <summary>A sheet's title block: a box of the drawing's titleblock= size in the frame's bottom right corner.</summary>
    public partial class TitleBlock
    {
        private readonly Sheet _sheet;

        internal TitleBlock(Sheet sheet)
        {
            _sheet = sheet;
        }

        public Box2d RangeBox
        {
            get
            {
                double[] m = _sheet.Drawing.BorderMargins ?? new double[4];
                double[] size = _sheet.Drawing.TitleBlockSize;
                double right = _sheet.Width - m[2], bottom = m[1];
                return new Box2d(right - size[0], bottom, right, bottom + size[1]);
            }
        }
    }
}
