using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using Math = System.Math;

// ReSharper disable once CheckNamespace
namespace BrareTro.Backend.AutoDrawing
{
	internal static class ViewCurves
	{
		public const double CurveTol = 0.002;

		/// <summary>Стандартные масштабы вида, от крупного к мелкому.</summary>
		public static readonly double[] StdScales = {10, 5, 2, 1, 0.5, 0.2, 0.1};

		/// <summary>Проекция одного DrawingCurve: концы и геометрия.</summary>
		public sealed class CurveInfo
		{
			public DrawingCurve Curve;
            public Point2d A, B;
            public bool IsLine;
            /// <summary>Дуга Arc2d — null у не-дуг.</summary>
            public Arc2d Arc;
			/// <summary>Окружность целиком — null у прочих кривых.</summary>
			public Circle2d Circle;
			public double Radius
			{
				get
				{
					if(Arc != null)
						return Arc.Radius;
					if(Circle != null)
						return Circle.Radius;
					return 0.0;
				}
			}
		}

		/// <summary>Сбор линий/дуг вида; у дуг и окружностей добывает Radius.</summary>
		public static List<CurveInfo> Collect(DrawingView view)
        {
            var result = new List<CurveInfo>();
            foreach(DrawingCurve c in view.get_DrawingCurves(Type.Missing))
            {
                Point2d a = null, b = null;
                var isLine = false;
                Arc2d arc = null;
                Circle2d circle = null;
                // ProjectedCurveType may throw. The curve is then treated as a non-line and never
                // counts as a horizontal edge.
                try
                {
                    isLine = c.ProjectedCurveType == Curve2dTypeEnum.kLineSegmentCurve2d;
                }
                catch { }
                try
                {
                    a = c.StartPoint;
                    b = c.EndPoint;
                }
                catch
                {
                    a = null;
                    b = null;
                }

                try
                {
                    // Inventor collections are 1-based, so Segments[1] is the first segment.
                    if(c.Segments.Count >= 1)
                    {
                        var geom = c.Segments[1].Geometry;
                        arc = geom as Arc2d;
                        circle = geom as Circle2d;
                        // End points are recovered from the geometry only for lines. Other curves
                        // without end points are dropped below unless they are circles.
                        if((a == null || b == null) && isLine)
                        {
                            var line = geom as LineSegment2d;
                            if(line != null)
                            {
                                a = line.StartPoint;
                                b = line.EndPoint;
                            }
                        }
                    }
                }
                catch { }

                // Full circles have no end points but are kept anyway. Consumers must check IsLine
                // before reading A and B.
                if((a != null && b != null) || circle != null)
                    result.Add(new CurveInfo
                    {
                        Curve = c,
                        A = a,
                        B = b,
                        IsLine = isLine,
                        Arc = arc,
                        Circle = circle
                    });
            }
            return result;
        }

        /// <summary>Привязка вида «длиной вдоль X»:
        /// осевая координата t → лист: X = XLeft + t·Scale (или зеркально при Flipped).</summary>
        public sealed class AxisMap
        {
            public double XLeft;
            public double Scale;
            public double TMin, TMax;
            public bool Flipped;

            public double X(double t)
            {
                // Example: TMin 0, TMax 20, XLeft 5, Scale 0.5. t = 4 maps to X 7, or to 5 +
                // 16·0.5 = 13 when flipped.
                var d = Flipped ? TMax - t : t - TMin;
                return XLeft + d * Scale;
            }
        }

        /// <summary>Самый крупный стандартный масштаб, в котором контур с зазором
        /// помещается в лист. Если не влезает ни один — возвращает самый мелкий.</summary>
        public static double ChooseScale(double lenCm, double diaCm, double sheetW, double sheetH)
        {
            // 8 cm of the sheet width is reserved. The height allowance is half the sheet minus 6
            // cm, never below 2 cm. Example: a 42×29.7 sheet gives 34 × 8.85, so a shaft 30 cm
            // long and 5 cm across gets scale 1.
            var marginX = sheetW - 8.0;
            var marginY = Math.Max(2.0, sheetH * 0.5 - 6.0);
            foreach(var s in StdScales)
                if(lenCm * s <= marginX && diaCm * s <= marginY)
                    return s;
            return StdScales[StdScales.Length - 1];
        }

