using System.IO;
using System;
using System.Text.RegularExpressions;
using BrareTro.Ui;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// What a part's solids show, used to tell which parts and assemblies are
    /// drawn at all.
    ///
    /// Standard or bought-in parts get no drawing. Inventor keeps no flag that
    /// says so, so a part is judged by its solids: how many of meaningful size
    /// it has, how its faces are shaped, and whether a body was imported and
    /// left as it came. The tests are about what a body carries, never about a
    /// name found anywhere.
    /// </summary>
    public struct PartShape
    {
        public int Faces;
        public int Cylinders;
        public int Cones;
        public int FreeForm;
        public int Splines;
        public bool Imported;

        /// <summary>Solids of meaningful size — small helper bodies do not count.</summary>
        public int Bodies;

        public int Curved { get { return Cylinders + Cones + FreeForm; } }
        public int Shaped { get { return Cones + FreeForm; } }
    }

    public static class DrawingEligibility
    {
        // What counts as the bought-in shape.
        // Constants are internal so the regression test derives its threshold
        // boundary cases from the policy it enforces.

        /// <summary>Imported bodies shaped like a moulded part have at least 8 conical or free-form faces.</summary>
        internal const int ImportedShapedFaces = 8;

        /// <summary>A part of this many solids is several pieces, not one drawable plate.</summary>
        internal const int ManyBodies = 3;

        /// <summary>Free-form faces, when freeformness (not parametric modelling) is what made a part not drawable.</summary>
        internal const int MostlyFreeFormFaces = 20;

        /// <summary>Cylinders + cones + free-form faces.</summary>
        internal const int VeryCurvedFaces = 125;

        /// <summary>Cones + free-form faces a very curved part must also have to count as bought in.</summary>
        internal const int VeryCurvedShapedFaces = 30;

        /// <summary>A body this much smaller than the part's main body is a helper, not a piece of the shape.</summary>
        private const double SmallBodyFraction = 0.2;  // of the main body's box diagonal

        /// <summary>True when a file name says the part is bought-in or standard.</summary>
        public static bool NamedAsStandard(string name)
        {
            return !string.IsNullOrEmpty(name) && StandardName.IsMatch(name);
        }

        /// <summary>
        /// A part like a moulded rubber buffer — several bodies, and bodies
        /// keeping the surfaces they were imported with — is bought in, drawn
        /// by nobody. The counts below come from how such a part looks, not
        /// from any of its names.
        /// </summary>
        public static bool LooksBoughtIn(PartShape shape)
        {
            if (shape.Bodies >= ManyBodies) return true;

            // An imported body that still carries conical and free-form faces
            // is the bought-in part as it came.
            if (shape.Imported && shape.Shaped >= ImportedShapedFaces)
                return true;

            // A solid that is mostly free-form is a moulded part, whatever its
            // browser says.
            if (shape.FreeForm >= MostlyFreeFormFaces && shape.FreeForm * 2 >= shape.Faces)
                return true;

            // A part defined by spline surfaces is not drawn either, even when
            // its bodies come up as solids. Only the spline surfaces' own faces
            // count.
            if (shape.Splines > 0 && shape.Splines * 2 >= shape.Faces)
                return true;

            // Very curved surfaces together with many conical and free-form
            // faces. Plain cylinders alone do not make a part bought in.
            return shape.Curved >= VeryCurvedFaces
                && shape.Shaped >= VeryCurvedShapedFaces;
        }

        /// <summary>
        /// Why no drawing is made for this document, or null when it is
        /// drawable. The reason goes to the log, so the run says why a part got
        /// no drawing instead of simply passing it by.
        /// </summary>
        public static string WhyNotDrawn(Document model)
        {
            if (model is AssemblyDocument assembly)
                return WhyAssemblyNotDrawn(assembly);

            var part = model as PartDocument;
            if (part == null)
                return null;

            string source;
            if (MirroredParts.TryGetSource(part, out source))
                return UiLanguage.F(
                    "{0} is the mirrored copy of {1}: it is shown on that part's drawing, not drawn on its own.",
                    part.DisplayName, System.IO.Path.GetFileName(source));

            try
            {
                // Sheet metal is cut from sheet stock and drawn like any other
                // plate, whatever its shape.
                if (part.ComponentDefinition is SheetMetalComponentDefinition)
                    return null;
                if (part.ComponentDefinition.IsContentMember || NamedAsStandard(part.DisplayName))
                    return UiLanguage.F("{0} is a standard part. No drawing was made.", part.DisplayName);

                PartShape shape = Read(part.ComponentDefinition);
                if (!LooksBoughtIn(shape))
                    return null;
                return UiLanguage.F(
                    "{0} looks like a standard or moulded part: {1} faces, {2} of them curved. No drawing was made.",
                    part.DisplayName, shape.Faces, shape.Curved);
            }
            catch (Exception)
            {
                return null;   // when in doubt, draw it
            }
        }

        /// <summary>
        /// An assembly is drawn unless every part in it is standard or
        /// moulded. One drawable part in it makes it a drawn assembly.
        /// </summary>
        private static string WhyAssemblyNotDrawn(AssemblyDocument assembly)
        {
            try
            {
                int parts = 0;
                foreach (object obj in assembly.AllReferencedDocuments)
                {
                    var part = obj as PartDocument;
                    if (part == null) continue;
                    parts++;
                    PartComponentDefinition def = part.ComponentDefinition;
                    // A sheet metal part is drawn — and one drawn part gives its
                    // assembly a drawing too.
                    if (def is SheetMetalComponentDefinition)
                        return null;
                    // An assembly of standard and moulded parts is a purchased
                    // set — a valve, a pump — and stays undrawn with them, while
                    // one drawn part in it keeps the drawing.
                    if (!def.IsContentMember && !LooksBoughtIn(Read(def)))
                        return null;
                }
                return parts > 0
                    ? UiLanguage.F("{0} is made only of standard or moulded parts. No drawing was made.", assembly.DisplayName)
                    : null;
            } catch (Exception) { return null; }
        }

        private static double Diagonal(SurfaceBody body)
        {
            try
            {
                Box box = body.RangeBox;
                return box.MinPoint.DistanceTo(box.MaxPoint);
            }
            catch { return double.MaxValue; }
        }

        private static PartShape Read(PartComponentDefinition definition)
        {
            var shape = new PartShape();
            double largest = 0;
            foreach (SurfaceBody body in definition.SurfaceBodies)
                if (body.IsSolid) largest = Math.Max(largest, Diagonal(body));
            foreach (SurfaceBody body in definition.SurfaceBodies)
            {
                if (body.IsSolid && Diagonal(body) >= SmallBodyFraction * largest)
                    shape.Bodies++;
                foreach (Face face in body.Faces)
                {
                    shape.Faces++;
                    switch (face.SurfaceType)
                    {
                        case SurfaceTypeEnum.kCylinderSurface: shape.Cylinders++; break;
                        case SurfaceTypeEnum.kConeSurface: shape.Cones++; break;
                        case SurfaceTypeEnum.kBSplineSurface: shape.FreeForm++; shape.Splines++; break;
                        case SurfaceTypeEnum.kPlaneSurface: break;
                        default: shape.FreeForm++; break;
                    }
                }
            }
            shape.Imported = definition.Features.NonParametricBaseFeatures.Count > 0;
            return shape;
        }

        private static readonly Regex StandardName = new Regex(
            @"(?<![A-Za-z])(DIN|ISO|EN|ANSI|ASME|JIS)[\s_\-]?\d{2,5}(?!\d)",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    }
}
