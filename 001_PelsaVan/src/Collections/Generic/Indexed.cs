/*
 * Pairs an element with an integer position, storing the position plus one so that a zero-filled
 * default value reads as index -1 and counts as not valid. An element converted on its own also
 * gets index -1, while KeyValuePair and Tuple conversions keep their key. Ordering compares
 * positions first and compares elements only on a tie. Equality needs both the same index and
 * Object.Equals elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PelsaVan.Text;

namespace PelsaVan.Collections.Generic
{
	[Serializable]
	public partial struct Indexed<T> : IComparable
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool Equals (Object objA, Object objB)
		{
			return Object.Equals (objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool ReferenceEquals (Object objA, Object objB)
		{
			return Object.ReferenceEquals (objA, objB);
		}

		/// <summary>
		/// The stored value is offset by one: new Indexed(3, x) stores 4 and reports 3, while
		/// default(Indexed&lt;T&gt;) stores 0 and reports -1.
		/// </summary>
		public int Index { get { return _index_inc - 1; } }
		public T Element { get { return _element; } }

		public Indexed (int index, T element)
		{
			_index_inc = index + 1;
			_element = element;
		}

		// get info
		public bool IsValid { get { return Index >= 0; } }

		// cast ops
		public KeyValuePair<int, T> ToKeyValue ()
		{
			return TypeInference.KeyValuePair (Index, Element);
		}

		// template types cast ops
		public static implicit operator Indexed<T> (T element)
		{
			// A bare element carries no position, so it gets -1 and IsValid is false.
			return new Indexed<T> (-1, element);
		}
		public static implicit operator Indexed<T> (KeyValuePair<int, T> pair)
		{
			return new Indexed<T> (pair.Key, pair.Value);
		}

		public static implicit operator Indexed<T> (Tuple<int, T> pair)
		{
			return new Indexed<T> (pair.Item1, pair.Item2);
		}

		// Indexed<T> to KeyValuePair<int, T> cast ops
		public static explicit operator KeyValuePair<int, T> (Indexed<T> value)
		{
			return value.ToKeyValue ();
		}

		// Comparision
		public int CompareTo (Indexed<T> other)
		{
			if (Index != other.Index)
			{
				// The sign of the difference gives the order, so index 2 against index 5 returns
				// -3.
				return Index - other.Index;
			}
			else
			{
				var comparable = Element as IComparable;

				if (comparable != null)
				{
					return comparable.CompareTo (other.Element);
				}
				else
				{
					// Elements that are not IComparable only give 0 when equal, and 1 otherwise,
					// whichever side calls.
					return Object.Equals (Element, other.Element) ? 0 : 1;
				}
			}
		}

		public int CompareTo (Object obj)
		{
			// This needs an exact Indexed<T> type, so null and every other type return 1 and sort
			// before this value.
			if (obj == null || obj.GetType () != typeof (Indexed<T>))
			{
				return 1;
			}

			return CompareTo ((Indexed<T>)obj);
		}

		public static Boolean operator <= (Indexed<T> left, Indexed<T> right) { return left.CompareTo (right) <= 0; }
		public static Boolean operator < (Indexed<T> left, Indexed<T> right) { return left.CompareTo (right) < 0; }
		public static Boolean operator >= (Indexed<T> left, Indexed<T> right) { return left.CompareTo (right) >= 0; }
		public static Boolean operator > (Indexed<T> left, Indexed<T> right) { return left.CompareTo (right) > 0; }

		public static Boolean operator == (Indexed<T> left, Indexed<T> right) { return left.Equals (right); }
		public static Boolean operator != (Indexed<T> left, Indexed<T> right) { return !left.Equals (right); }

		// Object
		public bool Equals (Indexed<T> other)
		{
			return Index == other.Index && Object.Equals (Element, other.Element);
		}

		public override bool Equals (object other)
		{
			if (other == null || other.GetType () != typeof (Indexed<T>))
			{
				return false;
			}

			return this.Equals ((Indexed<T>)other);
		}

		public override int GetHashCode ()
		{
			// Only the index is hashed, so values differing only in element share a hash, which
			// still agrees with Equals.
			return Index.GetHashCode ();
		}

		public override string ToString ()
		{
			return Index.ToString () + ":" + (Element == null ? "null" : Element.ToString ());
		}
	}

	partial struct Indexed<T> : IComparable<Indexed<T>>, IEquatable<Indexed<T>>
	{
		private readonly int _index_inc;
		private readonly T _element;
	}
}
