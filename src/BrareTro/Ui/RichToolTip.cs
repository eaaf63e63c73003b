using System;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // The one hover tip shared by the themed controls, so that the delay the user sets in
    // Home > Settings holds for all of them.
    public static class RichToolTip
    {
        public const int MinDelayMs = 50;
        public const int MaxDelayMs = 5000;

        private static int _hoverDelayMs = 500;
        private static ToolTip _tip;

        public static int HoverDelayMs
        {
            get { return _hoverDelayMs; }
            set
            {
                _hoverDelayMs = Math.Max(MinDelayMs, Math.Min(MaxDelayMs, value));
                if (_tip != null)
                {
                    Configure(_tip);
                }
            }
        }

        // Shows `text` when the pointer rests on `control`; an empty text removes the tip.
        public static void SetText(Control control, string text)
        {
            if (control == null)
            {
                return;
            }
            if (_tip == null)
            {
                _tip = new ToolTip();
                Configure(_tip);
            }
            _tip.SetToolTip(control, string.IsNullOrEmpty(text) ? null : text);
        }

        private static void Configure(ToolTip tip)
        {
            tip.InitialDelay = _hoverDelayMs;
            tip.ReshowDelay = Math.Max(MinDelayMs, _hoverDelayMs / 5);
            // Descriptions run to several lines: leave them up long enough to read.
            tip.AutoPopDelay = 30000;
            tip.ShowAlways = true;
        }
    }
}
