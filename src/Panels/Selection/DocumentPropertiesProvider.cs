/*
 * Exposes a document's configured properties to a property grid through ICustomTypeDescriptor. The
 * bag turns each entry with a non-blank property name into a descriptor that reads via
 * DocumentProperties.ReadAsText and writes via DocumentProperties.Write. Editable entries get a
 * dropdown that merges the entry's choice list with the values held by peer documents. A separate
 * dialog lists every property of a document so the user can multi-select ones to add.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Ui;
using BrareTro.Cad;

namespace BrareTro.Panels.Selection
{
    public sealed class DocumentPropertyBag : ICustomTypeDescriptor
    {
        private readonly Inventor.Document _document;
        private readonly IReadOnlyList<PropertyDisplayEntry> _entries;
        private readonly IReadOnlyList<Inventor.Document> _peers;

        public DocumentPropertyBag(Inventor.Document document,
            IReadOnlyList<PropertyDisplayEntry> entries,
            IReadOnlyList<Inventor.Document> peers = null)
        {
            _document = document;
            // A null entry list yields no properties. When no peers are given, the document itself
            // is the only peer, so its own value still appears among the choices; a null document
            // leaves the peer list empty.
            _entries = entries ?? new PropertyDisplayEntry[0];
            _peers = peers ?? (document == null ? new Inventor.Document[0] : new[] { document });
        }

        public Inventor.Document Document => _document;

        public override string ToString()
        {
            if (_document == null) return "(no selection)";
            // Any exception while reading the file name falls back to the placeholder text instead
            // of reaching the grid.
            try { return Path.GetFileName(_document.FullFileName); }
            catch (Exception) { return "(unsaved document)"; }
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) => GetProperties();
        /// <summary>
        /// Null entries and blank property names are skipped, and each call builds fresh
        /// descriptors. The bag only passes through entries that are not null, which the descriptor
        /// constructor needs because it reads EffectiveDisplayName before anything else.
        /// </summary>
        public PropertyDescriptorCollection GetProperties() =>
            new PropertyDescriptorCollection(_entries
                .Where(e => e != null && !string.IsNullOrWhiteSpace(e.PropertyName))
                .Select(e => (PropertyDescriptor)new InventorPropertyDescriptor(_document, e, _peers))
                .ToArray());

        public AttributeCollection GetAttributes() => AttributeCollection.Empty;
        public string GetClassName() => "Document properties";
        public string GetComponentName() => ToString();
        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(typeof(object));
        public EventDescriptor GetDefaultEvent() => null;
        public PropertyDescriptor GetDefaultProperty() => null;
        public object GetEditor(Type editorBaseType) => null;
        public EventDescriptorCollection GetEvents() => EventDescriptorCollection.Empty;
        public EventDescriptorCollection GetEvents(Attribute[] attributes) => EventDescriptorCollection.Empty;
        /// <summary>
        /// The grid passes the bag back as the component, but each descriptor ignores it and works
        /// on the document it captured.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) => this;
    }

    internal sealed class InventorPropertyDescriptor : PropertyDescriptor
    {
        private readonly Inventor.Document _document;
        private readonly PropertyDisplayEntry _entry;
        private readonly IReadOnlyList<Inventor.Document> _peers;

        public InventorPropertyDescriptor(Inventor.Document document, PropertyDisplayEntry entry,
            IReadOnlyList<Inventor.Document> peers) : base(entry.EffectiveDisplayName, BuildAttributes(entry))
        {
            _document = document;
            _entry = entry;
            _peers = peers ?? new Inventor.Document[0];
        }

        /// <summary>
        /// Read-only entries keep the plain string converter. Editable ones get a new
        /// ChoiceConverter that holds the Choices method itself, so the list is rebuilt each time
        /// the dropdown asks for it.
        /// </summary>
        public override TypeConverter Converter =>
            IsReadOnly ? base.Converter : new ChoiceConverter(Choices);

        /// <summary>
        /// Choices keep their order: the configured list first, then trimmed peer values not
        /// already present, compared case-insensitively. Example: ChoiceList {"Steel"} with peers
        /// holding "steel " and "Aluminium" gives {"Steel", "Aluminium"}, because "steel" matches
        /// "Steel".
        /// </summary>
        internal IReadOnlyList<string> Choices()
        {
            var values = new List<string>(_entry.ChoiceList);
            foreach (Inventor.Document peer in _peers)
            {
                string value = DocumentProperties.ReadAsText(peer, _entry.PropertySet, _entry.PropertyName);
                if (!string.IsNullOrWhiteSpace(value) &&
                    !values.Contains(value.Trim(), StringComparer.CurrentCultureIgnoreCase))
                    values.Add(value.Trim());
            }
            return values;
        }

        private static Attribute[] BuildAttributes(PropertyDisplayEntry entry) => new Attribute[]
        {
            new CategoryAttribute(string.IsNullOrWhiteSpace(entry.Category) ? "Properties" : entry.Category),
            new DescriptionAttribute(entry.PropertySet + " / " + entry.PropertyName),
        };

        public override Type ComponentType => typeof(DocumentPropertyBag);
        public override Type PropertyType => typeof(string);
        public override bool IsReadOnly => !_entry.Editable;

        public override object GetValue(object component)
        {
            string value = DocumentProperties.ReadAsText(_document, _entry.PropertySet, _entry.PropertyName);
            // Only a null read shows the placeholder. An empty string still goes through
            // formatting and comes back unchanged.
            if (value == null)
                return "(not available)";
            return FormatPhysical(_entry.PropertySet, _entry.PropertyName, value);
        }

        /// <summary>
        /// Design Tracking Properties report Mass in grams. Show a CAD user
        /// kilograms; volume cm³, density g/cm³. Other property sets keep
        /// their raw values.
        /// </summary>
        private static string FormatPhysical(string propertySet, string propertyName, string value)
        {
            // Only this property set is converted. A value that does not parse as a number in the
            // current culture is returned as read.
            if (!string.Equals(propertySet, "Design Tracking Properties", StringComparison.OrdinalIgnoreCase))
                return value;
            double number;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                return value;
            var culture = CultureInfo.CurrentCulture;
            switch (propertyName)
            {
                case "Mass":
                    // Mass is divided by 1000 to get kilograms; for example "2500" becomes "2.500
                    // kg" under an English culture. Volume and density keep their number and only
                    // gain a unit and fixed decimals.
                    return (number / 1000.0).ToString("N3", culture) + " kg";
                case "Volume":
                    return number.ToString("N2", culture) + " cm³";
                case "Density":
                    return number.ToString("N3", culture) + " g/cm³";
                default:
                    return value;
            }
        }

        public override void SetValue(object component, object value)
        {
            // Writes to read-only entries are ignored, and a null value is written as an empty
            // string.
            if (IsReadOnly) return;
            string text = value == null ? string.Empty : value.ToString();
            DocumentProperties.Write(_document, _entry.PropertySet, _entry.PropertyName, text);
        }

        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        /// <summary>
        /// No value can be reset, and none counts as differing from a default.
        /// </summary>
        public override bool ShouldSerializeValue(object component) => false;
    }

    internal sealed class ChoiceConverter : StringConverter
    {
        private readonly Func<IReadOnlyList<string>> _values;

        public ChoiceConverter(Func<IReadOnlyList<string>> values)
        {
            _values = values;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
        /// <summary>
        /// The list is not exclusive, so the user may still type text that is not among the
        /// choices.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            IReadOnlyList<string> values;
            // If reading the choices throws, the dropdown is shown empty instead of failing.
            try { values = _values(); }
            catch (Exception) { values = new string[0]; }
            return new TypeConverter.StandardValuesCollection(values.ToArray());
        }
    }

    internal sealed class PropertyPickerForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private ThemedListView list;
        private ColumnHeader columnSet;
        private ColumnHeader columnProperty;
        private ColumnHeader columnValue;
        private FlowLayoutPanel footer;
        private ThemedButton buttonCancel;
        private ThemedButton buttonAdd;

        public PropertyPickerForm(Inventor.Document document)
        {
            InitializeComponent();
            // Each row carries its DocumentPropertyInfo in Tag, which SelectedProperties reads
            // back later.
            foreach (DocumentPropertyInfo info in DocumentProperties.Enumerate(document))
            {
                var item = new ListViewItem(info.PropertySet);
                item.SubItems.Add(info.PropertyName);
                item.SubItems.Add(Shorten(info.CurrentValue));
                item.Tag = info;
                list.Items.Add(item);
            }

            // Enter confirms through Add, whose DialogResult is OK, and Escape cancels.
            AcceptButton = buttonAdd;
            CancelButton = buttonCancel;
            // Scale after InitializeComponent so the designer sizes follow
            // the display DPI.
            UiScale.Apply(this);
        }

        private static string Shorten(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            value = value.Replace("\r", " ").Replace("\n", " ");
            // Line breaks become spaces so each row stays on one line. Values longer than 60
            // characters are cut to 57 characters plus "...", which is 60 in total; a 75-character
            // value ends up as 60.
            return value.Length <= 60 ? value : value.Substring(0, 57) + "...";
        }

        /// <summary>
        /// The selection is read again on each access, and rows without a property tag are dropped.
        /// </summary>
        public IReadOnlyList<DocumentPropertyInfo> SelectedProperties =>
            list.SelectedItems.Cast<ListViewItem>()
                .Select(i => i.Tag as DocumentPropertyInfo)
                .Where(p => p != null)
                .ToList();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.list = new ThemedListView();
            this.columnSet = new ColumnHeader();
            this.columnProperty = new ColumnHeader();
            this.columnValue = new ColumnHeader();
            this.footer = new FlowLayoutPanel();
            this.buttonCancel = new ThemedButton();
            this.buttonAdd = new ThemedButton();
            this.footer.SuspendLayout();
            this.SuspendLayout();
            // 
            // list
            // 
            this.list.Columns.AddRange(new ColumnHeader[] { this.columnSet, this.columnProperty, this.columnValue });
            this.list.Dock = DockStyle.Fill;
            this.list.FullRowSelect = true;
            this.list.HideSelection = false;
            this.list.MultiSelect = true;
            this.list.Name = "list";
            this.list.TabIndex = 0;
            this.list.UseCompatibleStateImageBehavior = false;
            this.list.View = View.Details;
            // 
            // columnSet
            // 
            this.columnSet.Text = "Property set";
            this.columnSet.Width = 170;
            // 
            // columnProperty
            // 
            this.columnProperty.Text = "Property";
            this.columnProperty.Width = 150;
            // 
            // columnValue
            // 
            this.columnValue.Text = "Current value";
            this.columnValue.Width = 170;
            // 
            // footer
            // 
            this.footer.AutoSize = true;
            this.footer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.footer.Controls.Add(this.buttonCancel);
            this.footer.Controls.Add(this.buttonAdd);
            this.footer.Dock = DockStyle.Bottom;
            this.footer.FlowDirection = FlowDirection.RightToLeft;
            this.footer.Name = "footer";
            this.footer.Padding = new Padding(8);
            this.footer.TabIndex = 1;
            this.footer.WrapContents = false;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Margin = new Padding(8, 0, 0, 0);
            this.buttonCancel.MinimumSize = new System.Drawing.Size(90, 25);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonAdd
            // 
            this.buttonAdd.AutoSize = true;
            this.buttonAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonAdd.DialogResult = DialogResult.OK;
            this.buttonAdd.Margin = new Padding(0);
            this.buttonAdd.MinimumSize = new System.Drawing.Size(90, 25);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Primary = true;
            this.buttonAdd.TabIndex = 0;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            // 
            // PropertyPickerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(520, 420);
            this.Controls.Add(this.list);
            this.Controls.Add(this.footer);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(420, 320);
            this.Name = "PropertyPickerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add properties";
            this.footer.ResumeLayout(false);
            this.footer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
