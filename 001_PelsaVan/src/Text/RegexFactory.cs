/*
 * Holds a regex pattern and its options as an immutable value so they can be compared, hashed and
 * stored. It builds a fresh Regex only on request. Converting from a Regex copies its pattern and
 * options, and a null Regex gives the default value.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using PelsaVan.Collections.Generic;
using CY = PelsaVan.Checker;

namespace PelsaVan.Text
{
	internal partial struct RegexFactory
	{
		private readonly RegexOptions _options;
		private readonly string _pattern;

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

		public RegexFactory (string pattern, RegexOptions options)
		{
			// The pattern must not be null, because equality, hashing and MakeRegex all use it.
			CY.ArgumentNotNull (pattern, 1, null);

			_pattern = pattern;
			_options = options;
		}

		public string Pattern { get { return _pattern; } }
		public RegexOptions Options { get { return _options; } }

		// operators
		public bool Equals (RegexFactory other) { return _options == other._options && _pattern == other._pattern; }
		public override bool Equals (Object obj) { return obj is RegexFactory && Equals ((RegexFactory)obj); }
		public override int GetHashCode () { return _pattern.GetHashCode () ^ _options.GetHashCode (); }
		public override string ToString () { return _pattern; }

		/// <summary>
		/// Each call creates a new Regex, so no instance is shared between callers.
		/// </summary>
		public Regex MakeRegex () { return new Regex (_pattern, _options); }

		// cast ops
		public static explicit operator Regex (RegexFactory value) { return value.MakeRegex (); }
		public static implicit operator RegexFactory (Regex value)
		{
			// Regex.ToString returns the pattern text, which makes this round trip with the
			// explicit cast.
			return (value == null) ? default (RegexFactory) : new RegexFactory (value.ToString (), value.Options);
		}
	}
}
