#region Using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using PelsaVan.Collections.Generic;
#endregion

namespace PelsaVan.Text{

	/// <summary>
	/// 文字列の意味的な比較のためのメソッド群を提供する
	/// </summary>
	public static class StringPhraseComparers
	{
		#region private - C
#if !PLATFORM_WP8
		#region 古いメソッド

		private static StringPhraseCompareResult CompareCore( string text, string search, StringCompareOptions optionMask, Func<StringCompareOptions, IEnumerable<StringCompareOptions>> nextOptions, Func<string, string, StringCompareOptions, StringCompareOptions, StringPhraseCompareResult> subComparison, Func<StringCompareOptions, StringCompareOptions> compareMask )
		{
			if ( text == null || text.Length == 0 || search == null || search.Length == 0 ) {
				return (StringPhraseCompareResult)StringCompareOptions.InvalidString;
			}
			if ( text == search ) {
				return (StringPhraseCompareResult)StringCompareOptions.CompletelyEquals;
			}

			var p_o = subComparison( text, search, optionMask, optionMask );
			if ( p_o.Options.CompareResultDifferent() ) {
				return (StringPhraseCompareResult)StringCompareOptions.Different;
			}

			var prev_s = new[] { p_o };

			var bit_option = compareMask( p_o.Options );
			IEnumerable<StringPhraseCompareResult> best_s = prev_s;
			for ( ; ;) {
				var now_s = prev_s.SelectMany( opt => nextOptions( opt.Options ).Select( base_opt => subComparison( text, search, opt.Options & ~base_opt, optionMask ) ) ).
					Where( opt => !opt.Options.CompareResultDifferent() ).MinBy( opt => (int)compareMask( opt.Options ) ).ToArray();
				if ( !now_s.Any() ) {
					break;
				}

				var now_bit_option = compareMask( now_s.First().Options );
				if ( (int)now_bit_option > (int)bit_option ) {
					break;
				}
				best_s = (now_bit_option == bit_option) ? best_s.ConcatItem( now_s ) : now_s;
				bit_option = now_bit_option;

				prev_s = now_s;
			}

			return best_s.ToArray().Aggregate( StringPhraseCompareResult.Equaler );
		}

		#endregion
#endif
		#endregion

		#region public - C
		#region StringPhraseComparers

		[EditorBrowsable( EditorBrowsableState.Never )]
		public static new bool Equals( object objA, object objB )
		{
			return Object.Equals( objA, objB );
		}
		[EditorBrowsable( EditorBrowsableState.Never )]
		public static new bool ReferenceEquals( object objA, object objB )
		{
			return Object.ReferenceEquals( objA, objB );
		}

		public static bool StringEquals( this StringCompareOptions option, string x, string y )
		{
			if ( x == null ) {
				return y == null;
			}
			if ( y == null ) {
				return false;
			}
			var res = !Compare( x, y, option ).IsAbsolutelyDifferent;
			return res;
		}

		public static int StringCompare( this StringCompareOptions option, string x, string y )
		{
			if ( x == null ) {
				return y == null ? 0 : -1073741824;
			}
			if ( y == null ) {
				return 1073741824;
			}
			// Strings that match under the option compare equal, as StringEquals says; others in
			// ordinal order, so the comparer sorts.
			var res = Compare( x, y, option ).IsAbsolutelyDifferent ? string.Compare( x, y, option.IgnoreCase() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal ) : 0;
			return res;
		}
		#endregion
		
		#region class
		public static IEnumerable<StringCompareOptions> DivideOptions
		{
			get
			{
				yield return StringCompareOptions.DivideBeforeSpace;
				yield return StringCompareOptions.DivideAfterSpace;
				yield return StringCompareOptions.DivideBeforeSeparator;
				yield return StringCompareOptions.DivideAfterSeparator;
				yield return StringCompareOptions.DivideBeforeSymbol;
				yield return StringCompareOptions.DivideAfterSymbol;
				yield return StringCompareOptions.DivideBeforeNumber;
				yield return StringCompareOptions.DivideAfterNumber;
				yield return StringCompareOptions.DivideBeforePascalWord;
				yield return StringCompareOptions.DivideBeforeBigLetter;
			}
		}

