using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Linq;
using PelsaVan.Linq.Expressions;
using PelsaVan.Numerics;
using PelsaVan.Reflection;
using PelsaVan.Text;
using Xunit;

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;

	public class CoreTests
	{
		[Fact]
		public void PooledBuilderReturnsItsTextAndIsTakenAgainEmpty()
		{
			var builder = "abc".ToBuilder();
			builder.Append("de");
			Assert.Equal("abcde", builder.ReturnString());
			Assert.Equal(0, StaticStringBuilder.Take().Length);
		}

		// complex numbers and generic arithmetic

		[Fact]
		public void ComplexNumbersMultiplyInTheirOwnArithmetic()
		{
			var product = new Complex<double>(3, 4).Multiply(new Complex<double>(1, 2));
			Assert.Equal(-5, product.Real, 9);
			Assert.Equal(10, product.Imaginary, 9);
			Assert.Equal(5, new Complex<double>(3, 4).Magnitude, 9);
			var root = new Complex<double>(-4, 0).Sqrt();
			Assert.Equal(0, root.Real, 9);
			Assert.Equal(2, root.Imaginary, 9);
			// Composite formatting passes no provider; the default format is used.
			Assert.Equal(product.ToString((NumberFormat)null), string.Format("{0}", product));
		}

		[Fact]
		public void ComplexArcSineOfARealValueIsTheRealArcSine()
		{
			var asin = new Complex<double>(0.5, 0).Asin();
			Assert.Equal(Math.Asin(0.5), asin.Real, 9);
			Assert.Equal(0, asin.Imaginary, 9);
		}

		[Fact]
		public void ComplexPowersAndPrincipalBranchesAgreeWithSystemNumerics()
		{
			// The power raises the magnitude; roots and inverse functions keep the principal branch.
			var z = new Complex<double>(1, 1);
			var s = new System.Numerics.Complex(1, 1);
			Action<Complex<double>, System.Numerics.Complex> same = (value, right) => { Assert.Equal(right.Real, value.Real, 9); Assert.Equal(right.Imaginary, value.Imaginary, 9); };
			same(z.Pow(3), System.Numerics.Complex.Pow(s, 3));
			same(new Complex<double>(1, -1).Sqrt(), System.Numerics.Complex.Sqrt(new System.Numerics.Complex(1, -1)));
			same(z.Asin(), System.Numerics.Complex.Asin(s));
			same(z.Acos(), System.Numerics.Complex.Acos(s));
			same(z.Atan(), System.Numerics.Complex.Atan(s));
		}

		[Fact]
		public void GenericOperationsFollowTheTypeInfo()
		{
			Assert.Equal(5.0, OperationInfo<double>.Info.Add(2, 3));
			Assert.Equal(81, OperationInfo<int>.Info.Pow(3, 4));
			Assert.Equal(Math.Asin(0.5), OperationInfo<double>.Info.Asin(0.5), 12);
			Assert.Equal(Math.Acos(0.5), OperationInfo<double>.Info.Acos(0.5), 12);
			Assert.Equal((decimal)Math.Asin(0.5), OperationInfo<decimal>.Info.Asin(0.5m));
			Assert.Equal(1, OperationInfo<int>.Info.Asin(1));
			Assert.Equal(7, NumericCalculator.ToBinaryFunc<int>(FundamentalFunction.Add)(3, 4));
			Assert.Equal(2, NumericCalculator.ToUnaryFunc<double>(FundamentalFunction.Sqrt)(4));
			Assert.True(NumericCalculator.ToBinaryBooleanFunc<int>(FundamentalFunction.LessThan)(3, 4));

			double parsed;
			Assert.True("2.5".TryParse(out parsed));
			Assert.Equal(2.5, parsed);
			int wrong;
			Assert.False("x1".TryParse(out wrong));
		}

		// symbolic expressions

		private static double Derivative(Expression<Func<double, double>> f, double at)
		{
			// Differentiation is internal to the library; its public callers are the equating rules.
			var differentiate = typeof(Expression2).GetMethod("Differentiate", BindingFlags.NonPublic | BindingFlags.Static);
			var d = (Expression)differentiate.Invoke(null, new object[] { f.Body, f.Parameters[0] });
			return Expression.Lambda<Func<double, double>>(d, f.Parameters).Compile()(at);
		}

		[Fact]
		public void ExpressionsAreWrittenAsCodeAndDifferentiated()
		{
			Expression<Func<double, double>> f = x => x * x + 3 * x;
			Assert.Equal("x * x + 3.0 * x", f.Body.ToProgrammingCodetionText());
			Assert.Equal(7, Derivative(f, 2), 9);
			// A remainder has the slope of its left side.
			Assert.Equal(3, Derivative(x => 3 * x % 2, 1.1), 9);
			// A right operand of - or / keeps its parentheses.
			Expression<Func<double, double, double>> minus = (x, y) => x - (y - 1), divide = (x, y) => x / (y / 2);
			Assert.Equal("x - (y - 1.0)", minus.Body.ToProgrammingCodetionText());
			Assert.Equal("x / (y / 2.0)", divide.Body.ToProgrammingCodetionText());
			// An array element access has no indexer property.
			Assert.Equal("arr[0]", Expression.ArrayAccess(Expression.Parameter(typeof(int[]), "arr"), Expression.Constant(0)).ToProgrammingCodetionText());
			// An array length is written after the array.
			Assert.Equal("arr.Length", Expression.ArrayLength(Expression.Parameter(typeof(int[]), "arr")).ToProgrammingCodetionText());
			// An allocation with sizes names its element type, and a jagged element's brackets follow the sizes.
			Assert.Equal("new int[3][]", Expression.NewArrayBounds(typeof(int[]), Expression.Constant(3)).ToProgrammingCodetionText());
			// A swapped parameter is swapped inside a goto's value too.
			var p = Expression.Parameter(typeof(int), "p");
			var q = Expression.Parameter(typeof(int), "q");
			var ret = Expression.Label(typeof(int));
			var body = Expression.Block(Expression.Return(ret, Expression.Add(p, Expression.Constant(1))), Expression.Label(ret, Expression.Constant(0)));
			Assert.Equal(42, Expression.Lambda<Func<int, int>>(body.Convert(p, q), q).Compile()(41));
			// A loop without a continue label is visited too.
			Assert.Equal(5, Expression.Lambda<Func<int, int>>(Expression.Loop(Expression.Break(ret, p), ret).Convert(p, q), q).Compile()(5));
			// A label's default value that changes type is forced to the label type.
			var d = Expression.Parameter(typeof(double), "d");
			Assert.Equal(2, Expression.Lambda<Func<double, int>>(Expression.Label(ret, p).Convert(p, d), d).Compile()(2.5));
			// A comparison and a conversion are kept with the parameter swapped in them.
			Expression<Func<int, bool>> one = v => (long)v == 1;
			Assert.True(Expression.Lambda<Func<int, bool>>(one.Body.Convert(one.Parameters[0], q), q).Compile()(1));
		}

		[Fact]
		public void DerivativesOfTheElementaryFunctions()
		{
			Assert.Equal(0.25, Derivative(x => Math.Sqrt(x), 4), 9);
			Assert.Equal(0.5, Derivative(x => Math.Log(x), 2), 9);
			Assert.Equal(1, Derivative(x => Math.Tan(x), 0), 9);
			Assert.Equal(2, Derivative(x => Math.Asin(2 * x), 0), 9);
			Assert.Equal(-2, Derivative(x => Math.Acos(2 * x), 0), 9);
			Assert.Equal(0.5, Derivative(x => Math.Atan(x), 1), 9);
			Assert.Equal(Math.Cosh(1), Derivative(x => Math.Sinh(x), 1), 9);
			Assert.Equal(Math.Sinh(1), Derivative(x => Math.Cosh(x), 1), 9);
			Assert.Equal(1 - Math.Tanh(1) * Math.Tanh(1), Derivative(x => Math.Tanh(x), 1), 9);
		}

		[Fact]
		public void TailCallsRebindAllParametersAtOnce()
		{
			// Every argument of the tail call reads the parameters as they were before the call.
			Expression<Func<Func<int, int, int>, Expression<Func<int, int, int>>>> gcd = f => (a, b) => b == 0 ? a : f(b, a % b);
			Assert.Equal(6, gcd.RecursiveTuple(true).Item1(12, 18));
		}

		[Fact]
		public void EquatingGathersLikeTerms()
		{
			var x = Expression.Parameter(typeof(double), "x");
			var y = Expression.Parameter(typeof(double), "y");
			var z = Expression.Parameter(typeof(double), "z");
			var option = EquateOptions.CompoundFactorsToMultiply | EquateOptions.CompoundSumToMultiply | EquateOptions.Reduce01 | EquateOptions.ReduceConst | EquateOptions.ReduceConstAdd;
			// x + x becomes a multiple of x.
			var twice = EquivalentExpressions.FromExpression(Expression.Add(x, x), option).Equate(option);
			Assert.Equal(ExpressionType.Multiply, twice.MakeExpression().NodeType);
			// x*y*z + x becomes (y*z + 1)*x, which keeps the value.
			var sum = EquivalentExpressions.FromExpression(Expression.Add(Expression.Multiply(Expression.Multiply(x, y), z), x), option).Equate(option);
			Assert.Equal(32, Expression.Lambda<Func<double, double, double, double>>(sum.MakeExpression(), x, y, z).Compile()(2, 3, 5), 9);
		}

		// run-time C# compilation

		[Fact]
		public void CSharpCodeIsCompiledAndRunAtRunTime()
		{
			Assert.Equal(42, new CSharpFunctionCompiler<int>().CompiledValue("return 6 * 7;"));
			// An expression block written as C#, with its variable declared, compiles too.
			var sum = Expression.Variable(typeof(int), "sum");
			var block = Expression.Block(new[] { sum }, Expression.Assign(sum, Expression.Constant(3)), sum);
			Assert.Equal(3, new CSharpFunctionCompiler<int>().CompiledValue(block.ToProgrammingCodetionText(ExpressionFormats.ExpectReturnState)));
			// An assignment before a do-while loop is written too.
			var end = Expression.Label();
			var loop = Expression.Loop(Expression.Block(Expression.PreIncrementAssign(sum), Expression.IfThen(Expression.GreaterThanOrEqual(sum, Expression.Constant(3)), Expression.Break(end))), end);
			block = Expression.Block(new[] { sum }, Expression.Block(Expression.Assign(sum, Expression.Constant(5)), loop), sum);
			Assert.Equal(6, new CSharpFunctionCompiler<int>().CompiledValue(block.ToProgrammingCodetionText(ExpressionFormats.ExpectReturnState)));
			// A finally body does not return, so the try's value stands.
			block = Expression.Block(new[] { sum }, Expression.Assign(sum, Expression.Constant(1)), Expression.TryFinally(sum, Expression.Assign(sum, Expression.Constant(7))));
			Assert.Equal(1, new CSharpFunctionCompiler<int>().CompiledValue(block.ToProgrammingCodetionText(ExpressionFormats.ExpectReturnState)));
			// A fault body neither returns nor stops the exception.
			var fault = Expression.TryFault(Expression.Divide(sum, Expression.Subtract(sum, sum)), Expression.Assign(sum, Expression.Constant(7)));
			block = Expression.Block(new[] { sum }, Expression.Assign(sum, Expression.Constant(1)), Expression.TryCatch(fault, Expression.Catch(typeof(DivideByZeroException), Expression.Add(sum, Expression.Constant(10)))));
			Assert.Equal(17, new CSharpFunctionCompiler<int>().CompiledValue(block.ToProgrammingCodetionText(ExpressionFormats.ExpectReturnState)));
			// A loop whose break carries the value returns it.
			var value = Expression.Label(typeof(int));
			block = Expression.Block(new[] { sum }, Expression.Assign(sum, Expression.Constant(0)), Expression.Loop(Expression.Block(Expression.IfThen(Expression.GreaterThanOrEqual(sum, Expression.Constant(3)), Expression.Break(value, sum)), Expression.PreIncrementAssign(sum)), value));
			Assert.Equal(3, new CSharpFunctionCompiler<int>().CompiledValue(block.ToProgrammingCodetionText(ExpressionFormats.ExpectReturnState)));
			// A for loop's block declares its other variables too.
			var i = Expression.Variable(typeof(int), "i");
			var j = Expression.Variable(typeof(int), "j");
			loop = Expression.Loop(Expression.Block(Expression.IfThen(Expression.GreaterThanOrEqual(i, Expression.Constant(3)), Expression.Break(end)), Expression.Assign(j, i), Expression.AddAssign(sum, j), Expression.PreIncrementAssign(i)), end);
			block = Expression.Block(new[] { sum }, Expression.Assign(sum, Expression.Constant(0)), Expression.Block(new[] { i, j }, Expression.Assign(i, Expression.Constant(0)), loop), sum);
			Assert.Equal(3, new CSharpFunctionCompiler<int>().CompiledValue(block.ToProgrammingCodetionText(ExpressionFormats.ExpectReturnState)));
			// A returned postfix operand keeps its space after "return".
			block = Expression.Block(new[] { sum }, Expression.Assign(sum, Expression.Constant(2)), Expression.PostIncrementAssign(sum));
			Assert.Equal(2, new CSharpFunctionCompiler<int>().CompiledValue(block.ToProgrammingCodetionText(ExpressionFormats.ExpectReturnState)));
		}

		// Checker, Assert, TestSuiteInvoker, MethodTimer

		public static void PassingSuiteMethod() { }
		public static void FailingSuiteMethod() { throw new InvalidOperationException(); }

		[Fact]
		public void ChecksThrowAndTheSuiteReportsFailures()
		{
			Assert.ThrowsAny<ArgumentNullException>(() => Checker.ArgumentNotNull((string)null));
			var console = Console.Out;
			Console.SetOut(TextWriter.Null);
			var error = Console.Error;
			Console.SetError(TextWriter.Null);
			// A program start run by another test hooks message boxes onto AssertFault: this test needs none.
			var fault = typeof(PelsaVan.Assert).GetField("AssertFault", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			var handlers = fault.GetValue(null);
			fault.SetValue(null, null);
			try
			{
				Assert.ThrowsAny<Exception>(() => PelsaVan.Assert.True(false, "broken"));
				// A method that throws nothing fails the check, and with a type the message says so.
				Assert.ThrowsAny<Exception>(() => PelsaVan.Assert.ThrowException(() => { }));
				Assert.Contains("any exception", Assert.ThrowsAny<Exception>(() => PelsaVan.Assert.ThrowException(() => { }, typeof(InvalidOperationException))).Message);
				Assert.Null(TestSuiteInvoker.Invoke(typeof(CoreTests).GetMethod("PassingSuiteMethod")));
				Assert.IsType<InvalidOperationException>(TestSuiteInvoker.Invoke(typeof(CoreTests).GetMethod("FailingSuiteMethod")).InnerException);
				var runs = 0;
				var timed = 0;
				MethodTimer.Invoke("count", () => { runs++; }, invoked: span => timed++);
				Assert.Equal(MethodTimer.CheckCount, runs);
				Assert.Equal(runs, timed);
			}
			finally
			{
				Console.SetOut(console);
				Console.SetError(error);
				fault.SetValue(null, handlers);
			}
		}

		// string search, replace and split; phrase comparison; number formats

		[Fact]
		public void StringsAreSearchedReplacedAndSplit()
		{
			var found = "hello world".RangeOf("wor");
			Assert.Equal(6, found.Start);
			Assert.Equal(3, found.Length);
			Assert.Equal(new[] { 1, 3 }, "a-b-c".AllRangeOf("-").Select(r => r.Start));
			// Right-to-left matching also finds the match that ends on the last char.
			Assert.Equal(new[] { 5, 2 }, "abcabc".AllMatchOf("c", System.Text.RegularExpressions.RegexOptions.RightToLeft).Select(m => m.Index));
			// A pattern that is not a regex finds nothing.
			Assert.Empty("a(b".AllRangeOf(StringSearchArgs.FromPattern("(")));
			Assert.Equal("hello there", "hello world".Replace(new IndexRange(6, 5), "there"));
			// Removing a range from inside another splits it; removing its head leaves the tail.
			Assert.Equal(IndexRange.Invalid, new IndexRange(0, 10).Remove(new IndexRange(3, 2)));
			Assert.Equal(new IndexRange(3, 7), new IndexRange(0, 10).Remove(new IndexRange(0, 3)));
			Assert.Equal(new[] { "a", "b", "c" }, "a1b22c".SplitByRegex(@"\d+"));
			Assert.True(StringCompareOptions.IgnoreCase.StringEquals("Abc", "aBC"));
			Assert.False(StringCompareOptions.Ordinal.StringEquals("Abc", "aBC"));
			// the default string comparer sorts, ignoring case
			var words = new List<string> { "beta", "Alpha", "gamma", "ALPHA2" };
			words.Sort(ValueComparers.DefaultStringComparer);
			Assert.Equal(new[] { "Alpha", "ALPHA2", "beta", "gamma" }, words);
			Assert.Equal(0, ValueComparers.DefaultStringComparer.Compare("Abc", "aBC"));
			// Strings a comparer deems equal hash alike, so a keyed set keeps one of them.
			Assert.Single(new HashSet<string>(new[] { "Abc", "aBC" }, ValueComparers.DefaultStringComparer));
			Assert.Single(new HashSet<string>(new[] { "foo", "foo bar" }, new StringPhraseComparer()));
			// A replace that matched nothing leaves an empty record; an edit made on top of it is kept.
			var none = (StringChangedRanges)Activator.CreateInstance(typeof(StringChangedRanges), BindingFlags.NonPublic | BindingFlags.Instance, null,
				new object[] { StringSource.FromOrigin("abc"), StringSearchArgs.FromPattern("x"), StringEditArgs.FromPattern("y"), default(IndexRange) }, null);
			Assert.Equal("X", none.Replace(new IndexRange(1, 1), "X").Ranges.Single().TextInResult);
		}

		[Fact]
		public void NumbersAreFormatted()
		{
			Assert.Equal("1234.50", OperationInfoConverter.ToString<double>(1234.5, NumberFormats.Real(2)));
			Assert.Equal("00FF", OperationInfoConverter.ToString<int>(255, NumberFormats.Hex(4)));
			// A round trip cut to the length keeps whole integer digits or gives up.
			Assert.Null(OperationInfoDouble.TryRoundTrip(true, 1234567.0, 5));
			Assert.Equal("12345", OperationInfoDouble.TryRoundTrip(true, 12345.0, 5));
		}

		// A number always written with its sign carries one sign, also when it is negative.
		[Fact]
		public void SignedNumbersCarryOneSign()
		{
			var signed = new NumberFormat((System.Globalization.NumberFormatInfo)null, ExtendedNumberStyles.SignStricted);
			Assert.Equal("-5", OperationInfoConverter.ToString<decimal>(-5m, signed));
			Assert.Equal("+5", OperationInfoConverter.ToString<decimal>(5m, signed));
		}

		[Fact]
		public void DigitsAreGroupedFromTheRight()
		{
			Assert.Equal("12,345,678", "12345678".InsertEachInterval(",", 3));
		}

		// table writers

		private static string WriteTable(Func<TextWriter, TableWriter> create, params object[][] rows)
		{
			var text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			var writer = create(text);
			foreach (var row in rows)
				writer.WriteNextTableItems(row).WriteNextLine();
			writer.Flush();
			return text.ToString().Replace("\r\n", "\n");
		}

		[Fact]
		public void TablesAreWrittenAsCsvTsvAndAlignedMatrix()
		{
			Assert.Equal("1\t2.5\nx\tyz\n", WriteTable(w => TableWriters.Xsv(w, XsvFormat.Tsv), new object[] { 1, 2.5 }, new object[] { "x", "y\tz" }));
			Assert.Equal("a,\"b,c\",\"say \"\"hi\"\", x\"\n", WriteTable(w => TableWriters.Xsv(w, XsvFormat.CsvExtended), new object[] { "a", "b,c", "say \"hi\", x" }));
			var format = MatrixFormat.FromSample(new[] { new[] { "1", "22" }, new[] { "333", "4" } }, TextAlignment.Right, " ");
			Assert.Equal("  1 22\n333  4\n", WriteTable(w => TableWriters.Matrix(w, format), new object[] { "1", "22" }, new object[] { "333", "4" }));
			// A whole table of text rows ends with one line break, so it reads back without an empty row.
			var whole = new StringWriter();
			TableWriters.Xsv(whole, XsvFormat.Csv).WriteTable(new[] { new[] { "a", "b" }, new[] { "1", "2" } });
			Assert.Equal("a,b\n1,2\n", whole.ToString().Replace("\r\n", "\n"));
			// A null text cell writes nothing, not even its separator.
			var withNull = new StringWriter();
			TableWriters.Xsv(withNull, XsvFormat.Csv).WriteTable(new[] { new[] { "a", null, "b" } });
			Assert.Equal("a,b\n", withNull.ToString().Replace("\r\n", "\n"));
			// Closing a switch writer still writes the row its table writer holds.
			var pending = new StringWriter();
			var expanded = TableWriters.Matrix(pending, format, true);
			expanded.WriteNextTableItems(new object[] { "1", "22" });
			expanded.Close();
			Assert.Equal("  1 22\n", pending.ToString().Replace("\r\n", "\n"));
		}

		// A catcher inside a cell is doubled when written and read back single.
		[Fact]
		public void QuotedCellsReadBackAsWritten()
		{
			var cells = new[] { "a, \"b\"", "say \"hi\"", "x\",y" };
			foreach (var format in new[] { XsvFormat.CsvExtended, XsvFormat.SsvMultiLine })
				Assert.Equal(cells, WriteTable(w => TableWriters.Xsv(w, format), cells).Split('\n').Take(1).ToSeparatedValues(format).Single());
			// A quoted value keeps the empty line inside it.
			var lines = new[] { "a\r\n\r\nb", "c" };
			Assert.Equal(lines, WriteTable(w => TableWriters.Xsv(w, XsvFormat.CsvMultiLine), lines).Split('\n').ToSeparatedValues(XsvFormat.CsvMultiLine).First());
			// An empty last cell is read back too.
			Assert.Equal(new[] { "x", "" }, new[] { "x," }.ToSeparatedValues(XsvFormat.CsvMultiLine).Single());
		}

		// Each compilation gets its own assembly, so functions of two delegate types both compile.
		[Fact]
		public void FunctionsOfTwoDelegateTypesCompile()
		{
			Assert.Equal(5, PelsaVan.Runtime.Serialization.SerializableFunction.FromCode<Func<int, int>>("return x => x + 1;").Invoke(4));
			Assert.Equal(4, PelsaVan.Runtime.Serialization.SerializableFunction.FromCode<Func<string, int>>("return s => s.Length;").Invoke("abcd"));
		}

		// A generic interface or delegate casts along the variance of its parameters.
		[Fact]
		public void GenericInterfacesAndDelegatesCastByVariance()
		{
			Assert.True(typeof(List<string>).IsDownCastableTo(typeof(IEnumerable<object>)));
			Assert.False(typeof(IEnumerable<object>).IsDownCastableTo(typeof(IEnumerable<string>)));
			Assert.True(typeof(Action<object>).IsDownCastableTo(typeof(Action<string>)));
		}

		// The default converter and comparers, made of the type's operation set, round-trip as serializable.
		[Fact]
		public void DefaultConverterAndComparersSurviveSerialization()
		{
			var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			var stream = new MemoryStream();
			formatter.Serialize(stream, new object[] { ValueConverters.StringConverter<int>(), ValueComparers.Comparer<int>(), ValueComparers.EqualityComparer<int>() });
			stream.Position = 0;
			var back = (object[])formatter.Deserialize(stream);
			Assert.Equal(42, ((IValueConverter<string, int>)back[0]).Convert("42"));
			Assert.True(((IComparer<int>)back[1]).Compare(2, 10) < 0); // by value, not by text
			Assert.True(((IEqualityComparer<int>)back[2]).Equals(7, 7));
			Assert.False(((IEqualityComparer<int>)back[2]).Equals(7, 8));
		}

		// A comparer made of an ordering hashes the values it calls equal alike, so a hash set keeps one.
		[Fact]
		public void OrderingComparersHashEqualValuesAlike()
		{
			var ignoreCase = Comparer<string>.Create((x, y) => string.Compare(x, y, StringComparison.OrdinalIgnoreCase));
			Assert.Single(new HashSet<string>(new[] { "A", "a" }, ignoreCase.ToEquality()));
			var fromComparison = new Comparison<string>((x, y) => ignoreCase.Compare(x, y)).ToComparer();
			Assert.Single(new HashSet<string>(new[] { "A", "a" }, (IEqualityComparer<string>)fromComparison));
		}

		// bit logic

		[Fact]
		public void BitFieldsAndBitVectors()
		{
			Assert.Equal(0xB, BitLogic.GetBitRange(0xB0, 0xF0));
			Assert.Equal(0x50, BitLogic.SetBitRange(0, 0xF0, 5));
			Assert.True(BitLogic.GetBit(4, 2));
			Assert.Equal(1, BitLogic.ModAdd(-7, 4));
			BitVector bits = (byte)5;
			Assert.Equal("10100000", string.Concat(bits.Select(b => b ? "1" : "0")));
			// Vectors order as unsigned numbers: a word with its top bit set is the larger.
			Assert.True(((BitVector)int.MinValue).CompareTo(1) > 0);
			Assert.True(((BitVector)1L).CompareTo(long.MinValue) < 0);
		}

		// Enumerable2 LINQ extensions and pattern matching

		[Fact]
		public void ZipOffsetGivesSlidingWindowsKeyedByOffset()
		{
			var windows = new[] { 1, 2, 3, 4 }.ZipOffset(0, 1).ToArray();
			Assert.Equal(3, windows.Length);
			Assert.Equal(new[] { 2, 3 }, new[] { windows[1][0], windows[1][1] });
			Assert.Equal(4, windows[2][1]);
		}

		[Fact]
		public void PairsAreMappedByKeyAndValue()
		{
			var pairs = new[] { 1, 2, 3 }.ComposeKeys(v => "k" + v).SelectValues(v => v * 10).ToArray();
			Assert.Equal("k2", pairs[1].Key);
			Assert.Equal(20, pairs[1].Value);
			var words = new Dictionary<int, string> { { 1, "a" } };
			Assert.False(words.SelectValues(w => w.Length).TryGetValue(2, out var length));
			Assert.False(words.SelectValues((string w, int k) => w.Length + k).TryGetValue(2, out length));
			// Running keys and values go on from the first result, or start from the seed without a first selector.
			var sums = new[] { 1, 2, 3 }.ComposeKeys((int s, int v, int i) => s + v, 0, v => v).ScanValues((int s, int v, int i) => s + v, 10).ToArray();
			Assert.Equal(new[] { 1, 3, 6 }, sums.Select(p => p.Key));
			Assert.Equal(new[] { 11, 13, 16 }, sums.Select(p => p.Value));
			Assert.Equal(new[] { 11, 14, 20 }, sums.ScanKeys((int s, int k, int i) => s + k, 10).Select(p => p.Key));
			Assert.Equal(new[] { 1, 3, 6 }, new[] { 1, 2, 3 }.ScanValues((int s, int k, int i) => s + k, 0, k => k).Select(p => p.Value));
		}

		[Fact]
		public void PatternMatchingCapturesTheWildcard()
		{
			// The wildcard stands for exactly one item; after the failed try from the first of "bbY"
			// the next start is the second b.
			var found = "abXcbbYc".ToCharArray().PatternMatching("b*c".ToCharArray(), EqualityComparer<char>.Default, new[] { '*' }).ToArray();
			Assert.Equal(new[] { "bXc", "bYc" }, found.Select(match => new string(match.Item1)));
			Assert.Equal("Y", new string(found[1].Item2['*']));
		}

		[Fact]
		public void GreedyRunMayEndOnTheLastItem()
		{
			// "a" then any item once or twice, as many as possible; the input ends after one.
			var pattern = new[]
			{
				new KeyValuePair<MatchingPatternTypes, char>(MatchingPatternTypes.Equal, 'a'),
				new KeyValuePair<MatchingPatternTypes, char>(MatchingPatternTypes.Any | (MatchingPatternTypes)0x04 | MatchingPatternTypes.RepeatAsLong, '*'),
			};
			var found = "xab".ToCharArray().PatternMatching(pattern, EqualityComparer<char>.Default).ToArray();
			Assert.Equal(new[] { "ab" }, found.Select(match => new string(match.Item1)));
		}

		[Fact]
		public void TakeLastInReverseGivesTheLastItemsNewestFirst()
		{
			Assert.Equal(new[] { 5, 4 }, Enumerable.Range(1, 5).TakeLast(2, true));
		}

		[Fact]
		public void ConcatenatedGettersReadTheSecondAfterTheFirst()
		{
			var getter = new[] { 1, 2 }.TryGetNextDelegate().Concat(new[] { 3 }.TryGetNextDelegate());
			var read = new List<int>();
			int value;
			while (getter(out value))
				read.Add(value);
			Assert.Equal(new[] { 1, 2, 3 }, read);
		}

		sealed class Key
		{
			public int Value;
			public override bool Equals(object obj) => obj is Key key && key.Value == Value;
			public override int GetHashCode() => Value;
		}

		[Fact]
		public void GroupBySeriesOfGroupsAdjacentRunsByDefaultEquality()
		{
			// Key has no == operator: with no comparer the runs fall back to object.Equals.
			var keys = new[] { 1, 1, 2, 2, 2, 1 };
			Assert.Equal(new[] { 2, 3, 1 }, keys.Select(v => new Key { Value = v }).GroupBySeriesOf(k => k).Select(g => g.Count()));
			Assert.Equal(new[] { "11", "222", "1" }, keys.GroupBySeriesOf(v => v).Select(g => string.Concat(g)));
		}
	}
}
