// Stand-in for Autodesk Inventor's API: transient objects (name-value maps, object lists).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    public partial class TransientObjects
    {
        internal TransientObjects() { }

        public NameValueMap CreateNameValueMap()
        {
            return new NameValueMap();
        }

        public ObjectCollection CreateObjectCollection()
        {
            return new ObjectCollection();
        }

        public TranslationContext CreateTranslationContext()
        {
            return new TranslationContext();
        }

        public DataMedium CreateDataMedium()
        {
            return new DataMedium();
        }

        /// <summary>A camera that belongs to no window (it can look at a SceneObject and save a picture).</summary>
        public Camera CreateCamera()
        {
            return new Camera(null);
        }

        /// <summary>A colour, 0-255 per channel, opacity 0-1.</summary>
        public RgbaColor CreateColor(byte Red, byte Green, byte Blue, double Opacity = 1)
        {
            return new RgbaColor(Red, Green, Blue, Opacity);
        }
    }

    /// <summary>A colour value (Inventor's own type is named Color; System.Drawing.Color is used beside using Inventor).</summary>
    public partial class RgbaColor
    {
        internal RgbaColor(byte red, byte green, byte blue, double opacity)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Opacity = opacity;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public double Opacity { get; }
    }

    /// <summary>Named values in the order added, 1-based.</summary>
    public partial class NameValueMap
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        internal NameValueMap() { }

        public int Count
        {
            get { return _entries.Count; }
        }

        /// <summary>The value at a 1-based position, or of a name.</summary>
        public object this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    int position = (int)Index;
                    if (position < 1 || position > _entries.Count)
                    {
                        throw new ArgumentOutOfRangeException("Index", "The map holds " + _entries.Count + " value(s).");
                    }
                    return _entries[position - 1].Value;
                }
                return get_Value(Convert.ToString(Index));
            }
        }

        public void Add(string Name, object Value)
        {
            if (FindIndex(Name) >= 0)
            {
                throw new ArgumentException("The map already holds '" + Name + "'.", "Name");
            }
            _entries.Add(new KeyValuePair<string, object>(Name, Value));
        }

        /// <summary>The name at a 1-based position.</summary>
        public string get_Name(int Index)
        {
            if (Index < 1 || Index > _entries.Count)
            {
                throw new ArgumentOutOfRangeException("Index", "The map holds " + _entries.Count + " value(s).");
            }
            return _entries[Index - 1].Key;
        }

        /// <summary>The value of a name; throws when there is none.</summary>
        public object get_Value(string Name)
        {
            int index = FindIndex(Name);
            if (index < 0)
            {
                throw new ArgumentException("The map holds no '" + Name + "'.", "Name");
            }
            return _entries[index].Value;
        }

        /// <summary>Sets the value of a name, adding it when missing.</summary>
        public void set_Value(string Name, object value)
        {
            int index = FindIndex(Name);
            if (index < 0)
            {
                _entries.Add(new KeyValuePair<string, object>(Name, value));
            }
            else
            {
                _entries[index] = new KeyValuePair<string, object>(Name, value);
            }
        }

        /// <summary>Removes a name and its value; nothing happens when the map holds no such name.</summary>
        public void Remove(object Index)
        {
            int index = Index is int ? (int)Index - 1 : FindIndex(Convert.ToString(Index));
            if (index >= 0 && index < _entries.Count)
            {
                _entries.RemoveAt(index);
            }
        }

        internal bool Has(string name)
        {
            return FindIndex(name) >= 0;
        }

        private int FindIndex(string name)
        {
            return _entries.FindIndex(e => string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A read-only list of objects handed to event handlers, 1-based.</summary>
    public partial class ObjectsEnumerator : IEnumerable
    {
        private readonly List<object> _items;

        internal ObjectsEnumerator(IEnumerable<object> items)
        {
            _items = new List<object>(items);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public object this[int index]
        {
            get
            {
                if (index < 1 || index > _items.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The list holds " + _items.Count + " item(s).");
                }
                return _items[index - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>A list of objects (a selection handler gets one, empty; TransientObjects makes them), 1-based.</summary>
    public partial class ObjectCollection : IEnumerable
    {
        private readonly List<object> _items = new List<object>();

        internal ObjectCollection() { }

        public int Count
        {
            get { return _items.Count; }
        }

        public object this[int index]
        {
            get
            {
                if (index < 1 || index > _items.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The collection holds " + _items.Count + " item(s).");
                }
                return _items[index - 1];
            }
        }

        public void Add(object Object)
        {
            _items.Add(Object);
        }

        internal bool Contains(object item)
        {
            return _items.Contains(item);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
