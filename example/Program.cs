/*
 * Exercises the large-image library as a caller would on three kinds of image and prints values
 * read back: an in-memory image, a stream image written to a file and reopened, and a tiled
 * pyramid that has one tile written through a tile provider and is then converted to a stream
 * file. Each printed pixel lies either inside or outside what was written. The helpers fill or
 * read a RawImage through its accessors, and the two readers dispose the image passed to them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Rendario.Applications.Common.LargeImage;
using Rendario.Applications.Common.Pyramid;
using Rendario.Imaging;

namespace Example
{
	/// <summary>
	/// Uses the library as a caller would, and prints what it computed.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			string folder = Path.Combine(Path.GetTempPath(), "large-image-example");
			Directory.CreateDirectory(folder);

			// An in-memory image: a region written, read back and previewed.
			ILargeImage memory = new LargeRawImageFactory().Create<byte>(new Size(300, 200));
			using (RawImage region = new RawImage(50, 40, RawImage.Encoding.Monochrome, 8, RawImage.Access.ReadWrite))
			{
				Fill(region, 200);
				memory.SetImageData(100, 80, region);
			}
			// (120,90) lies inside the 50x40 region written at (100,80), which spans x 100..149
			// and y 80..119; (10,10) lies outside it.
			Console.WriteLine("in memory: pixel (120,90) = {0}, (10,10) = {1}, preview {2}",
				FirstByte(memory.GetImageData(120, 90, 1, 1)), FirstByte(memory.GetImageData(10, 10, 1, 1)),
				SizeOf(memory.GetPreview(150)));
			memory.Close();

			// A stream image written to a file with its header, then reopened.
			string file = Path.Combine(folder, "picture.img");
			LargeStreamImage stream = LargeStreamImage.CreateNew(file, 300, 200, RawImage.Encoding.RGB, 24);
			using (RawImage region = new RawImage(30, 20, RawImage.Encoding.RGB, 24, RawImage.Access.ReadWrite))
			{
				Fill(region, 99);
				// The 30x20 region at (270,180) ends exactly at (299,199), the last pixel of the
				// 300x200 image, which is the pixel printed below.
				stream.SetImageData(270, 180, region);
			}
			stream.Close();
			LargeStreamImage reopened = LargeStreamImage.CreateFrom(file);
			reopened.PreviewMode = LargeStreamImage.ScalingMode.Rescale;
			Console.WriteLine("stream file: {0}x{1} {2} {3} bits, pixel (299,199) = {4}, preview {5}",
				reopened.Width, reopened.Height, reopened.Encoding, reopened.BitDepth,
				FirstByte(reopened.GetImageData(299, 199, 1, 1)), SizeOf(reopened.GetPreview(100)));
			reopened.Close();

			// A pyramid: created, a tile filled as the program that fills a pyramid would, read,
			// previewed and turned into a stream file.
			string pyramidFolder = Path.Combine(folder, "pyramid");
			var pyramid = (LargePyramidImage)new LargePyramidImageFactory(pyramidFolder, PixelFormat.Format8bppIndexed)
				.Create(new Size(1500, 1200), PixelFormat.Format8bppIndexed);
			byte[] tile = new byte[1024 * 1024];
			for (int i = 0; i < tile.Length; i++)
				tile[i] = 77;
			// Tile (1,0) covers x 1024..2047 and y 0..1023, so pixel (1100,10) reads the 77s while
			// (10,10) falls in tile (0,0). A cache size of 0 keeps no tile in memory, so the write
			// reaches only the file.
			new GrayscaleTileImageProvider(Path.Combine(pyramidFolder, "data"), new Size(1024, 1024),
				ImagePyramid.DefaultTilePathTemplate, 0, false).WriteTile(1, 0, tile);
			string pyramidFile = Path.Combine(folder, "pyramid.img");
			pyramid.ToLargeStreamImage(pyramidFile, true).Close();
			Console.WriteLine("pyramid: pixel (1100,10) = {0}, (10,10) = {1}, preview {2}",
				FirstByte(pyramid.GetImageData(1100, 10, 1, 1)), FirstByte(pyramid.GetImageData(10, 10, 1, 1)),
				SizeOf(pyramid.GetPreview(300)));
			LargeStreamImage fromPyramid = LargeStreamImage.CreateFrom(pyramidFile);
			Console.WriteLine("pyramid as stream file: {0}x{1}, pixel (1100,10) = {2}",
				fromPyramid.Width, fromPyramid.Height, FirstByte(fromPyramid.GetImageData(1100, 10, 1, 1)));
			fromPyramid.Close();
			pyramid.Delete();
			pyramid.Close();
			Directory.Delete(folder, true);
		}

		private static void Fill(RawImage image, byte value)
		{
			// Rows have no padding, so StrideY times Height is the whole buffer; for the 50x40
			// 8-bit region that is 2000 bytes.
			byte[] bytes = new byte[image.Descriptor.StrideY * image.Descriptor.Height];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = value;
			using (var access = image.GetWriteAccess<byte>())
				Marshal.Copy(bytes, 0, access.Ptr(0), bytes.Length);
		}

		private static byte FirstByte(RawImage image)
		{
			// Disposes the image it is given, so callers pass only images they don't keep.
			using (image)
			using (var access = image.GetReadAccess<byte>())
				return Marshal.ReadByte(access.Ptr(0));
		}

		private static string SizeOf(RawImage image)
		{
			using (image)
				return image.Descriptor.Width + "x" + image.Descriptor.Height;
		}
	}
}