        /// <summary>Привязка осевой координаты к оси X вида: выбирает направление (прямо/зеркально)
        /// по наибольшему перекрытию горизонтальных линий вида с образующими цилиндрических ступеней.</summary>
        public static AxisMap BuildMap(DrawingView view, ShaftProfile prof, List<CurveInfo> curves)
        {
            var s = view.Scale;
            var yAxis = view.Position.Y;
            var map = new AxisMap
            {
                Scale = s,
                TMin = prof.AxialMin,
                TMax = prof.AxialMax,
                XLeft = view.Position.X - 0.5 * prof.Length * s
            };
            var scA = Score(map, false, prof, curves, s, yAxis);
            var scB = Score(map, true, prof, curves, s, yAxis);
            // A tie, including both scores zero, keeps the direct mapping. The 1e-6 keeps rounding
            // noise from flipping it.
            map.Flipped = scB > scA + 1e-6;
            return map;
        }

        /// <summary>Суммарная длина перекрытия горизонтальных линий на высоте радиуса ступени
        /// (y = yAxis + r_ступени·scale) с осевым диапазоном ступени.</summary>
        private static double Score(AxisMap map, bool flipped, ShaftProfile prof,
			List<CurveInfo> curves, double s, double yAxis)
        {
            // Score overwrites map.Flipped, so BuildMap must assign the final value after both
            // calls.
            map.Flipped = flipped;
            double total = 0;
            foreach(var seg in prof.Segments)
            {
                if(seg.Type != ShaftSegmentType.Cylinder)
                    continue;
                var xa = map.X(seg.AxialStart);
                var xb = map.X(seg.AxialEnd);
                var x1 = Math.Min(xa, xb);
                var x2 = Math.Max(xa, xb);
                // Only the generatrix above the axis is matched. Cones and fillets are ignored.
                var yr = yAxis + seg.MaxRadius * s;
                foreach(var c in curves)
                {
                    if(!c.IsLine || Math.Abs(c.A.Y - c.B.Y) > CurveTol)
                        continue;
                    if(Math.Abs(c.A.Y - yr) > CurveTol)
                        continue;
                    // Interval overlap along X. A non-positive value means the line lies outside
                    // the step and adds nothing.
                    var ol = Math.Min(Math.Max(c.A.X, c.B.X), x2) - Math.Max(Math.Min(c.A.X, c.B.X), x1);
                    if(ol > 0)
                        total += ol;
                }
            }
            return total;
        }

        public static void TryDelete(DrawingView v)
        {
            if(v == null)
                return;
            try { v.Delete(); }
            catch { }
        }
    }

    /// <summary>
    /// Главный вид детали: ось детали вдоль горизонтали листа.
    /// Кандидаты перебираются по очереди; вид, в котором ось уходит в глубину, удаляется.
    /// Если у детали есть шпоночный паз, предпочитается вид, где видны обе кромки
    /// наибольшего паза; иначе остаётся первый подходящий вид.
    /// </summary>
    public static class ShaftViewSelector
    {
        private static readonly ViewOrientationTypeEnum[] Candidates =
        {
            ViewOrientationTypeEnum.kFrontViewOrientation,
            ViewOrientationTypeEnum.kTopViewOrientation,
            ViewOrientationTypeEnum.kBottomViewOrientation,
            ViewOrientationTypeEnum.kBackViewOrientation,
            ViewOrientationTypeEnum.kLeftViewOrientation,
            ViewOrientationTypeEnum.kRightViewOrientation
        };

