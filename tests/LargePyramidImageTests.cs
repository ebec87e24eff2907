/*
 * Tests LargePyramidImage against 1024x1024 tiles written straight through tile providers into the
 * data subfolder under the default tile names. The tests cover reads across tile borders, previews
 * and their transparency, conversion to a stream file, loading a pyramid back, wrapping an
 * existing ImagePyramid, deletion, disposal and refusals. Each test instance works in its own
 * temporary folder, which Dispose removes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Rendario.Applications.Common.Pyramid;
using Rendario.Imaging;
using Xunit;

namespace Rendario.Applications.Common.LargeImage.Tests
{
	public class LargePyramidImageTests : IDisposable
	{
		/// <summary>
		/// xUnit makes one instance per test, so the GUID keeps tests from sharing tiles.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "pyramid-" + Guid.NewGuid());

		public void Dispose()
		{
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
		}

		/// <summary>
		/// Fills tile (column, row) with value, as the program that fills a pyramid would.
		/// </summary>
		private void WriteTile(ITileImageProvider provider, int column, int row, byte value)
		{
			// One whole tile: 1 MiB at 8 bits, 2 MiB at 16 and 4 MiB at 32.
			int bytes = 1024 * 1024 * Image.GetPixelFormatSize(provider.Format) / 8;
			provider.WriteTile(column, row, Enumerable.Repeat(value, bytes).ToArray());
		}

		[Fact]
		public void FactoryPyramidReadsTilesPreviewsConvertsAndDeletes()
		{
			var image = (LargePyramidImage)new LargePyramidImageFactory(folder, PixelFormat.Format8bppIndexed)
				.Create(new Size(1500, 1100), PixelFormat.Format8bppIndexed);
			// Tile (1,1) covers x and y 1024..2047; a cache size of 0 keeps nothing in memory, so
			// only the file holds it.
			WriteTile(new GrayscaleTileImageProvider(Path.Combine(folder, "data"), new Size(1024, 1024),
				ImagePyramid.DefaultTilePathTemplate, 0, false), 1, 1, 9);

			// The 8x8 block at (1020,1020) spans four tiles: its first four rows (y 1020..1023)
			// are zeros, and its last row, y 1027, is 0 for x 1020..1023 and 9 for x 1024..1027.
			byte[] across = Pixels.Bytes(image.GetImageData(new Rectangle(1020, 1020, 8, 8)));
			Assert.Equal(new byte[] { 0, 0, 0, 0, 9, 9, 9, 9 }, across.Skip(7 * 8).ToArray());
			Assert.All(across.Take(4 * 8), b => Assert.Equal(0, b));

			RawImage preview = image.GetPreview(300);
			// A preview 300 wide keeps the 1500:1100 aspect, so it has 220 rows; its bottom-right
			// pixel lies in the filled tile and reads B, G, R, A = 9, 9, 9, 255.
			Assert.Equal(new object[] { 300, 220, RawImage.Encoding.BGR_Alpha },
				new object[] { preview.Descriptor.Width, preview.Descriptor.Height, preview.Descriptor.Encoding });
			Assert.Equal(new byte[] { 9, 9, 9, 255 }, Pixels.Bytes(preview).Skip((219 * 300 + 299) * 4).ToArray());

			string file = Path.Combine(folder, "image.img");
			image.ToLargeStreamImage(file, true).Close();
			LargeStreamImage stream = LargeStreamImage.CreateFrom(file);
			Assert.Equal(across, Pixels.Bytes(stream.GetImageData(1020, 1020, 8, 8)));
			stream.Close();

			image.Delete();
			Assert.False(Directory.Exists(folder));
			image.Close();
			Assert.Throws<ObjectDisposedException>(() => image.GetImageData(0, 0, 1, 1));
			Assert.Throws<ObjectDisposedException>(() => image.GetPreview(10));
		}

		[Fact]
		public void ArgbPyramidLoadsWithTheSizesOfItsDefinitionFile()
		{
			new LargePyramidImageFactory(folder, PixelFormat.Format32bppArgb).Create(new Size(2100, 900),
				PixelFormat.Format32bppArgb).Close();
			WriteTile(new PerseusTileImageProvider(Path.Combine(folder, "data"), new Size(1024, 1024),
				ImagePyramid.DefaultTilePathTemplate, 0, false), 2, 0, 200);

			// Only the folder and a cache size are given, yet size, encoding and depth match the
			// pyramid created there.
			LargePyramidImage argb = LargePyramidImage.Load(folder, 1 << 20);
			Assert.Equal(new object[] { 2100, 900, RawImage.Encoding.BGR_Alpha, 32 },
				new object[] { argb.Width, argb.Height, argb.Encoding, argb.BitDepth });
			// Tile (2,0) starts at x 2048, so of the two pixels read at (2047,5) the first is
			// unwritten zeros and the second is 200 in all four bytes.
			Assert.Equal(new byte[] { 0, 0, 0, 0, 200, 200, 200, 200 }, Pixels.Bytes(argb.GetImageData(2047, 5, 2, 1)));
			argb.Close();

			LargePyramidImage gray = LargePyramidImage.Load(folder, RawImage.Encoding.Monochrome, 8,
				PixelFormat.Format8bppIndexed, 0);
			Assert.Equal(new object[] { 2100, 900, RawImage.Encoding.Monochrome, 8 },
				new object[] { gray.Width, gray.Height, gray.Encoding, gray.BitDepth });
			gray.Close();
		}

		[Fact]
		public void FactoryOverAnExistingPyramidReadsIt()
		{
			var provider = new GrayscaleTileImageProvider(folder, new Size(1024, 1024), ImagePyramid.DefaultTilePathTemplate,
				1 << 20, false);
			WriteTile(provider, 0, 0, 5);
			var pyramid = new ImagePyramid(new Size(1024, 1024), Point.Empty, new Size(50, 60), provider);

			// The image reports the wrapped pyramid's 50x60 and its 5s, not the size and encoding
			// passed to Create.
			ILargeImage image = new LargePyramidImageFactory(pyramid).Create(new Size(1, 1), RawImage.Encoding.RGB, 24);
			Assert.Equal(new Size(50, 60), new Size(image.Width, image.Height));
			Assert.All(Pixels.Bytes(image.GetImageData(0, 0, 50, 60)), b => Assert.Equal(5, b));
		}

		[Theory]
		[InlineData(PixelFormat.Format8bppIndexed, 0x12)]
		[InlineData(PixelFormat.Format16bppGrayScale, 0x34)]
		public void ZeroIsTransparentPaintsZeroPixelsTransparent(PixelFormat format, byte value)
		{
			var image = (LargePyramidImage)new LargePyramidImageFactory(folder, format, false)
				.Create(new Size(1100, 10), format);
			var transparent = (LargePyramidImage)new LargePyramidImageFactory(folder, format, true)
				.Create(new Size(1100, 10), format);
			string data = Path.Combine(folder, "data");
			// Both images share one folder; a 16-bit tile filled with value has both bytes of each
			// pixel set to it.
			WriteTile(format == PixelFormat.Format8bppIndexed
				? (ITileImageProvider)new GrayscaleTileImageProvider(data, new Size(1024, 1024), ImagePyramid.DefaultTilePathTemplate, 0, false)
				: new Gray16TileImageProvider(data, new Size(1024, 1024), ImagePyramid.DefaultTilePathTemplate, 0, false),
				1, 0, value);

			byte[] opaque = Pixels.Bytes(image.GetPreview(1100));
			byte[] painted = Pixels.Bytes(transparent.GetPreview(1100));
			// Pixel 1023 is the last of the unwritten tile (0,0) and 1024 the first of tile (1,0);
			// without transparency the zero pixel paints opaque black.
			Assert.Equal(new byte[] { 0, 0, 0, 255, value, value, value, 255 }, opaque.Skip(1023 * 4).Take(8).ToArray());
			Assert.Equal(0, painted[1023 * 4 + 3]);
			Assert.Equal(new byte[] { value, value, value, 255 }, painted.Skip(1024 * 4).Take(4).ToArray());
		}

		[Fact]
		public void RefusesOtherPixelFormatsAndRegionsOutside()
		{
			LargePyramidImage image = LargePyramidImage.Create(new Size(100, 100), folder, PixelFormat.Format8bppIndexed, 0);
			// 95 + 10 passes the 100-pixel width, as 90 + 11 passes the height below.
			Assert.Throws<ArgumentOutOfRangeException>(() =>
				image.SetImageData(95, 0, Pixels.Image(10, 10, RawImage.Encoding.Monochrome, 8)));
			Assert.Throws<ArgumentOutOfRangeException>(() => image.GetImageData(new Rectangle(0, 90, 10, 11)));

			// 24-bit RGB and 1-bit indexed pyramids are refused with ArgumentException.
			Assert.Throws<ArgumentException>(() =>
				new LargePyramidImageFactory(folder, PixelFormat.Format24bppRgb).Create(new Size(10, 10), PixelFormat.Format24bppRgb));
			Assert.Throws<ArgumentException>(() =>
				LargePyramidImage.Create(new Size(10, 10), folder, PixelFormat.Format1bppIndexed, 0));
		}
	}
}
