// Stand-in for Autodesk Inventor's API: a sheet's notes: general, leader, bend, chamfer and hole/thread notes. A note
// keeps its formatted text and where its text stands; what it says of a bend ("UP", "DOWN"), a chamfer ("5 x 45°")
// or a hole ("Ø10", a thread's designation) comes from the curve it is placed on. Written by Save as note.*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Inventor
{
    /// <summary>A sheet's notes, of every kind (general, leader, bend, chamfer, hole/thread), 1-based.</summary>
    public partial class DrawingNotes : IEnumerable
    {
        internal DrawingNotes(Sheet sheet)
        {
            GeneralNotes = new GeneralNotes(sheet);
            LeaderNotes = new LeaderNotes(sheet);
            BendNotes = new BendNotes(sheet);
            ChamferNotes = new ChamferNotes(sheet);
            HoleThreadNotes = new HoleThreadNotes(sheet);
        }

        public GeneralNotes GeneralNotes { get; }
        public LeaderNotes LeaderNotes { get; }
        public BendNotes BendNotes { get; }
        public ChamferNotes ChamferNotes { get; }
        public HoleThreadNotes HoleThreadNotes { get; }

        /// <summary>Every note of every kind.</summary>
        internal IEnumerable<NoteData> All()
        {
            return Notes().Select(n => n.Data);
        }

        private List<DrawingNote> Notes()
        {
            return GeneralNotes.Items.Cast<DrawingNote>().Concat(LeaderNotes.Items).Concat(BendNotes.Items)
                .Concat(ChamferNotes.Items).Concat(HoleThreadNotes.Items).ToList();
        }

        public int Count
        {
            get { return Notes().Count; }
        }

        public DrawingNote this[int index]
        {
            get { return Lists.Item(Notes(), index, "note"); }
        }

        public IEnumerator GetEnumerator()
        {
            return Notes().GetEnumerator();
        }

        internal void Remove(DrawingNote note)
        {
            GeneralNotes.Items.Remove(note as GeneralNote);
            LeaderNotes.Items.Remove(note as LeaderNote);
            BendNotes.Items.Remove(note as BendNote);
            ChamferNotes.Items.Remove(note as ChamferNote);
            HoleThreadNotes.Items.Remove(note as HoleThreadNote);
            note.Data.Sheet.Drawing.MarkDirty();
        }
    }

    /// <summary>A note of any kind.</summary>
    public abstract partial class DrawingNote
    {
        internal DrawingNote(NoteData data)
        {
            Data = data;
        }

        internal NoteData Data { get; }

        public void Delete()
        {
            Data.Sheet.DrawingNotes.Remove(this);
        }
    }

    /// <summary>
    /// What every kind of note keeps: its file id and kind, its formatted text (&lt;DimensionValue/&gt; stands for what a
    /// hole note says of its hole), where its text stands and what it attaches to.
    /// </summary>
    internal sealed partial class NoteData
    {
        internal NoteData(Sheet sheet, string id, string kind, string formatted, double x, double y)
        {
            Sheet = sheet;
            Id = id;
            Kind = kind;
            Formatted = formatted ?? string.Empty;
            X = x;
            Y = y;
        }

        internal Sheet Sheet { get; }
        internal string Id { get; set; }

        /// <summary>general, leader, bend, chamfer or hole.</summary>
        internal string Kind { get; }

        internal string Formatted { get; set; }
        internal double X { get; set; }
        internal double Y { get; set; }

        /// <summary>What a hole or thread note says of its hole ("Ø10", "M10x1.5").</summary>
        internal string Value { get; set; } = string.Empty;

        /// <summary>The intents the note attaches to (a leader's end, a bend line, a chamfer and its reference, a hole).</summary>
        internal List<GeometryIntent> Attached { get; } = new List<GeometryIntent>();

        internal string Shown
        {
            get { return TextMetrics.Plain(Formatted.Replace("<DimensionValue/>", Value)); }
        }

        internal DrawingView View
        {
            get { return Attached.Select(i => i.View).FirstOrDefault(v => v != null); }
        }

        /// <summary>The box of the text: a general or leader note hangs from its top left corner, the others are centred.</summary>
        internal Box2d Box
        {
            get
            {
                if (Kind == "general" || Kind == "leader")
                {
                    double[] size = TextMetrics.Size(Shown);
                    return new Box2d(X, Y - size[1], X + size[0], Y);
                }
                return TextMetrics.Around(X, Y, Shown);
            }
        }

        internal Point2d Position
        {
            get { return new Point2d(X, Y); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                X = value.X;
                Y = value.Y;
                Sheet.Drawing.MarkDirty();
            }
        }

        internal void SetFormatted(string value)
        {
            Formatted = value ?? string.Empty;
            Sheet.Drawing.MarkDirty();
        }
    }

    /// <summary>What the collections of one kind of note share: the sheet, a new note's data and its adding.</summary>
    public abstract partial class SheetNotes<T> : OneBasedList<T> where T : DrawingNote
    {
        private readonly Sheet _sheet;

        internal SheetNotes(Sheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>The data of a new note of the kind, with the drawing's next note id.</summary>
        internal NoteData NewData(string kind, string formatted, double x, double y)
        {
            return new NoteData(_sheet, _sheet.Drawing.NewNoteId(), kind, formatted, x, y);
        }

        internal T Added(T note)
        {
            Items.Add(note);
            _sheet.Drawing.MarkDirty();
            return note;
        }
    }

    /// <summary>A note whose text is a plain string, placed at a point (every kind but hole/thread notes).</summary>
    public abstract partial class PlacedNote : DrawingNote
    {
        internal PlacedNote(NoteData data) : base(data)
        {
        }

        /// <summary>The text as shown (its tags left out).</summary>
        public string Text
        {
            get { return Data.Shown; }
        }

        /// <summary>
        /// Where the note stands on the sheet, cm (a copy: set it to move the note): the top left corner of a general
        /// note, where a leader note's text hangs from, the centre of a bend or chamfer note's text.
        /// </summary>
        public Point2d Position
        {
            get { return Data.Position; }
            set { Data.Position = value; }
        }

        public Box2d RangeBox
        {
            get { return Data.Box; }
        }
    }

    /// <summary>A sheet's general notes (note.&lt;id&gt;.* in the file), 1-based.</summary>
    public partial class GeneralNotes : SheetNotes<GeneralNote>
    {
        internal GeneralNotes(Sheet sheet) : base(sheet)
        {
        }

        public GeneralNote this[int index]
        {
            get { return Lists.Item(Items, index, "note"); }
        }

        /// <summary>A note of one line whose top left corner is the point (cm).</summary>
        public GeneralNote AddFitted(Point2d PlacementPoint, string FormattedText, object TextStyle = null)
        {
            if (PlacementPoint == null)
            {
                throw new ArgumentNullException("PlacementPoint");
            }
            return Added(new GeneralNote(NewData("general", FormattedText, PlacementPoint.X, PlacementPoint.Y)));
        }
    }

    public partial class GeneralNote : PlacedNote
    {
        internal GeneralNote(NoteData data) : base(data)
        {
        }

        /// <summary>The text with its tags (StyleOverride, Property, Parameter ...).</summary>
        public string FormattedText
        {
            get { return Data.Formatted; }
            set { Data.SetFormatted(value); }
        }
    }

    /// <summary>A sheet's leader notes, 1-based.</summary>
    public partial class LeaderNotes : SheetNotes<LeaderNote>
    {
        internal LeaderNotes(Sheet sheet) : base(sheet)
        {
        }

        /// <summary>A note whose text hangs from the first point (a Point2d), its leader running on to the last (a point or an intent).</summary>
        public LeaderNote Add(ObjectCollection LeaderPoints, string FormattedText, object DimensionStyle = null)
        {
            if (LeaderPoints == null || LeaderPoints.Count == 0 || !(LeaderPoints[1] is Point2d))
            {
                throw new ArgumentException("A leader note's first point is a Point2d.", "LeaderPoints");
            }
            var text = (Point2d)LeaderPoints[1];
            var note = new LeaderNote(NewData("leader", FormattedText, text.X, text.Y));
            foreach (object point in LeaderPoints)
            {
                var intent = point as GeometryIntent;
                if (intent != null)
                {
                    note.Data.Attached.Add(intent);
                }
            }
            return Added(note);
        }
    }

    public partial class LeaderNote : PlacedNote
    {
        internal LeaderNote(NoteData data) : base(data)
        {
        }

        public string FormattedText
        {
            get { return Data.Formatted; }
            set { Data.SetFormatted(value); }
        }
    }

    /// <summary>A sheet's bend notes, 1-based.</summary>
    public partial class BendNotes : SheetNotes<BendNote>
    {
        internal BendNotes(Sheet sheet) : base(sheet)
        {
        }

        /// <summary>A note on a bend line ("UP" or "DOWN": the stand-in knows no bend angle or radius), centred on its middle.</summary>
        public BendNote Add(DrawingCurve Curve, object Position = null, object Style = null)
        {
            if (Curve == null || (Curve.EdgeType != DrawingEdgeTypeEnum.kBendUpEdge && Curve.EdgeType != DrawingEdgeTypeEnum.kBendDownEdge))
            {
                throw new ArgumentException("A bend note goes on a bend line.", "Curve");
            }
            Point2d at = Position as Point2d ?? Curve.MidPoint;
            var note = new BendNote(NewData("bend", Curve.EdgeType == DrawingEdgeTypeEnum.kBendUpEdge ? "UP" : "DOWN", at.X, at.Y));
            note.Data.Attached.Add(GeometryIntent.Create(Curve, null));
            return Added(note);
        }
    }

    public partial class BendNote : PlacedNote
    {
        internal BendNote(NoteData data) : base(data)
        {
        }
    }

    /// <summary>A sheet's chamfer notes, 1-based.</summary>
    public partial class ChamferNotes : SheetNotes<ChamferNote>
    {
        internal ChamferNotes(Sheet sheet) : base(sheet)
        {
        }

        /// <summary>A note on a chamfer line measured against a reference line: "&lt;leg along the reference&gt; x &lt;angle&gt;°".</summary>
        public ChamferNote Add(Point2d Position, object ChamferEdge, object ReferenceEdge, object Style = null)
        {
            if (Position == null)
            {
                throw new ArgumentNullException("Position");
            }
            GeometryIntent chamfer = ChamferEdge as GeometryIntent ?? GeometryIntent.Create(ChamferEdge, null);
            GeometryIntent reference = ReferenceEdge as GeometryIntent ?? GeometryIntent.Create(ReferenceEdge, null);
            DrawingCurve one = chamfer.WholeLine, two = reference.WholeLine;
            if (one == null || two == null)
            {
                throw new ArgumentException("A chamfer note goes on two lines.");
            }
            Shape2d a = one.Shape(), b = two.Shape();
            double ax = a.N[2] - a.N[0], ay = a.N[3] - a.N[1], bx = b.N[2] - b.N[0], by = b.N[3] - b.N[1];
            double la = Math.Sqrt(ax * ax + ay * ay), lb = Math.Sqrt(bx * bx + by * by);
            double angle = Math.Acos(Math.Min(1, Math.Abs(ax * bx + ay * by) / (la * lb)));
            if (angle < 1e-6)
            {
                throw new ArgumentException("The chamfer runs parallel to the reference.");
            }
            double leg = la * Math.Cos(angle) / one.Parent.Scale * 10;
            string text = leg.ToString("0.##", CultureInfo.InvariantCulture) + " x " + (angle * 180 / Math.PI).ToString("0.#", CultureInfo.InvariantCulture) + "°";
            var note = new ChamferNote(NewData("chamfer", text, Position.X, Position.Y));
            note.Data.Attached.Add(chamfer);
            note.Data.Attached.Add(reference);
            return Added(note);
        }
    }

    public partial class ChamferNote : PlacedNote
    {
        internal ChamferNote(NoteData data) : base(data)
        {
        }
    }

    /// <summary>A sheet's hole and thread notes, 1-based.</summary>
    public partial class HoleThreadNotes : SheetNotes<HoleThreadNote>
    {
        internal HoleThreadNotes(Sheet sheet) : base(sheet)
        {
        }

        /// <summary>
        /// A note on a hole (a circle or arc: "Ø&lt;diameter&gt;") or a thread edge (its designation when the file gives
        /// one), its text centred on the point. The curve is a DrawingCurve or a GeometryIntent on one.
        /// </summary>
        public HoleThreadNote Add(Point2d PlacementPoint, object Intent, object FeatureOrigin = null)
        {
            if (PlacementPoint == null)
            {
                throw new ArgumentNullException("PlacementPoint");
            }
            GeometryIntent intent = Intent as GeometryIntent ?? GeometryIntent.Create(Intent, null);
            DrawingCurve curve = intent.Curve;
            Shape2d shape = curve == null ? null : curve.TryShape();
            if (shape == null || (curve.EdgeType != DrawingEdgeTypeEnum.kThreadEdge && shape.Kind == ModelCurveKind.Line))
            {
                throw new ArgumentException("A hole or thread note goes on a hole's circle or arc, or on a thread edge.", "Intent");
            }
            string text = curve.Curve.Thread;
            if (string.IsNullOrEmpty(text))
            {
                double diameter = shape.Kind == ModelCurveKind.Line ? 2 * curve.Curve.Radius : 2 * shape.N[2] / curve.Parent.Scale;
                text = "Ø" + (diameter * 10).ToString("0.##", CultureInfo.InvariantCulture);
            }
            NoteData data = NewData("hole", "<DimensionValue/>", PlacementPoint.X, PlacementPoint.Y);
            data.Value = text;
            var note = new HoleThreadNote(data);
            note.Data.Attached.Add(intent);
            return Added(note);
        }
    }

    public partial class HoleThreadNote : DrawingNote
    {
        internal HoleThreadNote(NoteData data) : base(data)
        {
        }

        /// <summary>The note's text: its origin is the text's centre; &lt;DimensionValue/&gt; stands for what it says of the hole.</summary>
        public DimensionText Text
        {
            get { return new DimensionText(Data); }
        }

        /// <summary>The note's formatted text (as Text.FormattedText).</summary>
        public string FormattedHoleThreadNote
        {
            get { return Data.Formatted; }
            set { Data.SetFormatted(value); }
        }

    }
}