        /// <summary>Создаёт и возвращает главный вид или null, если ни один кандидат не подошёл.
        /// Виды-кандидаты создаёт createBaseView.</summary>
        public static DrawingView AddShaftMainView(Sheet sheet, ShaftProfile prof, Point2d center,
			Func<ViewOrientationTypeEnum, double, DrawingView> createBaseView)
        {
            var sc = ViewCurves.ChooseScale(prof.Length, 2 * prof.MaxRadius, sheet.Width, sheet.Height);
            var len = prof.Length * sc;
            var dia = 2 * prof.MaxRadius * sc;
            var kw = prof.LargestKeyway();

            DrawingView fallback = null;
            foreach(var ov in Candidates)
            {
                var v = createBaseView(ov, sc);
                if(v == null)
                    continue;
                bool wellOriented;
                bool across;
                // The first out receives inPlane and the second receives the axis-off-vertical
                // result, so across means the view ray is perpendicular to the axis and
                // wellOriented means the axis is off the camera's up vector.
                if(!AxisInViewPlane(v, prof, out across, out wellOriented))
                {
                    var w0 = v.Width;
                    var h0 = v.Height;
                    // Size heuristic: width within 2% of the shaft length and height within 5% +
                    // 0.05 cm of the diameter.
                    wellOriented = Math.Abs(w0 - len) <= 0.02 * len &&
                                   Math.Abs(h0 - dia) <= 0.05 * dia + 0.05;
                    across = wellOriented ||
                             (Math.Abs(h0 - len) <= 0.02 * len && Math.Abs(w0 - dia) <= 0.05 * dia + 0.05);
                }
                if(!across)
                {
                    ViewCurves.TryDelete(v); // ось уходит в глубину: длина бы сжалась
                    continue;
                }
                if(!wellOriented)
                {
                    // Длина легла вертикально — поворачиваем вид на 90°.
                    try { v.Rotation = Math.PI / 2.0; }
                    catch(Exception) { }
                }
                // Set before KeywayVisible, which measures edges relative to view.Position.
                v.Position = center;
                if(kw == null)
                    return v;
                if(KeywayVisible(v, prof, kw))
                {
                    ViewCurves.TryDelete(fallback);
                    return v;
                }
                // At most one rejected view is kept. Later ones are deleted, and the kept one is
                // deleted once a view showing the keyway is found.
                if(fallback == null)
                    fallback = v;
                else
                    ViewCurves.TryDelete(v);
            }
            return fallback;
        }