		public static IEnumerable<StringCompareOptions> LetterIgnoreOptions
		{
			get
			{
				yield return StringCompareOptions.IgnoreCase;
				yield return StringCompareOptions.IgnoreSpace;
				yield return StringCompareOptions.IgnoreSeparator;
				yield return StringCompareOptions.IgnoreSymbol;
				yield return StringCompareOptions.IgnoreNumber;
			}
		}

		public static IEnumerable<StringCompareOptions> PhraseCompareOptions
		{
			get
			{
				yield return StringCompareOptions.IgnoreParenthesisBlock;
				yield return StringCompareOptions.IgnoreTailPhrase;
				yield return StringCompareOptions.IgnoreHeadPhrase;
				yield return StringCompareOptions.IgnoreIntervalWords;
				yield return StringCompareOptions.IgnoreWordsOrder;
			}
		}

		public static IEnumerable<StringCompareOptions> WordCompareOptions
		{
			get
			{
				yield return StringCompareOptions.IgnoreTailLetters;
				yield return StringCompareOptions.IgnoreHeadLetters;
			}
		}

		/// <summary>
		/// 文字列を意味の通る区切りで区切って比較する。
		/// </summary>
		public static StringPhraseCompareResult Compare( string x, string y, StringCompareOptions optionMask )
		{
			var res = CompareCore( x, y, optionMask );
			if ( optionMask.IgnoreParenthesisBlock() ) {
				var nx = StringExtensions.ReplaceByRegexWithoutTags( x, "\\(.+?\\)|\\[.+?\\]|\\{.+?\\}|\\<.+?\\>", "", RegexOptions.None );
				var ny = StringExtensions.ReplaceByRegexWithoutTags( y, "\\(.+?\\)|\\[.+?\\]|\\{.+?\\}|\\<.+?\\>", "", RegexOptions.None );
				if ( nx.Length != x.Length || ny.Length != y.Length ) {
					res = StringPhraseCompareResult.Equaler( res, CompareCore( nx, ny, optionMask ) );
				}
			}

			return res;
		}

		private static StringPhraseCompareResult CompareCore( string x, string y, StringCompareOptions optionMask )
		{
			var res = CompareCore( x, y,
				optionMask.LetterIgnoreMode() | optionMask.WordCompareMode() | optionMask.PhraseCompareMode() |
				(optionMask.DivideMode() & (DivideToWordsOptionsBase( x ) | DivideToWordsOptionsBase( y ))),
				DivideToWordsOptions,
				CompareContains,
				opt => opt.PhraseCompareMode() | opt.WordCompareMode() | opt.LetterIgnoreMode() );

			return res;
		}



		private static StringPhraseCompareResult CompareContains( string x, string y, StringCompareOptions divideOptions, StringCompareOptions optionMask )
		{
			bool xIsLonger;
			StringCompareOptions[] shorterIgnore;
			StringCompareOptions[] longerIgnore;

			var compareMatrix = CompareWordsMatrix( x, y, divideOptions, optionMask, out xIsLonger, out shorterIgnore, out longerIgnore );

			var res = (ContainsPhrase( compareMatrix, shorterIgnore, longerIgnore, optionMask ) | (StringPhraseCompareResult)divideOptions.DivideMode()).FirstIsLong( xIsLonger );

			return res;
		}



		private static IEnumerable<StringCompareOptions> DivideToWordsOptions( StringCompareOptions options )
		{
			var divide_opt = DivideOptions.Where( opt => (opt & options) != 0 );
			return divide_opt;
		}

