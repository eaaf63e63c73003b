// Stand-in for Autodesk Inventor's API: a part's sketch block definitions, their entities and text boxes.
// A block is what the file lists (block.<name>.<id>=line|circle|arc|text ...); its curves evaluate for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Inventor
{
    /// <summary>A part's sketch block definitions, 1-based.</summary>
    public partial class SketchBlockDefinitions : OneBasedList<SketchBlockDefinition>
    {
        private readonly PartComponentDefinition _definition;

        internal SketchBlockDefinitions(PartComponentDefinition definition)
        {
            _definition = definition;
        }

        public SketchBlockDefinition this[int index]
        {
            get { return Lists.Item(Items, index, "block"); }
        }

        internal SketchBlockDefinition FindOrAdd(string name)
        {
            SketchBlockDefinition block = Items.Find(b => string.Equals(b.Name, name, StringComparison.Ordinal));
            if (block == null)
            {
                block = new SketchBlockDefinition(_definition, name);
                Items.Add(block);
            }
            return block;
        }
    }

    internal enum BlockItemKind
    {
        Line,
        Circle,
        Arc,
        Text,
        Point
    }

    /// <summary>One line of a block in the file: a curve or a text box, numbers in cm.</summary>
    internal sealed partial class BlockItem
    {
        internal string Id { get; set; }
        internal BlockItemKind Kind { get; set; }
        internal double[] Numbers { get; set; }
        internal bool Construction { get; set; }
        internal string Text { get; set; }

        internal BlockItem Copy()
        {
            return new BlockItem { Id = Id, Kind = Kind, Numbers = (double[])Numbers.Clone(), Construction = Construction, Text = Text };
        }
    }

    /// <summary>A sketch block definition: a name, its curves and its text boxes.</summary>
    public partial class SketchBlockDefinition
    {
        private readonly PartComponentDefinition _definition;

        internal SketchBlockDefinition(PartComponentDefinition definition, string name)
        {
            _definition = definition;
            Name = name;
        }

        public string Name { get; }

        internal List<BlockItem> Items { get; } = new List<BlockItem>();

        public SketchEntities SketchEntities
        {
            get
            {
                var entities = new List<SketchEntity>();
                foreach (BlockItem item in Items)
                {
                    if (item.Kind != BlockItemKind.Text)
                    {
                        entities.Add(new SketchEntity(item));
                    }
                }
                return new SketchEntities(entities);
            }
        }

        public TextBoxes TextBoxes
        {
            get
            {
                var boxes = new List<TextBox>();
                foreach (BlockItem item in Items)
                {
                    if (item.Kind == BlockItemKind.Text)
                    {
                        boxes.Add(new TextBox(item));
                    }
                }
                return new TextBoxes(boxes);
            }
        }

        /// <summary>Copies the block into another part (a part document or its definition); its name must be free there.</summary>
        public SketchBlockDefinition CopyTo(object Target, bool UseDetails = false)
        {
            var part = Target as PartDocument;
            PartComponentDefinition target = part != null ? part.ComponentDefinition : Target as PartComponentDefinition;
            if (target == null)
            {
                throw new ArgumentException("A sketch block is copied into a part.", "Target");
            }
            if (target.SketchBlockDefinitions.Items.Exists(b => string.Equals(b.Name, Name, StringComparison.Ordinal)))
            {
                throw new ArgumentException("The part has a block named '" + Name + "' already.", "Target");
            }
            SketchBlockDefinition copy = target.SketchBlockDefinitions.FindOrAdd(Name);
            foreach (BlockItem item in Items)
            {
                copy.Items.Add(item.Copy());
            }
            target.OwnerDocument.MarkDirty();
            return copy;
        }
    }

    /// <summary>A block's curves, 1-based.</summary>
    public partial class SketchEntities : IEnumerable
    {
        private readonly List<SketchEntity> _entities;

        internal SketchEntities(List<SketchEntity> entities)
        {
            _entities = entities;
        }

        public int Count
        {
            get { return _entities.Count; }
        }

        public SketchEntity this[int index]
        {
            get { return Lists.Item(_entities, index, "sketch entity"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _entities.GetEnumerator();
        }
    }

    /// <summary>A curve of a sketch: a line, circle or arc, drawn or construction.</summary>
    public partial class SketchEntity
    {
        private readonly BlockItem _item;

        internal SketchEntity(BlockItem item)
        {
            _item = item;
        }

        internal BlockItem Item
        {
            get { return _item; }
        }

        public ObjectTypeEnum Type
        {
            get
            {
                switch (_item.Kind)
                {
                    case BlockItemKind.Circle: return ObjectTypeEnum.kSketchCircleObject;
                    case BlockItemKind.Arc: return ObjectTypeEnum.kSketchArcObject;
                    case BlockItemKind.Point: return ObjectTypeEnum.kSketchPointObject;
                    default: return ObjectTypeEnum.kSketchLineObject;
                }
            }
        }

        public bool Construction
        {
            get { return _item.Construction; }
        }

        /// <summary>The curve: a LineSegment2d, Circle2d or Arc2d (a sketch point: its Point2d).</summary>
        public object Geometry
        {
            get
            {
                double[] n = _item.Numbers;
                switch (_item.Kind)
                {
                    case BlockItemKind.Point: return new Point2d(n[0], n[1]);
                    case BlockItemKind.Circle: return new Circle2d(n[0], n[1], n[2]);
                    case BlockItemKind.Arc: return new Arc2d(n[0], n[1], n[2], n[3], n[4]);
                    default: return new LineSegment2d(n[0], n[1], n[2], n[3]);
                }
            }
        }
    }

    public partial class LineSegment2d
    {
        internal LineSegment2d(double x1, double y1, double x2, double y2)
        {
            StartPoint = new Point2d(x1, y1);
            EndPoint = new Point2d(x2, y2);
            Evaluator = new Curve2dEvaluator(0, 1, t => new[] { x1 + (x2 - x1) * t, y1 + (y2 - y1) * t },
                new Box2d(x1, y1, x2, y2));
        }

        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }

        /// <summary>From the start towards the end.</summary>
        public UnitVector2d Direction
        {
            get { return new UnitVector2d(EndPoint.X - StartPoint.X, EndPoint.Y - StartPoint.Y); }
        }

        public Curve2dEvaluator Evaluator { get; }
    }

    public partial class Circle2d
    {
        internal Circle2d(double cx, double cy, double radius)
        {
            Center = new Point2d(cx, cy);
            Radius = radius;
            Evaluator = new Curve2dEvaluator(0, 2 * Math.PI, t => new[] { cx + radius * Math.Cos(t), cy + radius * Math.Sin(t) },
                new Box2d(cx - radius, cy - radius, cx + radius, cy + radius));
        }

        public Point2d Center { get; }
        public double Radius { get; }

        public Curve2dEvaluator Evaluator { get; }
    }

    /// <summary>An arc from its start angle through its sweep (radians; counter-clockwise when positive).</summary>
    public partial class Arc2d
    {
        /// <summary>Counter-clockwise from the start to the end angle.</summary>
        internal Arc2d(double cx, double cy, double radius, double start, double end)
            : this(cx, cy, radius, start, Sweep(start, end), true)
        {
        }

        internal Arc2d(double cx, double cy, double radius, double start, double sweep, bool swept)
        {
            Center = new Point2d(cx, cy);
            Radius = radius;
            StartAngle = start;
            SweepAngle = sweep;
            double low = Math.Min(start, start + sweep), high = Math.Max(start, start + sweep);
            Evaluator = new Curve2dEvaluator(low, high, t => new[] { cx + radius * Math.Cos(t), cy + radius * Math.Sin(t) },
                ArcBox(cx, cy, radius, low, high));
        }

        public Point2d Center { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double SweepAngle { get; }

        public Curve2dEvaluator Evaluator { get; }

        private static double Sweep(double start, double end)
        {
            double stop = end;
            while (stop <= start)
            {
                stop += 2 * Math.PI;
            }
            return stop - start;
        }

        /// <summary>The box around an arc from low to high (radians): its ends and the quarter points it passes.</summary>
        internal static Box2d ArcBox(double cx, double cy, double radius, double low, double high)
        {
            double minX = Math.Min(Math.Cos(low), Math.Cos(high)), maxX = Math.Max(Math.Cos(low), Math.Cos(high));
            double minY = Math.Min(Math.Sin(low), Math.Sin(high)), maxY = Math.Max(Math.Sin(low), Math.Sin(high));
            for (int quarter = (int)Math.Ceiling(low / (Math.PI / 2)); quarter * (Math.PI / 2) <= high; quarter++)
            {
                double angle = quarter * (Math.PI / 2);
                minX = Math.Min(minX, Math.Cos(angle));
                maxX = Math.Max(maxX, Math.Cos(angle));
                minY = Math.Min(minY, Math.Sin(angle));
                maxY = Math.Max(maxY, Math.Sin(angle));
            }
            return new Box2d(cx + radius * minX, cy + radius * minY, cx + radius * maxX, cy + radius * maxY);
        }
    }

    /// <summary>Evaluates a 2D curve by its parameter.</summary>
    public partial class Curve2dEvaluator
    {
        private readonly double _start;
        private readonly double _end;
        private readonly Func<double, double[]> _at;
        private readonly Box2d _box;

        internal Curve2dEvaluator(double start, double end, Func<double, double[]> at, Box2d box)
        {
            _start = start;
            _end = end;
            _at = at;
            _box = box;
        }

        /// <summary>The box around the curve.</summary>
        public Box2d RangeBox
        {
            get { return new Box2d(_box.MinPoint.X, _box.MinPoint.Y, _box.MaxPoint.X, _box.MaxPoint.Y); }
        }

        public void GetParamExtents(out double MinParam, out double MaxParam)
        {
            MinParam = _start;
            MaxParam = _end;
        }

        /// <summary>The points (x, y pairs) at the parameters.</summary>
        public void GetPointAtParam(ref double[] Params, ref double[] Points)
        {
            if (Params == null)
            {
                throw new ArgumentNullException("Params");
            }
            if (Points == null || Points.Length < Params.Length * 2)
            {
                Points = new double[Params.Length * 2];
            }
            for (int i = 0; i < Params.Length; i++)
            {
                double[] p = _at(Params[i]);
                Points[i * 2] = p[0];
                Points[i * 2 + 1] = p[1];
            }
        }

        /// <summary>Points (x, y pairs) along the curve between two parameters, at most Tolerance (cm) off it.</summary>
        public void GetStrokes(double FromParam, double ToParam, double Tolerance, out int VertexCount, out double[] VertexCoordinates)
        {
            // A chord of a curve bent no tighter than its box deviates by at most size * angle² / 8.
            double size = Math.Max(1e-9, Math.Max(_box.MaxPoint.X - _box.MinPoint.X, _box.MaxPoint.Y - _box.MinPoint.Y));
            double span = Math.Abs(ToParam - FromParam);
            int steps = (int)Math.Min(4096, Math.Max(1, Math.Ceiling(span / Math.Sqrt(8 * Math.Max(Tolerance, 1e-9) / size))));
            VertexCount = steps + 1;
            VertexCoordinates = new double[VertexCount * 2];
            for (int i = 0; i <= steps; i++)
            {
                double[] p = _at(FromParam + (ToParam - FromParam) * i / steps);
                VertexCoordinates[i * 2] = p[0];
                VertexCoordinates[i * 2 + 1] = p[1];
            }
        }
    }

    /// <summary>A block's or a drawing sketch's text boxes, 1-based.</summary>
    public partial class TextBoxes : IEnumerable
    {
        private readonly List<TextBox> _boxes;
        private readonly List<BlockItem> _sketch;
        private readonly Action _changed;

        internal TextBoxes(List<TextBox> boxes)
        {
            _boxes = boxes;
        }

        /// <summary>The text boxes of a drawing sketch, which AddFitted adds to.</summary>
        internal TextBoxes(List<BlockItem> sketch, Action changed)
        {
            _sketch = sketch;
            _changed = changed;
            _boxes = new List<TextBox>();
            foreach (BlockItem item in sketch)
            {
                if (item.Kind == BlockItemKind.Text)
                {
                    _boxes.Add(new TextBox(item));
                }
            }
        }

        /// <summary>
        /// Adds a text of one line whose top left corner is the point (sketch cm); it is as wide as its characters
        /// (the tags of formatted text left out) at 3.5 mm, or at the FontSize a StyleOverride gives.
        /// </summary>
        public TextBox AddFitted(Point2d Position, string FormattedText, object TextStyle = null)
        {
            if (_sketch == null)
            {
                throw new InvalidOperationException("A block's text boxes are read from the part file; add text in a drawing sketch.");
            }
            if (Position == null)
            {
                throw new ArgumentNullException("Position");
            }
            // The TextStyle argument is never read, so the box size comes from the formatted text
            // alone, and a passed style changes nothing here; Inventor sizes and draws a fitted
            // text with the style it is given.
            double[] size = TextMetrics.Size(FormattedText);
            var item = new BlockItem
            {
                Kind = BlockItemKind.Text,
                Numbers = new[] { Position.X, Position.Y - size[1], Position.X + size[0], Position.Y },
                Text = FormattedText ?? string.Empty,
                Id = (_sketch.Count + 1).ToString(CultureInfo.InvariantCulture)
            };
            _sketch.Add(item);
            var box = new TextBox(item);
            _boxes.Add(box);
            if (_changed != null)
            {
                _changed();
            }
            return box;
        }

        public int Count
        {
            get { return _boxes.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _boxes.GetEnumerator();
        }
    }

    /// <summary>A text in a sketch, with the box it fills.</summary>
    public partial class TextBox
    {
        private readonly BlockItem _item;

        internal TextBox(BlockItem item)
        {
            _item = item;
        }

        public string Text
        {
            get { return _item.Text ?? string.Empty; }
        }

        public Box2d RangeBox
        {
            get
            {
                double[] n = _item.Numbers;
                return new Box2d(n[0], n[1], n[2], n[3]);
            }
        }
    }
}
