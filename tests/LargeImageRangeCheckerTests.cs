/*
 * Tests LargeImageRangeChecker over a LargeRawImage of a given size, holding the Boolean checks
 * and the throwing ones to the same answers: empty, negative and overhanging spans fail, spans end
 * exclusively, and single coordinates run from 0 to the size minus 1.
 */
using System;
using System.Drawing;
using Rendario.Imaging;
using Xunit;

namespace Rendario.Applications.Common.LargeImage.Tests
{
	public class LargeImageRangeCheckerTests
	{
		private static LargeImageRangeChecker Checker(int width, int height)
		{
			return new LargeImageRangeChecker(new LargeRawImage(width, height, RawImage.Encoding.Monochrome, 8));
		}

		/// <summary>
		/// Rows cover a zero-size span, a negative width or height, a negative origin, and spans
		/// reaching 11 on a 10-pixel side (8 + 3).
		/// </summary>
		[Theory]
		[InlineData(0, 0, 0, 0)]
		[InlineData(10, 0, 0, 5)]
		[InlineData(0, 10, 5, 0)]
		[InlineData(2, 2, -1, 3)]
		[InlineData(2, 2, 3, -1)]
		[InlineData(-1, 0, 3, 3)]
		[InlineData(0, -1, 3, 3)]
		[InlineData(8, 0, 3, 3)]
		[InlineData(0, 8, 3, 3)]
		public void ZeroNegativeAndOutsideSpansAreRefused(int x, int y, int width, int height)
		{
			LargeImageRangeChecker checker = Checker(10, 10);
			Assert.False(checker.CheckRange(new Rectangle(x, y, width, height)));
			Assert.Throws<ArgumentOutOfRangeException>(() =>
				checker.ThrowIfExceedingImageBounds(new Rectangle(x, y, width, height), "area"));
			Assert.Throws<ArgumentOutOfRangeException>(() => checker.ThrowIfExceedingImageBounds(x, y, width, height, "area"));
		}

		[Fact]
		public void SpansEndExclusively()
		{
			// 100 + 24 ends exactly at the 124-pixel edge; 100 + 25 runs one pixel past it.
			LargeImageRangeChecker checker = Checker(124, 124);
			Assert.True(checker.CheckRangeX(100, 24));
			Assert.False(checker.CheckRangeX(100, 25));
			Assert.True(checker.CheckRangeY(100, 24));
			Assert.False(checker.CheckRangeY(100, 25));
			Assert.True(checker.CheckRange(new Rectangle(0, 0, 124, 124)));
		}

		[Fact]
		public void SingleCoordinatesLieFromZeroToTheLastPixel()
		{
			LargeImageRangeChecker checker = Checker(10, 6);
			Assert.True(checker.CheckRangeX(0) && checker.CheckRangeX(9) && checker.CheckRangeY(0) && checker.CheckRangeY(5));
			Assert.False(checker.CheckRangeX(10) || checker.CheckRangeY(6) || checker.CheckRangeX(-1) || checker.CheckRangeY(-1));
			// Must not throw for the last column, 9.
			checker.ThrowIfXExceedsImageBounds(9, "x");
			Assert.Throws<ArgumentOutOfRangeException>(() => checker.ThrowIfXExceedsImageBounds(10, "x"));
			Assert.Throws<ArgumentOutOfRangeException>(() => checker.ThrowIfYExceedsImageBounds(6, "y"));
		}
	}
}
