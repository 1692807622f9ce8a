using System.Drawing;
using PelsaVan.Resources;
using PelsaVan.Windows.Forms;
using Xunit;

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;

	public class FormsDrawingTests
	{
		[Fact]
		public void ResourcesGiveTheLogoAndPlayerImages()
		{
			Assert.NotNull(Logo.Icon);
			Assert.NotNull(Logo.Image);
			Assert.NotNull(PlayerImages.Play);
			Assert.NotNull(PlayerImages.FastReverse);
		}

		[Fact]
		public void ValueWatcherRaisesOnlyOnChangeAndTheFuncFormLimitsTheValue()
		{
			var count = 0;
			var watcher = new ValueWatcher<int>(1);
			watcher.ValueChanged += () => count++;
			watcher.Value = 1;
			watcher.Value = 2;
			Assert.Equal(1, count);

			ValueWatcher<int> limited = new ValueWatcherFunc<int>(0, i => System.Math.Max(i, 0));
			limited.Value = -5;
			Assert.Equal(0, limited.Value);
			limited.Value = 7;
			Assert.Equal(7, limited.Value);
		}

		[Fact]
		public void ValueTextBinderIntParsesTextAndKeepsTheRange()
		{
			var binder = new ValueTextBinderInt { MinValue = -16, MaxValue = 15 };
			binder.Text = "12";
			Assert.Equal(12, binder.Value);
			binder.Text = "x";
			Assert.Equal(12, binder.Value);
			binder.Value = 99;
			Assert.Equal("15", binder.Text);
		}
	}
}