		private static StringCompareOptions DivideToWordsOptionsBase( string s )
		{
			var base_option = StringCompareOptions.CompletelyEquals;

			if ( s.Any( c => Char.IsDigit( c ) ) ) { base_option |= StringCompareOptions.DivideAfterNumber | StringCompareOptions.DivideBeforeNumber; }
			if ( s.Any( c => Char.IsSymbol( c ) ) ) { base_option |= StringCompareOptions.DivideAfterSymbol | StringCompareOptions.DivideBeforeSymbol; }
			if ( s.Any( c => IsSeparator( c ) ) ) { base_option |= StringCompareOptions.DivideAfterSeparator | StringCompareOptions.DivideBeforeSeparator; }
			if ( s.Any( c => IsSpace( c ) ) ) { base_option |= StringCompareOptions.DivideAfterSpace | StringCompareOptions.DivideBeforeSpace; }

			if ( s.Any( c => Char.IsLower( c ) ) ) {
				base_option |= StringCompareOptions.DivideBeforeBigLetter;

				if ( s.Any( c => Char.IsUpper( c ) ) ) {
					base_option |= StringCompareOptions.DivideBeforePascalWord;
				}
			}

			return base_option;
		}



		private static StringPhraseCompareResult[][] CompareWordsMatrix( string x, string y, StringCompareOptions divideOptions, StringCompareOptions optionMask, out bool xIsLonger, out StringCompareOptions[] shorterIgnore, out StringCompareOptions[] longerIgnore )
		{
			var division = DividePointTest( divideOptions );
			var long_words = DivideToWordsCore( x, division ).ToArray();
			var short_words = DivideToWordsCore( y, division ).ToArray();

			xIsLonger = true;
			if ( short_words.Length > long_words.Length ) {
				TypeInference.Swap( ref short_words, ref long_words );
				xIsLonger = false;
			}

			shorterIgnore = short_words.Select( IgnoreAllLettersEquals ).ToArray();
			longerIgnore = long_words.Select( IgnoreAllLettersEquals ).ToArray();

			var compareMatrix = short_words.Select( ( sw, short_index ) =>
				long_words.Select( lw => WordCompare( sw, lw, optionMask ) ).ToArray() ).ToArray();

			return compareMatrix;
		}



		private static StringPhraseCompareResult ContainsPhrase( StringPhraseCompareResult[][] compareMatrix, StringCompareOptions[] shorterIgnore, StringCompareOptions[] longerIgnore, StringCompareOptions optionMask )
		{
			var res = (StringPhraseCompareResult)StringCompareOptions.Different;

			if ( res.Options.IgnoreWordsOrder() ) {

				res = ContainsPhraseResult( compareMatrix, shorterIgnore, longerIgnore, optionMask, compareMatrix.Select( list => list.Indexed().MinBy( r => (int)r.Element.Options ).First().Index ) );
			}
			//combination( from: listA.Length, choose: listB.Length)
			res = Sequence.Combination( longerIgnore.Length, compareMatrix.Length, true ).
				Select( indexes => ContainsPhraseResult( compareMatrix, shorterIgnore, longerIgnore, optionMask, indexes ) ).
				Aggregate( res, StringPhraseCompareResult.Equaler );
			return res;

		}

