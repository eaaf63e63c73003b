// Stand-in for Autodesk Inventor's API: a drawing's sheets, sheet formats, views, dimensions, notes and styles.
// A view is a placed model at a scale; its size is the model's flat extents or range box (X by Y) times the scale,
// unless the file gives one. Projected curves are not made; dimensions are what the file lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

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
        kHiddenLineRemovedDrawingViewStyle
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
    public partial class Sheets : IEnumerable
    {
        private readonly DrawingDocument _drawing;
        private readonly List<Sheet> _sheets = new List<Sheet>();
        private Sheet _active;

        internal Sheets(DrawingDocument drawing)
        {
            _drawing = drawing;
        }

        public int Count
        {
            get { return _sheets.Count; }
        }

        public Sheet this[int index]
        {
            get { return Lists.Item(_sheets, index, "sheet"); }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Sheet>(_sheets).GetEnumerator();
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

        internal Sheet Active
        {
            get { return _active ?? (_sheets.Count > 0 ? _sheets[0] : null); }
            set { _active = value; }
        }

        internal DrawingDocument Drawing
        {
            get { return _drawing; }
        }

        internal List<Sheet> Items
        {
            get { return _sheets; }
        }

        internal Sheet Load(string id, string name)
        {
            var sheet = new Sheet(this, id, name);
            _sheets.Add(sheet);
            return sheet;
        }

        internal Sheet Find(string id)
        {
            return _sheets.Find(s => s.Id == id);
        }

        internal void Remove(Sheet sheet)
        {
            if (_sheets.Count == 1)
            {
                throw new InvalidOperationException("A drawing keeps at least one sheet.");
            }
            _sheets.Remove(sheet);
            if (ReferenceEquals(_active, sheet))
            {
                _active = _sheets[0];
            }
            _drawing.MarkDirty();
            _drawing.Application.Documents.Sweep();
        }

        internal string NewId()
        {
            int next = _sheets.Count + 1;
            foreach (Sheet sheet in _sheets)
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
            DrawingDimensions = new DrawingDimensions();
            DrawingNotes = new DrawingNotes(this);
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

        /// <summary>The dimensions the file lists for this sheet.</summary>
        public DrawingDimensions DrawingDimensions { get; }

        public DrawingNotes DrawingNotes { get; }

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
    public partial class SheetFormats : IEnumerable
    {
        private readonly List<SheetFormat> _formats = new List<SheetFormat>();

        internal SheetFormats() { }

        public int Count
        {
            get { return _formats.Count; }
        }

        public SheetFormat this[int index]
        {
            get { return Lists.Item(_formats, index, "sheet format"); }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SheetFormat>(_formats).GetEnumerator();
        }

        internal List<SheetFormat> Items
        {
            get { return _formats; }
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
    public partial class DrawingViews : IEnumerable
    {
        private readonly Sheet _sheet;
        private readonly List<DrawingView> _views = new List<DrawingView>();

        internal DrawingViews(Sheet sheet)
        {
            _sheet = sheet;
        }

        public int Count
        {
            get { return _views.Count; }
        }

        public DrawingView this[int index]
        {
            get { return Lists.Item(_views, index, "view"); }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<DrawingView>(_views).GetEnumerator();
        }

        /// <summary>
        /// Places a part or an assembly at the position (cm) and scale. With AdditionalOptions
        /// SheetMetalFoldedModel=false, a sheet metal part that has a flat pattern is shown flat.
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

            DrawingDocument drawing = _sheet.Drawing;
            var link = new FileLink(drawing, null, document.FullFileName);
            link.Attach(document);
            var view = new DrawingView(_sheet, drawing.NewViewId(), link, drawing.NewViewName())
            {
                IsFlatPatternView = flat
            };
            view.LoadPlacement(Position.X, Position.Y, Scale);
            _views.Add(view);
            drawing.MarkDirty();
            return view;
        }

        internal List<DrawingView> Items
        {
            get { return _views; }
        }
    }

    /// <summary>A view of a model on a sheet.</summary>
    public partial class DrawingView
    {
        private readonly Sheet _sheet;
        private double _x;
        private double _y;
        private double _scale = 1;

        internal DrawingView(Sheet sheet, string id, FileLink link, string name)
        {
            _sheet = sheet;
            Id = id;
            Link = link;
            Name = name;
        }

        internal string Id { get; }

        internal FileLink Link { get; }

        internal Sheet Sheet
        {
            get { return _sheet; }
        }

        /// <summary>The view size the file gives (view.&lt;id&gt;.size, cm); null: from the model.</summary>
        internal double[] FixedSize { get; set; }

        public string Name { get; }

        /// <summary>True when the view shows a sheet metal part's flat pattern.</summary>
        public bool IsFlatPatternView { get; internal set; }

        /// <summary>The view's centre on the sheet, cm.</summary>
        public Point2d Position
        {
            get { return new Point2d(_x, _y); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _x = value.X;
                _y = value.Y;
                _sheet.Drawing.MarkDirty();
            }
        }

        public double Scale
        {
            get { return _scale; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("The scale must be positive.");
                }
                _scale = value;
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

        public DocumentDescriptor ReferencedDocumentDescriptor
        {
            get { return new DocumentDescriptor(_sheet.Drawing, Link); }
        }

        internal void LoadPlacement(double x, double y, double scale)
        {
            _x = x;
            _y = y;
            _scale = scale;
        }

        private double[] Extent()
        {
            if (FixedSize != null)
            {
                return FixedSize;
            }
            if (IsFlatPatternView)
            {
                var part = Link.Target as PartDocument;
                var sheetMetal = part == null ? null : part.ComponentDefinition as SheetMetalComponentDefinition;
                if (sheetMetal != null && sheetMetal.HasFlatPattern)
                {
                    return new[] { sheetMetal.FlatPattern.Width * _scale, sheetMetal.FlatPattern.Length * _scale };
                }
            }
            ComponentDefinition definition = ComponentDefinition.Of(Link.Target);
            if (definition == null)
            {
                return new double[2];
            }
            Box box = definition.RangeBox;
            return new[] { (box.Max[0] - box.Min[0]) * _scale, (box.Max[1] - box.Min[1]) * _scale };
        }
    }

    /// <summary>The dimensions on a sheet (dim.&lt;id&gt;.* in the file), 1-based.</summary>
    public partial class DrawingDimensions : IEnumerable
    {
        private readonly List<DrawingDimension> _dimensions = new List<DrawingDimension>();

        internal DrawingDimensions() { }

        public int Count
        {
            get { return _dimensions.Count; }
        }

        public DrawingDimension this[int index]
        {
            get { return Lists.Item(_dimensions, index, "dimension"); }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<DrawingDimension>(_dimensions).GetEnumerator();
        }

        internal List<DrawingDimension> Items
        {
            get { return _dimensions; }
        }
    }

    /// <summary>A dimension: its text and whether it is still attached to model geometry.</summary>
    public partial class DrawingDimension
    {
        internal DrawingDimension(string id, string text, bool attached)
        {
            Id = id;
            Text = text;
            Attached = attached;
        }

        internal string Id { get; }

        internal string Text { get; }

        public bool Attached { get; }
    }

    /// <summary>A sheet's notes.</summary>
    public partial class DrawingNotes
    {
        internal DrawingNotes(Sheet sheet)
        {
            GeneralNotes = new GeneralNotes(sheet);
        }

        public GeneralNotes GeneralNotes { get; }
    }

    /// <summary>A sheet's general notes (note.&lt;id&gt;.* in the file), 1-based.</summary>
    public partial class GeneralNotes : IEnumerable
    {
        private readonly Sheet _sheet;
        private readonly List<GeneralNote> _notes = new List<GeneralNote>();

        internal GeneralNotes(Sheet sheet)
        {
            _sheet = sheet;
        }

        public int Count
        {
            get { return _notes.Count; }
        }

        public GeneralNote this[int index]
        {
            get { return Lists.Item(_notes, index, "note"); }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<GeneralNote>(_notes).GetEnumerator();
        }

        /// <summary>A note of one line, starting at the point (cm).</summary>
        public GeneralNote AddFitted(Point2d PlacementPoint, string FormattedText, object TextStyle = null)
        {
            if (PlacementPoint == null)
            {
                throw new ArgumentNullException("PlacementPoint");
            }
            var note = new GeneralNote(_sheet.Drawing.NewNoteId(), FormattedText ?? string.Empty, PlacementPoint.X, PlacementPoint.Y);
            _notes.Add(note);
            _sheet.Drawing.MarkDirty();
            return note;
        }

        internal List<GeneralNote> Items
        {
            get { return _notes; }
        }
    }

    public partial class GeneralNote
    {
        internal GeneralNote(string id, string text, double x, double y)
        {
            Id = id;
            Text = text;
            Position = new Point2d(x, y);
        }

        internal string Id { get; }

        public string Text { get; }

        /// <summary>Where the note starts on the sheet, cm.</summary>
        public Point2d Position { get; }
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
            int next = 1;
            foreach (Sheet sheet in Sheets.Items)
            {
                foreach (GeneralNote note in sheet.DrawingNotes.GeneralNotes.Items)
                {
                    int number;
                    if (int.TryParse(note.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= next)
                    {
                        next = number + 1;
                    }
                }
            }
            return next.ToString(CultureInfo.InvariantCulture);
        }
    }
}
