/*
 * Tests for the library's file formats, text writers, record sets, byte containers, URI and HTML
 * handling, a web crawler run against a local HTTP server, XML chains, number notations and
 * serialization helpers. Each test gets a new IoTests instance from xUnit, and with it a fresh
 * temp folder that Dispose deletes. Temp builds paths inside that folder, RoundTrip copies an
 * object through BinaryFormatter, and Serve answers HTTP requests from a dictionary of pages. The
 * assembly attributes run all tests one at a time and put the IoTests collection ahead of the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Runtime.Serialization.Formatters.Binary;
using PelsaVan.ComponentModel;
using PelsaVan.Drawing;
using PelsaVan.IO;
using PelsaVan.Net;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;
using PelsaVan.Xml;
using Xunit;

// The library keeps caches in plain static dictionaries (no locking, e.g. StringExtensions.Regex), so
// test classes running in parallel can corrupt them: the tests of this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("PelsaVan.Tests.IoTestsFirst", "PelsaVan.Tests")]

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// Runs IoTests first: after the program windows of the Orca and Movin'Gif tests, Mono's web client
	/// at times never gets an answer from the local server of the crawler test.
	/// </summary>
	public class IoTestsFirst : Xunit.ITestCollectionOrderer
	{
		public IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(IEnumerable<Xunit.Abstractions.ITestCollection> collections)
		{
			// Collections whose display name ends in ".IoTests" get key 0 and all others key 1.
			// OrderBy is stable, so the other collections keep their given order.
			return collections.OrderBy(collection => collection.DisplayName.EndsWith(".IoTests") ? 0 : 1);
		}
	}

	public class IoTests : IDisposable
	{
		/// <summary>
		/// Made when the instance is constructed. Dispose deletes it recursively along with every
		/// file a test wrote there.
		/// </summary>
		readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "io-" + Guid.NewGuid().ToString("N")));
		public void Dispose() { _dir.Delete(true); }
		/// <summary>
		/// Builds a path only; no file is created.
		/// </summary>
		FileInfo Temp(string name) { return new FileInfo(Path.Combine(_dir.FullName, name)); }

		/// <summary>
		/// Serializes the item into memory, rewinds the stream to the start and deserializes a new
		/// object from those bytes.
		/// </summary>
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

		#region file IO

		[Fact]
		public void TextValueFilesWriteAndReadBackTheirRows()
		{
			var rows = new[] { new[] { "name", "size" }, new[] { "a b", "1.5" }, new[] { "c", "-2" } };
			// Each of the five formats must write the rows and read them back unchanged.
			foreach (var io in new[] { Files.Csv(), Files.Tsv(), Files.Ssv(), Files.Table(new MatrixFormat(12)), Files.HtmlTable() })
			{
				var file = Temp("rows." + io.DefaultExtension());
				// Save is expected to return the file it wrote.
				Assert.Equal(file.FullName, io.Save(rows, file).FullName);
				// A table ends with an empty line, read back as an empty row.
				var back = io.Load(file).Where(row => row.Any(cell => cell.Length > 0)).Select(row => row.Select(cell => cell.Trim()).ToArray()).ToArray();
				Assert.Equal(rows, back);
			}
		}

		[Fact]
		public void DataTableSavedToCsvReadsBackItsValues()
		{
			var table = new Data.DataTable("m", new Data.DataSet());
			table.AddColumn<string>("name", "Ann");
			table.AddColumn<int>("n", 42);
			var x = table.AddColumn<double>("x", 12.375);
			// The first row read back from the CSV must hold the three values given to AddColumn,
			// in column order.
			table.Setter.AddToTable();
			// What table.Save writes, written here without its background task.
			Files.Csv().Save(table.ExportSaveValues(ColumnHeaderFormat.ValueOnly), Temp("t.csv"));
			var row = Files.Csv().Load(Temp("t.csv")).First();
			Assert.Equal(new[] { "Ann", "42", "12.375" }, row);
			// The double column's converter turns the text back into the same number.
			Assert.Equal(12.375, x.Converter.Convert(row[2]));
		}

		[Fact]
		public void TextBinaryAndSerialXmlFilesReadBackWhatWasSaved()
		{
			var lines = new[] { "first", "", "третий" };
			// This first save writes "old", so the next save to the same name has a file to keep
			// as a.txt.bak.
			Files.Text().Save(new[] { "old" }, Temp("a.txt"));
			// Saving again keeps the old file as a backup.
			Files.Text().Save(lines, Temp("a.txt"));
			Assert.Equal(lines, Files.Text().Load(Temp("a.txt")).ToArray());
			Assert.Equal(new[] { "old" }, Files.Text().Load(Temp("a.txt.bak")).ToArray());
			// The kind lists the files of its extension in a folder, as the file dialogs show them.
			Assert.Equal("Text File (*.txt)", Files.Text(null, "txt").ToString());
			// Filtering by the txt kind lists a.txt only; a.txt.bak does not match.
			Assert.Equal(new[] { "a.txt" }, _dir.GetFiles(Files.Text(null, "txt")).Select(file => file.Name).ToArray());
			Assert.Contains(Files.GetFileKindTypes(typeof(int)), type => type.IsGenericType && type.GetGenericArguments()[0] == typeof(int));

			var bytes = new byte[] { 0, 1, 254, 255 };
			Files.Binary().Save(bytes, Temp("a.dat"));
			Assert.Equal(bytes, Files.Binary().Load(Temp("a.dat")));

			var data = new List<string> { "x", "y" };
			Files.SerialXml<List<string>>().Save(data, Temp("a.xml"));
			Assert.Equal(data, Files.SerialXml<List<string>>().Load(Temp("a.xml")));

			// The binary serializer kind reads back its own type, but builds no other type a file names.
			Func<Type, object> serial = type => Activator.CreateInstance(Files.GetFileKindTypes(type).First(kind => kind.Name.StartsWith("BinarySerializerIO")),
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { "Serial", new[] { "bin" } }, null);
			var map = (IFileIO<Dictionary<string, int>>)serial(typeof(Dictionary<string, int>));
			map.Write(StreamInfo.FromFile(Temp("a.bin")), new Dictionary<string, int> { { "x", 1 } });
			Assert.Equal(1, map.Read(StreamInfo.FromFile(Temp("a.bin")), null)["x"]);
			((IFileIO<List<string>>)serial(typeof(List<string>))).Write(StreamInfo.FromFile(Temp("b.bin")), data);
			// b.bin holds a List<string>, so the dictionary IO reading it must return null rather
			// than build that list.
			Assert.Null(map.Read(StreamInfo.FromFile(Temp("b.bin")), null));
		}

		[Fact]
		public void ImagesSaveAndLoadThroughTheirFormats()
		{
			using (var bitmap = new Bitmap(4, 3))
			{
				bitmap.SetPixel(1, 1, Color.Red);
				IFileIO<Image> png = Files.Image(ImageFormat.Png);
				png.Save(bitmap, Temp("a.png"));
				using (var back = (Bitmap)png.Load(Temp("a.png")))
					Assert.Equal(Color.Red.ToArgb(), back.GetPixel(1, 1).ToArgb());
				// The catch-all IO picks the format from the extension.
				IFileIO<Image> any = Files.ImagesIO().Last();
				any.Save(bitmap, Temp("b.bmp"));
				using (var back = Image.FromFile(Temp("b.bmp").FullName))
					Assert.Equal(ImageFormat.Bmp.Guid, back.RawFormat.Guid);
			}
			// Asked for the IOs that can write, only those are given.
			Assert.All(Files.ImagesIO(null, true, null, false), io => Assert.True(io.CanWrite));
		}

		[Fact]
		public void GifDataIsSavedAndLoaded()
		{
			using (var bitmap = new Bitmap(4, 3))
			{
				bitmap.SetPixel(1, 1, Color.Red);
				// The GIF IO takes any Image to save. Loading gives GifData, whose indexed frame
				// keeps the size and the red pixel.
				IFileIO<Image> gif = Files.GifData();
				gif.Save(bitmap, Temp("a.gif"));
				var frame = Files.GifData().Load(Temp("a.gif")).ToIndexedImage();
				Assert.Equal(new Size(4, 3), frame.Size);
				Assert.Equal(Color.Red.ToArgb(), frame[1, 1].ToArgb());
			}
		}

		/// <summary>
		/// The constructor's parameter names, name and age, match the column labels Name and Age
		/// that the selector reads.
		/// </summary>
		public class Person
		{
			public Person(string name, int age) { Name = name; Age = age; }
			public string Name { get; }
			public int Age { get; }
		}

		[Fact]
		public void RecordSetReadsTypedValuesByLabel()
		{
			var table = new[] { new[] { "Name", "Age" }, new[] { "ann", "31" }, new[] { "bob", "x" } };
			var set = new RecordSet(table, 1);
			// "31" reads as an int. "x" does not, so the given default -1 is returned.
			Assert.Equal(new[] { 31, -1 }, set.Select(rec => rec.Get("Age", -1)).ToArray());
			// The selector builds a Person from the columns named after its constructor's parameters.
			var selector = set.Headers.MakeSelector<Person>();
			var people = set.Select(rec => selector.ToValue(rec)).ToArray();
			Assert.Equal("bob", people[1].Name);
			Assert.Equal(31, people[0].Age);
			// Checked against the values, a column takes the type that reads them all, the types given first.
			var typed = new RecordSet(new[] { new[] { "Big" }, new[] { "123456789012345678901234567890" }, new[] { "2" } }, 1, 0.9, new[] { typeof(BigInteger) });
			Assert.Equal(typeof(BigInteger), typed.Headers.Single().ValueType);
		}

		[Fact]
		public void ArrangedRecordsBuilderFillsTheGapsWithEmptyCells()
		{
			var grid = new TextRecordsBuilderArranged();
			grid[new Indexes2(0, 0)] = "a";
			grid[new Indexes2(1, 1)] = 2;
			// Every cell is written as text, and cells never set are filled with "" to complete
			// the 2x2 grid.
			Assert.Equal(new[] { new[] { "a", "" }, new[] { "", "2" } }, grid.CoreText.ToArray());
		}

		[Fact]
		public void ArrangedRecordsBuilderSpreadsSequencesOverCells()
		{
			var grid = new TextRecordsBuilderArranged();
			grid[new Indexes2(0, 0)] = new List<string> { "ab", "cd" };
			grid[new Indexes2(1, 0)] = new[] { new object[] { 1, 2, 3 }, new object[] { 4 } };
			// The list fills row 0 across its columns. The jagged array fills rows 1 and 2, and
			// each row is padded with "" to the widest row, 3 cells.
			Assert.Equal(new[] { new[] { "ab", "cd", "" }, new[] { "1", "2", "3" }, new[] { "4", "", "" } }, grid.CoreText.ToArray());
		}

		[Fact]
		public void TextWritersWriteTablesJointlyAndErrors()
		{
			var table = new StringWriter();
			var copy = new StringWriter();
			// BaseJointed writes the same text to both writers. CsvExtended quotes a cell that
			// contains a comma.
			var writer = TextWriters.TableWriter(TextWriterOptions.Xsv | TextWriterOptions.JoinedOther, xsvFormat: XsvFormat.CsvExtended, baseWriter: new[] { TextWriters.BaseJointed(table, copy) });
			writer.WriteTable(new[] { new[] { "a", "b,c" }, new[] { "1", "2" } });
			writer.Flush();
			Assert.Equal(new[] { "a,\"b,c\"", "1,2" }, table.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
			Assert.Equal(table.ToString(), copy.ToString());

			var errors = new StringWriter();
			// With the ExceptionType and ExceptionMessage options, both the exception's type name
			// and its message are written.
			TextWriters.ErrorInformer(TextWriterOptions.JoinedOther | TextWriterOptions.ExceptionType | TextWriterOptions.ExceptionMessage, errors).WriteLine(new InvalidOperationException("broken"));
			Assert.Contains("InvalidOperationException", errors.ToString());
			Assert.Contains("broken", errors.ToString());
		}

		[Fact]
		public void DataFileWriterSavesItsTableAndLoadsItBack()
		{
			var data = new DataFileWriter { Directory = _dir };
			data.Writer.WriteTable(new[] { new[] { "x", "y" }, new[] { "1", "2" } });
			// The table is saved under the detail "run", and GetFileDetail("run") names the file
			// to load it back from.
			data.SaveDetail("run");
			Assert.Equal(new[] { "x", "y" }, data.LoadTextValues(data.GetFileDetail("run")).First());
		}

		[Fact]
		public void ByteConvertiblesReadBackInTheOrderSet()
		{
			var bytes = Containers.EditableList<byte>();
			// Each Set appends to the byte list. The Get calls below read the values back in the
			// same order, each with its own type.
			bytes.Set(-7);
			bytes.Set(2.5);
			bytes.Set(true);
			bytes.Set('Z');
			bytes.Set(new long[] { 1L << 40, -1 });
			Assert.Equal(-7, bytes.GetInt());
			Assert.Equal(2.5, bytes.GetDouble());
			Assert.True(bytes.GetBoolean());
			Assert.Equal('Z', bytes.GetChar());
			Assert.Equal(new long[] { 1L << 40, -1 }, bytes.GetArrayLong());
		}

		// A float keeps all of its bits through the bytes.
		[Fact]
		public void FloatBytesReadBackWhole()
		{
			var bytes = Containers.EditableList<byte>();
			// 1.1f has no exact binary value, so the exact equality shows that all of its bits
			// were kept.
			bytes.Set(1.1f);
			Assert.Equal(1.1f, bytes.GetFloat());
		}

		#endregion
		#region web and xml

		[Fact]
		public void RelativeLinksResolveAgainstThePage()
		{
			var page = new Uri("http://host/dir/sub/page.html");
			// A path starting with "/" replaces the whole path, "../" climbs one folder above the
			// page's folder, a bare relative path sits beside the page, and an absolute URI is
			// kept as it is.
			Assert.Equal("http://host/x/y.html", page.MakeRelativePath("/x/y.html").AbsoluteUri);
			Assert.Equal("http://host/dir/z.html", page.MakeRelativePath("../z.html").AbsoluteUri);
			Assert.Equal("http://host/dir/sub/a/b.html", page.MakeRelativePath("a/b.html").AbsoluteUri);
			Assert.Equal("https://other/p", page.MakeRelativePath("https://other/p").AbsoluteUri);
		}

		[Fact]
		public void HtmlTextGivesTitleTextAndTags()
		{
			var html = new HtmlText("<html><head><title> My  Page </title></head><body>one<br>two <a href=\"x.html\">link</a><!-- no --><script>var a;</script></body></html>");
			// Runs of spaces in the title collapse to one, while the spaces at its ends stay.
			Assert.Equal(" My Page ", html.Title);
			Assert.Equal("x.html", html.GetTag("a").Single().GetLinkPath("href"));
			// A br tag becomes a CRLF in the text, and script content is left out.
			Assert.Contains("one\r\ntwo", html.Text);
			Assert.DoesNotContain("var a", html.Text);
		}

		[Fact]
		public void HtmlTagsPassAnUnclosedTagWithALoneApostrophe()
		{
			var html = new HtmlText("<p>a <word" + string.Concat(Enumerable.Repeat("   word", 8)) + " ' b</p>");
			// The tag search runs on a task with a 10 s limit, so a search that never ends fails
			// the test instead of hanging it. Only the p tag must be found.
			var tags = System.Threading.Tasks.Task.Run(() => html.Tags.Select(tag => tag.TagName).ToArray());
			Assert.True(tags.Wait(10000), "tags still searched after 10 s");
			Assert.Equal(new[] { "p" }, tags.Result);
		}

		/// <summary>Serves the pages at http://localhost:port/ until disposed.</summary>
		static HttpListener Serve(IDictionary<string, string> pages, out Uri root)
		{
			var listener = new HttpListener();
			// A port the system hands out as free, not one drawn at random that may be in use.
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			root = new Uri("http://localhost:" + port + "/");
			listener.Prefixes.Add(root.AbsoluteUri);
			listener.Start();
			// Each request is answered from the page dictionary by path, or with 404 and an empty
			// body. Once the listener is disposed, GetContext throws, and the catch ends the task.
			System.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					while (listener.IsListening)
					{
						var context = listener.GetContext();
						string page;
						context.Response.StatusCode = pages.TryGetValue(context.Request.Url.AbsolutePath, out page) ? 200 : 404;
						var bytes = System.Text.Encoding.UTF8.GetBytes(page ?? "");
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
						context.Response.Close();
					}
				}
				catch (Exception) { }
			});
			return listener;
		}

		[Fact]
		public void LinksAndCrawlerFollowServedPages()
		{
			var pages = new Dictionary<string, string>
			{
				{ "/dir/index.html", "<title>top</title><a href=\"sub/a.html\">a</a> <a href=\"/b.html\">b</a> <img src=\"x.png\">" },
				{ "/dir/sub/a.html", "<title>a</title><a href=\"../c.html\">c</a>" },
				{ "/b.html", "<title>b</title>" },
				{ "/dir/c.html", "<title>c</title><a href=\"index.html\">back</a>" },
			};
			Uri root;
			using (Serve(pages, out root))
			{
				var top = new Uri(root, "/dir/index.html").GetHtml();
				Assert.Equal("top", top.Title);
				// Two levels of links from the top page reach the index page again through c.html.
				// The img source is not part of the expected list.
				var paths = top.GetLinks(2).Select(uri => uri.AbsolutePath).OrderBy(p => p).ToArray();
				Assert.Equal(new[] { "/b.html", "/dir/c.html", "/dir/index.html", "/dir/sub/a.html" }, paths);

				var crawler = new WebCrawler(Temp("list.txt"));
				var titles = new List<string>();
				// The crawler visits all four served pages to depth 2, and the callback records
				// each original page's title.
				crawler.Crawl(top, 2, null, (updated, original) => titles.Add(original.Title), true);
				Assert.Equal(new[] { "a", "b", "c", "top" }, titles.OrderBy(t => t).ToArray());
				crawler.SaveList();
				// A new crawler over the same list file must see the four visits that SaveList
				// wrote.
				var loaded = new WebCrawler(Temp("list.txt"));
				loaded.LoadList();
				Assert.Equal(4, loaded.CountVisited);
			}
		}

		[Fact]
		public void XmlChainIsSavedAndReadBackNodeByNode()
		{
			var doc = XmlChain.NewDocument().AddNode("root", root => root
				.AddAttribute("id", "7")
				.AddNode("item", "5")
				.AddNode("item", "6"));
			Files.Xml().Save(doc, Temp("c.xml"));
			var id = 0;
			var items = "";
			// The reader gives the nodes as it reads them; a node's children are read while it is the current one.
			foreach (var node in Files.Xml().Load(Temp("c.xml")).GetChildNodes())
				if (node.NodeType == System.Xml.XmlNodeType.Element && node.Name == "root")
				{
					id = node.ValueAs("id", 0);
					// ValueAs on "item" joins the texts of both item children, "5" and "6", into
					// "56".
					items = node.ValueAs("item", "");
				}
			Assert.Equal(7, id);
			Assert.Equal("56", items);
		}

		[Fact]
		public void XmlChainStreamGoesOnThroughTheChildrenReadOfANode()
		{
			File.WriteAllText(Temp("d.xml").FullName, "<root><item>5</item><item>6</item></root>");
			var elements = new List<string>();
			foreach (var node in Files.Xml().Load(Temp("d.xml")).GetChildNodes())
			{
				if (node.NodeType != System.Xml.XmlNodeType.Element) continue;
				elements.Add(node.Name);
				// Reading root's children for ValueAs does not end the stream; the two item
				// elements still come next, as the asserted list shows.
				if (node.Name == "root") Assert.Equal("56", node.ValueAs("item", ""));
			}
			Assert.Equal(new[] { "root", "item", "item" }, elements);
		}

		[Fact]
		public void XmlChainBuiltInMemoryGivesItsValues()
		{
			var doc = XmlChain.NewDocument().AddNode("root", root => root
				.AddNode("item", "5")
				.AddNode("item", "6"));
			// The in-memory document has no id attribute, so it gives null.
			Assert.Null(doc.GetAttribute("id"));
			Assert.Equal("56", doc.GetChildNodes().Single(node => node.Name == "root").ValueAs("item", ""));
		}

		#endregion
		#region numbers, converters, serializable functions

		[Fact]
		public void BigIntegerNotationsReadBackWhatTheyWrite()
		{
			var parser = new BigIntegerParser();
			var format = NumberFormats.DefaultInt;
			var value = new BigInteger(1234567);
			BigInteger back;
			// Each notation must parse back to the value it wrote. ExNumber(2) writes 10 in base
			// 2, "1010".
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
			// Math.Abs is overloaded: the stored parameter types pick Abs(double)
			Assert.Equal(2.0, RoundTrip(SerializableFunction.FromStaticMethod<Func<double, double>>(Math.Abs)).Invoke(-2.0));
			Assert.Equal(9, RoundTrip(SerializableFunction.FromExpression<Func<int, int>>(x => x * x)).Invoke(3));
			// FromCode builds the function from C# source text that returns a lambda; 4 + 1 gives
			// 5.
			Assert.Equal(5, RoundTrip(SerializableFunction.FromCode<Func<int, int>>("return x => x + 1;")).Invoke(4));
		}

		[Fact]
		public void TypesOfOtherAssembliesSurviveSerialization()
		{
			// The serializable wrapper brings back typeof(Bitmap), a type from System.Drawing
			// rather than from this library.
			Assert.Equal(typeof(Bitmap), RoundTrip(typeof(Bitmap).ToSerializable()).Item);
		}

		[Fact]
		public void LinedUpDictionarySurvivesSerialization()
		{
			var dictionary = new PelsaVan.Collections.Generic.LinedUpDictionary<string, int> { { "b", 2 }, { "a", 1 } };
			// The order of insertion, b before a, must survive serialization rather than being
			// sorted.
			Assert.Equal(new[] { "b=2", "a=1" }, RoundTrip(dictionary.ToSerializable()).Item.Select(pair => pair.Key + "=" + pair.Value).ToArray());
		}

		[Fact]
		public void ChartAxesListSurvivesSerialization()
		{
			var list = new ChartAxesList<double>(1.5);
			list[ChartAxisType.X] = 3;
			list[ChartAxisType.Y] = 4;
			var back = RoundTrip(list);
			Assert.Equal(new[] { 3.0, 4.0 }, new[] { back[ChartAxisType.X], back[ChartAxisType.Y] });
			// The default value given to the constructor survives along with the set entries.
			Assert.Equal(1.5, back.DefaultValue);
		}

		[Fact]
		public void ConvertersWriteNumbersAndKeepTheSignOfZero()
		{
			// The output is trimmed so that only the digits are compared.
			Assert.Equal("42", ValueConverters.StringConverter<int>().Convert(42).Trim());
			// -0.0 equals 0.0 under double equality, so the raw bits are compared to show that the
			// sign bit survived.
			Assert.Equal(BitConverter.DoubleToInt64Bits(-0.0), BitConverter.DoubleToInt64Bits(ValueConverters.DoubleDeserialize(ValueConverters.DoubleSerialize(-0.0))));
		}

		#endregion
	}
}
