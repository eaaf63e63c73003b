// Stand-in for Autodesk Inventor's API: iProperties, by property set and name.
// A new document holds Inventor's standard sets with their common properties (empty); the file fills in values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>A document's property sets, 1-based, found by name or by internal name (the set's id).</summary>
    public partial class PropertySets : IEnumerable
    {
        private readonly List<PropertySet> _sets = new List<PropertySet>();

        internal PropertySets(_Document document)
        {
            Document = document;
            Add("Inventor Summary Information", "{F29F85E0-4FF9-1068-AB91-08002B27B3D9}",
                "Title", "Subject", "Author", "Keywords", "Comments", "Revision Number");
            Add("Inventor Document Summary Information", "{D5CDD502-2E9C-101B-9397-08002B2CF9AE}",
                "Category", "Manager", "Company");
            Add("Design Tracking Properties", "{32853F0F-3444-11D1-9E93-0060B03C1CA6}",
                "Part Number", "Description", "Stock Number", "Project", "Designer", "Engineer", "Checked By",
                "Material", "Vendor", "Cost Center", "Creation Time");
            if (document is PartDocument || document is AssemblyDocument)
            {
                // Mass (g): the model's mass as the document computes it, read each time.
                this["Design Tracking Properties"].FindOrAdd("Mass").Computed =
                    () => ComponentDefinition.Of((Document)document).MassProperties.Mass * 1000.0;
            }
            Add("Inventor User Defined Properties", "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}");
        }

        public int Count
        {
            get { return _sets.Count; }
        }

        /// <summary>The set of that name or internal name; throws when there is none.</summary>
        public PropertySet this[string name]
        {
            get
            {
                PropertySet set = Find(name);
                if (set == null)
                {
                    throw new ArgumentException("No property set named '" + name + "'.", "name");
                }
                return set;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _sets.GetEnumerator();
        }

        /// <summary>The document the sets belong to (a change of a value makes it dirty).</summary>
        internal _Document Document { get; }

        internal PropertySet Find(string name)
        {
            return _sets.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)
                                   || string.Equals(s.InternalName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The set of that name, made when the file names a set Inventor does not have by default.</summary>
        internal PropertySet FindOrAdd(string name)
        {
            return Find(name) ?? Add(name, "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}");
        }

        private PropertySet Add(string name, string internalName, params string[] propertyNames)
        {
            var set = new PropertySet(name, internalName) { Sets = this };
            foreach (string propertyName in propertyNames)
            {
                set.FindOrAdd(propertyName);
            }
            _sets.Add(set);
            return set;
        }
    }

    /// <summary>One property set, 1-based, its properties found by name.</summary>
    public partial class PropertySet : IEnumerable
    {
        private readonly List<Property> _properties = new List<Property>();

        internal PropertySet(string name, string internalName)
        {
            Name = name;
            InternalName = internalName;
        }

        public string Name { get; }

        internal string InternalName { get; }

        internal PropertySets Sets { get; set; }

        public int Count
        {
            get { return _properties.Count; }
        }

        /// <summary>The property of that name; throws when there is none.</summary>
        public Property this[string name]
        {
            get
            {
                Property property = _properties.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    throw new ArgumentException("No property named '" + name + "' in '" + Name + "'.", "name");
                }
                return property;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        internal Property FindOrAdd(string name)
        {
            Property property = _properties.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                property = new Property(name) { Set = this };
                _properties.Add(property);
            }
            return property;
        }
    }

    /// <summary>One iProperty: its name and value (stored, or computed from the model).</summary>
    public partial class Property
    {
        internal Property(string name)
        {
            Name = name;
            _value = string.Empty;
        }

        private object _value;

        public string Name { get; }

        public object Value
        {
            get { return Computed != null ? Computed() : _value; }
            set
            {
                _value = value;
                if (Set != null && Set.Sets != null && Set.Sets.Document != null)
                {
                    Set.Sets.Document.MarkDirty();
                }
            }
        }

        internal PropertySet Set { get; set; }

        /// <summary>What gives a value the model holds (Mass); null for a value the document stores.</summary>
        internal Func<object> Computed { get; set; }
    }
}
