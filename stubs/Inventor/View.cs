// Stand-in for Autodesk Inventor's API: a document's graphics view and its camera.
// Nothing is rendered: the camera is plain numbers and a saved image is a plain placeholder picture.
using System;

namespace Inventor
{
    public enum DisplayModeEnum
    {
        kShadedRendering,
        kShadedWithEdgesRendering,
        kHiddenEdgeRendering,
        kShadedWithHiddenEdgesRendering,
        kWireframeRendering,
        kRealisticRendering,
        kMonochromeRendering,
        kIllustrationRendering,
        kTechnicalIllustrationRendering,
        kWatercolorRendering
    }

    public enum ViewOrientationTypeEnum
    {
        kIsoTopRightViewOrientation,
        kIsoTopLeftViewOrientation,
        kIsoBottomRightViewOrientation,
        kIsoBottomLeftViewOrientation,
        kFrontViewOrientation,
        kBackViewOrientation,
        kTopViewOrientation,
        kBottomViewOrientation,
        kLeftViewOrientation,
        kRightViewOrientation,
        kArbitraryViewOrientation,
        kDefaultViewOrientation
    }

    /// <summary>A graphics view of a document.</summary>
    public partial class View
    {
        private readonly Camera _camera;
        private readonly _Document _document;

        internal View(_Document document)
        {
            _document = document;
            _camera = new Camera(this);
            DisplayMode = DisplayModeEnum.kShadedRendering;
        }

        /// <summary>Closes the window; the document stays open.</summary>
        public void Close()
        {
            _document.Views.Remove(this);
            if (_document.Views.Count == 0)
            {
                _document.Application.ActivateAnother((Document)_document);
            }
        }

        /// <summary>Brings the window, and with it its document, to the front.</summary>
        public void Activate()
        {
            if (_document.Views.Count > 0)
            {
                _document.Activate();
            }
        }

        /// <summary>A copy of the view's camera: changes take effect with Apply.</summary>
        public Camera Camera
        {
            get
            {
                var copy = new Camera(this);
                copy.CopyFrom(_camera);
                return copy;
            }
        }

        public DisplayModeEnum DisplayMode { get; set; }

        internal void TakeCamera(Camera camera)
        {
            _camera.CopyFrom(camera);
        }

        /// <summary>
        /// Writes a placeholder picture of the requested size: PNG for .png (transparent when the options say
        /// TransparentBackground), JPEG for .jpg/.jpeg, BMP for .bmp.
        /// </summary>
        public void SaveAsBitmapWithOptions(string FullFileName, int Width, int Height, NameValueMap Options)
        {
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                throw new ArgumentException("No file name given.", "FullFileName");
            }
            if (Width <= 0 || Height <= 0)
            {
                throw new ArgumentException("The picture size must be positive.");
            }

