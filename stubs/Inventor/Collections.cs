// Stand-in for Autodesk Inventor's API: what the 1-based collections share (the list they hold, Count and an
// enumerator over a copy, so that a loop may delete what it walks).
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