		private static StringPhraseCompareResult ContainsPhraseResult( StringPhraseCompareResult[][] compareMatrix, StringCompareOptions[] shorterIgnore, StringCompareOptions[] longerIgnore, StringCompareOptions optionMask, IEnumerable<int> indexes )
		{

			Func<StringCompareOptions, StringCompareOptions, StringCompareOptions> agg = ( x, y ) => x | y;//(f,x,y) => x | y; のcurry化

			int prev_index = -1;

			//option init
			var res = (StringPhraseCompareResult)StringCompareOptions.CompletelyEquals;
			var headPhraseIgnorable = StringCompareOptions.CompletelyEquals;
			var tailPhraseIgnorable = StringCompareOptions.CompletelyEquals;
			var intervalWordsIgnorable = StringCompareOptions.CompletelyEquals;
			var wordsOrderIsDifferent = StringCompareOptions.CompletelyEquals;

			foreach ( var pair in indexes.Indexed() ) {
				if ( pair.Element < 0 ) {//optionが一致するように空白を追加するのは論理上当然に適うことなー、ねー？
					res |= (StringPhraseCompareResult)shorterIgnore[pair.Index];
				}
				else {
					res |= compareMatrix[pair.Index][pair.Element];

					if ( prev_index < 0 && 0 < pair.Element ) {
						headPhraseIgnorable = longerIgnore.Take( pair.Element ).Aggregate( agg );
					}
					else if ( prev_index >= pair.Element ) {
						wordsOrderIsDifferent = StringCompareOptions.Different;
					}
					else if ( prev_index + 1 < pair.Element ) {
						intervalWordsIgnorable |= longerIgnore.Skip( prev_index + 1 ).Take( pair.Element - prev_index - 1 ).Aggregate( agg );
					}

					prev_index = pair.Element;
				}

			}



			if ( prev_index < 0 ) {
				return res | (StringPhraseCompareResult)StringCompareOptions.InvalidString;
			}
			if ( prev_index + 1 < longerIgnore.Length ) {
				tailPhraseIgnorable = longerIgnore.Skip( prev_index + 1 ).Aggregate( agg );
			}

			if ( optionMask.IgnoreHeadPhrase() ) {
				res = StringPhraseCompareResult.Equaler( res | (StringPhraseCompareResult)StringCompareOptions.IgnoreHeadPhrase, res | (StringPhraseCompareResult)headPhraseIgnorable );
			}
			if ( optionMask.IgnoreTailPhrase() ) {
				res = StringPhraseCompareResult.Equaler( res | (StringPhraseCompareResult)StringCompareOptions.IgnoreTailPhrase, res | (StringPhraseCompareResult)tailPhraseIgnorable );
			}
			if ( optionMask.IgnoreIntervalWords() ) {
				res = StringPhraseCompareResult.Equaler( res | (StringPhraseCompareResult)StringCompareOptions.IgnoreIntervalWords, res | (StringPhraseCompareResult)intervalWordsIgnorable );
			}
			if ( optionMask.IgnoreWordsOrder() ) {
				res = StringPhraseCompareResult.Equaler( res | (StringPhraseCompareResult)StringCompareOptions.IgnoreWordsOrder, res | (StringPhraseCompareResult)wordsOrderIsDifferent );
			}

			return res;
		}


		private static StringCompareOptions IgnoreAllLettersEquals( string s )
		{
			var chars = s as IEnumerable<char>;
			var option = StringCompareOptions.CompletelyEquals;

			if ( s.Any( c => Char.IsDigit( c ) ) ) {
				chars = chars.Where( c => !Char.IsDigit( c ) );
				option |= StringCompareOptions.IgnoreNumber;
			}
			if ( s.Any( c => Char.IsSymbol( c ) ) ) {
				chars = chars.Where( c => !Char.IsSymbol( c ) );
				option |= StringCompareOptions.IgnoreSymbol;
			}
			if ( s.Any( c => IsSeparator( c ) ) ) {
				chars = chars.Where( c => !IsSeparator( c ) );
				option |= StringCompareOptions.IgnoreSeparator;
			}
			if ( s.Any( c => IsSpace( c ) ) ) {
				chars = chars.Where( c => !IsSpace( c ) );
				option |= StringCompareOptions.IgnoreSpace;
			}

			if ( chars.Any() ) {
				return StringCompareOptions.Different;
			}
			else {
				return option;
			}
		}
		#endregion

		#region string
		/// <summary>
		/// 先頭文字を大文字に変換した新しい文字列を返します。
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string FirstCharToUpper( this string s )
		{
			Checker.NotNull( s );

			if ( s.Length == 0 ) return s;
			return s.Substring( 0, 1 ).ToUpper() + s.Substring( 1 );
		}

		/// <summary>
		/// 先頭文字を小文字変換した新しい文字列を返します。
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string FirstCharToLower( this string s )
		{
			Checker.NotNull( s );

			if ( s.Length == 0 ) return s;
			return s.Substring( 0, 1 ).ToLower() + s.Substring( 1 );
		}

		/// <summary>
		/// キャメルケースの変数名を分割し、可読性のよい分かち書きする。
		/// </summary>
		/// <param name="s">対象。</param>
		/// <returns></returns>
		public static string ToSeparatedWords( this string s )
		{
			return s.ReplaceByRegex( "([a-z])([A-Z])", "\\1 \\2" );
		}