        /// <summary>inPlane — ось детали параллельна плоскости просмотра (луч взгляда
        /// перпендикулярен оси); across — ось не совпадает с вертикалью камеры.
        /// False — камеру прочитать не удалось (тогда работает эвристика по габаритам).</summary>
        private static bool AxisInViewPlane(DrawingView view, ShaftProfile prof, out bool inPlane, out bool across)
        {
            inPlane = false;
            across = false;
            try
            {
                var cam = view.Camera;
                var lx = cam.Target.X - cam.Eye.X;
                var ly = cam.Target.Y - cam.Eye.Y;
                var lz = cam.Target.Z - cam.Eye.Z;
                var lm = Math.Sqrt(lx * lx + ly * ly + lz * lz);
                var ax = prof.Axis;
                var am = Math.Sqrt(ax[0] * ax[0] + ax[1] * ax[1] + ax[2] * ax[2]);
                // A degenerate camera or axis returns false, and the caller then falls back to the
                // size heuristic.
                if(lm < 1e-9 || am < 1e-9)
                    return false;
                // |cos(угол между лучом взгляда и осью детали)| ≈ 0 -> ось параллельна плоскости просмотра
                inPlane = Math.Abs(lx * ax[0] + ly * ax[1] + lz * ax[2]) / (lm * am) < 0.02;
                var up = cam.UpVector;
                // 0.70 is about cos 45.6°, so the axis must lean more than about 45° away from the
                // camera's up vector.
                across = Math.Abs(up.X * ax[0] + up.Y * ax[1] + up.Z * ax[2]) / am < 0.70;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Виден ли в виде шпоночный паз kw: обе его продольные кромки (на половине
        /// ширины паза от оси) перекрываются горизонтальными линиями вида на достаточной
        /// длине. Проверяются оба направления оси.</summary>
        private static bool KeywayVisible(DrawingView view, ShaftProfile prof, ShaftKeyway kw)
        {
            var s = view.Scale;
            var yAxis = view.Position.Y;
            var dy = 0.5 * kw.Width * s;
            var xLeft = view.Position.X - 0.5 * prof.Length * s;
            // 80% of the keyway length on the sheet, but at least 0.05 cm. Example: a 4 cm keyway
            // at scale 1 needs 3.2 cm on each edge.
            var required = Math.Max(0.8 * kw.Length * s, 0.05);
            var curves = ViewCurves.Collect(view);
            foreach(var flip in new[] { false, true })
            {
                // Same formula as AxisMap.X. Both directions are tried because the flip is not yet
                // known here.
                var xa = flip ? xLeft + (prof.AxialMax - kw.AxialStart) * s : xLeft + (kw.AxialStart - prof.AxialMin) * s;
                var xb = flip ? xLeft + (prof.AxialMax - kw.AxialEnd) * s : xLeft + (kw.AxialEnd - prof.AxialMin) * s;
                var x1 = Math.Min(xa, xb);
                var x2 = Math.Max(xa, xb);
                var top = Overlap(curves, yAxis + dy, x1, x2);
                var bottom = Overlap(curves, yAxis - dy, x1, x2);
                if(top >= required && bottom >= required)
                    return true;
            }
            return false;
        }

        private static double Overlap(List<ViewCurves.CurveInfo> curves, double y, double x1, double x2)
        {
            double total = 0;
            foreach(var c in curves)
            {
                if(!c.IsLine || Math.Abs(c.A.Y - c.B.Y) > ViewCurves.CurveTol)
                    continue;
                if(Math.Abs(c.A.Y - y) > ViewCurves.CurveTol)
                    continue;
                var ol = Math.Min(Math.Max(c.A.X, c.B.X), x2) - Math.Max(Math.Min(c.A.X, c.B.X), x1);
                if(ol > 0)
                    total += ol;
            }
            return total;
        }
    }

	/// <summary>
	/// Якорь шпоночного сечения: объекты геометрии паза, которые проецируются
	/// в эскиз сечения для привязки линии разреза.
	/// </summary>
	public sealed class KeywayAnchor
	{
		public object Mark1;
		public object Mark2;
	}

	/// <summary>
	/// Привязка линии разреза сечения к якорю паза.
	/// </summary>
	public static class KeywaySketchConstraints
	{
		/// <summary>Проецирует Mark1 якоря в эскиз sk и связывает полученную точку
		/// с линией разреза совпадением. False — якоря нет или привязать не удалось.</summary>
		public static bool Constrain(TransientGeometry tg, DrawingSketch sk, SketchLine cutLine,
			KeywayAnchor anchor)
		{
			if(anchor == null || anchor.Mark1 == null)
				return false;
			try
			{
				// Only a projection that yields a sketch point is accepted.
				SketchPoint sp2 = sk.AddByProjectingEntity(anchor.Mark1) as SketchPoint;
				if(sp2 == null)
					return false;
				sk.GeometricConstraints.AddCoincident((SketchEntity)sp2, (SketchEntity)cutLine);
				return true;
			}
			catch(Exception)
			{
				return false; // связь не обязательна, когда разместить якорь не удалось
			}
		}
	}

	/// <summary>
	/// Сечения по шпоночным пазам вала: размещение под главным видом,
	/// размеры ширины паза (с полем допуска) и глубины, центровая метка.
	/// </summary>
	public static class ShaftKeywaySections
	{
		/// <summary>Зазор от низа главного вида до первого ряда цепочки (см).</summary>
		private const double LenFirstGap = 6 * 0.1;
		/// <summary>Шаг рядов цепочки (см).</summary>
		private const double LenStep = 7 * 0.1;

		/// <summary>Наибольший диаметр сечения на листе (см).</summary>
		private const double MaxSectionDiaCm = 3.5;

		/// <summary>Поле допуска ширины паза.</summary>
		private const string KeywayWidthFit = "D10";

		/// <summary>Добавляет сечение под каждым шпоночным пазом (по порядку вдоль оси)
		/// и проставляет в нём размеры. Возвращает число сечений, получивших размеры.</summary>
		/// <param name="anchors">Якоря пазов для привязки линии разреза; может быть null.</param>
		public static int AddKeywaySections(Application app, Sheet sheet, DrawingView main,
			ShaftProfile prof, Func<DrawingView, Point2d, Point2d, Point2d, double, KeywayAnchor, DrawingView> createSection,
			Dictionary<ShaftKeyway, KeywayAnchor> anchors = null)
        {
            if(prof.Keyways.Count == 0)
                return 0;
            var tg = app.TransientGeometry;
            var sc = main.Scale;           // масштаб главного вида
            var yAxis = main.Position.Y;   // ось детали на листе
            var curves = ViewCurves.Collect(main);
            var map = ViewCurves.BuildMap(main, prof, curves);

            // Example: three or more shoulders give n = 3, so yBase = yTop − 0.6 − 1.4 = yTop −
            // 2.0 cm.
            var n = Math.Min(prof.ShoulderPositions().Count + 1, 3); // не больше трёх рядов
            var yTop = yAxis - prof.MaxRadius * sc; // низ главного вида
            var yBase = yTop - LenFirstGap - LenStep * (n - 1);

            // Если под главным видом уже есть размеры — опускаемся ниже самого нижнего.
            var lowest = LowestDimensionBelow(sheet, main, yTop);
            // Existing dimension text replaces the computed base. Only the 6 cm band searched by
            // LowestDimensionBelow is considered.
            if(lowest < double.MaxValue)
                yBase = lowest;

            var created = 0;
            // Каждое следующее сечение сдвигается вправо, чтобы не накрыть предыдущее.
            double prevX = double.MinValue;
            double prevR = 0;
            foreach(var kw in prof.Keyways.OrderBy(k => k.CenterAxial))
            {
                var sc2 = ChooseSectionScale(kw.ShaftRadius, sc);
                var r = kw.ShaftRadius * sc2;
                var xc = map.X(kw.CenterAxial);
                var xLast = xc; // место центра сечения
                if(prevX > double.MinValue)
                    xLast = Math.Max(xLast, prevX + prevR + r + 2);
                // 1.5 + 1.2 cm gaps around the section. BandCm reserves the same 2.7 cm, so change
                // them together.
                var yLast = yBase - 1.5 - r - 1.2;
                prevX = xLast;
                prevR = r;
                KeywayAnchor anchor = null;
                if(anchors != null)
                    anchors.TryGetValue(kw, out anchor);
                // The cut line uses the main-view scale and reaches 0.4 cm beyond the shaft
                // outline on both sides.
                var wc = kw.ShaftRadius * sc;
                var yWL = yAxis - (wc + 0.4);
                var yWR = yAxis + (wc + 0.4);
                DrawingView sec = null;
                // A failed section counts as not created, and the loop moves on to the next
                // keyway.
                try { sec = createSection(main, tg.CreatePoint2d(xc, yWL), tg.CreatePoint2d(xc, yWR), tg.CreatePoint2d(xLast, yLast), sc2, anchor); }
                catch(Exception) { }
                if(sec != null && DimensionSection(sheet, tg, sec, kw, sc2))
                    created++;
            }
            return created;
        }

        /// <summary>Размеры сечения: находит дуги радиуса вала и линию дна паза (длина —
        /// ширина паза, удаление от центра — FloorOffset, перпендикулярна радиусу),
        /// ставит размер ширины с полем допуска, размер от дна паза до противоположной
        /// стороны вала и центровую метку. True — поставлен хотя бы один размер.</summary>
        private static bool DimensionSection(Sheet sheet, TransientGeometry tg, DrawingView sec,
            ShaftKeyway kw, double sc)
        {
            var curves = ViewCurves.Collect(sec);
            var r = kw.ShaftRadius * sc;
            var wc = kw.Width * sc;
            var dc = kw.FloorOffset * sc;
            var arcs = new List<ViewCurves.CurveInfo>();
            Point2d center = null;
            foreach(var c in curves)
                if(c.Arc != null && Math.Abs(c.Arc.Radius - r) <= 0.02 + 0.02 * r)
                {
                    arcs.Add(c);
                    if(center == null)
                        center = c.Arc.Center;
                }
            if(center == null)
                return false;

            ViewCurves.CurveInfo pLine = null;
            var pLen = 0.0;
            foreach(var c in curves)
            {
                if(!c.IsLine)
                    continue;
                var len = Dist(c.A, c.B);
                if(len < 1e-6 || Math.Abs(len - wc) > 0.02 + 0.03 * wc)
                    continue;
                var m = Mid(c.A, c.B);
                var dist = Dist(m, center);
                // A floor whose midpoint lies at the centre (offset 0) is never matched.
                if(dist < 1e-6 || Math.Abs(dist - dc) > 0.02 + 0.03 * dc)
                    continue;
                var dot = (c.B.X - c.A.X) * (m.X - center.X) + (c.B.Y - c.A.Y) * (m.Y - center.Y);
                // Requires the line to be perpendicular to the radius through its midpoint, with
                // |cos| ≤ 0.05.
                if(Math.Abs(dot / (len * dist)) > 0.05)
                    continue;
                pLine = c;
                pLen = dist;
                break;
            }
            if(pLine == null)
                return false;
            var mid = Mid(pLine.A, pLine.B);
            // Unit vector from the section centre toward the keyway floor.
            var tx = (mid.X - center.X) / pLen;
            var ty = (mid.Y - center.Y) / pLen;

            var ok = false;
            try
            {
                var gi = sheet.CreateGeometryIntent(pLine.Curve, PointIntentEnum.kStartPointIntent);
                var gi2 = sheet.CreateGeometryIntent(pLine.Curve, PointIntentEnum.kEndPointIntent);
                // Width text sits 1.2 cm outside the outline, on the keyway side.
                var tp = tg.CreatePoint2d(center.X + tx * (r + 1.2), center.Y + ty * (r + 1.2));
                var lin = sheet.DrawingDimensions.GeneralDimensions.AddLinear(tp, gi, gi2, DimensionTypeEnum.kAlignedDimensionType, true);
                ApplyWidthFit(lin, KeywayWidthFit);
                ok = true;
            }
            catch(Exception)
            {
            }

            try
            {
                // Точка вала напротив дна паза: середина дуги, если она там; иначе точка на дуге, которая её содержит.
                var pOpp = tg.CreatePoint2d(center.X - tx * r, center.Y - ty * r);
                ViewCurves.CurveInfo arc = arcs.FirstOrDefault(a => Dist(ArcMid(a.Arc), pOpp) < 0.02);
                var exact = arc != null;
                if(arc == null)
                    arc = arcs.FirstOrDefault(a => ArcContains(a.Arc, pOpp));
                if(arc != null)
                {
                    var gi3 = exact ? sheet.CreateGeometryIntent(arc.Curve, PointIntentEnum.kMidPointIntent)
                        : sheet.CreateGeometryIntent(arc.Curve, pOpp);
                    var gi4 = sheet.CreateGeometryIntent(pLine.Curve, PointIntentEnum.kMidPointIntent);
                    // Текст размера — сбоку от сечения, на середине между дном паза и противоположной стороной.
                    var nx = -ty; var ny = tx;
                    // Along t the floor is at dc and the far side at −r. Example: r 1.5 and dc 1.0
                    // give −0.25, the midpoint between them.
                    var eqPos = (dc - r) / 2.0;
                    // Offset 1.4 cm sideways from the outline so the text does not overlap the
                    // width dimension.
                    var tp2 = tg.CreatePoint2d(center.X + nx * (r + 1.4) + tx * eqPos, center.Y + ny * (r + 1.4) + ty * eqPos);
                    sheet.DrawingDimensions.GeneralDimensions.AddLinear(tp2, gi3, gi4, DimensionTypeEnum.kAlignedDimensionType, true);
                    ok = true;
                }
            }
            catch(Exception)
            {
            }

            try
            {
                // The centre mark goes on the largest arc or circle. Its failure does not affect
                // the result.
                ViewCurves.CurveInfo circle = null;
                foreach(var c in curves)
                    if(c.Radius > 0)
                    {
                        if(circle == null || c.Radius > circle.Radius)
                            circle = c;
                    }
                if(circle != null)
                {
                    var gi = sheet.CreateGeometryIntent(circle.Curve);
                    sheet.Centermarks.Add(gi, true, true);
                }
            }
            catch(Exception)
            {
            }

            // True if either dimension was placed. The centre mark alone does not count.
            return ok;
        }

        /// <summary>Середина дуги.</summary>
        private static Point2d ArcMid(Arc2d arc)
        {
            var th = arc.StartAngle + 0.5 * arc.SweepAngle;
            // Copy yields a new Point2d without needing TransientGeometry.
            var p = arc.Center.Copy();
            p.X = arc.Center.X + arc.Radius * Math.Cos(th);
            p.Y = arc.Center.Y + arc.Radius * Math.Sin(th);
            return p;
        }

        /// <summary>Поле допуска на размере ширины паза; если задать посадку не удалось —
        /// поле дописывается к тексту размера.</summary>
        private static void ApplyWidthFit(LinearGeneralDimension dim, string fit)
        {
            if(dim == null || string.IsNullOrEmpty(fit))
                return;
            try
            {
                // On success the text fallback below is skipped.
                dim.Tolerance.SetToFits(ToleranceTypeEnum.kLimitsFitsShowTolerance, fit, "");
                return;
            }
            catch(Exception) { }
            try
            {
                // Fallback: the fit is appended after the measured value.
                dim.Text.FormattedText = "<DimensionValue/> " + fit;
            }
            catch(Exception) { }
        }

        /// <summary>Высота полосы листа под сечения пазов (см): наибольший диаметр
        /// сечения плюс зазоры.</summary>
        internal static double BandCm(ShaftProfile prof, double mainScale)
        {
            double maxR = 0;
            foreach(var kw in prof.Keyways)
                maxR = Math.Max(maxR, 2 * kw.ShaftRadius * ChooseSectionScale(kw.ShaftRadius, mainScale));
            // 2.7 cm matches the 1.5 + 1.2 gaps used when placing sections.
            return 2.7 + maxR;
        }

        /// <summary>Наименьший нижний край текстов размеров в полосе до 6 см под yBottom
        /// в пределах ширины главного вида; double.MaxValue, если таких нет.</summary>
        private static double LowestDimensionBelow(Sheet sheet, DrawingView main, double yBottom)
        {
            var xLeft = main.Left - 0.5;
            var xRight = main.Left + main.Width + 0.5;
            var y = double.MaxValue;
            foreach(DrawingDimension d in sheet.DrawingDimensions)
                try
                {
                    var box = d.Text.RangeBox;
                    var cx = 0.5 * (box.MinPoint.X + box.MaxPoint.X);
                    // Only text whose centre lies within the view width ±0.5 cm, and which sits
                    // wholly in the 6 cm band below yBottom, is considered. Dimensions that throw
                    // are skipped.
                    if(cx < xLeft || cx > xRight || box.MaxPoint.Y > yBottom || box.MinPoint.Y < yBottom - 6)
                        continue;
                    y = Math.Min(y, box.MinPoint.Y);
                }
                catch(Exception) { }
            return y;
        }

        /// <summary>Масштаб сечения: самый крупный из стандартных, где диаметр
        /// не превышает MaxSectionDiaCm, но не мельче масштаба главного вида;
        /// если такого нет — масштаб главного вида.</summary>
        private static double ChooseSectionScale(double radiusCm, double mainScale)
        {
            var d = 2 * radiusCm;
            foreach(var s in ViewCurves.StdScales)
            {
                // Scales are descending, so nothing finer than the main view is tried. Example:
                // radius 0.3 with main scale 1 gives 5, since 0.6·5 = 3 ≤ 3.5.
                if(s < mainScale - 1e-9)
                    break;
                if(d * s <= MaxSectionDiaCm)
                    return s;
            }
            return mainScale;
        }

        private static bool ArcContains(Arc2d arc, Point2d p)
        {
            var a = Math.Atan2(p.Y - arc.Center.Y, p.X - arc.Center.X);
            var a0 = arc.StartAngle;
            var sw = arc.SweepAngle;
            if(sw < 0)
            {
                // A negative sweep is turned into the same arc with a positive sweep.
                a0 += sw;
                sw = -sw;
            }
            var d = (a - a0) % (2 * Math.PI);
            // C# % keeps the sign of the dividend, so negative angles are shifted into [0, 2π).
            if(d < 0)
                d += 2 * Math.PI;
            return d <= sw + 1e-6;
        }

        private static double Dist(Point2d a, Point2d b)
        {
            var dx = a.X - b.X;
            var dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private static Point2d Mid(Point2d a, Point2d b)
        {
            var p = a.Copy();
            p.X = 0.5 * (a.X + b.X);
            p.Y = 0.5 * (a.Y + b.Y);
            return p;
        }
    }
}
