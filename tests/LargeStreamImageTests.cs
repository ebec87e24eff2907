/*
 * Tests the stream-backed large image. It covers files and streams with a header that reopen with
 * their size and format, headerless data opened by a given size or by a WxH file name, descriptor
 * guessing from bytes per pixel, refusals, and previews in both scaling modes. The constructor
 * creates a temporary folder for each test instance, and Dispose deletes it with its contents.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Rendario.Imaging;
using Xunit;

namespace Rendario.Applications.Common.LargeImage.Tests
{
	public class LargeStreamImageTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so the GUID gives every test its own folder.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "stream-" + Guid.NewGuid());

		public LargeStreamImageTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void FileWithHeaderReopensWithTheSamePixels()
		{
			string file = Path.Combine(folder, "image.img");
			// The 7 by 9 region at (43, 31) ends exactly at the 50 by 40 corner.
			LargeStreamImage image = LargeStreamImage.CreateNew(file, 50, 40, RawImage.Encoding.RGB_Alpha, 32);
			RawImage region = Pixels.Image(7, 9, RawImage.Encoding.RGB_Alpha, 32);
			image.SetImageData(43, 31, region);
			image.Close();

			// Only the path is given, so the size, encoding and depth must come from the header
			// that CreateNew wrote.
			LargeStreamImage reopened = LargeStreamImage.CreateFrom(file);
			Assert.Equal(new object[] { 50, 40, RawImage.Encoding.RGB_Alpha, 32 },
				new object[] { reopened.Width, reopened.Height, reopened.Encoding, reopened.BitDepth });
			Assert.Equal(Pixels.Bytes(region), Pixels.Bytes(reopened.GetImageData(new Rectangle(43, 31, 7, 9))));
			// Columns 0 to 42 lie left of the region in every row and must still be zero.
			Assert.All(Pixels.Bytes(reopened.GetImageData(0, 0, 43, 40)), b => Assert.Equal(0, b));
			reopened.Close();
		}

		[Fact]
		public void FactoryImageInAStreamTakesPixelFormatRegions()
		{
			var stream = new MemoryStream();
			ILargeImage image = new LargeStreamImageFactory(stream).Create(new Size(20, 10), PixelFormat.Format24bppRgb);
			// The Format24bppRgb image accepts a BGR region of the same depth. Rows 7 to 9 reach
			// the bottom edge.
			RawImage region = Pixels.Image(20, 3, RawImage.Encoding.BGR, 24);
			image.SetImageData(0, 7, region);

			// The stream is opened without sizes, so the image made through the factory must have
			// written a header too.
			LargeStreamImage reopened = LargeStreamImage.CreateFrom(stream);
			Assert.Equal(Pixels.Bytes(region), Pixels.Bytes(reopened.GetImageData(0, 7, 20, 3)));
			Assert.Throws<ArgumentException>(() => image.SetImageData(0, 0, Pixels.Image(1, 1, RawImage.Encoding.RGB, 32)));
			Assert.Throws<ArgumentOutOfRangeException>(() => image.GetImageData(0, 8, 20, 3));
		}

		[Fact]
		public void HeaderlessStreamAndFileOpenByGivenOrNamedSize()
		{
			var stream = new MemoryStream();
			LargeStreamImage.CreateNew(stream, 4, 3, RawImage.Encoding.Monochrome, 16, false)
				.SetImageData(1, 1, Pixels.Image(2, 2, RawImage.Encoding.Monochrome, 16));
			// Passing false leaves out the header. The stream then holds only 4 * 3 pixels at two
			// bytes each, which is 24 bytes.
			Assert.Equal(4 * 3 * 2, stream.Length);
			LargeStreamImage fromStream = LargeStreamImage.CreateFrom(stream, 4, 3, RawImage.Encoding.Monochrome, 16);
			Assert.Equal(Pixels.Bytes(Pixels.Image(2, 2, RawImage.Encoding.Monochrome, 16)),
				Pixels.Bytes(fromStream.GetImageData(1, 1, 2, 2)));

			// Only the name gives the size. 40 * 30 = 1200 pixels over 3600 bytes makes three
			// bytes per pixel, read as 24 bits.
			string file = Path.Combine(folder, "scan_40x30.raw");
			File.WriteAllBytes(file, Pixels.Bytes(Pixels.Image(40, 30, RawImage.Encoding.RGB, 24)));
			LargeStreamImage named = LargeStreamImage.CreateFrom(file);
			Assert.Equal(new object[] { 40, 30, RawImage.Encoding.Rgb, 24 },
				new object[] { named.Width, named.Height, named.Encoding, named.BitDepth });
			Assert.Equal(Pixels.Bytes(Pixels.Image(40, 30, RawImage.Encoding.RGB, 24)),
				Pixels.Bytes(named.GetImageData(0, 0, 40, 30)));
			named.Close();
		}

		[Fact]
		public void AssumedDescriptorFollowsBytesPerPixel()
		{
			// Ten by ten is 100 pixels, so 100, 200 and 400 bytes mean one, two and four bytes per
			// pixel. Five bytes per pixel has no format. A name without the WxH pattern is
			// refused.
			Assert.Equal(RawImage.Encoding.Unsigned, LargeStreamImage.AssumeDescriptor("a_10x10.raw", 100).Encoding);
			Assert.Equal(16, LargeStreamImage.AssumeDescriptor("a_10x10.raw", 200).BitDepth);
			Assert.Equal(RawImage.Encoding.Rgba, LargeStreamImage.AssumeDescriptor("a_10x10.raw", 400).Encoding);
			Assert.Throws<FormatException>(() => LargeStreamImage.AssumeDescriptor("a_10x10.raw", 500));
			Assert.Throws<Exception>(() => LargeStreamImage.AssumeDescriptor("a_10by10.raw", 100));
		}

		[Fact]
		public void RefusesWrongSizesMissingHeadersAndPartialBytes()
		{
			// 4 * 3 pixels at one byte need 12 bytes, one more than the stream holds.
			Assert.Throws<ArgumentException>(() =>
				LargeStreamImage.CreateFrom(new MemoryStream(new byte[11]), 4, 3, RawImage.Encoding.Monochrome, 8));
			// The 600 zero bytes carry no readable header.
			Assert.Throws<IOException>(() => LargeStreamImage.CreateFrom(new MemoryStream(new byte[600])));
			Assert.Throws<NotSupportedException>(() =>
				LargeStreamImage.CreateNew(new MemoryStream(), 4, 3, RawImage.Encoding.Monochrome, 12));

			// The five-argument CreateNew writes a header. The extra byte after the pixels makes
			// the stream length disagree with that header, so CreateFrom refuses it.
			var stream = new MemoryStream();
			LargeStreamImage.CreateNew(stream, 4, 3, RawImage.Encoding.Monochrome, 8);
			stream.WriteByte(0);
			Assert.Throws<IOException>(() => LargeStreamImage.CreateFrom(stream));
		}

		[Theory]
		[InlineData(LargeStreamImage.ScalingMode.NearestNeighbor)]
		[InlineData(LargeStreamImage.ScalingMode.Rescale)]
		public void PreviewShrinksAndEnlargesWithTheAspectRatio(LargeStreamImage.ScalingMode mode)
		{
			var stream = new MemoryStream();
			// With 2049 columns, neither preview width below divides the source width into a whole
			// factor.
			LargeStreamImage image = LargeStreamImage.CreateNew(stream, 2049, 3, RawImage.Encoding.Monochrome, 8);
			RawImage pixels = Pixels.Image(2049, 3, RawImage.Encoding.Monochrome, 8);
			image.SetImageData(0, 0, pixels);
			image.PreviewMode = mode;

			// The height becomes 3 * 1000 / 2049 = 1.46, cut to 1. Preview column 500 maps to 500
			// * 2049 / 1000 = 1024.5, and both modes must take source column 1024.
			RawImage smaller = image.GetPreview(1000);
			Assert.Equal(new Size(1000, 1), new Size(smaller.Descriptor.Width, smaller.Descriptor.Height));
			Assert.Equal(Pixels.Bytes(pixels)[0], Pixels.Bytes(smaller)[0]);
			Assert.Equal(Pixels.Bytes(pixels)[1024], Pixels.Bytes(smaller)[500]);

			// 4098 is exactly twice 2049, which gives 6 rows. Preview pixel (4097, 3) comes from
			// source pixel (2048, 1), at offset 2049 + 2048.
			RawImage larger = image.GetPreview(4098);
			Assert.Equal(new Size(4098, 6), new Size(larger.Descriptor.Width, larger.Descriptor.Height));
			Assert.Equal(Pixels.Bytes(pixels)[2049 + 2048], Pixels.Bytes(larger)[3 * 4098 + 4097]);
		}
	}
}