            // An options map without TransparentBackground throws here, because get_Value throws
            // on a missing name; Inventor accepts such a map.
            object transparent = Options == null ? null : Options.get_Value("TransparentBackground");
            Placeholder.Write(FullFileName, Width, Height, transparent is bool && (bool)transparent);
        }
    }

    /// <summary>The plain picture written wherever Inventor would render one.</summary>
    internal static partial class Placeholder
    {
        /// <summary>PNG for .png (transparent when asked), JPEG for .jpg/.jpeg, BMP for .bmp.</summary>
        internal static void Write(string FullFileName, int Width, int Height, bool transparentIfPng)
        {
            string extension = (System.IO.Path.GetExtension(FullFileName) ?? string.Empty).ToLowerInvariant();
            System.Drawing.Imaging.ImageFormat format =
                extension == ".jpg" || extension == ".jpeg" ? System.Drawing.Imaging.ImageFormat.Jpeg
                : extension == ".bmp" ? System.Drawing.Imaging.ImageFormat.Bmp
                : System.Drawing.Imaging.ImageFormat.Png;
            bool clear = format == System.Drawing.Imaging.ImageFormat.Png && transparentIfPng;

            using (var bitmap = new System.Drawing.Bitmap(Width, Height))
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                graphics.Clear(clear ? System.Drawing.Color.Transparent : System.Drawing.Color.FromArgb(236, 240, 244));
                using (var pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(120, 130, 140)))
                {
                    graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                    graphics.DrawLine(pen, 0, 0, Width - 1, Height - 1);
                    graphics.DrawLine(pen, 0, Height - 1, Width - 1, 0);
                }
                bitmap.Save(FullFileName, format);
            }
        }
    }

    /// <summary>
    /// Where a view looks from and to. A camera read from a view is a copy: Apply puts it back. A camera made by
    /// TransientObjects belongs to no window: it looks at its SceneObject and can only save a picture.
    /// </summary>
    public partial class Camera
    {
        private readonly View _view;
        private double[] _eye = { 10, 10, 10 };
        private double[] _target = { 0, 0, 0 };
        private double[] _up = Perpendicular(new double[] { -1, -1, -1 });
        private ViewOrientationTypeEnum _orientation = ViewOrientationTypeEnum.kIsoTopRightViewOrientation;

        internal Camera(View view)
        {
            _view = view;
        }

        public Point Eye
        {
            get { return new Point(_eye[0], _eye[1], _eye[2]); }
            set { _eye = new[] { value.X, value.Y, value.Z }; }
        }

        public Point Target
        {
            get { return new Point(_target[0], _target[1], _target[2]); }
            set { _target = new[] { value.X, value.Y, value.Z }; }
        }

        public UnitVector UpVector
        {
            get { return new UnitVector(_up[0], _up[1], _up[2]); }
            set { _up = new[] { value.X, value.Y, value.Z }; }
        }

        public bool Perspective { get; set; }

        /// <summary>What a camera that belongs to no window looks at (a component definition).</summary>
        public object SceneObject { get; set; }

        /// <summary>Setting a standard orientation moves the eye around the target, at the same distance.</summary>
        public ViewOrientationTypeEnum ViewOrientationType
        {
            get { return _orientation; }
            set
            {
                double[] toward, up;
                if (!Orientations.TryGet(value, out toward, out up))
                {
                    _orientation = value;
                    return;
                }
                _orientation = value;
                double distance = Math.Sqrt(Square(_eye[0] - _target[0]) + Square(_eye[1] - _target[1]) + Square(_eye[2] - _target[2]));
                for (int i = 0; i < 3; i++)
                {
                    _eye[i] = _target[i] + toward[i] * (distance > 0 ? distance : 10);
                }
                _up = up;
            }
        }

        internal void Load(double[] eye, double[] target, double[] up, ViewOrientationTypeEnum orientation)
        {
            _eye = (double[])eye.Clone();
            _target = (double[])target.Clone();
            _up = (double[])up.Clone();
            _orientation = orientation;
        }

        /// <summary>Fits the model in the view. The stand-in has no model extents: the camera stays as it is.</summary>
        public void Fit()
        {
        }

        public void Apply()
        {
            if (_view != null)
            {
                _view.TakeCamera(this);
            }
        }

        /// <summary>
        /// Inventor applies the camera here without the animated move; this stub animates nothing,
        /// so it is the same as Apply.
        /// </summary>
        public void ApplyWithoutTransition()
        {
            Apply();
        }

        /// <summary>Writes a placeholder picture of the requested size (nothing is rendered); the colours are not used.</summary>
        public void SaveAsBitmap(string FullFileName, int Width, int Height, object TopColor = null, object BottomColor = null)
        {
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                throw new ArgumentException("No file name given.", "FullFileName");
            }
            if (Width <= 0 || Height <= 0)
            {
                throw new ArgumentException("The picture size must be positive.");
            }
            Placeholder.Write(FullFileName, Width, Height, false);
        }

        internal void CopyFrom(Camera other)
        {
            _eye = (double[])other._eye.Clone();
            _target = (double[])other._target.Clone();
            _up = (double[])other._up.Clone();
            Perspective = other.Perspective;
            _orientation = other._orientation;
        }

        private static double Square(double value)
        {
            return value * value;
        }

        // The world Y axis made perpendicular to the viewing direction, as a unit vector.
        private static double[] Perpendicular(double[] direction)
        {
            double length = Math.Sqrt(Square(direction[0]) + Square(direction[1]) + Square(direction[2]));
            double[] d = { direction[0] / length, direction[1] / length, direction[2] / length };
            double[] up = { -d[1] * d[0], 1 - d[1] * d[1], -d[1] * d[2] };
            double upLength = Math.Sqrt(Square(up[0]) + Square(up[1]) + Square(up[2]));
            return new[] { up[0] / upLength, up[1] / upLength, up[2] / upLength };
        }
    }
}
