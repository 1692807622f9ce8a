using System;
using System.Linq;
using System.Net;
using PelsaVan.Net;
using Xunit;

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;

	public class IoTests
	{
		[Fact]
		public void HtmlCharCodesAreTheCharactersOfTheirEntities()
		{
			// Each entity name (less the underscore of int_) decodes in .NET to the code it holds.
			var wrong = Enum.GetValues(typeof(HtmlChar)).Cast<HtmlChar>().Where(hc => hc != HtmlChar.MathSmallG)
				.Where(hc => WebUtility.HtmlDecode("&" + hc.ToString().Replace("_", "") + ";") != ((char)hc).ToString())
				.Select(hc => hc + "=" + ((int)hc).ToString("X4")).ToArray();
			Assert.Empty(wrong);
		}
	}
}
