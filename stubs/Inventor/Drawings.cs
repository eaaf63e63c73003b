// Stand-in for Autodesk Inventor's API: a drawing's sheets, sheet formats, views and styles.
// A view is a placed model seen from a side, at a scale and turn; its size is the model's range box (the flat
// pattern's for a flat view) seen from there, times the scale, unless the file gives one. Its curves are the edges
// the model file lists, drawn plainly (DrawingCurves.cs); dimensions and notes are in DrawingAnnotations.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Inventor
{
    public enum DrawingSheetSizeEnum
    {
        kCustomDrawingSheetSize,
        kA0DrawingSheetSize,
        kA1DrawingSheetSize,
        kA2DrawingSheetSize,
        kA3DrawingSheetSize,
        kA4DrawingSheetSize
    }

    public enum DrawingViewStyleEnum
    {
        kHiddenLineRemovedDrawingViewStyle,
        kHiddenLineDrawingViewStyle
    }

    public enum PageOrientationTypeEnum
    {
        kLandscapePageOrientation,
        kPortraitPageOrientation
    }

    public enum PrintRangeEnum
    {
        kPrintAllSheets,
        kPrintSheetRange
    }

    public enum LinearPrecisionEnum
    {
        kZeroDecimalPlaceLinearPrecision,
        kOneDecimalPlaceLinearPrecision,
        kTwoDecimalPlacesLinearPrecision,
        kThreeDecimalPlacesLinearPrecision,
        kFourDecimalPlacesLinearPrecision
    }

    /// <summary>A drawing's sheets, 1-based.</summary>
    public partial class Sheets : OneBasedList<Sheet>
    {
        private readonly DrawingDocument _drawing;
        private Sheet _active;

        internal Sheets(DrawingDocument drawing)
        {
            _drawing = drawing;
        }

        public Sheet this[int index]
        {
            get { return Lists.Item(Items, index, "sheet"); }
        }

        /// <summary>Adds a sheet of the format's size, named SheetName or else after the format, and makes it active.</summary>
        public Sheet AddUsingSheetFormat(SheetFormat SheetFormat, object Model = null, string SheetName = "",
            object AdditionalOptions = null, object TitleBlockPromptStrings = null, object SketchedSymbolsPromptStrings = null)
        {
            if (SheetFormat == null)
            {
                throw new ArgumentNullException("SheetFormat");
            }
            string name = string.IsNullOrWhiteSpace(SheetName) ? SheetFormat.Name : SheetName;
            Sheet sheet = Load(NewId(), name);
            sheet.LoadSize(SheetFormat.Size, SheetFormat.Width, SheetFormat.Height);
            _active = sheet;
            _drawing.MarkDirty();
            return sheet;
        }

        /// <summary>
        /// Adds a sheet of a standard size (turned to the orientation) or, for kCustomDrawingSheetSize, of the width
        /// and height given (cm), named Name or "Sheet", and makes it active.
        /// </summary>
        public Sheet Add(DrawingSheetSizeEnum SheetSize = DrawingSheetSizeEnum.kA3DrawingSheetSize,
            PageOrientationTypeEnum SheetOrientation = PageOrientationTypeEnum.kLandscapePageOrientation,
            string SheetName = "", object Width = null, object Height = null)
        {
            double width, height;
            if (!Sheet.StandardSize(SheetSize, out width, out height))
            {
                if (!(Width is double) || !(Height is double) || (double)Width <= 0 || (double)Height <= 0)
                {
                    throw new ArgumentException("A custom sheet needs a positive width and height.", "Width");
                }
                width = (double)Width;
                height = (double)Height;
            }
            bool landscape = SheetOrientation == PageOrientationTypeEnum.kLandscapePageOrientation;
            if (landscape != width >= height)
            {
                double swap = width;
                width = height;
                height = swap;
            }
            Sheet sheet = Load(NewId(), string.IsNullOrWhiteSpace(SheetName) ? "Sheet" : SheetName);
            sheet.LoadSize(SheetSize, width, height);
            _active = sheet;
            _drawing.MarkDirty();
            return sheet;
        }

        internal Sheet Active
        {
            get { return _active ?? (Items.Count > 0 ? Items[0] : null); }
            set { _active = value; }
        }

        internal DrawingDocument Drawing
        {
            get { return _drawing; }
        }

        internal Sheet Load(string id, string name)
        {
            var sheet = new Sheet(this, id, name);
            Items.Add(sheet);
            return sheet;
        }

        internal Sheet Find(string id)
        {
            return Items.Find(s => s.Id == id);
        }

        internal void Remove(Sheet sheet)
        {
            if (Items.Count == 1)
            {
                throw new InvalidOperationException("A drawing keeps at least one sheet.");
            }
            Items.Remove(sheet);
            if (ReferenceEquals(_active, sheet))
            {
                _active = Items[0];
            }
            _drawing.MarkDirty();
            _drawing.Application.Documents.Sweep();
        }

        internal string NewId()
        {
            int next = Items.Count + 1;
            foreach (Sheet sheet in Items)
            {
                int number;
                if (int.TryParse(sheet.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= next)
                {
                    next = number + 1;
                }
            }
            return next.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>One sheet: a name ("Sheet:1", numbered by position), a size, its views, dimensions and notes.</summary>
    public partial class Sheet
    {
        private readonly Sheets _owner;
        private string _baseName;
        private DrawingSheetSizeEnum _size = DrawingSheetSizeEnum.kA3DrawingSheetSize;
        private double _width = 42;
        private double _height = 29.7;

        internal Sheet(Sheets owner, string id, string baseName)
        {
            _owner = owner;
            Id = id;
            _baseName = BaseOf(baseName);
            DrawingViews = new DrawingViews(this);
            DrawingDimensions = new DrawingDimensions(this);
            DrawingNotes = new DrawingNotes(this);
            Centermarks = new Centermarks(this);
            Centerlines = new Centerlines(this);
            HoleTables = new HoleTables(this);
            PartsLists = new PartsLists(this);
            Balloons = new Balloons(this);
            SketchedSymbols = new SketchedSymbols(this);
            AttributeSets = new AttributeSets(() => Drawing.MarkDirty());
        }

        internal string Id { get; }

        internal DrawingDocument Drawing
        {
            get { return _owner.Drawing; }
        }

        /// <summary>The name followed by ":" and the sheet's number; setting it sets the part before the colon.</summary>
        public string Name
        {
            get { return _baseName + ":" + (_owner.Items.IndexOf(this) + 1).ToString(CultureInfo.InvariantCulture); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("A sheet needs a name.");
                }
                _baseName = BaseOf(value);
                Drawing.MarkDirty();
            }
        }

        internal string BaseName
        {
            get { return _baseName; }
        }

        /// <summary>A standard size sets width and height; kCustomDrawingSheetSize keeps them.</summary>
        public DrawingSheetSizeEnum Size
        {
            get { return _size; }
            set
            {
                _size = value;
                double width, height;
                if (StandardSize(value, out width, out height))
                {
                    _width = width;
                    _height = height;
                }
                Drawing.MarkDirty();
            }
        }

        /// <summary>The width in cm; setting it makes the size custom.</summary>
        public double Width
        {
            get { return _width; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("A sheet width must be positive.");
                }
                _width = value;
                _size = DrawingSheetSizeEnum.kCustomDrawingSheetSize;
                Drawing.MarkDirty();
            }
        }

        /// <summary>The height in cm; setting it makes the size custom.</summary>
        public double Height
        {
            get { return _height; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("A sheet height must be positive.");
                }
                _height = value;
                _size = DrawingSheetSizeEnum.kCustomDrawingSheetSize;
                Drawing.MarkDirty();
            }
        }

        public DrawingViews DrawingViews { get; }

        public DrawingDimensions DrawingDimensions { get; }

        public DrawingNotes DrawingNotes { get; }

        public Centermarks Centermarks { get; }

        public Centerlines Centerlines { get; }

        public HoleTables HoleTables { get; }

        public PartsLists PartsLists { get; }

        public Balloons Balloons { get; }

        public SketchedSymbols SketchedSymbols { get; }

        /// <summary>The named attribute sets on the sheet (sheet.&lt;id&gt;.attributes=&lt;name&gt;,&lt;name&gt; in the file).</summary>
        public AttributeSets AttributeSets { get; }

        /// <summary>The drawing the sheet belongs to.</summary>
        public object Parent
        {
            get { return Drawing; }
        }

        /// <summary>The sheet's border (from the drawing's border= margins); null when the drawing has none.</summary>
        public Border Border
        {
            get { return Drawing.BorderMargins == null ? null : new Border(this); }
        }

        /// <summary>The sheet's title block (from the drawing's titleblock= size); null when the drawing has none.</summary>
        public TitleBlock TitleBlock
        {
            get { return Drawing.TitleBlockSize == null ? null : new TitleBlock(this); }
        }

        /// <summary>Moves with a view what belongs to it: its dimensions' and notes' texts, balloons on it.</summary>
        internal void MoveAnnotations(DrawingView view, double dx, double dy)
        {
            foreach (DrawingDimension dimension in DrawingDimensions.Items)
            {
                if (ReferenceEquals(dimension.View, view))
                {
                    dimension.Label.X += dx;
                    dimension.Label.Y += dy;
                }
            }
            foreach (NoteData note in DrawingNotes.All())
            {
                if (ReferenceEquals(note.View, view))
                {
                    note.X += dx;
                    note.Y += dy;
                }
            }
            foreach (Balloon balloon in Balloons.Items)
            {
                if (balloon.Target != null && ReferenceEquals(balloon.Target.View, view))
                {
                    balloon.X += dx;
                    balloon.Y += dy;
                }
            }
        }

        /// <summary>Removes with a deleted view what belongs to it.</summary>
        internal void RemoveAnnotations(DrawingView view)
        {
            foreach (DrawingDimension dimension in DrawingDimensions.Items.ToList())
            {
                if (dimension.Intents.Any(i => ReferenceEquals(i.View, view)))
                {
                    DrawingDimensions.Remove(dimension);
                }
            }
            DrawingDimensions.OrdinateDimensionSets.Items.RemoveAll(set => set.Items.Count == 0);
            Centermarks.Items.RemoveAll(m => ReferenceEquals(m.View, view));
            Centerlines.Items.RemoveAll(c => c.Intents.Any(i => ReferenceEquals(i.View, view)));
            DrawingNotes.GeneralNotes.Items.RemoveAll(n => ReferenceEquals(n.Data.View, view));
            DrawingNotes.LeaderNotes.Items.RemoveAll(n => ReferenceEquals(n.Data.View, view));
            DrawingNotes.BendNotes.Items.RemoveAll(n => ReferenceEquals(n.Data.View, view));
            DrawingNotes.ChamferNotes.Items.RemoveAll(n => ReferenceEquals(n.Data.View, view));
            DrawingNotes.HoleThreadNotes.Items.RemoveAll(n => ReferenceEquals(n.Data.View, view));
            HoleTables.Items.RemoveAll(t => ReferenceEquals(t.ParentView, view));
            PartsLists.Items.RemoveAll(p => ReferenceEquals(p.View, view));
            Balloons.Items.RemoveAll(b => b.Target != null && ReferenceEquals(b.Target.View, view));
        }

        public void Activate()
        {
            _owner.Active = this;
        }

        /// <summary>Removes the sheet with its views (a drawing keeps at least one sheet).</summary>
        public void Delete(bool RetainDependentViews = false)
        {
            _owner.Remove(this);
        }

        internal void LoadSize(DrawingSheetSizeEnum size, double width, double height)
        {
            _size = size;
            _width = width;
            _height = height;
        }

        internal static bool StandardSize(DrawingSheetSizeEnum size, out double width, out double height)
        {
            switch (size)
            {
                case DrawingSheetSizeEnum.kA0DrawingSheetSize: width = 118.9; height = 84.1; return true;
                case DrawingSheetSizeEnum.kA1DrawingSheetSize: width = 84.1; height = 59.4; return true;
                case DrawingSheetSizeEnum.kA2DrawingSheetSize: width = 59.4; height = 42; return true;
                case DrawingSheetSizeEnum.kA3DrawingSheetSize: width = 42; height = 29.7; return true;
                case DrawingSheetSizeEnum.kA4DrawingSheetSize: width = 21; height = 29.7; return true;
                default: width = height = 0; return false;
            }
        }

        private static string BaseOf(string name)
        {
            string text = (name ?? string.Empty).Trim();
            int colon = text.LastIndexOf(':');
            int number;
            if (colon > 0 && int.TryParse(text.Substring(colon + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                text = text.Substring(0, colon);
            }
            return text.Length == 0 ? "Sheet" : text;
        }
    }

    /// <summary>The sheet formats a drawing offers (sheetformat.&lt;id&gt;=&lt;name&gt;|&lt;size&gt;), 1-based.</summary>
    public partial class SheetFormats : OneBasedList<SheetFormat>
    {
        internal SheetFormats() { }

        public SheetFormat this[int index]
        {
            get { return Lists.Item(Items, index, "sheet format"); }
        }
    }

    /// <summary>A sheet format: a name and the sheet size it makes.</summary>
    public partial class SheetFormat
    {
        internal SheetFormat(string id, string name, DrawingSheetSizeEnum size, double width, double height)
        {
            Id = id;
            Name = name;
            Size = size;
            Width = width;
            Height = height;
        }

        internal string Id { get; }

        public string Name { get; }

        internal DrawingSheetSizeEnum Size { get; }
        internal double Width { get; }
        internal double Height { get; }
    }

    /// <summary>The views on a sheet, 1-based.</summary>
    public partial class DrawingViews : OneBasedList<DrawingView>
    {
        private readonly Sheet _sheet;

        internal DrawingViews(Sheet sheet)
        {
            _sheet = sheet;
        }

        public DrawingView this[int index]
        {
            get { return Lists.Item(Items, index, "view"); }
        }

        /// <summary>
        /// Places a part or an assembly at the position (its centre, cm) and scale, seen from a standard orientation,
        /// or for kArbitraryViewOrientation along the camera ArcballOrientation gives (a Camera, or a NameValueMap
        /// with Eye, Target and UpVector). With AdditionalOptions SheetMetalFoldedModel=false, a sheet metal part
        /// that has a flat pattern is shown flat (seen from above, its own X to the right).
        /// </summary>
        public DrawingView AddBaseView(object Model, Point2d Position, double Scale, ViewOrientationTypeEnum ViewOrientation,
            DrawingViewStyleEnum ViewStyle, string ModelViewName = "", object ArcballOrientation = null, object AdditionalOptions = null)
        {
            var document = Model as Document;
            if (document == null || document is DrawingDocument)
            {
                throw new ArgumentException("A base view shows a part or an assembly document.", "Model");
            }
            if (Position == null)
            {
                throw new ArgumentNullException("Position");
            }
            if (Scale <= 0)
            {
                throw new ArgumentException("The scale must be positive.", "Scale");
            }

            bool flat = false;
            var options = AdditionalOptions as NameValueMap;
            if (options != null && options.Has("SheetMetalFoldedModel"))
            {
                object folded = options.get_Value("SheetMetalFoldedModel");
                var part = document as PartDocument;
                var sheetMetal = part == null ? null : part.ComponentDefinition as SheetMetalComponentDefinition;
                flat = folded is bool && !(bool)folded && sheetMetal != null && sheetMetal.HasFlatPattern;
            }

            double[] toward, up;
            if (flat)
            {
                Orientations.TryGet(ViewOrientationTypeEnum.kFrontViewOrientation, out toward, out up);
            }
            else if (ViewOrientation == ViewOrientationTypeEnum.kArbitraryViewOrientation)
            {
                Orientations.FromCamera(ArcballOrientation, out toward, out up);
            }
            else if (!Orientations.TryGet(ViewOrientation, out toward, out up))
            {
                throw new ArgumentException("The stand-in does not know the orientation " + ViewOrientation + ".", "ViewOrientation");
            }

            DrawingDocument drawing = _sheet.Drawing;
            var link = new FileLink(drawing, null, document.FullFileName);
            link.Attach(document);
            var view = new DrawingView(_sheet, drawing.NewViewId(), link, drawing.NewViewName(), DrawingViewTypeEnum.kStandardDrawingViewType)
            {
                IsFlatPatternView = flat,
                ViewStyle = ViewStyle
            };
            view.LoadPlacement(Position.X, Position.Y, Scale);
            view.LoadOrientation(toward, up);
            Items.Add(view);
            drawing.MarkDirty();
            return view;
        }

        /// <summary>
        /// A view of the parent's model seen from the side the position lies on (third angle) as the parent is shown,
        /// its turn included: to the right of the parent its right side, above it its top, and so on; placed off both
        /// of the parent's bands (beside and below, say) an isometric looking from that corner. It takes the parent's
        /// scale, and follows it, unless one is given.
        /// </summary>
        public DrawingView AddProjectedView(DrawingView ParentView, Point2d Position, DrawingViewStyleEnum ViewStyle, object Scale = null)
        {
            if (ParentView == null || ParentView.Deleted)
            {
                throw new ArgumentNullException("ParentView");
            }
            if (Position == null)
            {
                throw new ArgumentNullException("Position");
            }
            double scale = Scale is double || Scale is int ? Convert.ToDouble(Scale, CultureInfo.InvariantCulture) : ParentView.Scale;
            if (scale <= 0)
            {
                throw new ArgumentException("The scale must be positive.", "Scale");
            }

            double dx = Position.X - ParentView.Position.X, dy = Position.Y - ParentView.Position.Y;
            bool beside = Math.Abs(dy) <= ParentView.Height / 2, aboveOrBelow = Math.Abs(dx) <= ParentView.Width / 2;
            if (beside && aboveOrBelow)
            {
                beside = Math.Abs(dx) >= Math.Abs(dy);
                aboveOrBelow = !beside;
            }
            if (dx == 0 && dy == 0)
            {
                throw new ArgumentException("A projected view needs a position off its parent's centre.", "Position");
            }
            ViewFrame parent = ParentView.Frame;
            double[] toward;
            if (beside)
            {
                toward = Vec.Scale(parent.ShownRight, Math.Sign(dx));
            }
            else if (aboveOrBelow)
            {
                toward = Vec.Scale(parent.ShownUp, Math.Sign(dy));
            }
            else
            {
                toward = Vec.Unit(Vec.Add(parent.Toward, Vec.Add(Vec.Scale(parent.ShownRight, Math.Sign(dx)), Vec.Scale(parent.ShownUp, Math.Sign(dy)))));
            }
            DrawingView view = AddChild(ParentView, Position, ViewStyle, scale, toward, new DrawingView(_sheet, _sheet.Drawing.NewViewId(),
                ParentView.NewLink(), _sheet.Drawing.NewViewName(), DrawingViewTypeEnum.kProjectedDrawingViewType));
            view.ScaleFromBase = !(Scale is double || Scale is int);
            return view;
        }

        /// <summary>
        /// A section of the parent along the first line of the sketch (drawn on the parent): it looks across that line
        /// from the side the position lies on. The stand-in cuts nothing: the section shows the model's curves seen
        /// from there.
        /// </summary>
        public SectionDrawingView AddSectionView(DrawingView ParentView, DrawingSketch SketchLine, Point2d Position,
            DrawingViewStyleEnum ViewStyle, object Scale = null, bool ShowLabel = true, string Label = "",
            bool SectionFullDepth = true, object SectionDepth = null, object AdditionalOptions = null)
        {
            if (ParentView == null || ParentView.Deleted)
            {
                throw new ArgumentNullException("ParentView");
            }
            if (Position == null)
            {
                throw new ArgumentNullException("Position");
            }
            if (SketchLine == null || !ReferenceEquals(SketchLine.View, ParentView) || SketchLine.FirstLine == null)
            {
                throw new ArgumentException("A section needs a sketch on the parent view holding its cut line.", "SketchLine");
            }
            double scale = Scale is double || Scale is int ? Convert.ToDouble(Scale, CultureInfo.InvariantCulture) : ParentView.Scale;
            if (scale <= 0)
            {
                throw new ArgumentException("The scale must be positive.", "Scale");
            }
            double[] line = SketchLine.FirstLine.Item.Numbers;
            double lx = line[2] - line[0], ly = line[3] - line[1];
            double length = Math.Sqrt(lx * lx + ly * ly);
            if (length < 1e-9)
            {
                throw new ArgumentException("The cut line has no length.", "SketchLine");
            }
            // Across the line, towards where the section goes.
            double nx = -ly / length, ny = lx / length;
            Point2d middle = SketchLine.SketchToSheetSpace(new Point2d((line[0] + line[2]) / 2, (line[1] + line[3]) / 2));
            if (nx * (Position.X - middle.X) + ny * (Position.Y - middle.Y) < 0)
            {
                nx = -nx;
                ny = -ny;
            }
            ViewFrame parent = ParentView.Frame;
            double[] toward = Vec.Unit(Vec.Add(Vec.Scale(parent.ShownRight, nx), Vec.Scale(parent.ShownUp, ny)));
            var section = new SectionDrawingView(_sheet, _sheet.Drawing.NewViewId(), ParentView.NewLink(), _sheet.Drawing.NewViewName(), SketchLine)
            {
                ShowLabel = ShowLabel,
                FullSectionDepth = SectionFullDepth
            };
            if (SectionDepth is double)
            {
                section.SectionDepth = (double)SectionDepth;
            }
            AddChild(ParentView, Position, ViewStyle, scale, toward, section);
            return section;
        }

        private T AddChild<T>(DrawingView parentView, Point2d position, DrawingViewStyleEnum style, double scale, double[] toward, T view)
            where T : DrawingView
        {
            ViewFrame parent = parentView.Frame;
            double[] shownUp = parent.ShownUp;
            double[] up = Math.Abs(Vec.Dot(shownUp, toward)) < 0.99
                ? Vec.Unit(Vec.Sub(shownUp, Vec.Scale(toward, Vec.Dot(shownUp, toward))))
                : Vec.Scale(parent.Toward, -Math.Sign(Vec.Dot(shownUp, toward)));
            view.ParentView = parentView;
            view.IsFlatPatternView = parentView.IsFlatPatternView;
            view.ViewStyle = style;
            view.LoadPlacement(position.X, position.Y, scale);
            view.LoadOrientation(toward, up);
            Items.Add(view);
            _sheet.Drawing.MarkDirty();
            return view;
        }
    }

    public enum DrawingViewTypeEnum
    {
        kStandardDrawingViewType,
        kProjectedDrawingViewType,
        kSectionDrawingViewType
    }

    /// <summary>
    /// A view of a model on a sheet: its centre (Position), scale and turn (Rotation, radians), the side it is seen
    /// from, and the curves the model file lists, drawn along that line of sight.
    /// </summary>
    public partial class DrawingView
    {
        private readonly Sheet _sheet;
        private double _x;
        private double _y;
        private double _scale = 1;
        private double _rotation;
        private double[] _toward = { 0, 0, 1 };
        private double[] _up = { 0, 1, 0 };
        private string _name;
        private bool _showLabel;
        private Point2d _label;
        private List<DrawingCurve> _curves;
        private DrawingView _parent;

        internal DrawingView(Sheet sheet, string id, FileLink link, string name, DrawingViewTypeEnum type = DrawingViewTypeEnum.kStandardDrawingViewType)
        {
            _sheet = sheet;
            Id = id;
            Link = link;
            _name = name;
            ViewType = type;
            ViewStyle = DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;
            Sketches = new DrawingSketches(this);
            AutomatedCenterlines = new AutomatedCenterlineSettings();
        }

        internal string Id { get; }

        internal FileLink Link { get; }

        internal Sheet Sheet
        {
            get { return _sheet; }
        }

        /// <summary>True once the view was deleted.</summary>
        internal bool Deleted { get; private set; }

        /// <summary>The view size the file gives (view.&lt;id&gt;.size, cm); null: from the model.</summary>
        internal double[] FixedSize { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("A view needs a name.");
                }
                _name = value;
                _sheet.Drawing.MarkDirty();
            }
        }

        /// <summary>Base (standard), projected or section view.</summary>
        public DrawingViewTypeEnum ViewType { get; }

        public DrawingViewStyleEnum ViewStyle { get; set; }

        public bool DisplayTangentEdges { get; set; }

        public bool DisplayThreadFeatures { get; set; }

        /// <summary>The view a projected or section view was made from; null for a base view.</summary>
        public DrawingView ParentView
        {
            get { return _parent == null || _parent.Deleted ? null : _parent; }
            internal set { _parent = value; }
        }

        /// <summary>True when the view shows a sheet metal part's flat pattern.</summary>
        public bool IsFlatPatternView { get; internal set; }

        /// <summary>The view's centre on the sheet, cm (a copy: set it to move the view and its annotations).</summary>
        public Point2d Position
        {
            get { return new Point2d(_x, _y); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                double dx = value.X - _x, dy = value.Y - _y;
                _x = value.X;
                _y = value.Y;
                if (_label != null)
                {
                    _label = new Point2d(_label.X + dx, _label.Y + dy);
                }
                _sheet.MoveAnnotations(this, dx, dy);
                _sheet.Drawing.MarkDirty();
            }
        }

        /// <summary>The sheet the view is on.</summary>
        public Sheet Parent
        {
            get { return _sheet; }
        }

        /// <summary>The view's centre on the sheet, cm.</summary>
        public Point2d Center
        {
            get { return new Point2d(_x, _y); }
        }

        /// <summary>A scale set on the view is its own; the projected views that take their scale from it follow.</summary>
        public double Scale
        {
            get { return _scale; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("The scale must be positive.");
                }
                ScaleFromBase = false;
                Rescale(value);
                _sheet.Drawing.MarkDirty();
            }
        }

        /// <summary>True while a projected view takes its parent's scale (made without a scale of its own).</summary>
        internal bool ScaleFromBase { get; set; }

        private void Rescale(double scale)
        {
            _scale = scale;
            foreach (DrawingView child in _sheet.DrawingViews.Items)
            {
                if (child.ScaleFromBase && ReferenceEquals(child.ParentView, this))
                {
                    child.Rescale(scale);
                }
            }
        }

        /// <summary>The turn of the view on the sheet about its centre, radians, counter-clockwise.</summary>
        public double Rotation
        {
            get { return _rotation; }
            set
            {
                _rotation = value;
                _sheet.Drawing.MarkDirty();
            }
        }

        /// <summary>The view's width on the sheet, cm.</summary>
        public double Width
        {
            get { return Extent()[0]; }
        }

        /// <summary>The view's height on the sheet, cm.</summary>
        public double Height
        {
            get { return Extent()[1]; }
        }

        /// <summary>The view's left edge on the sheet, cm.</summary>
        public double Left
        {
            get { return _x - Width / 2; }
        }

        /// <summary>The view's top edge on the sheet, cm.</summary>
        public double Top
        {
            get { return _y + Height / 2; }
        }

        /// <summary>Where the view looks from: eye and target (the middle of the model's box) and up, in model cm.</summary>
        public Camera Camera
        {
            get
            {
                ViewFrame frame = Frame;
                double[] box = ModelBox();
                double distance = Math.Max(1, Math.Sqrt((box[3] - box[0]) * (box[3] - box[0]) + (box[4] - box[1]) * (box[4] - box[1])
                                                        + (box[5] - box[2]) * (box[5] - box[2])));
                var camera = new Camera(null);
                camera.Load(Vec.Add(frame.Centre, Vec.Scale(frame.Toward, distance)), frame.Centre, frame.Up,
                    Orientations.NameOf(frame.Toward, frame.Up));
                return camera;
            }
        }

        public DocumentDescriptor ReferencedDocumentDescriptor
        {
            get { return new DocumentDescriptor(_sheet.Drawing, Link); }
        }

        public bool ShowLabel
        {
            get { return _showLabel; }
            set
            {
                _showLabel = value;
                _sheet.Drawing.MarkDirty();
            }
        }

        /// <summary>The view's label (its name), below the view unless moved.</summary>
        public DrawingViewLabel Label
        {
            get { return new DrawingViewLabel(this); }
        }

        internal Point2d LabelPosition
        {
            get
            {
                if (_label != null)
                {
                    return _label.Copy();
                }
                double[] size = TextMetrics.Size(_name);
                return new Point2d(_x, Top - Height - 0.6 - size[1] / 2);
            }
            set
            {
                _label = value == null ? null : value.Copy();
                _sheet.Drawing.MarkDirty();
            }
        }

        internal bool LabelMoved
        {
            get { return _label != null; }
        }

        /// <summary>The sketches drawn on the view.</summary>
        public DrawingSketches Sketches { get; }

        /// <summary>The view's origin indicator (hole tables measure from it); null when it has none.</summary>
        public OriginIndicator OriginIndicator { get; internal set; }

        public bool HasOriginIndicator
        {
            get { return OriginIndicator != null; }
        }

        /// <summary>Gives the view an origin indicator at a point.</summary>
        public void CreateOriginIndicator(GeometryIntent Intent)
        {
            if (Intent == null)
            {
                throw new ArgumentNullException("Intent");
            }
            if (OriginIndicator != null)
            {
                throw new InvalidOperationException("The view has an origin indicator already.");
            }
            OriginIndicator = new OriginIndicator(this, Intent);
            _sheet.Drawing.MarkDirty();
        }

        internal AutomatedCenterlineSettings AutomatedCenterlines { get; private set; }

        /// <summary>A copy of the view's automated centerline settings (the stand-in draws no centerlines from them).</summary>
        public void GetAutomatedCenterlineSettings(out AutomatedCenterlineSettings CenterlineSettings)
        {
            CenterlineSettings = AutomatedCenterlines.Copy();
        }

        public void SetAutomatedCenterlineSettings(AutomatedCenterlineSettings CenterlineSettings)
        {
            if (CenterlineSettings == null)
            {
                throw new ArgumentNullException("CenterlineSettings");
            }
            AutomatedCenterlines = CenterlineSettings.Copy();
            _sheet.Drawing.MarkDirty();
        }

        /// <summary>The curves the view draws; with a ViewModelObject (an occurrence or an edge) only those of it.</summary>
        public DrawingCurvesEnumerator get_DrawingCurves(object ViewModelObject = null)
        {
            var drawn = new List<DrawingCurve>();
            foreach (DrawingCurve curve in Curves())
            {
                if (curve.TryShape() == null || !Belongs(curve, ViewModelObject))
                {
                    continue;
                }
                drawn.Add(curve);
            }
            return new DrawingCurvesEnumerator(drawn);
        }

        /// <summary>DrawingCurves[ViewModelObject], as get_DrawingCurves.</summary>
        public DrawingCurvesSelector DrawingCurves
        {
            get { return new DrawingCurvesSelector(this); }
        }

        /// <summary>Where a model point (cm, in the model's own space) lies on the sheet.</summary>
        public Point2d ModelToSheetSpace(Point ModelPoint)
        {
            if (ModelPoint == null)
            {
                throw new ArgumentNullException("ModelPoint");
            }
            double[] p = Frame.ToSheet(new[] { ModelPoint.X, ModelPoint.Y, ModelPoint.Z });
            return new Point2d(p[0], p[1]);
        }

        /// <summary>Removes the view with its dimensions, marks, notes and tables; views made from it stay.</summary>
        public void Delete(object DeleteDependents = null)
        {
            if (Deleted)
            {
                return;
            }
            Deleted = true;
            _sheet.DrawingViews.Items.Remove(this);
            _sheet.RemoveAnnotations(this);
            _sheet.Drawing.MarkDirty();
            _sheet.Drawing.Application.Documents.Sweep();
        }

        internal void LoadPlacement(double x, double y, double scale)
        {
            _x = x;
            _y = y;
            _scale = scale;
        }

        internal void LoadRotation(double radians)
        {
            _rotation = radians;
        }

        internal void LoadOrientation(double[] toward, double[] up)
        {
            _toward = Vec.Unit(toward);
            _up = Vec.Unit(Vec.Sub(up, Vec.Scale(_toward, Vec.Dot(up, _toward))));
        }

        internal void LoadLabel(bool show, Point2d position)
        {
            _showLabel = show;
            _label = position;
        }

        /// <summary>A second reference to the same model (for a view made from this one).</summary>
        internal FileLink NewLink()
        {
            var link = new FileLink(_sheet.Drawing, Link.Written, Link.FullFileName);
            if (Link.Target != null)
            {
                link.Attach(Link.Target);
            }
            return link;
        }

        /// <summary>How the view maps model points to the sheet now.</summary>
        internal ViewFrame Frame
        {
            get
            {
                double[] box = ModelBox();
                return new ViewFrame(_toward, _up,
                    new[] { (box[0] + box[3]) / 2, (box[1] + box[4]) / 2, (box[2] + box[5]) / 2 }, _scale, _rotation, _x, _y);
            }
        }

        internal double[] Toward
        {
            get { return _toward; }
        }

        internal double[] Up
        {
            get { return _up; }
        }

        /// <summary>Every curve the view can draw, made once: the same objects for as long as the view lives.</summary>
        internal List<DrawingCurve> Curves()
        {
            if (_curves != null)
            {
                return _curves;
            }
            _curves = new List<DrawingCurve>();
            var part = Link.Target as PartDocument;
            var sheetMetal = part == null ? null : part.ComponentDefinition as SheetMetalComponentDefinition;
            if (IsFlatPatternView && sheetMetal != null && sheetMetal.HasFlatPattern)
            {
                foreach (ModelCurve curve in sheetMetal.FlatPattern.Curves)
                {
                    _curves.Add(new DrawingCurve(this, curve, null, EdgeOf(curve, sheetMetal), curve.Id));
                }
                return _curves;
            }
            ComponentDefinition definition = ComponentDefinition.Of(Link.Target);
            if (definition == null)
            {
                return _curves;
            }
            foreach (ModelCurve curve in definition.Curves)
            {
                _curves.Add(new DrawingCurve(this, curve, null, EdgeOf(curve, definition), curve.Id));
            }
            var assembly = definition as AssemblyComponentDefinition;
            if (assembly != null)
            {
                foreach (ComponentOccurrence occurrence in assembly.Occurrences.Walk())
                {
                    ComponentDefinition placed = occurrence.Definition;
                    if (placed == null || occurrence.Suppressed || !occurrence.Visible)
                    {
                        continue;
                    }
                    Matrix transform = occurrence.Transformation;
                    foreach (ModelCurve curve in placed.Curves)
                    {
                        _curves.Add(new DrawingCurve(this, curve, transform, new EdgeProxy(EdgeOf(curve, placed), occurrence),
                            occurrence.PathName + "/" + curve.Id));
                    }
                }
            }
            return _curves;
        }

        /// <summary>The curve of that name in the file's terms ("3", "Frame:1/Plate:1/3"); null when the view has none.</summary>
        internal DrawingCurve FindCurve(string key)
        {
            return Curves().Find(c => c.Key == key);
        }

        private static Edge EdgeOf(ModelCurve curve, ComponentDefinition definition)
        {
            if (curve.ModelEdge == null)
            {
                curve.ModelEdge = new Edge(curve, definition);
            }
            return curve.ModelEdge;
        }

        private static bool Belongs(DrawingCurve curve, object owner)
        {
            if (owner == null || owner == Type.Missing || owner is System.Reflection.Missing)
            {
                return true;
            }
            var occurrence = owner as ComponentOccurrence;
            var proxy = curve.ModelGeometry as EdgeProxy;
            if (occurrence != null)
            {
                for (ComponentOccurrence o = proxy == null ? null : proxy.ContainingOccurrence; o != null; o = o.ParentOccurrence)
                {
                    if (ReferenceEquals(o, occurrence) || ReferenceEquals(o.NativeOccurrence, occurrence.NativeOccurrence) && o.PathName == occurrence.PathName)
                    {
                        return true;
                    }
                }
                return false;
            }
            var edge = owner as Edge;
            if (edge != null)
            {
                return ReferenceEquals(curve.ModelGeometry, edge) || ReferenceEquals(curve.Curve, edge.Curve);
            }
            return true;
        }

        /// <summary>The model's box (min x y z, max x y z, cm): the flat pattern's for a flat view.</summary>
        private double[] ModelBox()
        {
            Box box = null;
            if (IsFlatPatternView)
            {
                var part = Link.Target as PartDocument;
                var sheetMetal = part == null ? null : part.ComponentDefinition as SheetMetalComponentDefinition;
                if (sheetMetal != null && sheetMetal.HasFlatPattern)
                {
                    box = sheetMetal.FlatPattern.RangeBox;
                }
            }
            if (box == null)
            {
                ComponentDefinition definition = ComponentDefinition.Of(Link.Target);
                box = definition == null ? null : definition.RangeBox;
            }
            return box == null ? new double[6] : new[] { box.Min[0], box.Min[1], box.Min[2], box.Max[0], box.Max[1], box.Max[2] };
        }

        private double[] Extent()
        {
            if (FixedSize != null)
            {
                return FixedSize;
            }
            double[] box = ModelBox();
            ViewFrame frame = Frame;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int corner = 0; corner < 8; corner++)
            {
                double[] p = frame.ToSheet(new[]
                {
                    (corner & 1) == 0 ? box[0] : box[3],
                    (corner & 2) == 0 ? box[1] : box[4],
                    (corner & 4) == 0 ? box[2] : box[5]
                });
                minX = Math.Min(minX, p[0]);
                maxX = Math.Max(maxX, p[0]);
                minY = Math.Min(minY, p[1]);
                maxY = Math.Max(maxY, p[1]);
            }
            return new[] { maxX - minX, maxY - minY };
        }
    }

    /// <summary>A drawing's styles: the active standard and its defaults.</summary>
    public partial class DrawingStylesManager
    {
        internal DrawingStylesManager(DrawingDocument drawing)
        {
            ActiveStandardStyle = new DrawingStandardStyle(drawing);
        }

        public DrawingStandardStyle ActiveStandardStyle { get; }
    }

    public partial class DrawingStandardStyle
    {
        internal DrawingStandardStyle(DrawingDocument drawing)
        {
            ActiveObjectDefaults = new ObjectDefaultsStyle(drawing);
        }

        public ObjectDefaultsStyle ActiveObjectDefaults { get; }
    }

    public partial class ObjectDefaultsStyle
    {
        internal ObjectDefaultsStyle(DrawingDocument drawing)
        {
            LinearDimensionStyle = new DimensionStyle(drawing);
        }

        /// <summary>The style new linear dimensions take.</summary>
        public DimensionStyle LinearDimensionStyle { get; }
    }

    /// <summary>A dimension style: the decimal places of linear values (dimstyle.precision in the file).</summary>
    public partial class DimensionStyle
    {
        private readonly DrawingDocument _drawing;

        internal DimensionStyle(DrawingDocument drawing)
        {
            _drawing = drawing;
        }

        public LinearPrecisionEnum LinearPrecision
        {
            get { return (LinearPrecisionEnum)Math.Max(0, Math.Min(4, _drawing.LinearPrecisionPlaces ?? 2)); }
            set
            {
                _drawing.LinearPrecisionPlaces = (int)value;
                _drawing.MarkDirty();
            }
        }
    }

    public partial class DrawingDocument
    {
        private int _viewCounter;

        /// <summary>The decimal places of linear dimensions, when set (dimstyle.precision).</summary>
        internal int? LinearPrecisionPlaces { get; set; }

        internal string NewViewId()
        {
            int next = 1;
            foreach (Sheet sheet in Sheets.Items)
            {
                foreach (DrawingView view in sheet.DrawingViews.Items)
                {
                    int number;
                    if (int.TryParse(view.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= next)
                    {
                        next = number + 1;
                    }
                }
            }
            return next.ToString(CultureInfo.InvariantCulture);
        }

        internal string NewViewName()
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Sheet sheet in Sheets.Items)
            {
                foreach (DrawingView view in sheet.DrawingViews.Items)
                {
                    names.Add(view.Name);
                }
            }
            string name;
            do
            {
                _viewCounter++;
                name = "VIEW" + _viewCounter.ToString(CultureInfo.InvariantCulture);
            }
            while (names.Contains(name));
            return name;
        }

        internal string NewNoteId()
        {
            return NextId(Sheets.Items.SelectMany(s => s.DrawingNotes.All()).Select(n => n.Id));
        }

        /// <summary>The next free number after the numeric ids given.</summary>
        internal string NextId(IEnumerable<string> ids)
        {
            int next = 1;
            foreach (string id in ids)
            {
                int number;
                if (int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= next)
                {
                    next = number + 1;
                }
            }
            return next.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The frame's margins from the sheet's edges (left, bottom, right, top; cm; border=); null: no border.</summary>
        internal double[] BorderMargins { get; set; }

        /// <summary>The title block's width and height (cm; titleblock=); null: no title block.</summary>
        internal double[] TitleBlockSize { get; set; }

        private SketchedSymbolDefinitions _symbols;

        public SketchedSymbolDefinitions SketchedSymbolDefinitions
        {
            get { return _symbols ?? (_symbols = new SketchedSymbolDefinitions(this)); }
        }

        /// <summary>Saves the drawing (the stand-in saves the documents it refers to only when they are saved themselves).</summary>
        public void Save2(bool SaveDependents = true, object DocumentsToSave = null)
        {
            Save();
        }
    }
}
