/*
 * Defines three small comparable value types: LinePointValue pairs a previous and a next value,
 * Point pairs X and Y coordinates, and Edge joins an origin Point to a destination Point. Each
 * compares field by field through IComparable when the field type provides it; the relational
 * operators route through CompareTo, while == and != use Equals. Edge builds its ordering,
 * equality and hash on those of Point, and the string forms format values with
 * OperationInfoConverter in the default float format.
 */
namespace PelsaVan.Analysis
{
    using PelsaVan.Text;

    using System;

    #region LinePointValue

    /// <summary>
    /// A value with separate previous and next sides, ordered with Next as the primary key.
    /// </summary>
    [Serializable]
    public struct LinePointValue<T> : IEquatable<LinePointValue<T>>, IComparable<LinePointValue<T>>, IComparable
    {
        /// <summary>
        /// Lets a single T stand where a pair is expected; 5 becomes a pair with Previous and Next
        /// both 5.
        /// </summary>
        public static implicit operator LinePointValue<T>(T item)
        {
            return new LinePointValue<T>(item);
        }

        private T _y_p;
        private T _y_n;

        public LinePointValue(T previous, T next)
        {
            _y_p = previous;
            _y_n = next;
        }

        public LinePointValue(T value) : this(value, value) { }

        public T Previous
        {
            get { return _y_p; }
        }
        public T Next
        {
            get { return _y_n; }
        }


        /// <summary>
        /// Hides object's static Equals behind a static method of the same signature and hides it
        /// from editor completion lists; it only forwards to Object.Equals.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return Object.Equals(objA, objB);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }


        /// <summary>
        /// Orders by Next and falls back to Previous on a tie or when Next is not IComparable. When
        /// Previous is not IComparable, unequal pairs give 1 in both directions, so if a and b
        /// differ, a.CompareTo(b) and b.CompareTo(a) are both 1.
        /// </summary>
        public int CompareTo(LinePointValue<T> other)
        {
            IComparable cn = Next as IComparable;
            if(cn != null)
            {
                int left = cn.CompareTo(other.Next);
                if(left != 0) { return left; }
            }
            IComparable cp = Previous as IComparable;
            int right = cp != null ? cp.CompareTo(other.Previous) : (Object.Equals(Next, other.Next) && Object.Equals(Previous, other.Previous)) ? 0 : 1;

            return right;
        }

        public int CompareTo(Object obj)
        {
            // Null or any object whose runtime type is not exactly this struct ranks this value
            // greater; a boxed T is not converted through the implicit operator here.
            return obj == null || obj.GetType() != typeof(LinePointValue<T>) ? 1 : CompareTo((LinePointValue<T>)obj);
        }

        public static bool operator <=(LinePointValue<T> left, LinePointValue<T> right)
        {
            return left.CompareTo(right) <= 0;
        }
        public static bool operator <(LinePointValue<T> left, LinePointValue<T> right)
        {
            return left.CompareTo(right) < 0;
        }
        public static bool operator >=(LinePointValue<T> left, LinePointValue<T> right)
        {
            return left.CompareTo(right) >= 0;
        }
        public static bool operator >(LinePointValue<T> left, LinePointValue<T> right)
        {
            return left.CompareTo(right) > 0;
        }
        public static bool operator ==(LinePointValue<T> left, LinePointValue<T> right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(LinePointValue<T> left, LinePointValue<T> right)
        {
            return !left.Equals(right);
        }

        public bool Equals(LinePointValue<T> other)
        {
            // Object.Equals handles null fields, so two pairs with null on the same sides are
            // equal.
            return Object.Equals(Previous, other.Previous) && Object.Equals(Next, other.Next);
        }

        public override bool Equals(object other)
        {
            return other != null && other.GetType() == typeof(LinePointValue<T>) && Equals((LinePointValue<T>)other);
        }
        public override int GetHashCode()
        {
            // Shifting Next's hash by one keeps swapped pairs apart: plain XOR would give (a, b)
            // and (b, a) the same hash and (a, a) a hash of 0.
            return Previous.GetHashCode() ^ (Next.GetHashCode() << 1);
        }
        public override string ToString()
        {
            // Writes Next before Previous, separated by a bar.
            return OperationInfoConverter.ToString<T>(Next, NumberFormats.DefaultFloat) + "|" + OperationInfoConverter.ToString<T>(Previous, NumberFormats.DefaultFloat);
        }
    }

    #endregion

    #region Point

    /// <summary>
    /// An X and Y coordinate pair, compared and hashed by value.
    /// </summary>
    [Serializable]
    public struct Point<T> : IEquatable<Point<T>>, IComparable<Point<T>>, IComparable
    {
        private T _x;
        private T _y;

        public Point(T x, T y)
        {
            _x = x;
            _y = y;
        }