		/// <summary>
		/// オプション区切りで分割した文字列に区切り文字 '_' をつけた文字列を返します。
		/// </summary>
		/// <param name="s">対象。</param>
		/// <returns></returns>
		public static string ToBarSeparatedPhrase( this string s, StringCompareOptions options = StringCompareOptions.DivideBeforeSpace | StringCompareOptions.DivideAfterSpace | StringCompareOptions.DivideBeforeSeparator | StringCompareOptions.DivideAfterSeparator | StringCompareOptions.DivideBeforeSymbol | StringCompareOptions.DivideAfterSymbol | StringCompareOptions.DivideBeforeNumber | StringCompareOptions.DivideAfterNumber | StringCompareOptions.DivideBeforePascalWord | StringCompareOptions.DivideBeforeBigLetter | StringCompareOptions.IgnoreSpace | StringCompareOptions.IgnoreSeparator | StringCompareOptions.IgnoreSymbol )
		{
			var concat = DivideToNonIgnoredWords( options, s ).Select( word => word.ToLower() ).ToSingleString( "_" );
			return concat;
		}

		public static string ToPascalPhrase( this string s, StringCompareOptions options = StringCompareOptions.DivideBeforeSpace | StringCompareOptions.DivideAfterSpace | StringCompareOptions.DivideBeforeSeparator | StringCompareOptions.DivideAfterSeparator | StringCompareOptions.DivideBeforeSymbol | StringCompareOptions.DivideAfterSymbol | StringCompareOptions.DivideBeforeNumber | StringCompareOptions.DivideAfterNumber | StringCompareOptions.DivideBeforePascalWord | StringCompareOptions.DivideBeforeBigLetter | StringCompareOptions.IgnoreSpace | StringCompareOptions.IgnoreSeparator | StringCompareOptions.IgnoreSymbol )
		{
			var concat = DivideToNonIgnoredWords( options, s ).Select( word => word.ToLower() ).Select( FirstCharToUpper ).ToSingleString();
			return concat;
		}

		private static IEnumerable<string> DivideToNonIgnoredWords( this StringCompareOptions options, string s )
		{
			var words = DivideToWords( options, s ).Select( word => Remove( options, word ) ).Where( word => word != null && word.Length > 0 );//無視箇所が散在している場合は、余計な区切りが単語の末尾や先頭に現れる。
			return words;
		}



		/// <summary>
		/// 文字列の区切りを決め、配列に分割する。
		/// </summary>
		public static IEnumerable<string> DivideToWords( this StringCompareOptions divideOptions, string s )
		{
			Checker.NotNull( s );
			return DivideToWordsCore( s, DividePointTest( divideOptions ) );
		}

		private static IEnumerable<string> DivideToWordsCore( string s, Predicate<string, int> division )
		{
			int start_index = 0;
			for ( int i = 1; i < s.Length; i++ ) {
				if ( division( s, i ) ) {
					yield return s.Substring( start_index, i - start_index );
					start_index = i;
				}
			}
			yield return s.Substring( start_index );
		}

		private static Predicate<string, int> DividePointTest( this StringCompareOptions divideOptions )
		{
			Predicate<string, int> division = null;
			var t = new Predicate<char>( _ => true );
			var isSpace = LetterIgnoreTest( true, false, false, false );
			var isSeparator = LetterIgnoreTest( false, true, false, false );
			var isSymbol = LetterIgnoreTest( false, false, true, false );
			var isNumber = LetterIgnoreTest( false, false, false, true );
			var isUpperLetter = new Predicate<char>( Char.IsUpper );
			var isLowerLetter = new Predicate<char>( Char.IsLower );

			if ( divideOptions.DivideBeforeSpace() ) {
				division = division.Or( DividePointTest( isSpace.Not(), isSpace, null ) );
			}
			if ( divideOptions.DivideAfterSpace() ) {
				division = division.Or( DividePointTest( isSpace, isSpace.Not(), null ) );
			}
			if ( divideOptions.DivideBeforeSeparator() ) {
				division = division.Or( DividePointTest( isSeparator.Not(), isSeparator, null ) );
			}
			if ( divideOptions.DivideAfterSeparator() ) {
				division = division.Or( DividePointTest( isSeparator, isSeparator.Not(), null ) );
			}
			if ( divideOptions.DivideBeforeSymbol() ) {
				division = division.Or( DividePointTest( isSymbol.Not(), isSymbol, null ) );
			}
			if ( divideOptions.DivideAfterSymbol() ) {
				division = division.Or( DividePointTest( isSymbol, isSymbol.Not(), null ) );
			}
			if ( divideOptions.DivideBeforeNumber() ) {
				division = division.Or( DividePointTest( isNumber.Not(), isNumber, null ) );
			}
			if ( divideOptions.DivideAfterNumber() ) {
				division = division.Or( DividePointTest( isNumber, isNumber.Not(), null ) );
			}
			if ( divideOptions.DivideBeforePascalWord() ) {
				division = division.Or( DividePointTest( t, isUpperLetter, isLowerLetter ) );
			}
			if ( divideOptions.DivideBeforeBigLetter() ) {
				division = division.Or( DividePointTest( isUpperLetter.Not(), isUpperLetter, null ) );
			}

			return division ?? ((s, i) => false);
		}

