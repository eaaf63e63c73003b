/*
 * Asks the user for one iProperty rule: a property name, one of four comparisons and a value,
 * pre-filled from the caller's saved settings. The property list comes from the active Inventor
 * document, but the box also accepts typed names. The rule combo's index maps one-to-one onto the
 * Matches array, which the constructor, Parse and Match all rely on. MatchName writes the chosen
 * rule as an enum name that Parse reads back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Cad;
using BrareTro.Diagnostics;
using BrareTro.Ui;

namespace BrareTro.Panels.AssemblyTools
{
    /// <summary>
    /// The iProperty rule that picks components to isolate: a property, how it is compared
    /// and with what. The property names are offered from the active document.
    /// </summary>
    internal sealed class PropertyRuleDialog : Form
    {
        /// <summary>
        /// This order is the order of the rule combo's items, and Match reads an item back by the
        /// same index, so the two must stay in step.
        /// </summary>
        private static readonly PropertyMatch[] Matches =
        {
            PropertyMatch.Equals,
            PropertyMatch.Contains,
            PropertyMatch.NotEquals,
            PropertyMatch.Empty
        };

        private readonly ThemedComboBox _comboProperty;
        private readonly ThemedComboBox _comboMatch;
        private readonly ThemedTextBox _textValue;
        private readonly ThemedButton _buttonOk;

        public PropertyRuleDialog(Inventor.Application application, string property, string matchName, string value)
        {
            Name = "PropertyRuleDialog";
            Text = UiLanguage.T("Isolate by property");
            Font = new Font(UiFont.DesignedFamily, 9F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 190);

            _comboProperty = new ThemedComboBox
            {
                Name = "comboProperty",
                DropDownStyle = ComboBoxStyle.DropDown,
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Margin = new Padding(0, 0, 0, 8)
            };
            // Filled once when the dialog opens; a later change of the active document does not
            // refresh it.
            _comboProperty.Items.AddRange(PropertyNames(application).Cast<object>().ToArray());
            // A blank or whitespace-only saved name starts empty; any other name is shown trimmed.
            _comboProperty.Text = string.IsNullOrWhiteSpace(property) ? string.Empty : property.Trim();

            // DropDownList allows only the listed rules, unlike the property box, which takes free
            // text.
            _comboMatch = new ThemedComboBox
            {
                Name = "comboMatch",
                DropDownStyle = ComboBoxStyle.DropDownList,
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Margin = new Padding(0, 0, 0, 8)
            };
            foreach (PropertyMatch match in Matches)
            {
                _comboMatch.Items.Add(Label(match));
            }
            // Parse always returns a member of Matches, so the index found is never -1 and a rule
            // is always selected; an unknown saved name selects equals.
            _comboMatch.SelectedIndex = Array.IndexOf(Matches, Parse(matchName));

            _textValue = new ThemedTextBox
            {
                Name = "textValue",
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Margin = new Padding(0),
                Text = value ?? string.Empty
            };
            // The handler is attached after SelectedIndex was set, so it did not fire for the
            // initial rule; the next line sets the value box's state for that rule.
            _comboMatch.SelectedIndexChanged += (s, e) => _textValue.Enabled = Match != PropertyMatch.Empty;
            _textValue.Enabled = Match != PropertyMatch.Empty;

            var body = new TableLayoutPanel
            {
                ColumnCount = 2,
                RowCount = 3,
                Dock = DockStyle.Fill,
                Padding = new Padding(12, 12, 12, 4)
            };
            // Captions take their natural width in the first column, and each field fills the
            // width left over.
            body.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            for (int i = 0; i < 3; i++)
            {
                body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            body.Controls.Add(Caption(UiLanguage.T("Property")), 0, 0);
            body.Controls.Add(_comboProperty, 1, 0);
            body.Controls.Add(Caption(UiLanguage.T("Rule")), 0, 1);
            body.Controls.Add(_comboMatch, 1, 1);
            body.Controls.Add(Caption(UiLanguage.T("Value")), 0, 2);
            body.Controls.Add(_textValue, 1, 2);

            _buttonOk = new ThemedButton
            {
                Name = "buttonOk",
                Text = UiLanguage.T("Isolate"),
                DialogResult = DialogResult.OK,
                Primary = true,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(90, 26),
                Margin = new Padding(0)
            };
            var buttonCancel = new ThemedButton
            {
                Name = "buttonCancel",
                Text = UiLanguage.T("Cancel"),
                DialogResult = DialogResult.Cancel,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(90, 26),
                Margin = new Padding(8, 0, 0, 0)
            };
            // With right-to-left flow the first control added sits at the right, so Cancel ends up
            // rightmost and Isolate to its left.
            var footer = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(12, 6, 12, 10),
                WrapContents = false
            };
            footer.Controls.Add(buttonCancel);
            footer.Controls.Add(_buttonOk);

            // The fill body is added before the bottom-docked footer; docking lays out later-added
            // controls first, so the footer takes its strip and the body fills the space above it.
            Controls.Add(body);
            Controls.Add(footer);
            // Enter confirms with Isolate and Escape cancels; both buttons carry a DialogResult,
            // so a click closes a modally shown dialog with that result.
            AcceptButton = _buttonOk;
            CancelButton = buttonCancel;

            Theme.Apply(this);
            UiScale.Apply(this);
        }

        /// <summary>The property's name, found in whichever set holds it.</summary>
        public string Property
        {
            get { return (_comboProperty.Text ?? string.Empty).Trim(); }
        }

        public PropertyMatch Match
        {
            // With nothing selected the rule reads as Equals, the same as Parse's fallback.
            get { return _comboMatch.SelectedIndex < 0 ? PropertyMatch.Equals : Matches[_comboMatch.SelectedIndex]; }
        }

        /// <summary>The rule as the settings keep it.</summary>
        public string MatchName
        {
            // The enum name, e.g. NotEquals, which Parse reads back ignoring case and surrounding
            // spaces.
            get { return Match.ToString(); }
        }

        public string Value
        {
            // For the is-empty rule the value is always empty, whatever text is left in the
            // disabled box.
            get { return Match == PropertyMatch.Empty ? string.Empty : _textValue.Text ?? string.Empty; }
        }

        private static PropertyMatch Parse(string matchName)
        {
            PropertyMatch match;
            // A name is accepted only if it parses ignoring case and is one of the four offered
            // rules; anything else, including a blank name, becomes Equals.
            if (!string.IsNullOrWhiteSpace(matchName) && Enum.TryParse(matchName.Trim(), true, out match)
                && Array.IndexOf(Matches, match) >= 0)
            {
                return match;
            }
            return PropertyMatch.Equals;
        }

        private static string Label(PropertyMatch match)
        {
            switch (match)
            {
                case PropertyMatch.Contains: return UiLanguage.T("contains");
                case PropertyMatch.NotEquals: return UiLanguage.T("is not");
                case PropertyMatch.Empty: return UiLanguage.T("is empty");
                // Equals and any rule outside the four share this label.
                default: return UiLanguage.T("equals");
            }
        }

        /// <summary>Every property name of the active document, once each, in order.</summary>
        private static List<string> PropertyNames(Inventor.Application application)
        {
            try
            {
                Inventor.Document document = application == null ? null : application.ActiveDocument;
                // Names are de-duplicated ignoring case, keeping the first spelling seen, then
                // sorted ignoring case: Part Number, part number and Mass give Mass, Part Number.
                return DocumentProperties.Enumerate(document)
                    .Select(p => p.PropertyName)
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch (Exception ex)
            {
                // Any failure while reading the document is logged and yields an empty list, so
                // the dialog still opens and a name can be typed.
                ErrorLog.Write(ex, "listing the active document's properties");
                return new List<string>();
            }
        }

        private static Label Caption(string text)
        {
            return new Label
            {
                Text = text,
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 4, 8, 8)
            };
        }
    }
}
