// Stand-in for Autodesk Inventor's API: colour schemes, background and application frame colour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    public enum BackgroundTypeEnum
    {
        kOneColorBackgroundType,
        kGradientBackgroundType,
        kImageBackgroundType
    }

    public enum ApplicationFrameColorTypeEnum
    {
        kLightSceneApplicationFrameColorTheme,
        kDarkSceneApplicationFrameColorTheme
    }

    /// <summary>The colour schemes Inventor offers (a few named ones), 1-based, found by name.</summary>
    public partial class ColorSchemes : IEnumerable
    {
        private readonly List<ColorScheme> _schemes = new List<ColorScheme>();

        internal ColorSchemes(Application application)
        {
            // A fixed list of five schemes, with the first made active, stands in for Inventor's
            // own, which come from the installation and the user's settings rather than being
            // reset here.
            foreach (string name in new[] { "Light", "Dark", "Presentation", "Millennium", "Sky" })
            {
                _schemes.Add(new ColorScheme(application, name));
            }
            application.ActiveColorScheme = _schemes[0];
            BackgroundType = BackgroundTypeEnum.kGradientBackgroundType;
            ApplicationFrameColor = ApplicationFrameColorTypeEnum.kLightSceneApplicationFrameColorTheme;
        }

        public int Count
        {
            get { return _schemes.Count; }
        }

        /// <summary>The scheme of that name; throws when there is none.</summary>
        public ColorScheme this[string name]
        {
            get
            {
                ColorScheme scheme = _schemes.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                if (scheme == null)
                {
                    throw new ArgumentException("No colour scheme named '" + name + "'.", "name");
                }
                return scheme;
            }
        }

        public BackgroundTypeEnum BackgroundType { get; set; }

        public ApplicationFrameColorTypeEnum ApplicationFrameColor { get; set; }

        public IEnumerator GetEnumerator()
        {
            return _schemes.GetEnumerator();
        }
    }

    public partial class ColorScheme
    {
        private readonly Application _application;

        internal ColorScheme(Application application, string name)
        {
            _application = application;
            Name = name;
        }

        public string Name { get; }

        /// <summary>Makes this the application's active colour scheme.</summary>
        public void Activate()
        {
            _application.ActiveColorScheme = this;
        }
    }
}
