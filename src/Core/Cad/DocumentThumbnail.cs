/*
 * Produces a bounded-size preview image of a CAD document in two ways: Get reads the document's
 * stored thumbnail through a property looked up by reflection, and Render draws the model from an
 * isometric camera into a temporary PNG. Both paths return null instead of throwing. Both finish
 * in ScaleToFit, which draws into a new bitmap so the caller owns the result and the source can be
 * disposed.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using Inventor;

namespace BrareTro.Cad
{
    public static class DocumentThumbnail
    {
        /// <summary>
        /// The lookup runs once per process, and _thumbnailPropertyResolved records that it ran, so
        /// a property that does not exist (null) is not searched for again on every call.
        /// </summary>
        private static PropertyInfo _thumbnailProperty;
        private static bool _thumbnailPropertyResolved;

        public static Image Get(Document document, int maxWidth, int maxHeight)
        {
            if (document == null || maxWidth <= 0 || maxHeight <= 0) { return null; }

            var picture = ReadThumbnailPicture(document);
            if (picture == null) { return null; }

            var source = Ui.PictureDispConverter.ToImage(picture);
            if (source == null) { return null; }

            try
            {
                return ScaleToFit(source, maxWidth, maxHeight);
            }
            finally
            {
                // ScaleToFit has copied the pixels into its own bitmap, so the converted source is
                // disposed here even if scaling throws.
                source.Dispose();
            }
        }

        private static object ReadThumbnailPicture(Document document)
        {
            try
            {
                // The property is read late and the value is converted at the single
                // converter rather than trusted here.
                if (!_thumbnailPropertyResolved)
                {
                    _thumbnailProperty = typeof(Document).GetProperty("Thumbnail");
                    _thumbnailPropertyResolved = true;
                }
                return _thumbnailProperty == null ? null : _thumbnailProperty.GetValue(document, null);
            }
            catch (Exception) { return null; }
        }

        public static Image Render(Application application, Document document, int maxWidth, int maxHeight)
        {
            if (application == null || document == null || maxWidth <= 0 || maxHeight <= 0) { return null; }

            // Only part and assembly documents yield a scene object, so every other document type
            // ends here with null.
            var sceneObject = SceneObject(document);
            if (sceneObject == null) { return null; }

            // Never pull a visible view out from under someone who is working in it.
            if (HasOpenWindow(document)) { return null; }

            // A fresh GUID on each call keeps repeated or overlapping renders from writing to the
            // same temp file.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "braretro_preview_" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                var camera = application.TransientObjects.CreateCamera();
                camera.SceneObject = sceneObject;
                camera.ViewOrientationType = ViewOrientationTypeEnum.kIsoTopRightViewOrientation;
                camera.Fit();
                camera.ApplyWithoutTransition();

                var white = application.TransientObjects.CreateColor(255, 255, 255, 1);
                // White is passed for both background arguments, so the saved image has a plain
                // white backdrop.
                camera.SaveAsBitmap(path, maxWidth, maxHeight, white, white);

                if (!System.IO.File.Exists(path)) { return null; }
                // The bytes are read into memory first so no handle on the temp file stays open
                // and the finally block can delete it. The stream only has to live until
                // ScaleToFit has copied the image.
                using (var stream = new MemoryStream(System.IO.File.ReadAllBytes(path)))
                using (var raw = Image.FromStream(stream))
                {
                    return ScaleToFit(raw, maxWidth, maxHeight);
                }
            }
            catch (Exception) { return null; }
            finally
            {
                // Cleanup runs after success and after failure, and a failed delete is swallowed
                // so it cannot replace the result.
                try { if (System.IO.File.Exists(path)) { System.IO.File.Delete(path); } }
                catch (Exception) { }
            }
        }

        private static bool HasOpenWindow(Document document)
        {
            // Unknown counts as open, so a document whose windows cannot be counted is
            // left alone rather than put up on screen.
            try { return document.Views.Count > 0; } catch (Exception) { return true; }
        }

        private static object SceneObject(Document document)
        {
            try
            {
                var part = document as PartDocument;
                if (part != null) { return part.ComponentDefinition; }

                var assembly = document as AssemblyDocument;
                if (assembly != null) { return assembly.ComponentDefinition; }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Shrinks the image to fit maxWidth by maxHeight, keeping the aspect ratio and never
        /// enlarging it. For example, 800x600 into 200x200 gives a scale of min(0.25, 0.333) = 0.25
        /// and a 200x150 image, while 100x50 gives 2, which is capped to 1, so it stays 100x50.
        /// Each side is at least one pixel.
        /// </summary>
        private static Image ScaleToFit(Image source, int maxWidth, int maxHeight)
        {
            var scale = Math.Min(maxWidth / (double)source.Width, maxHeight / (double)source.Height);
            if (scale > 1d) { scale = 1d; }
            var width = Math.Max(1, (int)Math.Round(source.Width * scale));
            var height = Math.Max(1, (int)Math.Round(source.Height * scale));

            var result = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.DrawImage(source, 0, 0, width, height);
            }
            return result;
        }
    }
}
