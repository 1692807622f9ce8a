using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Runtime.Serialization.Formatters.Binary;
using PelsaVan.ComponentModel;
using PelsaVan.Net;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;
using Xunit;

// The library keeps caches in plain static dictionaries (no locking, e.g. StringExtensions.Regex), so
// test classes running in parallel can corrupt them: the tests of this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;

	public class IoTests
	{
		static T RoundTrip<T>(T item)
		{
			var formatter = new BinaryFormatter();
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, item);
				stream.Position = 0;
				return (T)formatter.Deserialize(stream);
			}
		}

		[Fact]
		public void HtmlCharCodesAreTheCharactersOfTheirEntities()
		{
			// Each entity name (less the underscore of int_) decodes in .NET to the code it holds.
			var wrong = Enum.GetValues(typeof(HtmlChar)).Cast<HtmlChar>().Where(hc => hc != HtmlChar.MathSmallG)
				.Where(hc => WebUtility.HtmlDecode("&" + hc.ToString().Replace("_", "") + ";") != ((char)hc).ToString())
				.Select(hc => hc + "=" + ((int)hc).ToString("X4")).ToArray();
			Assert.Empty(wrong);
		}

		#region D7 numbers, converters, serializable functions

		[Fact]
		public void BigIntegerNotationsReadBackWhatTheyWrite()
		{
			var parser = new BigIntegerParser();
			var format = NumberFormats.DefaultInt;
			var value = new BigInteger(1234567);
			BigInteger back;
			Assert.True(parser.TryParseHex(parser.ToHexString(value), format, out back)); Assert.Equal(value, back);
			Assert.True(parser.TryParseOct(parser.ToOctString(value), format, out back)); Assert.Equal(value, back);
			Assert.True(parser.TryParseWord5(parser.ToWord5String(value), format, out back)); Assert.Equal(value, back);
			Assert.True(parser.TryParseWord(parser.ToWordString(value), format, out back)); Assert.Equal(value, back);
			Assert.Equal("1010", new BigInteger(10).ExNumber(2));
		}

		[Fact]
		public void SerializableFunctionsSurviveSerialization()
		{
			Assert.Equal(3.0, RoundTrip(SerializableFunction.FromStaticMethod<Func<double, double>>(Math.Sqrt)).Invoke(9.0));
			Assert.Equal(9, RoundTrip(SerializableFunction.FromExpression<Func<int, int>>(x => x * x)).Invoke(3));
			Assert.Equal(5, RoundTrip(SerializableFunction.FromCode<Func<int, int>>("return x => x + 1;")).Invoke(4));
		}

		[Fact]
		public void ConvertersAndComparersWorkAndSerialize()
		{
			var converter = ValueConverters.StringConverter<int>();
			Assert.Equal(42, converter.Convert("42"));
			Assert.Equal("42", converter.Convert(42).Trim());
			Assert.Equal(BitConverter.DoubleToInt64Bits(-0.0), BitConverter.DoubleToInt64Bits(ValueConverters.DoubleDeserialize(ValueConverters.DoubleSerialize(-0.0))));
			// A comparer made of a public static method is serializable.
			var comparer = RoundTrip(ValueComparers.Comparer<decimal>(comparison: decimal.Compare));
			Assert.True(comparer.Compare(1m, 2m) < 0);
			Assert.True(ValueComparers.DefaultStringComparer.Equals("Abc", "aBC"));
		}

		#endregion
	}
}
