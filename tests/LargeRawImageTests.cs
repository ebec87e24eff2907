/*
 * Tests the in-memory large image from LargeRawImageFactory. It covers region writes and reads,
 * wrapping an existing RawImage, nearest-pixel previews, argument and state checks, and how the
 * factory maps a PixelFormat or pixel type to an encoding and bit depth. Every comparison is done
 * on byte arrays from Pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Rendario.Imaging;
using Xunit;

namespace Rendario.Applications.Common.LargeImage.Tests
{
	public class LargeRawImageTests
	{
		[Fact]
		public void RegionWrittenIsReadBack()
		{
			ILargeImage image = new LargeRawImageFactory().Create(new Size(40, 30), PixelFormat.Format24bppRgb);
			using (RawImage region = Pixels.Image(10, 5, RawImage.Encoding.RGB, 24))
			{
				image.SetImageData(20, 12, region);
				Assert.Equal(Pixels.Bytes(region), Pixels.Bytes(image.GetImageData(20, 12, 10, 5)));
			}
			// The region was written at (20, 12), so the 20 by 12 block above and left of it is
			// untouched and must still read as zeros.
			Assert.All(Pixels.Bytes(image.GetImageData(0, 0, 20, 12)), b => Assert.Equal(0, b));
		}

		[Fact]
		public void WrappedImageIsReadAndLeftToItsOwner()
		{
			using (RawImage raw = Pixels.Image(6, 4, RawImage.Encoding.Monochrome, 8))
			{
				ILargeImage image = new LargeRawImageFactory().CreateFrom(raw);
				Assert.Equal(Pixels.Bytes(raw), Pixels.Bytes(image.GetImageData(new Rectangle(0, 0, 6, 4))));
				image.Close();
				// A 6 by 4 image at 8 bits holds 24 bytes. Reading all of them after Close shows
				// that closing the large image left the wrapped image usable.
				Assert.Equal(24, Pixels.Bytes(raw).Length);
			}
		}

		[Fact]
		public void PreviewKeepsTheAspectRatioAndPicksNearestPixels()
		{
			using (RawImage raw = Pixels.Image(300, 200, RawImage.Encoding.Monochrome, 8))
			{
				ILargeImage image = new LargeRawImageFactory().CreateFrom(raw);
				RawImage preview = image.GetPreview(100);
				// The width goes from 300 to 100, a factor of three, so the height is 200 / 3 =
				// 66.67, cut down to 66.
				Assert.Equal(new Size(100, 66), new Size(preview.Descriptor.Width, preview.Descriptor.Height));
				// Preview pixel (1, 1), at offset 100, takes source pixel (3, 3), at 3 * 300 + 3,
				// with rows counted at one byte per pixel.
				Assert.Equal(Pixels.Bytes(raw)[3 * 300 + 3], Pixels.Bytes(preview)[100 + 1]);
				// A preview as wide as the source returns its bytes unchanged.
				Assert.Equal(Pixels.Bytes(raw), Pixels.Bytes(image.GetPreview(300)));
			}
		}

		[Fact]
		public void RefusesOtherFormatsOutOfBoundsRegionsAndUseAfterClose()
		{
			ILargeImage image = new LargeRawImageFactory().Create<byte>(new Size(10, 10));
			using (RawImage wide = Pixels.Image(2, 2, RawImage.Encoding.Monochrome, 16))
			using (RawImage fitting = Pixels.Image(2, 2, RawImage.Encoding.Monochrome, 8))
			{
				// The 16-bit region fits inside the 10 by 10 image but still does not match its
				// 8-bit format.
				Assert.Throws<ArgumentException>(() => image.SetImageData(0, 0, wide));
				// x = 9 plus width 2 reaches column 11, past the width of 10. The read below fails
				// the same way, since 5 + 6 = 11.
				Assert.Throws<ArgumentOutOfRangeException>(() => image.SetImageData(9, 0, fitting));
				Assert.Throws<ArgumentOutOfRangeException>(() => image.GetImageData(5, 5, 6, 1));
				image.Close();
				Assert.Throws<ObjectDisposedException>(() => image.GetImageData(0, 0, 1, 1));
				Assert.Throws<ObjectDisposedException>(() => image.SetImageData(0, 0, fitting));
			}
		}

		[Fact]
		public void FactoryCreatesByPixelFormatTypeAndPixelType()
		{
			var factory = new LargeRawImageFactory();
			ILargeImage gray16 = factory.Create(new Size(3, 2), PixelFormat.Format16bppGrayScale);
			ILargeImage single = factory.Create(new Size(3, 2), typeof(float));
			ILargeImage unsigned = factory.Create<uint>(new Size(3, 2));

			Assert.Equal(Tuple.Create(RawImage.Encoding.Monochrome, 16), Tuple.Create(gray16.Encoding, gray16.BitDepth));
			Assert.Equal(Tuple.Create(RawImage.Encoding.Monochrome_Float, 32), Tuple.Create(single.Encoding, single.BitDepth));
			Assert.Equal(Tuple.Create(RawImage.Encoding.Monochrome_Unsigned, 16),
				Tuple.Create(unsigned.Encoding, unsigned.BitDepth));
			Assert.Throws<NotSupportedException>(() => factory.Create(new Size(3, 2), PixelFormat.Format48bppRgb));
			Assert.Throws<NotSupportedException>(() => factory.Create(new Size(3, 2), typeof(string)));
		}
	}
}
