/*
 * Pools one StringBuilder behind a lock so repeated string building can reuse a single buffer.
 * Take and ToBuilder hand out the pooled builder cleared, emptying the slot, or create a new one
 * when the slot is empty. ReturnString and Return put a builder back into the slot, replacing any
 * builder already there. A builder must not be used after it is returned, since the next Take
 * clears it and hands it out again.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace PelsaVan.Text
{
	// optimize code from std::StringBuilder{std::string}
	public static class StaticStringBuilder
	{
		/// <summary>
		/// A null value means nothing is pooled, and at most one builder is held at a time.
		/// </summary>
		private static StringBuilder __builder = null;
		private static readonly object __lock_key = new object ();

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

		public static StringBuilder Take ()
		{
			lock (__lock_key)
			{
				if (__builder != null)
				{
					__builder.Clear ();

					var builder = __builder;
					// Emptying the slot before handing the builder out stops two callers from
					// getting the same instance.
					__builder = null;

					return builder;
				}
			}

			return new StringBuilder ();
		}

		public static StringBuilder Take (int length)
		{
			// A zero or negative length falls back to the plain Take with no capacity request.
			if (length <= 0)
			{
				return Take ();
			}

			lock (__lock_key)
			{
				if (__builder != null)
				{
					__builder.Clear ();

					var builder = __builder;
					__builder = null;

					builder.EnsureCapacity (length);

					return builder;
				}
			}

			return new StringBuilder (length);
		}

		public static StringBuilder ToBuilder (this string s)
		{
			lock (__lock_key)
			{
				if (__builder != null)
				{
					__builder.Clear ();

					var builder = __builder;
					__builder = null;

					builder.Append (s);

					return builder;
				}
			}

			return new StringBuilder (s);
		}

		/// <summary>
		/// ClearString leaves the builder with the caller and does not put it back into the pool.
		/// </summary>
		public static string ClearString (this StringBuilder builder)
		{
			var s = builder.ToString ();

			builder.Clear ();

			return s;
		}

		public static string ReturnString (this StringBuilder builder)
		{
			if (builder != null)
			{
				lock (__lock_key)
				{
					__builder = builder;

					// The string is read inside the lock, so a concurrent Take cannot clear the
					// builder first.
					return builder.ToString ();
				}
			}
			else
			{
				return "";
			}
		}

		public static string ReturnString (this StringWriter writer)
		{
			// This pools the writer's own underlying builder.
			return ReturnString (writer.GetStringBuilder ());
		}

		public static void Return (this StringBuilder builder)
		{
			if (builder != null)
			{
				lock (__lock_key)
				{
					__builder = builder;
				}
			}
		}

		public static StringWriter ToWriter (this StringBuilder builder)
		{
			return new StringWriter (builder);
		}


		/// <summary>
		/// When line is true, AppendLine adds Environment.NewLine after the value.
		/// </summary>
		public static StringBuilder Append (this StringBuilder builder, string value, bool line)
		{
			if (line)
			{
				return builder.AppendLine (value);
			}
			else
			{
				return builder.Append (value);
			}
		}
	}
}
