using System;
using System.Collections.Generic;
using System.Linq;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.WorkMode
{
    /// <summary>
    /// Edits one work profile: a name, an optional colour scheme, and the optional
    /// part of the same appearance settings the Appearance panel's dropdowns already
    /// offer.
    ///
    /// Applies only what is chosen, where Appearance applies everything on screen.
    /// Each combo box therefore carries a leading "(leave unchanged)" entry that maps
    /// to an empty setting (no key in the saved section), so reverting a profile to
    /// "leave unchanged" genuinely removes the key. The two checkbox-style settings
    /// <see cref="WorkProfile.Perspective"/> and <see cref="WorkProfile.Textures"/>
    /// get a three-way combo instead, for the same reason: a checkbox has no room for
    /// "leave unchanged". <see cref="WorkProfile.ZoomToFit"/> stays a checkbox, where
    /// unchecked means "leave unchanged".
    ///
    /// The form works on a clone of the profile it is given, so cancelling never
    /// half-edits anything. The caller takes the clone back through <see cref="Result"/>.
    /// </summary>
    public sealed partial class WorkProfileEditorForm : System.Windows.Forms.Form
    {
        /// <summary>The combo box's "don't touch this setting" entry.</summary>
        private const string Unchanged = "(leave unchanged)";

        private readonly WorkProfile _working;
        private readonly System.Windows.Forms.TextBox _name;
        private readonly System.Windows.Forms.ComboBox _colorScheme;
        private readonly System.Windows.Forms.ComboBox _background;
        private readonly System.Windows.Forms.ComboBox _theme;
        private readonly System.Windows.Forms.ComboBox _projection;
        private readonly System.Windows.Forms.ComboBox _quality;
        private readonly System.Windows.Forms.ComboBox _displayMode;
        private readonly System.Windows.Forms.ComboBox _textures;
        private readonly System.Windows.Forms.CheckBox _zoomToFit;

        /// <summary>
        /// <paramref name="availableColorSchemes"/> is the user's own colour schemes,
        /// loaded by the dialog that opened this form; the editor itself has no
        /// connection to the Inventor session and never loads one.
        /// </summary>
        public WorkProfileEditorForm(WorkProfile profile, IReadOnlyList<string> availableColorSchemes)
        {
            if (profile == null) throw new ArgumentNullException("profile");

            _working = profile.Clone();

            InitializeComponent();

            _name = new System.Windows.Forms.TextBox
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Text = _working.Name
            };
            AddRow(layout, UiLanguage.T("Name"), _name);

            _colorScheme = NewCombo(new[] { Unchanged }.Concat(availableColorSchemes ?? new string[0]));
            Select(_colorScheme, _working.ColorSchemeName);
            AddRow(layout, UiLanguage.T("Colour scheme"), _colorScheme);

            _background = NewCombo(new[] { Unchanged }.Concat(EnumNames<BackgroundKind>()));
            Select(_background, _working.Background);
            AddRow(layout, UiLanguage.T("Background"), _background);

            _theme = NewCombo(new[] { Unchanged }.Concat(EnumNames<AppTheme>()));
            Select(_theme, _working.Theme);
            AddRow(layout, UiLanguage.T("UI theme"), _theme);

            _projection = NewCombo(new[] { Unchanged, "Perspective", "Orthographic" });
            Select(_projection, _working.Perspective == null
                ? null : (_working.Perspective.Value ? "Perspective" : "Orthographic"));
            AddRow(layout, UiLanguage.T("Projection"), _projection);

            _quality = NewCombo(new[] { Unchanged }.Concat(EnumNames<DisplayQualityKind>()));
            Select(_quality, _working.Quality);
            AddRow(layout, UiLanguage.T("Display quality"), _quality);

            _displayMode = NewCombo(new[] { Unchanged }.Concat(EnumNames<DisplayModeKind>()));
            Select(_displayMode, _working.DisplayMode);
            AddRow(layout, UiLanguage.T("Display mode"), _displayMode);

            _textures = NewCombo(new[] { Unchanged, "On", "Off" });
            Select(_textures, _working.Textures == null
                ? null : (_working.Textures.Value ? "On" : "Off"));
            AddRow(layout, UiLanguage.T("Textures"), _textures);

            _zoomToFit = new System.Windows.Forms.CheckBox
            {
                Text = UiLanguage.T("Zoom to fit after applying"),
                AutoSize = true,
                Checked = _working.ZoomToFit ?? false
            };
            AddRow(layout, string.Empty, _zoomToFit);

            var note = new System.Windows.Forms.Label
            {
                Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right,
                AutoSize = true,
                ForeColor = Theme.Sub,
                Text = UiLanguage.F("Anything left as \"{0}\" keeps Inventor's current value, so a profile can change only what it cares about.", Unchanged)
            };
            AddRow(layout, string.Empty, note);

            buttonOk.Click += OnOk;
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;

            UiScale.Apply(this);
        }

        /// <summary>
        /// The edited profile. Only well-defined once this form has closed with
        /// <see cref="System.Windows.Forms.Form.DialogResult"/> = OK; the caller
        /// reads it and discards the form.
        /// </summary>
        public WorkProfile Result { get { return _working; } }

        private void OnOk(object sender, System.EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_name.Text))
            {
                System.Windows.Forms.MessageBox.Show(this,
                    UiLanguage.T("Give the profile a name."),
                    UiLanguage.T("Name required"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }

            _working.Name = _name.Text.Trim();
            _working.ColorSchemeName = Chosen(_colorScheme);
            _working.Background = ChosenEnum<BackgroundKind>(_background);
            _working.Theme = ChosenEnum<AppTheme>(_theme);
            _working.Quality = ChosenEnum<DisplayQualityKind>(_quality);
            _working.DisplayMode = ChosenEnum<DisplayModeKind>(_displayMode);
            string projection = Chosen(_projection);
            _working.Perspective = projection == null ? (bool?)null : projection == "Perspective";
            string textures = Chosen(_textures);
            _working.Textures = textures == null ? (bool?)null : textures == "On";
            _working.ZoomToFit = _zoomToFit.Checked ? (bool?)true : null;

            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// One label/control row of the property-style layout. <paramref name="caption"/>
        /// is empty for the checkbox and the note under it, which then sit under the
        /// other controls beside a blank caption.
        /// </summary>
        private static void AddRow(System.Windows.Forms.TableLayoutPanel layout,
            string caption, System.Windows.Forms.Control control)
        {
            layout.Controls.Add(new System.Windows.Forms.Label
            {
                Text = caption,
                Dock = System.Windows.Forms.DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Margin = new System.Windows.Forms.Padding(0, 4, 6, 4)
            });
            control.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            layout.Controls.Add(control);
        }

        private static System.Windows.Forms.ComboBox NewCombo(System.Collections.Generic.IEnumerable<string> items)
        {
            var combo = new System.Windows.Forms.ComboBox
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList
            };
            combo.Items.AddRange(items.Cast<object>().ToArray());
            combo.SelectedIndex = 0; // (leave unchanged) until Select says otherwise.
            return combo;
        }

        /// <summary>
        /// Every member of a settings enum as its <see cref="WorkProfile.Words"/> ini
        /// word, which is exactly the word the combo box is matched on below, so there
        /// is one spelling of each value, not two.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> EnumNames<T>()
        {
            return System.Enum.GetValues(typeof(T)).Cast<System.Enum>().Select(WorkProfile.Words);
        }

        private static void Select(System.Windows.Forms.ComboBox combo, object value)
        {
            if (value == null) { combo.SelectedIndex = 0; return; }
            int index = combo.Items.IndexOf(value is System.Enum
                ? WorkProfile.Words((System.Enum)value) : value.ToString());
            combo.SelectedIndex = index >= 0 ? index : 0;
        }

        /// <summary>
        /// The chosen value's ini word, or <c>null</c> for "(leave unchanged)" (and for
        /// nothing selected at all), which is precisely the "no key in the saved
        /// section" shape described on the class itself.
        /// </summary>
        private static string Chosen(System.Windows.Forms.ComboBox combo)
        {
            string selected = combo.SelectedItem as string;
            return string.IsNullOrEmpty(selected) || selected == Unchanged ? null : selected;
        }

        private static T? ChosenEnum<T>(System.Windows.Forms.ComboBox combo) where T : struct
        {
            string selected = Chosen(combo);
            if (selected == null) return null;

            foreach (T candidate in System.Enum.GetValues(typeof(T)))
                if (WorkProfile.Words((System.Enum)(object)candidate) == selected) return candidate;
            return null;
        }
    }
}