        public T X
        {
            get { return _x; }
        }
        public T Y
        {
            get { return _y; }
        }


        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return Object.Equals(objA, objB);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }


        public int CompareTo(Point<T> other)
        {
            // Orders by X and then by Y, so only points that == finds equal compare as 0.
            IComparable ci = X as IComparable;
            // A coordinate type without IComparable yields 0 for equal values and 1 otherwise, in
            // either direction.
            int left = ci != null ? ci.CompareTo(other.X) : (Object.Equals(X, other.X) ? 0 : 1);
            if(left != 0) { return left; }
            IComparable cy = Y as IComparable;
            int right = cy != null ? cy.CompareTo(other.Y) : (Object.Equals(Y, other.Y) ? 0 : 1);

            return right;
        }

        public int CompareTo(Object obj)
        {
            // As with LinePointValue, null or a different runtime type ranks this point greater.
            return obj == null || obj.GetType() != typeof(Point<T>) ? 1 : CompareTo((Point<T>)obj);
        }

        public static bool operator <=(Point<T> left, Point<T> right)
        {
            return left.CompareTo(right) <= 0;
        }
        public static bool operator <(Point<T> left, Point<T> right)
        {
            return left.CompareTo(right) < 0;
        }
        public static bool operator >=(Point<T> left, Point<T> right)
        {
            return left.CompareTo(right) >= 0;
        }
        public static bool operator >(Point<T> left, Point<T> right)
        {
            return left.CompareTo(right) > 0;
        }
        public static bool operator ==(Point<T> left, Point<T> right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(Point<T> left, Point<T> right)
        {
            return !left.Equals(right);
        }

        public bool Equals(Point<T> other)
        {
            return Object.Equals(X, other.X) && Object.Equals(Y, other.Y);
        }

        public override bool Equals(object other)
        {
            return other != null && other.GetType() == typeof(Point<T>) && Equals((Point<T>)other);
        }
        public override int GetHashCode()
        {
            // Same hash shape as LinePointValue, so (1, 2) and (2, 1) get different hashes unless
            // the shifted values happen to cancel.
            return X.GetHashCode() ^ (Y.GetHashCode() << 1);
        }
        public override string ToString()
        {
            return "(" + OperationInfoConverter.ToString<T>(X, NumberFormats.DefaultFloat) + "," + OperationInfoConverter.ToString<T>(Y, NumberFormats.DefaultFloat) + ")";
        }
    }

    #endregion

    #region Edge

    /// <summary>
    /// A directed segment: swapping Origin and Destination gives a different edge for equality,
    /// ordering and hash.
    /// </summary>
    [Serializable]
    public struct Edge<T> : IEquatable<Edge<T>>, IComparable<Edge<T>>, IComparable
    {
        private Point<T> _o;
        private Point<T> _d;

        public Edge(Point<T> orig, Point<T> dest)
        {
            _o = orig;
            _d = dest;
        }

        public Point<T> Origin
        {
            get { return _o; }
        }
        public Point<T> Destination
        {
            get { return _d; }
        }


        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return Object.Equals(objA, objB);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }


        public int CompareTo(Edge<T> other)
        {
            // Inherits Point ordering, so edges are ordered by origin (X, then Y) and then by
            // destination.
            int left = Origin.CompareTo(other.Origin);
            if(left != 0) { return left; }
            int right = Destination.CompareTo(other.Destination);
            
            return right;
        }

        public int CompareTo(Object obj)
        {
            return obj == null || obj.GetType() != typeof(Edge<T>) ? 1 : CompareTo((Edge<T>)obj);
        }

        public static bool operator <=(Edge<T> left, Edge<T> right)
        {
            return left.CompareTo(right) <= 0;
        }
        public static bool operator <(Edge<T> left, Edge<T> right)
        {
            return left.CompareTo(right) < 0;
        }
        public static bool operator >=(Edge<T> left, Edge<T> right)
        {
            return left.CompareTo(right) >= 0;
        }
        public static bool operator >(Edge<T> left, Edge<T> right)
        {
            return left.CompareTo(right) > 0;
        }
        public static bool operator ==(Edge<T> left, Edge<T> right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(Edge<T> left, Edge<T> right)
        {
            return !left.Equals(right);
        }

        public bool Equals(Edge<T> other)
        {
            return Origin.Equals(other.Origin) && Destination.Equals(other.Destination);
        }

        public override bool Equals(object other)
        {
            return other != null && other.GetType() == typeof(Edge<T>) && Equals((Edge<T>)other);
        }
        public override int GetHashCode()
        {
            // Combines the two points' hashes the same way Point combines its coordinates.
            return Origin.GetHashCode() ^ (Destination.GetHashCode() << 1);
        }
        public override string ToString()
        {
            // Prints as [origin:destination], each end in Point's (x,y) form.
            return "[" + Origin + ":" + Destination + "]";
        }
    }

    #endregion
}
