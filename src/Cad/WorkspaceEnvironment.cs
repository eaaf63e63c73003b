/*
 * Reads and changes the viewport settings of a running Inventor session and writes screenshots of
 * its active view. Apply walks a WorkProfile through a fixed chain of per-setting steps. Each step
 * skips fields left unset and records success or failure in one shared ProfileApplyResult, so a
 * single failing setting never stops the rest. The capture methods validate their inputs, create
 * the output folder if needed, name files from the active document and a timestamp to the second,
 * and save through SaveAsBitmapWithOptions. The multi-corner and cover captures move the shared
 * camera, so they snapshot it with CameraState first and put it back in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using Inventor;
using BrareTro.Settings;
using BrareTro.Ui;
using Path = System.IO.Path;

namespace BrareTro.Cad
{
    /// <summary>
    /// Colour schemes, backgrounds, perspective, zoom-to-fit and screenshots
    /// on the live <see cref="Application"/>/<see cref="View"/> interop.
    /// </summary>
    public sealed class WorkspaceEnvironment
    {
        /// <summary>
        /// Every member works through this one application object, so a null one is rejected here
        /// rather than at the first property access.
        /// </summary>
        public WorkspaceEnvironment(Inventor.Application application)
        {
            if (application == null) throw new System.ArgumentNullException("application");
            _application = application;
        }

        /// <summary>
        /// The four corners are captured in this order. The back corners reuse the two front
        /// orientations and set FromBehind, so CaptureIsometricSet turns the camera half-way round
        /// after applying them. For example, IsoTopBackLeft is the top-right iso view seen from the
        /// opposite side.
        /// </summary>
        private static readonly IsoCorner[] IsoCorners = new IsoCorner[]
        {
            new IsoCorner("IsoTopFrontRight", ViewOrientationTypeEnum.kIsoTopRightViewOrientation, false),
            new IsoCorner("IsoTopFrontLeft",  ViewOrientationTypeEnum.kIsoTopLeftViewOrientation,  false),
            new IsoCorner("IsoTopBackLeft",   ViewOrientationTypeEnum.kIsoTopRightViewOrientation, true),
            new IsoCorner("IsoTopBackRight",  ViewOrientationTypeEnum.kIsoTopLeftViewOrientation,  true),
        };

        /// <summary>One corner-view of the 4-corner capture set.</summary>
        private sealed class IsoCorner
        {
            public IsoCorner(string name, ViewOrientationTypeEnum orientation, bool fromBehind)
            {
                Name = name;
                Orientation = orientation;
                FromBehind = fromBehind;
            }
            /// <summary>
            /// Used as the suffix of the captured file name, so it must stay distinct across the
            /// four corners.
            /// </summary>
            public string Name { get; }
            public ViewOrientationTypeEnum Orientation { get; }
            /// <summary>When set, the camera is turned 180° about the up axis
            /// after the orientation is applied.</summary>
            public bool FromBehind { get; }
        }

        /// <summary>
        /// The live interop application shared by every method. Nothing here caches settings, so
        /// each call reads the current state.
        /// </summary>
        private readonly Inventor.Application _application;

        /// <summary>Every colour scheme the installation offers, resolved
        /// defensively per item.</summary>
        public IReadOnlyList<string> GetColorSchemeNames()
        {
            var names = new List<string>();
            try
            {
                // The outer try covers failure to reach or enumerate the collection, and the inner
                // one covers a single scheme whose name can't be read. In either case the names
                // gathered so far are returned, which may be an empty list.
                foreach (ColorScheme scheme in _application.ColorSchemes)
                {
                    try { names.Add(scheme.Name); }
                    catch (System.Exception) { /* one borked entry */ }
                }
            }
            catch (System.Exception) { /* best-effort enumeration */ }
            return names;
        }

        /// <summary>Name of the active colour scheme, or null when it cannot be
        /// determined.</summary>
        public string GetActiveColorSchemeName()
        {
            // Any failure, including a missing active scheme, comes back as null rather than an
            // exception, which lets DescribeCurrentState simply leave the scheme out.
            try { return _application.ActiveColorScheme.Name; }
            catch (System.Exception) { return null; }
        }

        /// <summary>One human-readable line describing the live viewport
        /// state. Never creates anything.</summary>
        public string DescribeCurrentState()
        {
            // Each probe below adds at most one part and is wrapped separately, so a failing probe
            // drops only its own part. With no readable scheme and no active view, but a dark
            // frame and smooth quality, the result is "dark · smooth".
            var parts = new List<string>();

            string scheme = GetActiveColorSchemeName();
            if (!string.IsNullOrEmpty(scheme)) parts.Add(scheme);

            try
            {
                // Only the dark frame theme counts as dark; any other frame colour value is
                // reported as light.
                parts.Add(_application.ColorSchemes.ApplicationFrameColor
                          == ApplicationFrameColorTypeEnum.kDarkSceneApplicationFrameColorTheme
                    ? "dark" : "light");
            }
            catch (System.Exception) { /* best-effort */ }

            try { parts.Add(Humanize(_application.DisplayOptions.DisplayQuality)); }
            catch (System.Exception) { /* best-effort */ }

            try
            {
                // Projection is read from the active view's camera, so with no view open this part
                // is left out.
                View view = _application.ActiveView;
                if (view != null)
                    parts.Add(view.Camera.Perspective ? "perspective" : "orthographic");
            }
            catch (System.Exception) { /* best-effort */ }

            // The fallback text appears only when every probe failed or contributed nothing.
            return (parts.Count == 0) ? "(no active view)" : string.Join(" · ", parts);
        }

        private static string Humanize(DisplayQualityEnum quality)
        {
            // Rough, medium and smoother map to their own names; every other quality value, the
            // smooth one included, is shown as "smooth".
            switch (quality)
            {
                case DisplayQualityEnum.kRoughDisplayQuality: return "rough";
                case DisplayQualityEnum.kMediumDisplayQuality: return "medium";
                case DisplayQualityEnum.kSmootherDisplayQuality: return "smoother";
                default: return "smooth";
            }
        }

        /// <summary>
        /// Applies every populated field of <paramref name="profile"/> in
        /// sequence, continuing past individual failures — one unavailable
        /// scheme must not abort the rest.
        /// </summary>
        public ProfileApplyResult Apply(WorkProfile profile)
        {
            // A null profile yields an empty result rather than an exception.
            var result = new ProfileApplyResult();
            if (profile == null) return result;

            // The order is fixed. The application-wide settings (scheme, background, frame theme,
            // quality, textures) go first, then the three steps that need the active view.
            // Zoom-to-fit runs last so it frames the model after the projection has changed.
            ApplyColorScheme(profile, result);
            ApplyBackground(profile, result);
            ApplyTheme(profile, result);
            ApplyDisplayQuality(profile, result);
            ApplyTextures(profile, result);
            ApplyDisplayMode(profile, result);
            ApplyPerspective(profile, result);
            ApplyZoomToFit(profile, result);

            return result;
        }

        private void ApplyColorScheme(WorkProfile profile, ProfileApplyResult result)
        {
            // A blank or whitespace name means the scheme is left as it is. An unknown name makes
            // the indexer throw, which is recorded as a failure that names the scheme.
            if (string.IsNullOrWhiteSpace(profile.ColorSchemeName)) return;
            try
            {
                _application.ColorSchemes[profile.ColorSchemeName].Activate();
                result.Success(UiLanguage.T("colour scheme"));
            }
            catch (System.Exception ex)
            {
                result.Failure("colour scheme '" + profile.ColorSchemeName + "'",
                               ex.Message);
            }
        }

        private void ApplyBackground(WorkProfile profile, ProfileApplyResult result)
        {
            // Unset means keep the current background; a set value goes through ToBackgroundType.
            if (!profile.Background.HasValue) return;
            try
            {
                _application.ColorSchemes.BackgroundType =
                    ToBackgroundType(profile.Background.Value);
                result.Success(UiLanguage.T("background"));
            }
            catch (System.Exception ex)
            {
                result.Failure("background", ex.Message);
            }
        }

        /// <summary>Sets the application frame to dark for the dark theme and
        /// to light otherwise.</summary>
        private void ApplyTheme(WorkProfile profile, ProfileApplyResult result)
        {
            if (!profile.Theme.HasValue) return;
            try
            {
                // Any theme value other than Dark, not only an explicit light one, selects the
                // light frame.
                _application.ColorSchemes.ApplicationFrameColor =
                    profile.Theme.Value == AppTheme.Dark
                        ? ApplicationFrameColorTypeEnum.kDarkSceneApplicationFrameColorTheme
                        : ApplicationFrameColorTypeEnum.kLightSceneApplicationFrameColorTheme;
                result.Success(UiLanguage.T("theme"));
            }
            catch (System.Exception ex)
            {
                result.Failure("theme", ex.Message);
            }
        }

        private void ApplyDisplayQuality(WorkProfile profile, ProfileApplyResult result)
        {
            if (!profile.Quality.HasValue) return;
            try
            {
                _application.DisplayOptions.DisplayQuality =
                    ToDisplayQuality(profile.Quality.Value);
                result.Success(UiLanguage.T("display quality"));
            }
            catch (System.Exception ex)
            {
                result.Failure("display quality", ex.Message);
            }
        }

        private void ApplyTextures(WorkProfile profile, ProfileApplyResult result)
        {
            if (!profile.Textures.HasValue) return;
            try
            {
                // The nullable bool separates "leave as is" (null) from switching textures off
                // (false).
                _application.DisplayOptions.AreTexturesOn = profile.Textures.Value;
                result.Success(UiLanguage.T("textures"));
            }
            catch (System.Exception ex)
            {
                result.Failure("textures", ex.Message);
            }
        }

        private void ApplyDisplayMode(WorkProfile profile, ProfileApplyResult result)
        {
            if (!profile.DisplayMode.HasValue) return;
            try
            {
                // Display mode belongs to a view, not to the application, so without an active
                // view this step records a failure instead of throwing.
                View view = _application.ActiveView;
                if (view == null)
                {
                    result.Failure("display mode", "no active view");
                    return;
                }
                view.DisplayMode = ToDisplayMode(profile.DisplayMode.Value);
                result.Success(UiLanguage.T("display mode"));
            }
            catch (System.Exception ex)
            {
                result.Failure("display mode", ex.Message);
            }
        }

        private void ApplyPerspective(WorkProfile profile, ProfileApplyResult result)
        {
            if (!profile.Perspective.HasValue) return;
            try
            {
                View view = _application.ActiveView;
                if (view == null)
                {
                    result.Failure("projection", "no active view");
                    return;
                }
                // Changes made to the camera object take effect only once Apply is called.
                Camera camera = view.Camera;
                camera.Perspective = profile.Perspective.Value;
                camera.Apply();
                result.Success(UiLanguage.T("projection"));
            }
            catch (System.Exception ex)
            {
                result.Failure("projection", ex.Message);
            }
        }

        private void ApplyZoomToFit(WorkProfile profile, ProfileApplyResult result)
        {
            // Unlike the other steps, false here behaves like unset: it never undoes a fit, it
            // only skips this step.
            if (!profile.ZoomToFit.HasValue || !profile.ZoomToFit.Value) return;
            try
            {
                View view = _application.ActiveView;
                if (view == null)
                {
                    result.Failure("zoom to fit", "no active view");
                    return;
                }
                Camera camera = view.Camera;
                // Fit recomputes the camera to frame the model and Apply pushes it to the view.
                // Apply animates the change here, whereas the capture paths use
                // ApplyWithoutTransition.
                camera.Fit();
                camera.Apply();
                result.Success(UiLanguage.T("zoom to fit"));
            }
            catch (System.Exception ex)
            {
                result.Failure("zoom to fit", ex.Message);
            }
        }

        /// <summary>
        /// Saves the active 3D view as a bitmap into
        /// <paramref name="outputFolder"/> and returns the file path.
        /// </summary>
        public string CaptureScreenshot(string outputFolder, int width, int height,
                                        bool transparentBackground)
        {
            // Checks run in this order and throw InvalidOperationException with a user-facing
            // message. Each side must be at least 16 pixels, so a 15×600 request is refused.
            if (string.IsNullOrWhiteSpace(outputFolder))
                throw new System.InvalidOperationException(
                    "Choose an output folder first.");
            if (width < 16 || height < 16)
                throw new System.InvalidOperationException("Resolution is too small.");

            View view = _application.ActiveView;
            if (view == null)
                throw new System.InvalidOperationException(
                    "There is no active view to capture.");

            // A missing folder, nested ones included, is created before the file path is built.
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            string filePath = BuildScreenshotPath(outputFolder, transparentBackground);

            // The transparency choice reaches the save call through a transient name-value map.
            NameValueMap options = _application.TransientObjects.CreateNameValueMap();
            options.Add("TransparentBackground", transparentBackground);

            view.SaveAsBitmapWithOptions(filePath, width, height, options);
            return filePath;
        }

        private string BuildScreenshotPath(string outputFolder, bool transparentBackground)
        {
            // Falls back to "Inventor" when there is no document, when it was never saved (empty
            // full name), or when reading it fails.
            string baseName = "Inventor";
            try
            {
                Document doc = _application.ActiveDocument;
                if (doc != null)
                {
                    string full = doc.FullFileName;
                    if (!string.IsNullOrEmpty(full))
                        baseName = Path.GetFileNameWithoutExtension(full);
                }
            }
            catch (System.Exception) { /* best-effort */ }

            // PNG is used when the background is transparent, since JPEG cannot store an alpha
            // channel. A saved document "Bracket.ipt" yields "Bracket_SS_", then a yyMMdd_HHmmss
            // stamp, then the extension.
            string extension = transparentBackground ? ".png" : ".jpg";
            string fileName = string.Format("{0}_SS_{1}{2}",
                baseName, System.DateTime.Now.ToString("yyMMdd_HHmmss"), extension);
            // Only the file name is sanitised; the folder is combined as given.
            return Path.Combine(outputFolder, MakeSafeFileName(fileName));
        }

        private static string MakeSafeFileName(string name)
        {
            // Each invalid character is replaced one-for-one with '_', so the name keeps its
            // length.
            foreach (char bad in Path.GetInvalidFileNameChars())
                name = name.Replace(bad, '_');
            return name;
        }

        /// <summary>
        /// Orbits the camera 180° about the world axis closest to its up
        /// vector, through the target, then fits the view.
        /// </summary>
        private void TurnAround(View view)
        {
            Camera camera = view.Camera;
            UnitVector up = camera.UpVector;

            // Axis through the target, aligned with whichever world axis the
            // up vector is closest to.
            double ux = System.Math.Abs(up.X);
            double uy = System.Math.Abs(up.Y);
            double uz = System.Math.Abs(up.Z);

            TransientGeometry geometry = _application.TransientGeometry;
            Vector axis;
            // For example, up (0, 0.6, 0.8) has its largest component on Z, so the Z axis is
            // chosen. On ties X wins over Y, and Y wins over Z.
            if (ux >= uy && ux >= uz)
                axis = geometry.CreateVector(1.0, 0.0, 0.0);
            else if (uy >= uz)
                axis = geometry.CreateVector(0.0, 1.0, 0.0);
            else
                axis = geometry.CreateVector(0.0, 0.0, 1.0);

            Matrix rotation = geometry.CreateMatrix();
            // A half turn (π radians) about that axis through the target keeps the target fixed
            // and carries the eye to the opposite side.
            rotation.SetToRotation(System.Math.PI, axis, camera.Target);

            Point eye = camera.Eye;
            eye.TransformBy(rotation);
            // The up vector is rotated by the same matrix so the camera frame stays consistent. An
            // up vector lying exactly on the axis comes out unchanged.
            Vector orientation = geometry.CreateVector(up.X, up.Y, up.Z);
            orientation.TransformBy(rotation);

            camera.Eye = eye;
            camera.UpVector = orientation.AsUnitVector();
            // Fit re-frames the model from the new side. ApplyWithoutTransition makes the change
            // immediate, so the bitmap save that follows sees the final camera.
            camera.Fit();
            camera.ApplyWithoutTransition();
        }

        /// <summary>
        /// The iso views for screenshots, captured together — each corner is
        /// SaveAsBitmapWithOptions at the full resolution, with the camera
        /// restored afterwards.
        /// </summary>
        public IReadOnlyList<string> CaptureIsometricSet(string outputFolder,
            int width, int height, bool transparentBackground)
        {
            // Same validation and messages as CaptureScreenshot, plus a check that the view has a
            // camera to move.
            if (string.IsNullOrWhiteSpace(outputFolder))
                throw new System.InvalidOperationException("Choose an output folder first.");
            if (width < 16 || height < 16)
                throw new System.InvalidOperationException(
                    "Resolution is too small.");

            View view = _application.ActiveView;
            if (view == null)
                throw new System.InvalidOperationException(
                    "There is no active view to capture.");
            Camera camera = view.Camera;
            if (camera == null)
                throw new System.InvalidOperationException(
                    "The active view has no camera.");

            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            // The snapshot is taken before any corner moves the camera, and the finally block
            // restores it whether the loop completes or throws.
            CameraState saved = CameraState.Capture(camera);
            NameValueMap options = _application.TransientObjects.CreateNameValueMap();
            options.Add("TransparentBackground", transparentBackground);
            string extension = transparentBackground ? ".png" : ".jpg";
            string baseName = GetDocumentBaseName();
            // One timestamp serves the whole set, so the four files differ only by corner name,
            // for example base_stamp_IsoTopFrontRight.png.
            string stamp = System.DateTime.Now.ToString("yyMMdd_HHmmss");
            var captured = new List<string>();

            try
            {
                foreach (IsoCorner corner in IsoCorners)
                {
                    // Orientation, fit and immediate apply must come before TurnAround, which
                    // rotates about the target of this freshly fitted camera.
                    camera.ViewOrientationType = corner.Orientation;
                    camera.Fit();
                    camera.ApplyWithoutTransition();

                    if (corner.FromBehind)
                        TurnAround(view);

                    string fileName = MakeSafeFileName(
                        baseName + "_" + stamp + "_" + corner.Name + extension);
                    string filePath = Path.Combine(outputFolder, fileName);
                    // A failing save propagates out of the method once the camera has been
                    // restored. Files already written stay in the folder, but their paths are not
                    // returned.
                    view.SaveAsBitmapWithOptions(filePath, width, height, options);
                    captured.Add(filePath);
                }
            }
            finally
            {
                saved.Restore(camera, _application);
            }
            return captured;
        }

        /// <summary>
        /// Saves one isometric cover image as a .jpg and returns its path, or
        /// null when nothing could be captured. The camera is restored
        /// afterwards.
        /// </summary>
        public string CaptureCoverView(string outputFolder, int width, int height)
        {
            // Unlike the other captures, this one signals every problem, failed validation
            // included, by returning null rather than throwing.
            if (string.IsNullOrWhiteSpace(outputFolder)) return null;
            if (width < 16 || height < 16) return null;

            View view = _application.ActiveView;
            if (view == null) return null;
            Camera camera = view.Camera;
            if (camera == null) return null;

            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            CameraState saved = CameraState.Capture(camera);
            NameValueMap options = _application.TransientObjects.CreateNameValueMap();
            options.Add("TransparentBackground", false);
            string fileName = MakeSafeFileName(GetDocumentBaseName()
                + "_cover_" + System.DateTime.Now.ToString("yyMMdd_HHmmss") + ".jpg");
            string filePath = Path.Combine(outputFolder, fileName);

            try
            {
                // Always the top-right iso orientation with no turning around, and never a
                // transparent background, which matches the fixed .jpg extension.
                camera.ViewOrientationType =
                    ViewOrientationTypeEnum.kIsoTopRightViewOrientation;
                camera.Fit();
                camera.ApplyWithoutTransition();
                view.SaveAsBitmapWithOptions(filePath, width, height, options);
                return filePath;
            }
            catch (System.Exception)
            {
                // Any capture failure yields null; the finally block still restores the camera
                // before the method returns.
                return null;
            }
            finally
            {
                saved.Restore(camera, _application);
            }
        }

        /// <summary>
        /// Same naming rule as the single screenshot: the document's file name without its
        /// extension, otherwise "Inventor".
        /// </summary>
        private string GetDocumentBaseName()
        {
            try
            {
                Document doc = _application.ActiveDocument;
                if (doc != null)
                {
                    string full = doc.FullFileName;
                    if (!string.IsNullOrEmpty(full))
                        return Path.GetFileNameWithoutExtension(full);
                }
            }
            catch (System.Exception) { /* best-effort */ }
            return "Inventor";
        }

        /// <summary>Snapshot of a camera, so it can be put back after the
        /// captures have moved it.</summary>
        private sealed class CameraState
        {
            /// <summary>
            /// Coordinates are kept as plain doubles rather than as the interop point and vector
            /// objects.
            /// </summary>
            private double _eyeX, _eyeY, _eyeZ, _targetX, _targetY, _targetZ;
            private double _upX, _upY, _upZ;
            private bool _perspective;
            /// <summary>
            /// False when reading the camera failed; Restore then does nothing and leaves the
            /// camera where the captures put it.
            /// </summary>
            private bool _valid;

            public static CameraState Capture(Camera camera)
            {
                var state = new CameraState();
                try
                {
                    Point eye = camera.Eye;
                    Point target = camera.Target;
                    UnitVector up = camera.UpVector;
                    state._eyeX = eye.X; state._eyeY = eye.Y; state._eyeZ = eye.Z;
                    state._targetX = target.X; state._targetY = target.Y; state._targetZ = target.Z;
                    state._upX = up.X; state._upY = up.Y; state._upZ = up.Z;
                    state._perspective = camera.Perspective;
                    state._valid = true;
                }
                catch (System.Exception)
                {
                    state._valid = false;
                }
                return state;
            }

            public void Restore(Camera camera, Inventor.Application application)
            {
                if (!_valid) return;
                try
                {
                    TransientGeometry geometry = application.TransientGeometry;
                    // Eye, target and up are rebuilt as new transient geometry from the stored
                    // numbers, the projection is reset, and all of it is applied at once without
                    // animation.
                    camera.Eye = geometry.CreatePoint(_eyeX, _eyeY, _eyeZ);
                    camera.Target = geometry.CreatePoint(_targetX, _targetY, _targetZ);
                    camera.UpVector = geometry.CreateUnitVector(_upX, _upY, _upZ);
                    camera.Perspective = _perspective;
                    camera.ApplyWithoutTransition();
                }
                catch (System.Exception) { /* best-effort restore */ }
            }
        }

        /// <summary>
        /// Gradient and Image map directly; any other kind becomes a single-colour background.
        /// </summary>
        private static BackgroundTypeEnum ToBackgroundType(BackgroundKind kind)
        {
            switch (kind)
            {
                case BackgroundKind.Gradient: return BackgroundTypeEnum.kGradientBackgroundType;
                case BackgroundKind.Image: return BackgroundTypeEnum.kImageBackgroundType;
                default: return BackgroundTypeEnum.kOneColorBackgroundType;
            }
        }

        /// <summary>
        /// Rough, Medium and Smoother map directly; any other kind becomes smooth quality.
        /// </summary>
        private static DisplayQualityEnum ToDisplayQuality(DisplayQualityKind kind)
        {
            switch (kind)
            {
                case DisplayQualityKind.Rough: return DisplayQualityEnum.kRoughDisplayQuality;
                case DisplayQualityKind.Medium: return DisplayQualityEnum.kMediumDisplayQuality;
                case DisplayQualityKind.Smoother: return DisplayQualityEnum.kSmootherDisplayQuality;
                default: return DisplayQualityEnum.kSmoothDisplayQuality;
            }
        }

        /// <summary>
        /// Nine kinds map to the rendering modes of the same name; any other kind falls back to
        /// shaded rendering.
        /// </summary>
        private static DisplayModeEnum ToDisplayMode(DisplayModeKind kind)
        {
            switch (kind)
            {
                case DisplayModeKind.Wireframe: return DisplayModeEnum.kWireframeRendering;
                case DisplayModeKind.HiddenEdge: return DisplayModeEnum.kHiddenEdgeRendering;
                case DisplayModeKind.ShadedWithEdges: return DisplayModeEnum.kShadedWithEdgesRendering;
                case DisplayModeKind.ShadedWithHiddenEdges: return DisplayModeEnum.kShadedWithHiddenEdgesRendering;
                case DisplayModeKind.Realistic: return DisplayModeEnum.kRealisticRendering;
                case DisplayModeKind.Monochrome: return DisplayModeEnum.kMonochromeRendering;
                case DisplayModeKind.Illustration: return DisplayModeEnum.kIllustrationRendering;
                case DisplayModeKind.TechnicalIllustration: return DisplayModeEnum.kTechnicalIllustrationRendering;
                case DisplayModeKind.Watercolor: return DisplayModeEnum.kWatercolorRendering;
                default: return DisplayModeEnum.kShadedRendering;
            }
        }
    }
}
