// Stand-in for Autodesk Inventor's API: the user-interface manager and its dockable windows.
// A dockable window is shown as a plain top-level form holding its child control (filled), made when the
// window is first visible with a child; docking is imitated by placing the form at that side of the screen.
// As Inventor keeps its layout, each window's last docking state and size are kept per user, for kDockLastKnown in
// a later session: <application data>/InventorHost/dockable-windows.txt, one <internal name>=<state>|<width>|<height>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public enum DockingStateEnum
    {
        kFloat,
        kDockLeft,
        kDockRight,
        kDockTop,
        kDockBottom,
        kDockLastKnown
    }

    public partial class UserInterfaceManager
    {
        internal UserInterfaceManager()
        {
            DockableWindows = new DockableWindows();
        }

        public DockableWindows DockableWindows { get; }
    }

    /// <summary>The dockable windows add-ins have made, 1-based, found by internal name.</summary>
    public partial class DockableWindows : IEnumerable
    {
        private readonly List<DockableWindow> _windows = new List<DockableWindow>();

        internal DockableWindows() { }

        public int Count
        {
            get { return _windows.Count; }
        }

        /// <summary>The window of that internal name; throws when there is none.</summary>
        public DockableWindow this[string internalName]
        {
            get
            {
                DockableWindow window = Find(internalName);
                if (window == null)
                {
                    throw new ArgumentException("No dockable window named '" + internalName + "'.", "internalName");
                }
                return window;
            }
        }

        /// <summary>Makes a dockable window (visible, floating, empty); the internal name must be new.</summary>
        public DockableWindow Add(string ClientId, string InternalName, string Title)
        {
            if (string.IsNullOrWhiteSpace(InternalName))
            {
                throw new ArgumentException("The internal name must not be empty.", "InternalName");
            }
            if (Find(InternalName) != null)
            {
                throw new ArgumentException("A dockable window named '" + InternalName + "' exists already.", "InternalName");
            }
            var window = new DockableWindow(InternalName, Title);
            _windows.Add(window);
            return window;
        }

        public IEnumerator GetEnumerator()
        {
            return _windows.GetEnumerator();
        }

        private DockableWindow Find(string internalName)
        {
            return _windows.Find(w => string.Equals(w.InternalName, internalName, StringComparison.Ordinal));
        }
    }

    public partial class DockableWindow
    {
        private readonly List<System.Windows.Forms.Control> _children = new List<System.Windows.Forms.Control>();
        private System.Windows.Forms.Form _form;
        private string _title;
        private bool _visible = true;
        private bool _disableCloseButton;
        private int _width = 340;
        private int _height = 640;
        private System.Drawing.Size _minimumSize;
        private DockingStateEnum _dockingState = DockingStateEnum.kFloat;

        internal DockableWindow(string internalName, string title)
        {
            InternalName = internalName;
            _title = title;
        }

        internal string InternalName { get; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                if (_form != null)
                {
                    _form.Text = value;
                }
            }
        }

        /// <summary>Shows the window in the list of windows the user can show or hide.</summary>
        public bool ShowVisibilityCheckBox { get; set; }

        public bool DisableCloseButton
        {
            get { return _disableCloseButton; }
            set
            {
                _disableCloseButton = value;
                if (_form != null)
                {
                    _form.ControlBox = !value;
                }
            }
        }

        /// <summary>Whether the user has moved or sized the window in an earlier session: never, in the stand-in.</summary>
        public bool IsCustomized
        {
            get { return false; }
        }

        /// <summary>Set to kDockLastKnown: the state and size kept from an earlier session, else the default (floating).</summary>
        public DockingStateEnum DockingState
        {
            get { return _dockingState; }
            set
            {
                _dockingState = value;
                if (value == DockingStateEnum.kDockLastKnown)
                {
                    Recall();
                }
                Remember();
                Place();
            }
        }

        public int Width
        {
            get { return _form == null ? _width : _form.Width; }
            set
            {
                _width = value;
                if (_form != null)
                {
                    _form.Width = value;
                    Place();
                }
                Remember();
            }
        }

        public int Height
        {
            get { return _form == null ? _height : _form.Height; }
            set
            {
                _height = value;
                if (_form != null)
                {
                    _form.Height = value;
                    Place();
                }
                Remember();
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                if (value)
                {
                    Show();
                }
                else if (_form != null)
                {
                    _form.Hide();
                }
            }
        }

        public void SetMinimumSize(int Width, int Height)
        {
            _minimumSize = new System.Drawing.Size(Width, Height);
            if (_form != null)
            {
                _form.MinimumSize = _minimumSize;
            }
        }

        /// <summary>Puts a window (by its handle) in this dockable window; it fills the window.</summary>
        public void AddChild(IntPtr hWnd)
        {
            System.Windows.Forms.Control child = System.Windows.Forms.Control.FromHandle(hWnd);
            if (child == null)
            {
                throw new ArgumentException("No control of this process has that window handle.", "hWnd");
            }
            _children.Add(child);
            if (_form != null)
            {
                Attach(child);
            }
            if (_visible)
            {
                Show();
            }
        }

        /// <summary>Takes the child windows out (they are not disposed).</summary>
        public void Clear()
        {
            if (_form != null)
            {
                foreach (System.Windows.Forms.Control child in _children)
                {
                    _form.Controls.Remove(child);
                }
            }
            _children.Clear();
        }

        private void Show()
        {
            if (_children.Count == 0)
            {
                return;
            }
            if (_form == null)
            {
                _form = new System.Windows.Forms.Form
                {
                    Text = _title,
                    StartPosition = System.Windows.Forms.FormStartPosition.Manual,
                    FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow,
                    ControlBox = !_disableCloseButton,
                    Size = new System.Drawing.Size(_width, _height),
                    MinimumSize = _minimumSize
                };
                _form.FormClosing += (sender, e) =>
                {
                    // The user's close hides the window, as Inventor does; it is made again only by the add-in.
                    if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
                    {
                        e.Cancel = true;
                        if (!_disableCloseButton)
                        {
                            Visible = false;
                        }
                    }
                };
                foreach (System.Windows.Forms.Control child in _children)
                {
                    Attach(child);
                }
                Place();
            }
            _form.Show();
        }

        private void Attach(System.Windows.Forms.Control child)
        {
            child.Dock = System.Windows.Forms.DockStyle.Fill;
            _form.Controls.Add(child);
        }

        private static string LayoutPath
        {
            get
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "InventorHost", "dockable-windows.txt");
            }
        }

        /// <summary>The places kept from earlier sessions, by internal name: &lt;state&gt;|&lt;width&gt;|&lt;height&gt;.</summary>
        private static Dictionary<string, string> Kept()
        {
            var kept = new Dictionary<string, string>(StringComparer.Ordinal);
            if (System.IO.File.Exists(LayoutPath))
            {
                foreach (KeyValuePair<string, string> entry in DocumentFile.ReadPairs(LayoutPath))
                {
                    kept[entry.Key] = entry.Value;
                }
            }
            return kept;
        }

        /// <summary>Takes the state and size kept for this window; without them the window floats (its default).</summary>
        private void Recall()
        {
            string place;
            string[] parts = Kept().TryGetValue(InternalName, out place) ? place.Split('|') : new string[0];
            DockingStateEnum state;
            int width, height;
            if (parts.Length != 3 || !Enum.TryParse(parts[0], out state)
                || !int.TryParse(parts[1], out width) || !int.TryParse(parts[2], out height))
            {
                _dockingState = DockingStateEnum.kFloat;
                return;
            }
            _dockingState = state;
            _width = width;
            _height = height;
            if (_form != null)
            {
                _form.Size = new System.Drawing.Size(width, height);
            }
        }

        /// <summary>Keeps this window's state and size for a later session.</summary>
        private void Remember()
        {
            Dictionary<string, string> kept = Kept();
            kept[InternalName] = _dockingState + "|" + Width + "|" + Height;
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LayoutPath));
            System.IO.File.WriteAllLines(LayoutPath, kept.Select(k => k.Key + "=" + k.Value));
        }

        // Docking imitated: the form is put at that side of the primary screen's working area.
        private void Place()
        {
            if (_form == null)
            {
                return;
            }
            System.Drawing.Rectangle area = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            System.Drawing.Size size = _form.Size;
            switch (_dockingState)
            {
                case DockingStateEnum.kDockLeft:
                    _form.Location = new System.Drawing.Point(area.Left, area.Top);
                    break;
                case DockingStateEnum.kDockRight:
                    _form.Location = new System.Drawing.Point(Math.Max(area.Left, area.Right - size.Width), area.Top);
                    break;
                case DockingStateEnum.kDockTop:
                    _form.Location = new System.Drawing.Point(area.Left, area.Top);
                    break;
                case DockingStateEnum.kDockBottom:
                    _form.Location = new System.Drawing.Point(area.Left, Math.Max(area.Top, area.Bottom - size.Height));
                    break;
                default:
                    _form.Location = new System.Drawing.Point(area.Left + Math.Max(0, (area.Width - size.Width) / 2),
                        area.Top + Math.Max(0, (area.Height - size.Height) / 2));
                    break;
            }
        }
    }
}
