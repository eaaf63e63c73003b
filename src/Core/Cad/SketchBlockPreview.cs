using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using Inventor;

namespace BrareTro.Cad
{
    /// <summary>
    /// Draws what a sketch block is *from its own geometry* -- its sketch entities and its text
    /// boxes -- as a wireframe of the block's shape.
    /// </summary>
    public static class SketchBlockPreview
    {
        /// <summary>
        /// Ink for real geometry, mid slate for construction.
        /// </summary>
        private static readonly System.Drawing.Color InkColor = System.Drawing.Color.FromArgb(0x3c, 0x3c, 0x3c);
        private static readonly System.Drawing.Color ConstructionColor = System.Drawing.Color.FromArgb(0xa0, 0xa5, 0xac);

        /// <summary>Generous cap so a pathological profile cannot stall the picker.</summary>
        private const int MaxEntities = 4000;

        /// <summary>Samples per curve. Enough that an arc reads as an arc at thumbnail size.</summary>
        private const int CurveSamples = 64;

        /// <summary>A line is exact with two samples.</summary>
        private const int LineSamples = 2;

        /// <summary>
        /// Never throws. Null covers a block with nothing in it and any COM refusal along the way.
        /// </summary>
        public static Image Render(SketchBlockDefinition definition, int width, int height)
        {
            if (definition == null || width < 4 || height < 4) { return null; }

            try
            {
                var strokes = new List<Stroke>();
                var bounds = new Bounds();
                CollectCurves(definition, strokes, bounds);

                var texts = CollectTexts(definition, bounds);
                if (!bounds.IsValid) { return null; }

                return Draw(strokes, texts, bounds, width, height);
            }
            catch (Exception) { return null; }
        }

        private static void CollectCurves(SketchBlockDefinition definition, List<Stroke> strokes, Bounds bounds)
        {
            var taken = 0;
            foreach (SketchEntity entity in definition.SketchEntities)
            {
                if (taken++ >= MaxEntities) { break; }

                PointF[] points;
                if (!TrySample(entity, out points)) { continue; }

                foreach (var point in points) { bounds.Add(point.X, point.Y); }
                strokes.Add(new Stroke(points, IsConstruction(entity)));
            }
        }