		private static Predicate<string, int> DividePointTest( Predicate<char> prev, Predicate<char> next, Predicate<char> next2 = null )
		{
			if ( next2 == null ) {
				return ( s, index ) => prev( s[index - 1] ) && next( s[index] );
			}

			return ( s, index ) => prev( s[index - 1] ) && next( s[index] ) && index + 1 < s.Length && next2( s[index + 1] );
		}
		#endregion
		#region StringPhraseComparers - ignore

		#region word

		public static StringPhraseCompareResult WordCompare( string x, string y )
		{
			var res = WordCompare( x, y, StringCompareOptions.AllLetterIgnoreMode );
			return res;
		}

		public static StringPhraseCompareResult WordCompare( string x, string y, StringCompareOptions optionMask )
		{
			var res = CompareCore( x, y,
				optionMask.WordCompareMode() | (optionMask.LetterIgnoreMode() & (IgnoreLettersOptionsBase( x ) | IgnoreLettersOptionsBase( y ))),
				IgnoreLettersOptions,
				WordCompareContains,
				opt => opt.WordCompareMode() );
			return res;
		}

		private static StringPhraseCompareResult WordCompareContains( string x, string y, StringCompareOptions ignoreOptions, StringCompareOptions optionMask )
		{
			ignoreOptions = ignoreOptions.LetterIgnoreMode();
			var s = x;
			var t = y;
			var isX = true;
			var ignore = ignoreOptions.LetterIgnoreTest();
			if ( ignore != null ) {
				s = RemoveCore( s, ignore );
				t = RemoveCore( t, ignore );
			}

			if ( t.Length > s.Length ) {
				TypeInference.Swap( ref t, ref s );
				isX = false;
			}

			//大小文字を無視する
			if ( ignoreOptions.IgnoreCase() ) {
				s = s.ToUpper();
				t = t.ToUpper();
			}

			if ( t.Length == 0 ) {
				return (StringPhraseCompareResult)(s.Length == 0 ? StringCompareOptions.EmptyContainsEmpty | ignoreOptions : StringCompareOptions.Different) | (StringPhraseCompareResult)isX;
			}
			if ( s == t ) {
				return (StringPhraseCompareResult)ignoreOptions | (StringPhraseCompareResult)isX;
			}
			if ( optionMask.IgnoreTailLetters() &&
				s.StartsWith( t ) ) {
				return (StringPhraseCompareResult)(StringCompareOptions.IgnoreTailLetters | ignoreOptions) | (StringPhraseCompareResult)isX;
			}
			if ( optionMask.IgnoreHeadLetters() &&
				s.EndsWith( t ) ) {
				return (StringPhraseCompareResult)(StringCompareOptions.IgnoreHeadLetters | ignoreOptions) | (StringPhraseCompareResult)isX;
			}
			if ( optionMask.IgnoreTailLetters() &&
				optionMask.IgnoreHeadLetters() &&
				s.Contains( t ) ) {
				return (StringPhraseCompareResult)(StringCompareOptions.CompoundWordContains | ignoreOptions) | (StringPhraseCompareResult)isX;
			}
			return (StringPhraseCompareResult)StringCompareOptions.Different | (StringPhraseCompareResult)isX;
		}

