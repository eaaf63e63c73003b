/*
 * Paints one of a fixed set of dimensioned line-art sketches, picked by a string id, inside a
 * WinForms control. Setting SketchId invalidates the control, and OnPaint then looks the id up in
 * a case-insensitive table of drawing methods. OnPaint fits the 200 x 104 logical sheet into the
 * client area with one uniform scale and centring offsets. It then hands a SketchCanvas built for
 * that one paint to the chosen method. The canvas maps sheet coordinates to pixels, owns every pen
 * and brush, and is disposed as soon as the sketch is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BrareTro.Panels.EngTools
{
    /// <summary>
    /// Line-art sketches of standard tables: dark outlines for the parts,
    /// burnt orange (the UI accent) for the dimension lines and their letters,
    /// and centre lines in fine dash-dot.
    ///
    /// Every label is a LETTER, never a number, matching the table's columns.
    ///
    /// Drawn on a fixed 200 x 104 unit logical sheet, scaled to fit.
    /// </summary>
    public sealed class TableSketchBox : Control
    {
        /// <summary>
        /// Every coordinate in the sketch methods is in these sheet units, with y growing downward
        /// as in GDI+.
        /// </summary>
        const float SheetWidth = 200f;
        const float SheetHeight = 104f;

        /// <summary>
        /// Stays null until SketchId is set, and Known treats null as having no sketch.
        /// </summary>
        string _sketchId;

        public TableSketchBox()
        {
            // The whole sketch is drawn by OnPaint through a back buffer, which avoids flicker.
            // ResizeRedraw is needed because the scale depends on ClientSize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Text pads its labels with a white brush, so the pads blend in only while the
            // background stays white.
            BackColor = Color.White;
        }

        /// <summary>Id of the sketch to draw; empty or unknown leaves the box blank.</summary>
        public string SketchId
        {
            get { return _sketchId; }
            // No check is made here: an unknown id is stored and simply paints blank.
            set { _sketchId = value; Invalidate(); }
        }

        /// <summary>Only these ids have a sketch, so other sections stay blank.</summary>
        public static bool Known(string id)
        {
            // The null check must come first, because Dictionary.ContainsKey throws on a null key.
            return !string.IsNullOrEmpty(id) && Sketches.ContainsKey(id);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Clearing comes before the early returns, so a blank or too-small box still erases
            // the previous sketch.
            e.Graphics.Clear(BackColor);
            Action<SketchCanvas> draw;
            if (!Known(_sketchId) || !Sketches.TryGetValue(_sketchId, out draw)) return;
            // Below 40 px in either direction nothing is drawn.
            if (ClientSize.Width < 40 || ClientSize.Height < 40) return;

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // The smaller ratio keeps the whole sheet visible without distortion. For example, a
            // 400 x 104 client gives ratios 2 and 1, so k = 1, ox = (400 - 200) / 2 = 100 and oy =
            // 0.
            float k = Math.Min(ClientSize.Width / SheetWidth, ClientSize.Height / SheetHeight);
            float ox = (ClientSize.Width - SheetWidth * k) / 2f;
            float oy = (ClientSize.Height - SheetHeight * k) / 2f;
            // Labels use the control's Font at its own size, which does not scale with k.
            using (SketchCanvas c = new SketchCanvas(e.Graphics, Font, k, ox, oy))
                draw(c);
        }

        /// <summary>
        /// Both Known and OnPaint read this table, so adding a sketch needs only a new entry and
        /// its method.
        /// </summary>
        static readonly Dictionary<string, Action<SketchCanvas>> Sketches =
            new Dictionary<string, Action<SketchCanvas>>(StringComparer.OrdinalIgnoreCase)
            {
                { "din471-circlips-shaft", CirclipShaft },
                { "din472-circlips-bore",  CirclipBore },
                { "din6885-keys",          Key },
                { "metric-bolts",          Bolt },
                { "iso4032-nuts",          Nut },
                { "iso7089-washers",       Washer },
                { "iso15-ball-bearings",   Bearing },
                { "iso2338-dowel-pins",    DowelPin },
                { "iso-tap-drills",        TapDrill },
                { "iso4762-counterbores",  Counterbore }
            };

        // --- One sketch per sub-type ----------------------------------------
        // Every label is a letter.

        static void CirclipShaft(SketchCanvas c)
        {
            // Shaft from y 25 to 75, with a groove 6 deep and 10 wide (x 95 to 105) cut into the
            // top and bottom edges.
            c.Poly(20, 25, 95, 25, 95, 31, 105, 31, 105, 25, 180, 25, 180, 75, 105, 75, 105, 69, 95, 69, 95, 75, 20, 75);
            // Ring sections are 7 wide inside the 10-wide groove and stand 8 units proud of the
            // shaft (y 17 to 31).
            c.Rect(96.5f, 17, 7, 14);
            c.Rect(96.5f, 69, 7, 14);
            c.Center(10, 50, 190, 50);

            // d1 spans the full shaft (25 to 75) and d2 the groove floor (31 to 69); t is the
            // 6-unit groove depth between them.
            c.Dim(40, 25, 40, 75, "d1", 47, 50);
            c.Ext(105, 31, 142, 31);
            c.Ext(105, 69, 142, 69);
            c.Dim(140, 31, 140, 69, "d2", 148, 50);
            c.Ext(95, 31, 83, 31);
            c.Dim(85, 25, 85, 31, "t", 79, 28);
            c.Ext(95, 83, 95, 94);
            c.Ext(105, 83, 105, 94);
            // m measures the groove width below the shaft, and s measures the ring thickness above
            // it.
            c.Dim(95, 92, 105, 92, "m", 100, 98);
            c.Ext(96.5f, 17, 96.5f, 9);
            c.Ext(103.5f, 17, 103.5f, 9);
            c.Dim(96.5f, 11, 103.5f, 11, "s", 100, 5);
        }

        static void CirclipBore(SketchCanvas c)
        {
            // The bore wall is drawn as two mirrored strips about y 50. The bore runs 30 to 70,
            // and the grooves cut outward to 25 and 75.
            c.Poly(20, 10, 180, 10, 180, 30, 105, 30, 105, 25, 95, 25, 95, 30, 20, 30);
            c.Poly(20, 90, 180, 90, 180, 70, 105, 70, 105, 75, 95, 75, 95, 70, 20, 70);
            // The ring sections run from the groove floor 8 units into the bore.
            c.Rect(96.5f, 25, 7, 13);
            c.Rect(96.5f, 62, 7, 13);
            c.Center(10, 50, 190, 50);

            // d1 is the bore (40 units) and d2 the groove diameter (50 units).
            c.Dim(40, 30, 40, 70, "d1", 48, 50);
            c.Ext(105, 25, 142, 25);
            c.Ext(105, 75, 142, 75);
            c.Dim(140, 25, 140, 75, "d2", 148, 50);
            c.Ext(95, 75, 95, 99);
            c.Ext(105, 75, 105, 99);
            c.Dim(95, 96, 105, 96, "m", 112, 96);
            // The s extensions run from the ring's inner edge at 38 down into the open bore, where
            // the dimension sits at 46.
            c.Ext(96.5f, 38, 96.5f, 50);
            c.Ext(103.5f, 38, 103.5f, 50);
            c.Dim(96.5f, 46, 103.5f, 46, "s", 109, 46);
        }

        static void Key(SketchCanvas c)
        {
            // The y where the shaft circle (radius 33, centre y 57) meets the keyway sides at x =
            // 100 ± 10. That is 57 - sqrt(989) ≈ 25.55.
            float shoulder = 57 - (float)Math.Sqrt(33 * 33 - 10 * 10);
            // Hub outline of radius 41; the dashed slot above the shaft shows the hub keyway.
            c.Circle(100, 57, 41);
            c.Rect(90, 19.5f, 20, shoulder - 19.5f, false);
            // The shaft with its keyway: it is 20 wide and its floor is at 36, about 10.45 below
            // the shoulder.
            c.ArcPath(100, 57, 33, 10, 36);
            // The key is drawn after the shaft, so its fill sits on top. It is 15 tall, from y 21
            // to 36.
            c.Rect(90, 21, 20, 15);
            c.Center(100, 8, 100, 104);
            c.Center(48, 57, 152, 57);

            c.Ext(90, 19.5f, 90, 10);
            c.Ext(110, 19.5f, 110, 10);
            c.Dim(90, 13, 110, 13, "b", 100, 7);
            c.Ext(90, shoulder, 70, shoulder);
            c.Ext(90, 36, 70, 36);
            // t1 is the shaft keyway depth (shoulder to 36), t2 the hub depth (19.5 to shoulder),
            // and h the key height.
            c.Dim(72, shoulder, 72, 36, "t1", 62, 30);
            c.Ext(110, 19.5f, 130, 19.5f);
            c.Ext(110, shoulder, 130, shoulder);
            c.Dim(128, 19.5f, 128, shoulder, "t2", 138, 22.5f);
            c.Ext(110, 21, 150, 21);
            c.Ext(110, 36, 150, 36);
            c.Dim(148, 21, 148, 36, "h", 157, 28.5f);
            // 67 to 133 is 66 units, twice the shaft radius, drawn without extension lines below
            // the centre line.
            c.Dim(67, 67, 133, 67, "d", 100, 74);
        }

        static void Bolt(SketchCanvas c)
        {
            // Head, shank, thread teeth.
            c.Poly(20, 14, 40, 14, 40, 21, 120, 21, 120, 43, 40, 43, 40, 50, 20, 50);
            // Three V teeth, each 10 wide, start at x 90, 100 and 110 and cover the last 30 units
            // of the shank. They cut 4 units into both edges.
            for (int i = 0; i < 3; i++)
            {
                float x = 90 + 10 * i;
                c.Line(x, 21, x + 5, 25);
                c.Line(x + 5, 25, x + 10, 21);
                c.Line(x, 43, x + 5, 39);
                c.Line(x + 5, 39, x + 10, 43);
            }
            c.Center(10, 32, 130, 32);

            // d spans the 22-unit shank, and P spans exactly one 10-unit tooth.
            c.Dim(75, 21, 75, 43, "d", 82, 32);
            c.Ext(90, 21, 90, 11);
            c.Ext(100, 21, 100, 11);
            c.Dim(90, 13, 100, 13, "P", 95, 7);

            // Hexagon head plan view: the spanner size across flats.
            c.Hex(158, 28, 26);
            // Hex with 26 across flats centred at y 28 has its flats at 28 ± 13 = 15 and 41, which
            // these extensions meet.
            c.Ext(165, 15, 182, 15);
            c.Ext(165, 41, 182, 41);
            c.Dim(180, 15, 180, 41, "a/f", 192, 28);

            // Socket cap head plan view.
            c.Circle(158, 76, 14);
            // The hidden socket has 9 across flats, so its flats lie at 76 ± 4.5 = 71.5 and 80.5.
            c.Hex(158, 76, 9, true);
            c.Ext(161, 71.5f, 178, 71.5f);
            c.Ext(161, 80.5f, 178, 80.5f);
            c.Dim(176, 71.5f, 176, 80.5f, "key", 189, 76);

            // Two blocks with a 20-unit gap (x 60 to 80) show the clearance hole.
            c.Poly(20, 66, 60, 66, 60, 86, 20, 86);
            c.Poly(80, 66, 120, 66, 120, 86, 80, 86);
            c.Dim(60, 76, 80, 76, "hole", 70, 62);
        }

        static void Nut(SketchCanvas c)
        {
            // Nut side view 34 wide; m is that width.
            c.Rect(25, 20, 34, 62);           // hexagon nut, side view
            c.Ext(25, 82, 25, 92);
            c.Ext(59, 82, 59, 92);
            c.Dim(25, 90, 59, 90, "m", 42, 98);

            // 56 across flats puts the flats at 51 ± 28 = 23 and 79, matched by the s extensions.
            // The dashed hole of radius 15 gives d = 30.
            c.Hex(130, 51, 56);
            c.Circle(130, 51, 15, true);      // the through-hole
            c.Ext(146, 23, 178, 23);
            c.Ext(146, 79, 178, 79);
            c.Dim(176, 23, 176, 79, "s", 187, 51);
            c.Dim(115, 51, 145, 51, "d", 130, 45);
        }

        static void Washer(SketchCanvas c)
        {
            // Outer radius 40 and inner 18: d1 spans the 36-unit hole and d2 the 80-unit outside.
            c.Circle(60, 52, 40);
            c.Circle(60, 52, 18);
            c.Center(14, 52, 106, 52);
            c.Center(60, 8, 60, 98);

            c.Dim(42, 52, 78, 52, "d1", 60, 46);
            c.Ext(60, 12, 110, 12);
            c.Ext(60, 92, 110, 92);
            c.Dim(108, 12, 108, 92, "d2", 117, 52);

            // hidden is false, so the section is filled; h is its 12-unit thickness.
            c.Rect(150, 18, 12, 68, false);   // washer in section
            c.Ext(150, 86, 150, 94);
            c.Ext(162, 86, 162, 94);
            c.Dim(150, 92, 162, 92, "h", 156, 99);
        }

        static void Bearing(SketchCanvas c)
        {
            // D spans the 80-unit outer ring and d the 36-unit bore. The dashed radius-29 circle
            // marks the ball centres.
            c.Circle(55, 52, 40);
            c.Circle(55, 52, 18);
            c.Circle(55, 52, 29, true);       // ball circle
            c.Center(10, 52, 100, 52);
            c.Center(55, 8, 55, 98);

            c.Dim(37, 52, 73, 52, "d", 55, 46);
            c.Ext(55, 12, 106, 12);
            c.Ext(55, 92, 106, 92);
            c.Dim(104, 12, 104, 92, "D", 113, 52);

            c.Rect(140, 12, 30, 80, false);
            // The hidden lines at 52 ± 18 carry the bore edges across the side view.
            c.Line(140, 34, 170, 34, true);
            c.Line(140, 70, 170, 70, true);
            c.Ext(140, 92, 140, 98);
            c.Ext(170, 92, 170, 98);
            c.Dim(140, 97, 170, 97, "B", 155, 102);
        }

        static void DowelPin(SketchCanvas c)
        {
            // Chamfered cylinder.
            c.Poly(30, 43, 38, 35, 162, 35, 170, 43, 170, 57, 162, 65, 38, 65, 30, 57);
            c.Center(20, 50, 180, 50);
            // The text is centred on the pin axis, with a white pad over the centre line.
            c.Text("m6", 100, 50);

            // c spans the 8-unit chamfer, and d the 30-unit body (35 to 65).
            c.Ext(30, 43, 30, 25);
            c.Ext(38, 35, 38, 25);
            c.Dim(30, 28, 38, 28, "c", 34, 21);
            c.Ext(162, 35, 184, 35);
            c.Ext(162, 65, 184, 65);
            c.Dim(182, 35, 182, 65, "d", 192, 50);

            // Two blocks with a 20-unit gap labelled as the hole fit.
            c.Poly(60, 76, 90, 76, 90, 98, 60, 98);
            c.Poly(110, 76, 140, 76, 140, 98, 110, 98);
            c.Dim(90, 87, 110, 87, "H7", 100, 82);
        }

        static void TapDrill(SketchCanvas c)
        {
            // Three stock blocks, the thread and its drill shown hidden.
            c.Poly(20, 24, 50, 24, 50, 84, 20, 84);
            c.Poly(70, 24, 128, 24, 128, 84, 70, 84);
            c.Poly(152, 24, 180, 24, 180, 84, 152, 84);
            // Hidden lines at 60 ± 14 are the thread edges inside the left two blocks. M spans 28
            // units, and the drill gap between the blocks spans 20.
            c.Line(46, 24, 46, 84, true);
            c.Line(74, 24, 74, 84, true);
            c.Center(60, 18, 60, 90);
            c.Center(140, 18, 140, 90);
            c.Ext(46, 24, 46, 16);
            c.Ext(74, 24, 74, 16);
            c.Dim(46, 18, 74, 18, "M", 60, 10);
            c.Ext(50, 84, 50, 93);
            c.Ext(70, 84, 70, 93);
            c.Dim(50, 91, 70, 91, "drill", 60, 98);

            // The right gap of 24 units about x 140 is the clearance hole.
            c.Ext(128, 84, 128, 93);
            c.Ext(152, 84, 152, 93);
            c.Dim(128, 91, 152, 91, "hole", 140, 98);
        }

        static void Counterbore(SketchCanvas c)
        {
            // The counterbored plate in section with the screw head, its socket hidden.
            c.Poly(20, 40, 88, 40, 88, 66, 94, 66, 94, 86, 20, 86);
            // Mirror of the left plate about x 100. The counterbore is 24 wide (88 to 112) down to
            // 66, then the hole is 12 wide (94 to 106) to the plate bottom at 86.
            c.Poly(180, 40, 112, 40, 112, 66, 106, 66, 106, 86, 180, 86);
            // The screw head is 20 wide and 20 tall, with its top 6 units below the plate face.
            // The shank is 10 wide and reaches 92, past the plate.
            c.Poly(90, 46, 110, 46, 110, 66, 105, 66, 105, 92, 95, 92, 95, 66, 90, 66);
            // Dashed socket 8 wide and 10 deep; s spans it, with its label placed below at 61.
            c.Rect(96, 46, 8, 10, true);
            c.Center(100, 30, 100, 98);

            c.Ext(88, 40, 88, 28);
            c.Ext(112, 40, 112, 28);
            c.Dim(88, 30, 112, 30, "D", 100, 23);
            // The depth dimension stands left of the part.
            c.Ext(88, 66, 66, 66);
            c.Ext(88, 40, 66, 40);
            // t spans the counterbore depth from the plate face (40) to its floor (66).
            c.Dim(68, 40, 68, 66, "t", 61, 53);
            c.Ext(110, 46, 144, 46);
            c.Ext(110, 66, 144, 66);
            c.Dim(142, 46, 142, 66, "k", 150, 56);
            c.Ext(90, 46, 90, 41);
            c.Ext(110, 46, 110, 41);
            c.Dim(90, 43, 110, 43, "dk", 100, 36.5f);
            c.Dim(96, 51, 104, 51, "s", 100, 61);
            c.Ext(94, 86, 94, 96);
            c.Ext(106, 86, 106, 96);
            // d spans the plate hole (94 to 106), not the 10-unit shank.
            c.Dim(94, 98, 106, 98, "d", 114, 98);
        }
    }

    /// <summary>Drawing primitives. Colours: outlines dark, with a faint fill
    /// for solid parts; letters and dimension lines the burnt orange accent.</summary>
    internal sealed class SketchCanvas : IDisposable
    {
        /// <summary>
        /// Graphics and Font are borrowed from the paint call and are not disposed here.
        /// </summary>
        readonly Graphics _g;
        readonly Font _font;
        /// <summary>
        /// k is pixels per sheet unit, and ox, oy are the pixel position of the sheet origin.
        /// </summary>
        readonly float _k, _ox, _oy;
        readonly Pen _outline, _thin, _dash, _centre, _dim;
        readonly Brush _dimBrush, _back, _hatch;

        public SketchCanvas(Graphics g, Font font, float k, float ox, float oy)
        {
            _g = g; _font = font; _k = k; _ox = ox; _oy = oy;
            Color black = Color.FromArgb(52, 58, 68);
            Color orange = Color.FromArgb(191, 94, 0);
            // Outline width grows with scale but never drops below 1.4 px. For example, k = 2
            // gives 1.4 and k = 4 gives 2.8.
            _outline = new Pen(black, Math.Max(1.4f, k * 0.7f)) { LineJoin = LineJoin.Round };
            _thin = new Pen(Color.FromArgb(150, 156, 166), 1f);
            _dash = new Pen(black, 1f) { DashStyle = DashStyle.Dash };
            _centre = new Pen(Color.FromArgb(120, 126, 136), 1f) { DashStyle = DashStyle.DashDot };
            _dim = new Pen(orange, 1f);
            _dimBrush = new SolidBrush(orange);
            _back = new SolidBrush(Color.White);
            // Alpha 40 makes the solid-part fill a faint tint of the outline colour.
            _hatch = new SolidBrush(Color.FromArgb(40, black));
        }

        public void Dispose()
        {
            // Only the pens and brushes created in the constructor are released.
            _outline.Dispose(); _thin.Dispose(); _dash.Dispose(); _centre.Dispose();
            _dim.Dispose(); _dimBrush.Dispose(); _back.Dispose(); _hatch.Dispose();
        }

        PointF P(float x, float y)
        {
            // For example, with k = 2, ox = 10 and oy = 0, the sheet point (100, 52) maps to pixel
            // (210, 104).
            return new PointF(_ox + x * _k, _oy + y * _k);
        }

        public void Line(float x1, float y1, float x2, float y2, bool hidden = false)
        {
            _g.DrawLine(hidden ? _dash : _outline, P(x1, y1), P(x2, y2));
        }

        public void Poly(params float[] xy)
        {
            // Integer division means an odd trailing value is ignored.
            var pts = new PointF[xy.Length / 2];
            for (int i = 0; i < pts.Length; i++)
                pts[i] = P(xy[2 * i], xy[2 * i + 1]);
            // The fill goes first so the outline stays on top of it.
            _g.FillPolygon(_hatch, pts);
            _g.DrawPolygon(_outline, pts);
        }

        public void Rect(float x, float y, float w, float h, bool hidden = false)
        {
            PointF a = P(x, y), b = P(x + w, y + h);
            var r = new RectangleF(a.X, a.Y, b.X - a.X, b.Y - a.Y);
            // Hidden rectangles are dashed and left unfilled, so what lies behind them shows
            // through.
            if (!hidden) _g.FillRectangle(_hatch, r);
            _g.DrawRectangle(hidden ? _dash : _outline, r.X, r.Y, r.Width, r.Height);
        }

        public void Circle(float cx, float cy, float r, bool hidden = false)
        {
            PointF a = P(cx - r, cy - r), b = P(cx + r, cy + r);
            // Circles are never filled, only stroked.
            _g.DrawEllipse(hidden ? _dash : _outline, a.X, a.Y, b.X - a.X, b.Y - a.Y);
        }

        public void Hex(float cx, float cy, float af, bool hidden = false)
        {
            // r is the corner radius, af / √3 (26 gives about 15.01). Corners start at 0°, so with
            // y downward the flats lie at cy ± af / 2.
            float r = af / (float)Math.Sqrt(3);
            var pts = new PointF[6];
            for (int i = 0; i < 6; i++)
            {
                double a = Math.PI / 3 * i;
                pts[i] = P(cx + r * (float)Math.Cos(a), cy + r * (float)Math.Sin(a));
            }
            _g.DrawPolygon(hidden ? _dash : _outline, pts);
        }

        /// <summary>A circle of radius r about (cx, cy), open at the top between
        /// x = cx - half and x = cx + half, where two straight edges run to floorY.</summary>
        public void ArcPath(float cx, float cy, float r, float half, float floorY)
        {
            // dy is the height where the edges x = cx ± half meet the circle. This requires half ≤
            // r.
            float dy = (float)Math.Sqrt(r * r - half * half);
            float shoulderY = cy - dy;
            // From the upper right, round the bottom, to the upper left.
            double startDeg = Math.Atan2(-dy, half) * 180 / Math.PI;
            double sweepDeg = Math.Atan2(-dy, -half) * 180 / Math.PI + 360 - startDeg;
            PointF a = P(cx - r, cy - r), b = P(cx + r, cy + r);
            using (var path = new GraphicsPath())
            {
                path.AddArc(a.X, a.Y, b.X - a.X, b.Y - a.Y, (float)startDeg, (float)sweepDeg);
                // The path goes down the left edge to floorY, across, and back up. CloseFigure
                // joins it to the arc's start, so a floorY below the shoulder cuts a notch into
                // the circle.
                path.AddLine(P(cx - half, shoulderY), P(cx - half, floorY));
                path.AddLine(P(cx - half, floorY), P(cx + half, floorY));
                path.AddLine(P(cx + half, floorY), P(cx + half, shoulderY));
                path.CloseFigure();
                _g.FillPath(_hatch, path);
                _g.DrawPath(_outline, path);
            }
        }

        public void Center(float x1, float y1, float x2, float y2)
        {
            // Centre lines use the grey dash-dot pen and carry no arrows.
            _g.DrawLine(_centre, P(x1, y1), P(x2, y2));
        }

        public void Ext(float x1, float y1, float x2, float y2)
        {
            // Extension lines share the dimension pen but carry no arrows or label.
            _g.DrawLine(_dim, P(x1, y1), P(x2, y2));
        }

        /// <summary>A dimension: an orange line between two points, arrowheads at
        /// both ends and the LETTER set at the label point (a table key, never a number).</summary>
        public void Dim(float x1, float y1, float x2, float y2, string label, float lx, float ly)
        {
            PointF a = P(x1, y1), b = P(x2, y2);
            _g.DrawLine(_dim, a, b);
            // Each arrow points outward at its own end of the line.
            Arrow(a, b);
            Arrow(b, a);
            Text(label, lx, ly);
        }

        void Arrow(PointF tip, PointF from)
        {
            // The direction runs from the tip back along the dimension line.
            float dx = from.X - tip.X, dy = from.Y - tip.Y;
            float len = (float)Math.Sqrt(dx * dx + dy * dy);
            // Under 1 px no arrow is drawn, which also keeps len out of a zero division.
            if (len < 1f) return;
            // At least 5 px or 2.6 sheet units, capped at 45% of the line so both heads fit. For
            // example, a 10-unit line at k = 1 gives min(5, 4.5) = 4.5 px.
            float size = Math.Min(Math.Max(5f, _k * 2.6f), len * 0.45f);
            float ux = dx / len, uy = dy / len;
            // The tip plus two corners one size back along the line and ±0.35·size across it, so
            // the head is 0.7·size wide.
            var pts = new[]
            {
                tip,
                new PointF(tip.X + ux * size - uy * size * 0.35f, tip.Y + uy * size + ux * size * 0.35f),
                new PointF(tip.X + ux * size + uy * size * 0.35f, tip.Y + uy * size - ux * size * 0.35f)
            };
            _g.FillPolygon(_dimBrush, pts);
        }

        /// <summary>Orange label with a white pad, so it stays readable where it
        /// crosses through geometry.</summary>
        public void Text(string text, float x, float y)
        {
            PointF c = P(x, y);
            // The size is measured in pixels with the unscaled font, so labels keep their size at
            // any k.
            SizeF sz = _g.MeasureString(text, _font);
            float px = c.X - sz.Width / 2, py = c.Y - sz.Height / 2;
            // The pad is inset 1 px at the sides and 2 px at the top and bottom. It is drawn
            // before the text so it masks only the lines beneath the label.
            _g.FillRectangle(_back, px + 1, py + 2, sz.Width - 2, sz.Height - 4);
            _g.DrawString(text, _font, _dimBrush, px, py);
        }
    }
}
