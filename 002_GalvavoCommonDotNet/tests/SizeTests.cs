/*
 * SIZE equals another only with the same width and height, never another type.
 */
using ObsaDex.Win32Interop;
using Xunit;

namespace GalvavoCommonDotNet.Tests
{
	public class SizeTests
	{
		[Fact]
		public void Size_EqualByWidthAndHeight()
		{
			Assert.True(new SIZE(3, 5) == new SIZE(3, 5));
			Assert.True(new SIZE(3, 5) != new SIZE(5, 3));
			Assert.False(new SIZE(3, 5).Equals("3x5"));
		}
	}
}
