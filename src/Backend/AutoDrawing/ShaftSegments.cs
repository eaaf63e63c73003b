using System;
using Inventor;
using Math = System.Math;

// ReSharper disable once CheckNamespace
namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Тип сегмента профиля вала: цилиндр, конус (фаска) или тор (галтель).
    /// </summary>
    public enum ShaftSegmentType
    {
        Cylinder,
        Cone,
        Fillet
    }

    /// <summary>
    /// Сегмент радиального профиля детали типа «вал».
    /// </summary>
    public sealed class ShaftSegment
    {
        public ShaftSegmentType Type;

        /// <summary>Осевые координаты (см, в системе координат детали).</summary>
        public double AxialStart;
        public double AxialEnd;

        /// <summary>Радиусы (см) на концах сегмента.</summary>
        public double RadiusStart;
        public double RadiusEnd;

        /// <summary>Радиус галтели или желоба (см).</summary>
        public double FilletRadius;

        /// <summary>Сегмент — проточка.</summary>
        public bool IsUndercut;

        public double Length
        {
            get { return AxialEnd - AxialStart; }
        }

        /// <summary>Наибольший радиус сегмента (см).</summary>
        public double MaxRadius
        {
            // For a cone this is the larger end, so the diameter string always shows the bigger
            // size.
            get { return Math.Max(RadiusStart, RadiusEnd); }
        }

        /// <summary>Диаметр в мм (для ⌀-строки).</summary>
        public double DiameterMm
        {
            // Radius in cm to diameter in mm: ×2 for diameter and ×10 for cm→mm, so a radius of
            // 1.25 cm gives 25 mm.
            get { return MaxRadius * 20.0; }
        }
    }

    /// <summary>
    /// Шпоночный паз вала: осевой диапазон, ширина, положение дна относительно оси.
    /// </summary>
    public sealed class ShaftKeyway
    {
        /// <summary>Осевые координаты концов паза (см).</summary>
        public double AxialStart;
        public double AxialEnd;

        /// <summary>Концы паза скруглены.</summary>
        public bool RoundedEnds;

        /// <summary>Ширина паза (см).</summary>
        public double Width;

        /// <summary>Расстояние от оси вала до дна паза (см).</summary>
        public double FloorOffset;

        public double Lateral;
        public double ShaftRadius;

        /// <summary>Площадь плоского дна паза (см²).</summary>
        public double FloorArea;

        /// <summary>
        /// Has three components from creation, so indexing 0..2 never needs a null check.
        /// </summary>
        public double[] Dir = new double[3];

        public double Length
        {
            get { return AxialEnd - AxialStart; }
        }

        /// <summary>Осевая координата середины паза.</summary>
        public double CenterAxial
        {
            get { return 0.5 * (AxialStart + AxialEnd); }
        }

        /// <summary>Глубина паза t₁ — от поверхности вала до дна паза.</summary>
        public double DepthT1
        {
            // Example: shaft radius 1.5 cm and floor 1.0 cm from the axis give a depth of 0.5 cm.
            get { return ShaftRadius - FloorOffset; }
        }

        /// <summary>Расстояние от дна паза до противоположной стороны вала.</summary>
        public double OppositeToFloor
        {
            // Example: 1.5 + 1.0 = 2.5 cm from the keyway floor across the axis to the far
            // surface.
            get { return ShaftRadius + FloorOffset; }
        }
    }

    /// <summary>
    /// Резьбовой участок вала.
    /// </summary>
    public sealed class ShaftThread
    {
        public string Designation;
        public double AxialStart;
        public double AxialEnd;
        public double Radius;
        public bool RightHanded;

        /// <summary>Резьба занимает сегмент целиком.</summary>
        public bool CoversFullSegment;

        /// <summary>Длина резьбы (см); 0 — не задана.</summary>
        public double ThreadLengthCm;

        public double Length
        {
            get { return AxialEnd - AxialStart; }
        }

        /// <summary>Длина резьбы в мм; 0 — не задана.</summary>
        public double ThreadLengthMm
        {
            // Zero stays zero, so "not set" survives the conversion.
            get { return ThreadLengthCm * 10.0; }
        }

        /// <summary>Диаметр в мм.</summary>
        public double DiameterMm
        {
            get { return Radius * 20.0; }
        }
    }
}
