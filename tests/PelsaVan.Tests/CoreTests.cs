using PelsaVan.Text;
using Xunit;

namespace PelsaVan.Tests
{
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
	}
}