        /// <summary>
        /// Late-bound because <c>SketchEntity.Geometry</c> comes back as one of several COM
        /// interfaces depending on the entity's actual type. One evaluator call per curve.
        /// </summary>
        private static bool TrySample(SketchEntity entity, out PointF[] points)
        {
            points = null;

            try
            {
                var geometry = GetProperty(entity, "Geometry");
                if (geometry == null) { return false; }

                var evaluator = GetProperty(geometry, "Evaluator") as Curve2dEvaluator;
                if (evaluator == null) { return false; }

                double start;
                double end;
                evaluator.GetParamExtents(out start, out end);
                if (end <= start) { return false; }

                var count = IsStraightLine(entity) ? LineSamples : CurveSamples;
                var parameters = new double[count];
                for (var index = 0; index < count; index++)
                {
                    parameters[index] = start + (end - start) * index / (count - 1d);
                }

                var raw = new double[count * 2];
                evaluator.GetPointAtParam(ref parameters, ref raw);

                points = new PointF[count];
                for (var index = 0; index < count; index++)
                {
                    points[index] = new PointF((float)raw[index * 2], (float)raw[index * 2 + 1]);
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        private static bool IsStraightLine(SketchEntity entity)
        {
            try { return entity.Type == ObjectTypeEnum.kSketchLineObject; }
            catch (Exception) { return false; }
        }

        private static bool IsConstruction(SketchEntity entity)
        {
            try { return entity.Construction; }
            catch (Exception) { return false; }
        }

        private static List<TextItem> CollectTexts(SketchBlockDefinition definition, Bounds bounds)
        {
            var result = new List<TextItem>();
            try
            {
                foreach (TextBox box in definition.TextBoxes)
                {
                    try
                    {
                        var range = box.RangeBox;
                        if (range == null) { continue; }

                        var minX = range.MinPoint.X;
                        var minY = range.MinPoint.Y;
                        var maxX = range.MaxPoint.X;
                        var maxY = range.MaxPoint.Y;
                        bounds.Add(minX, minY);
                        bounds.Add(maxX, maxY);

                        var text = box.Text;
                        if (!string.IsNullOrEmpty(text)) { result.Add(new TextItem(text, minX, minY, maxX, maxY)); }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            return result;
        }

        private static object GetProperty(object instance, string name)
        {
            if (instance == null) { return null; }
            try { return instance.GetType().InvokeMember(name, BindingFlags.GetProperty, null, instance, null); }
            catch (Exception) { return null; }
        }

        private static Image Draw(List<Stroke> strokes, List<TextItem> texts, Bounds bounds, int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            bitmap.SetResolution(96f, 96f);

            var margin = Math.Max(2f, Math.Min(width, height) * 0.06f);
            var drawW = width - margin * 2f;
            var drawH = height - margin * 2f;
            if (drawW <= 0 || drawH <= 0) { return bitmap; }

            var spanX = Math.Max(bounds.MaxX - bounds.MinX, 1e-9);
            var spanY = Math.Max(bounds.MaxY - bounds.MinY, 1e-9);

            // Uniform scale, and the *smaller* of the two fits, so a long thin profile is letter-boxed
            // rather than stretched into something that no longer tells you what it is.
            var scale = (float)Math.Min(drawW / spanX, drawH / spanY);
            var offsetX = margin + (drawW - (float)(spanX * scale)) / 2f;
            var offsetY = margin + (drawH - (float)(spanY * scale)) / 2f;

            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(System.Drawing.Color.Transparent);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // Thickness tracks size so the wireframe reads the same at small and large
                // sizes, without going heavy or disappearing into hairlines.
                var strokeWidth = Math.Max(1f, Math.Min(width, height) / 64f);

                using (var pen = new Pen(InkColor, strokeWidth))
                using (var construction = new Pen(ConstructionColor, strokeWidth))
                {
                    construction.DashStyle = DashStyle.Dash;

                    foreach (var stroke in strokes)
                    {
                        var points = Project(stroke.Points, bounds, scale, offsetX, offsetY, height);
                        if (points.Length < 2) { continue; }
                        try { graphics.DrawLines(stroke.Construction ? construction : pen, points); }
                        catch (Exception) { }
                    }
                }

                DrawTexts(graphics, texts, bounds, scale, offsetX, offsetY, height);
            }

            return bitmap;
        }

        /// <summary>
        /// Sketch space is y-up, image space is y-down, so every point's y is flipped.
        /// </summary>
        private static PointF[] Project(PointF[] source, Bounds bounds, float scale, float offsetX, float offsetY, int height)
        {
            var result = new PointF[source.Length];
            for (var index = 0; index < source.Length; index++)
            {
                var x = offsetX + (float)((source[index].X - bounds.MinX) * scale);
                var y = height - offsetY - (float)((source[index].Y - bounds.MinY) * scale);
                result[index] = new PointF(x, y);
            }
            return result;
        }

        /// <summary>
        /// Text is drawn at its real height only when there is room: one that is too small to read
        /// is left as a faint rectangle so its position is still shown.
        /// </summary>
        private static void DrawTexts(Graphics g, List<TextItem> texts, Bounds bounds, float scale, float offsetX, float offsetY, int height)
        {
            foreach (var item in texts)
            {
                var x = offsetX + (float)((item.MinX - bounds.MinX) * scale);
                var right = offsetX + (float)((item.MaxX - bounds.MinX) * scale);
                var bottom = height - offsetY - (float)((item.MinY - bounds.MinY) * scale);
                var top = height - offsetY - (float)((item.MaxY - bounds.MinY) * scale);

                var w = right - x;
                var h = bottom - top;
                if (w < 2f || h < 2f) { continue; }

                if (h < 6f)
                {
                    using (var pen = new Pen(ConstructionColor, 1f)) { g.DrawRectangle(pen, x, top, w, h); }
                    continue;
                }

                using (var font = new Font(FontFamily.GenericSansSerif, h * 0.8f, FontStyle.Regular, GraphicsUnit.Pixel))
                using (var brush = new SolidBrush(InkColor))
                using (var format = new StringFormat(StringFormatFlags.NoWrap) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.Character })
                {
                    g.DrawString(item.Text, font, brush, new RectangleF(x, top, w, h), format);
                }
            }
        }

        /// <summary>
        /// Points are in sketch space; Draw projects them into image space.
        /// </summary>
        private sealed class Stroke
        {
            public Stroke(PointF[] points, bool construction)
            {
                Points = points;
                Construction = construction;
            }

            public PointF[] Points { get; private set; }
            public bool Construction { get; private set; }
        }

        private sealed class TextItem
        {
            public TextItem(string text, double minX, double minY, double maxX, double maxY)
            {
                Text = text;
                MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY;
            }

            public string Text { get; private set; }
            public double MinX { get; private set; }
            public double MinY { get; private set; }
            public double MaxX { get; private set; }
            public double MaxY { get; private set; }
        }

        private sealed class Bounds
        {
            public double MinX = double.MaxValue;
            public double MinY = double.MaxValue;
            public double MaxX = double.MinValue;
            public double MaxY = double.MinValue;

            public bool IsValid { get { return MinX <= MaxX && MinY <= MaxY; } }

            public void Add(double x, double y)
            {
                if (x < MinX) { MinX = x; }
                if (x > MaxX) { MaxX = x; }
                if (y < MinY) { MinY = y; }
                if (y > MaxY) { MaxY = y; }
            }
        }
    }
}
