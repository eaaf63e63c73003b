// Stand-in for Autodesk Inventor's API: a part's sketch block definitions, their entities and text boxes.
// A block is what the file lists (block.<name>.<id>=line|circle|arc|text ...); its curves evaluate for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Inventor
{
    /// <summary>A part's sketch block definitions, 1-based.</summary>
    public partial class SketchBlockDefinitions : IEnumerable
    {
        private readonly PartComponentDefinition _definition;
        private readonly List<SketchBlockDefinition> _blocks = new List<SketchBlockDefinition>();

        internal SketchBlockDefinitions(PartComponentDefinition definition)
        {
            _definition = definition;
        }

        public int Count
        {
            get { return _blocks.Count; }
        }

        public SketchBlockDefinition this[int index]
        {
            get { return Lists.Item(_blocks, index, "block"); }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SketchBlockDefinition>(_blocks).GetEnumerator();
        }

        internal List<SketchBlockDefinition> Items
        {
            get { return _blocks; }
        }

        internal SketchBlockDefinition FindOrAdd(string name)
        {
            SketchBlockDefinition block = _blocks.Find(b => string.Equals(b.Name, name, StringComparison.Ordinal));
            if (block == null)
            {
                block = new SketchBlockDefinition(_definition, name);
                _blocks.Add(block);
            }
            return block;
        }
    }

    internal enum BlockItemKind
    {
        Line,
        Circle,
        Arc,
        Text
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

        public ObjectTypeEnum Type
        {
            get
            {
                switch (_item.Kind)
                {
                    case BlockItemKind.Circle: return ObjectTypeEnum.kSketchCircleObject;
                    case BlockItemKind.Arc: return ObjectTypeEnum.kSketchArcObject;
                    default: return ObjectTypeEnum.kSketchLineObject;
                }
            }
        }

        public bool Construction
        {
            get { return _item.Construction; }
        }

        /// <summary>The curve: a LineSegment2d, Circle2d or Arc2d.</summary>
        public object Geometry
        {
            get
            {
                double[] n = _item.Numbers;
                switch (_item.Kind)
                {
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
            Evaluator = new Curve2dEvaluator(0, 1, t => new[] { x1 + (x2 - x1) * t, y1 + (y2 - y1) * t });
        }

        public Curve2dEvaluator Evaluator { get; }
    }

    public partial class Circle2d
    {
        internal Circle2d(double cx, double cy, double radius)
        {
            Evaluator = new Curve2dEvaluator(0, 2 * Math.PI, t => new[] { cx + radius * Math.Cos(t), cy + radius * Math.Sin(t) });
        }

        public Curve2dEvaluator Evaluator { get; }
    }

    /// <summary>An arc counter-clockwise from its start to its end angle (radians).</summary>
    public partial class Arc2d
    {
        internal Arc2d(double cx, double cy, double radius, double start, double end)
        {
            double stop = end;
            while (stop <= start)
            {
                stop += 2 * Math.PI;
            }
            Evaluator = new Curve2dEvaluator(start, stop, t => new[] { cx + radius * Math.Cos(t), cy + radius * Math.Sin(t) });
        }

        public Curve2dEvaluator Evaluator { get; }
    }

    /// <summary>Evaluates a 2D curve by its parameter.</summary>
    public partial class Curve2dEvaluator
    {
        private readonly double _start;
        private readonly double _end;
        private readonly Func<double, double[]> _at;

        internal Curve2dEvaluator(double start, double end, Func<double, double[]> at)
        {
            _start = start;
            _end = end;
            _at = at;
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
    }

    /// <summary>A block's text boxes, 1-based.</summary>
    public partial class TextBoxes : IEnumerable
    {
        private readonly List<TextBox> _boxes;

        internal TextBoxes(List<TextBox> boxes)
        {
            _boxes = boxes;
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
