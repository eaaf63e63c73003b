// Stand-in for Autodesk Inventor's API: what the 1-based collections share (the list they hold, Count and an
// enumerator over a copy, so that a loop may delete what it walks), and what stands on a drawing sheet at a point.
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>A collection over a list it holds: Count and the enumerator; each collection adds its own indexer.</summary>
    public abstract partial class OneBasedList<T> : IEnumerable
    {
        internal OneBasedList()
        {
        }

        internal List<T> Items { get; } = new List<T>();

        public int Count
        {
            get { return Items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<T>(Items).GetEnumerator();
        }
    }
}

namespace Inventor
{
    /// <summary>
    /// What stands on a drawing sheet at a point (a hole table, a parts list, a balloon, a sketched symbol):
    /// moving it marks the drawing changed.
    /// </summary>
    public abstract partial class SheetPlaced
    {
        private protected readonly Sheet _sheet;

        private protected SheetPlaced(Sheet sheet, string id, double x, double y)
        {
            _sheet = sheet;
            Id = id;
            X = x;
            Y = y;
        }

        internal string Id { get; set; }
        internal double X { get; set; }
        internal double Y { get; set; }

        /// <summary>
        /// Where it stands on the sheet, cm: a table's top left corner, a parts list's top right, a balloon's centre,
        /// a symbol's insertion point (a copy: set it to move it).
        /// </summary>
        public Point2d Position
        {
            get { return new Point2d(X, Y); }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                X = value.X;
                Y = value.Y;
                _sheet.Drawing.MarkDirty();
            }
        }
    }
}
