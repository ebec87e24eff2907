/*
 * Tests LargeImageTypeConversion, which maps among GDI+ pixel formats, pixel types and RawImage
 * encoding and bit-depth pairs. Mapped values must round-trip, the compatibility checks must agree
 * with those maps, and unmapped formats, types and encodings must be refused, either with
 * NotSupportedException or with a false answer from a Can check.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Rendario.Imaging;
using Xunit;

namespace Rendario.Applications.Common.LargeImage.Tests
{
	public class LargeImageTypeConversionTests
	{
		/// <summary>
		/// Each format goes to an encoding and bit depth and must come back unchanged, so no two of
		/// these formats share a pair.
		/// </summary>
		[Theory]
		[InlineData(PixelFormat.Format1bppIndexed)]
		[InlineData(PixelFormat.Format8bppIndexed)]
		[InlineData(PixelFormat.Format16bppGrayScale)]
		[InlineData(PixelFormat.Format24bppRgb)]
		[InlineData(PixelFormat.Format32bppRgb)]
		[InlineData(PixelFormat.Format32bppArgb)]
		public void PixelFormatsRoundTripThroughEncodings(PixelFormat format)
		{
			RawImage.Encoding encoding;
			int bits;
			LargeImageTypeConversion.ToEncoding(format, out encoding, out bits);
			Assert.Equal(format, LargeImageTypeConversion.ToPixelFormat(encoding, bits));
		}

		[Theory]
		[InlineData(typeof(bool))]
		[InlineData(typeof(byte))]
		[InlineData(typeof(int))]
		[InlineData(typeof(uint))]
		[InlineData(typeof(float))]
		[InlineData(typeof(Color))]
		public void PixelTypesRoundTripThroughEncodingsAndImages(Type pixelType)
		{
			RawImage.Encoding encoding;
			int bits;
			LargeImageTypeConversion.ToEncoding(pixelType, out encoding, out bits);
			Assert.Equal(pixelType, LargeImageTypeConversion.ToPixelType(encoding, bits));
			// A RawImage is built only for whole-byte depths; a type whose depth isn't a multiple
			// of 8 skips the compatibility check.
			if (bits % 8 == 0)
			{
				using (var image = new RawImage(1, 1, encoding, bits, RawImage.Access.Write))
					Assert.True(LargeImageTypeConversion.AreCompatible(pixelType, image));
			}
		}

		[Fact]
		public void PixelFormatsAndTypesMapOntoEachOther()
		{
			// Only these four types are taken through a pixel format; uint is refused by
			// ToPixelFormat below.
			foreach (Type pixelType in new[] { typeof(bool), typeof(byte), typeof(int), typeof(Color) })
				Assert.Equal(pixelType, LargeImageTypeConversion.ToPixelType(LargeImageTypeConversion.ToPixelFormat(pixelType)));
			// int is accepted for 16-bit grey but uint is not.
			Assert.True(LargeImageTypeConversion.AreCompatible(typeof(int), PixelFormat.Format16bppGrayScale));
			Assert.False(LargeImageTypeConversion.AreCompatible(typeof(uint), PixelFormat.Format16bppGrayScale));
		}

		[Fact]
		public void UnmappedFormatsTypesAndEncodingsAreRefused()
		{
			Assert.Throws<NotSupportedException>(() => LargeImageTypeConversion.ToPixelFormat(RawImage.Encoding.HSV, 24));
			Assert.Throws<NotSupportedException>(() => LargeImageTypeConversion.ToPixelFormat(RawImage.Encoding.Monochrome, 12));
			// Color goes through a pixel format above, so that format isn't Format32bppArgb, which
			// has no pixel type.
			Assert.Throws<NotSupportedException>(() => LargeImageTypeConversion.ToPixelType(RawImage.Encoding.RGB, 32));
			Assert.Throws<NotSupportedException>(() => LargeImageTypeConversion.ToPixelType(PixelFormat.Format32bppArgb));
			Assert.Throws<NotSupportedException>(() => LargeImageTypeConversion.ToPixelFormat(typeof(uint)));

			Assert.False(LargeImageTypeConversion.CanConvertToRawImage(PixelFormat.Format48bppRgb));
			Assert.False(LargeImageTypeConversion.CanConvertToRawImage(typeof(double)));
			Assert.False(LargeImageTypeConversion.CanConvertToType(PixelFormat.Format32bppRgb));
			// 24-bit HSV, 24-bit RGB and 16-bit RGB show that both encoding and bit depth count:
			// only the 24-bit RGB image matches Format24bppRgb.
			using (var hsv = new RawImage(1, 1, RawImage.Encoding.HSV, 24, RawImage.Access.Write))
			using (var rgb = new RawImage(1, 1, RawImage.Encoding.RGB, 24, RawImage.Access.Write))
			using (var rgb16 = new RawImage(1, 1, RawImage.Encoding.RGB, 16, RawImage.Access.Write))
			{
				Assert.False(LargeImageTypeConversion.CanConvertToPixelFormat(hsv));
				Assert.False(LargeImageTypeConversion.CanConvertToPixelFormat(rgb16));
				Assert.False(LargeImageTypeConversion.CanConvertToType(hsv));
				Assert.False(LargeImageTypeConversion.AreCompatible(PixelFormat.Format24bppRgb, hsv));
				Assert.True(LargeImageTypeConversion.AreCompatible(PixelFormat.Format24bppRgb, rgb));
				Assert.False(LargeImageTypeConversion.AreEqualEncoding(rgb, hsv));
			}
		}
	}
}