		private static IEnumerable<StringCompareOptions> IgnoreLettersOptions( StringCompareOptions options )
		{
			var ignore_opt = LetterIgnoreOptions.Where( opt => (opt & options) != 0 );
			return ignore_opt;
		}

		private static StringCompareOptions IgnoreLettersOptionsBase( string s )
		{
			var base_option = StringCompareOptions.CompletelyEquals;

			if ( s.Any( c => Char.IsDigit( c ) ) ) { base_option |= StringCompareOptions.IgnoreNumber; }
			if ( s.Any( c => Char.IsSymbol( c ) ) ) { base_option |= StringCompareOptions.IgnoreSymbol; }
			if ( s.Any( c => IsSeparator( c ) ) ) { base_option |= StringCompareOptions.IgnoreSeparator; }
			if ( s.Any( c => IsSpace( c ) ) ) { base_option |= StringCompareOptions.IgnoreSpace; }
			if ( s.Any( c => Char.IsLower( c ) ) ) { base_option |= StringCompareOptions.IgnoreCase; }

			return base_option;
		}
		#endregion
		#region default
		public static string Remove( this StringCompareOptions ignoreOptions, string s )
		{
			Checker.NotNull( s );

			var test = ignoreOptions.LetterIgnoreTest();
			var res = (test == null) ? s : RemoveCore( s, test );
			return res;
		}

		private static string RemoveCore( string s, Predicate<char> ignore )
		{
			if ( s.Any( c => ignore( c ) ) ) {
				return new string( s.Where( c => !ignore( c ) ).ToArray() );
			}
			return s;
		}


		private static Predicate<char> LetterIgnoreTest( this StringCompareOptions ignoreOptions )
		{
			return LetterIgnoreTest( ignoreOptions.IgnoreSpace(), ignoreOptions.IgnoreSeparator(), ignoreOptions.IgnoreSymbol(), ignoreOptions.IgnoreNumber() );
		}

		private static Predicate<char> LetterIgnoreTest( bool isSpace, bool isSeparator, bool isSymbol, bool isNumber )
		{
			Predicate<char> test = null;
			if ( isSpace ) {
				test = test.Or( IsSpace );
			}
			if ( isSeparator ) {
				test = test.Or( IsSeparator );
			}
			if ( isSymbol ) {
				test = test.Or( Char.IsSymbol );
			}
			if ( isNumber ) {
				test = test.Or( Char.IsDigit );
			}
			return test;
		}
		#endregion
		#endregion

		#region char

		private static bool IsSeparator( char c )
		{
			return Char.IsPunctuation( c ) || (c == '.');
		}

		private static bool IsSpace( char c )
		{
			return Char.IsSeparator( c ) || Char.IsControl( c );
		}
		#endregion
		#endregion


		#region ==== Nested ClassBits32 ====

		#region StringPhraseCompareResults
		public static KeyValuePair<StringPhraseCompareResult, T> BestMatch<T>(
			this IEnumerable<T> items, string compareString,
			Func<T, string> stringSelector, StringCompareOptions optionMask = StringCompareOptions.AllMode )
		{
			Checker.NotNull( items );
			Checker.ArgumentNotNull( compareString );
			Checker.ArgumentNotNull( stringSelector );

			var pairs = items.ZipKey( stringSelector ).ToArray();

			foreach ( var pair in pairs ) {
				if ( pair.Key == compareString ) {
					return TypeInference.Cache( (StringPhraseCompareResult)StringCompareOptions.CompletelyEquals ).WithValue( pair.Value );
				}
			}

			//オプションを追加して、総当たり
			var bestOpt = default( T );
			var comp = (StringPhraseCompareResult)StringCompareOptions.Different;
			var sOpt = optionMask;
			foreach ( var pair in pairs ) {
				var next = Compare( pair.Key, compareString, sOpt );
				if ( (int)comp.Options > (int)next.Options ) {
					comp = next;
					bestOpt = pair.Value;
					sOpt = (StringCompareOptions)(~(-2 << BitLogic.Log2( (int)next.Options )) & (int)optionMask);
				}
			}
			return TypeInference.Cache( comp ).WithValue( bestOpt );
		}
		#endregion
		#endregion
	}
}
