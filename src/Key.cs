using System;
using System.Collections.Generic;
using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
    /// <summary>
    /// An item of the scene database named by its key: a segment, a geometry or an include.
    /// </summary>
    public class Key
    {
        /// <summary>
        /// The engine's key of the item; -1 when there is none.
        /// </summary>
        protected long _key;

        /// <summary>
        /// Initializes a new instance of the <see cref="Key"/> class.
        /// </summary>
        /// <param name="key">the key.</param>
        public Key(long key)
        {
            _key = key;
        }

        /// <summary>
        /// Gets the key of the item.
        /// </summary>
        public long KeyId
        {
            get { return _key; }
        }

        /// <summary>
        /// Gets the name by which the engine finds the item by its key ("@" and the key in hex).
        /// </summary>
        public string KeyName
        {
            get { return "@" + _key.ToString("x"); }
        }

        /// <summary>
        /// Gets the segment that owns the item; null at the root and for an invalid key.
        /// </summary>
        public unsafe Segment Parent
        {
            get
            {
                if (_key == -1 || KeyType == "invalid")
                    return null;
                // The root has no owner and answers -1.
                long owner = Module1.HC_Show_Owner_By_Key(_key, null);
                return owner == -1 ? null : new Segment(owner);
            }
        }

        /// <summary>
        /// Gets the engine's type of the item ("segment", "line", "include"...; "invalid" when the
        /// key names nothing).
        /// </summary>
        protected string KeyType
        {
            get
            {
                string type;
                Module1.HC_Show_Key_Type(_key, out type);
                return type;
            }
        }

        /// <summary>
        /// Determines whether the key names a segment.
        /// </summary>
        /// <returns><c>true</c> if the item is a segment; otherwise, <c>false</c>.</returns>
        public bool IsSegment()
        {
            return KeyType == "segment";
        }

        /// <summary>
        /// Returns the type and key of each item that a contents search of the segment finds with
        /// the filter, in the engine's order; "." is the open segment (or the open LOD).
        /// </summary>
        internal static List<Tuple<string, long>> FindContents(string segment, string filter)
        {
            // The items are collected first so that no wrapper is built while the search is open.
            var items = new List<Tuple<string, long>>();
            using (StringPtr path = segment)
            using (StringPtr f = filter)
            {
                Module1.HC_Begin_Contents_Search(path, f);
                try
                {
                    string type;
                    long key;
                    while (Module1.HC_Find_Contents(out type, out key))
                        items.Add(Tuple.Create(type, key));
                }
                finally
                {
                    Module1.HC_End_Contents_Search();
                }
            }
            return items;
        }
    }
}
