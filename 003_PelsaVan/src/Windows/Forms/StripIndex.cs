/*
 * A value pairing a strip position with an optional name. Equality, the operators and hashing use
 * only the index. Two values with the same index and different names are therefore equal and
 * collide in sets and dictionaries. A null or whitespace-only name is stored as null, which
 * NameLength reports as -1.
 */
namespace PelsaVan.Windows.Forms
{
    using System;
    using System.ComponentModel;

    [Serializable]
    public struct StripIndex : IEquatable<StripIndex>
    {
        private readonly int _index;
        private readonly string _name;

        /// <summary>
        /// These hide the inherited static helpers from editor member lists. Both forward unchanged
        /// to Object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return Object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        public StripIndex(int index)
            : this(index, null)
        {

        }

        public StripIndex(int index, string name)

        {
            _index = index;
            // An empty trim array makes TrimStart remove leading whitespace. So "  Edit" is stored
            // as "Edit", and "   " is stored as null.
            _name = String.IsNullOrWhiteSpace(name) ? null : name.TrimStart(new char[0]);
        }

        public int Index
        {
            get { return _index; }
        }

        public string Name
        {
            get { return _name; }
        }

        public int NameLength
        {
            get { return _name == null ? -1 : _name.Length; }
        }

        public static bool operator ==(StripIndex left, StripIndex right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(StripIndex left, StripIndex right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Name is ignored here, which keeps equality consistent with GetHashCode.
        /// </summary>
        public bool Equals(StripIndex other)
        {
            return _index == other._index;
        }

        public override bool Equals(object obj)
        {
            return obj is StripIndex ? Equals((StripIndex)obj) : false;
        }

        public override int GetHashCode()
        {
            return _index.GetHashCode();
        }

        public override string ToString()
        {
            // StripIndex(2) prints "[2 MemberName]", and StripIndex(2, "File") prints "[2 File]".
            return "[" + _index + " " + (_name ?? "MemberName") + "]";
        }
    }
}
