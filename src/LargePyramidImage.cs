using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using Rendario.Applications.Common.Pyramid;
using Rendario.Applications.Common.Utils;
using Rendario.Imaging;

namespace Rendario.Applications.Common.LargeImage
{
	public class LargePyramidImage : ILargeImage, IDisposable
	{
		/// <summary>
		/// Gets or sets the range checker.
		/// </summary>
		/// <value>The range checker.</value>
		private LargeImageRangeChecker RangeChecker { get; set; }

		private string fileSystemLocation;
		private readonly ImagePyramid pyramid;

		private const int DEFAULT_SIZE = 1024;

		private LargePyramidImage(Size imageSize, string fileSystemLocation, Size tileSize,
			PixelFormat pyramidPixelFormat, long cacheSize)
		{
			this.fileSystemLocation = fileSystemLocation;

			// The pixel format chooses the tile provider and the encoding the image reports; tiles
			// go in a "data" subfolder.
			switch (pyramidPixelFormat)
			{
				case PixelFormat.Format8bppIndexed:
					ITileImageProvider grayscaleProvider = new GrayscaleTileImageProvider(
						Path.Combine(fileSystemLocation, "data"),
						tileSize,
						ImagePyramid.DefaultTilePathTemplate,
						cacheSize,
						false);

					pyramid = new ImagePyramid(tileSize, Point.Empty, imageSize, grayscaleProvider);

					// DISGUSTING HARDCODING HACK!
					encoding = RawImage.Encoding.Monochrome;
					bits = 8;
					break;
				case PixelFormat.Format16bppGrayScale:
					ITileImageProvider gray16Provider = new Gray16TileImageProvider(
						Path.Combine(fileSystemLocation, "data"),
						tileSize,
						ImagePyramid.DefaultTilePathTemplate,
						cacheSize,
						false);

					pyramid = new ImagePyramid(tileSize, Point.Empty, imageSize, gray16Provider);

					// DISGUSTING HARDCODING HACK!
					encoding = RawImage.Encoding.Monochrome;
					bits = 16;
					break;
				case PixelFormat.Format32bppArgb:
					ITileImageProvider perseusPngProvider = new PerseusTileImageProvider(
						Path.Combine(fileSystemLocation, "data"),
						tileSize,
						ImagePyramid.DefaultTilePathTemplate,
						cacheSize,
						false);

					pyramid = new ImagePyramid(tileSize, Point.Empty, imageSize, perseusPngProvider);

					// DISGUSTING HARDCODING HACK!
					encoding = RawImage.Encoding.BGR_Alpha;
					bits = 32;
					break;

				default:
					throw new ArgumentException("Unsupported pixel format", "pyramidPixelFormat");
			}

			// Built last because Width and Height come from the pyramid assigned above.
			RangeChecker = new LargeImageRangeChecker(this);
		}

		private LargePyramidImage(Size imageSize, string fileSystemLocation, Size tileSize,
							   ITileImageProvider tileImageProvider)
		{
			this.fileSystemLocation = fileSystemLocation;
			pyramid = new ImagePyramid(tileSize, Point.Empty, imageSize, tileImageProvider);

			// The reported encoding comes from the provider's format; providers in other formats
			// throw after the pyramid is built.
			switch (tileImageProvider.Format)
			{
				case PixelFormat.Format8bppIndexed:
					encoding = RawImage.Encoding.Monochrome;
					bits = 8;
					break;

				case PixelFormat.Format16bppGrayScale:
					encoding = RawImage.Encoding.Monochrome;
					bits = 16;
					break;

				case PixelFormat.Format32bppArgb:
					encoding = RawImage.Encoding.BGR_Alpha;
					bits = 32;
					break;

				default:
					throw new ArgumentException("Unsupported pixel format", "pyramidPixelFormat");
			}

			RangeChecker = new LargeImageRangeChecker(this);
		}

		/// <summary>
		/// Leaves encoding and bits at their defaults and fileSystemLocation null, so Delete does
		/// nothing for such an image.
		/// </summary>
		private LargePyramidImage(ImagePyramid existingImage)
		{
			pyramid = existingImage;
			RangeChecker = new LargeImageRangeChecker(this);
		}

		/// <summary>
		/// Creates a large image from an existing ImagePyramid
		/// </summary>
		/// <param name="existingImage"></param>
		/// <returns></returns>
		public static ILargeImage FromPyramid(ImagePyramid existingImage)
		{
			return new LargePyramidImage(existingImage);
		}

		/// <summary>
		/// Creates a new LargeImage
		/// </summary>
		/// <param name="imageSize"></param>
		/// <param name="fileSystemLocation"></param>
		/// <param name="pyramidPixelFormat"></param>
		/// <param name="cacheSize"></param>
		/// <returns></returns>
		public static LargePyramidImage Create(Size imageSize, string fileSystemLocation, PixelFormat pyramidPixelFormat, long cacheSize)
		{
			// Create a new image
			LargePyramidImage lpi = new LargePyramidImage(imageSize,
				fileSystemLocation,
				new Size(DEFAULT_SIZE, DEFAULT_SIZE),
				pyramidPixelFormat,
				cacheSize);

			// Write the image definition file
			lpi.pyramid.WriteDefinitionFiles(fileSystemLocation);

			return lpi;
		}

		/// <summary>
		/// Creates a new LargeImage
		/// </summary>
		/// <param name="imageSize"></param>
		/// <param name="fileSystemLocation"></param>
		/// <param name="largeImageEncoding"></param>
		/// <param name="bitDepth"></param>
		/// <param name="pyramidPixelFormat"></param>
		/// <param name="cacheSize"></param>
		/// <returns></returns>
		public static LargePyramidImage Create(Size imageSize, string fileSystemLocation, RawImage.Encoding largeImageEncoding,
											int bitDepth, PixelFormat pyramidPixelFormat, long cacheSize)
		{
			// Overrides the encoding the constructor picked, so the reported encoding can differ
			// from what the tiles hold.
			LargePyramidImage lpi = Create(imageSize, fileSystemLocation, pyramidPixelFormat, cacheSize);
			lpi.encoding = largeImageEncoding;
			lpi.bits = bitDepth;

			return lpi;
		}

		public static LargePyramidImage Create(Size imageSize, string fileSystemLocation, ITileImageProvider tileImageProvider, Size tileSize)
		{
			// Create a new image
			LargePyramidImage lpi = new LargePyramidImage(imageSize,
				fileSystemLocation,
				tileSize,
				tileImageProvider);

			// Write the image definition file
			lpi.pyramid.WriteDefinitionFiles(fileSystemLocation);

			return lpi;
		}

		/// <summary>
		/// Loads an existing LargeImage
		/// </summary>
		/// <param name="fileSystemLocation">The file system location.</param>
		/// <param name="cacheSize">Size of the cache.</param>
		/// <returns></returns>
		public static LargePyramidImage Load(string fileSystemLocation, long cacheSize)
		{
			// read in the 'header' information of the existing pyramid
			ImagePyramid.PyramidParameters ip = ImagePyramid.ReadDefinitionFile(fileSystemLocation);

			// assume we're loading a ARGB png as we're actually writing that in NanoscanReader.
			// Maybe this should be decoded from the DataFolder? Hard coding it to PNG now
			// would ruin any othe LargeImage format potential.
			LargePyramidImage lpi = new LargePyramidImage(ip.ImageSize, fileSystemLocation, ip.TileSize,
				PixelFormat.Format32bppArgb, cacheSize);
			return lpi;
		}

		/// <summary>
		/// Loads an existing LargeImage
		/// </summary>
		/// <param name="fileSystemLocation"></param>
		/// <param name="largeImageEncoding"></param>
		/// <param name="bitDepth"></param>
		/// <param name="pyramidPixelFormat"></param>
		/// <param name="cacheSize"></param>
		/// <returns></returns>
		public static LargePyramidImage Load(string fileSystemLocation, RawImage.Encoding largeImageEncoding,
											int bitDepth, PixelFormat pyramidPixelFormat, long cacheSize)
		{
			// read in the 'header' information of the existing pyramid
			ImagePyramid.PyramidParameters ip = ImagePyramid.ReadDefinitionFile(fileSystemLocation);
			// The tile size is read from the definition file, not the 1024 default used by Create.
			LargePyramidImage lpi = new LargePyramidImage(ip.ImageSize, fileSystemLocation, ip.TileSize,
				pyramidPixelFormat, cacheSize);
			lpi.bits = bitDepth;
			lpi.encoding = largeImageEncoding;
			return lpi;
		}

		/// <summary>
		/// Deletes this instance.
		/// </summary>
		public void Delete()
		{
			if (!String.IsNullOrEmpty(fileSystemLocation))
			{
				// Recursive delete removes the tiles and the definition files together; the
				// instance is not disposed.
				Directory.Delete(fileSystemLocation, true);
			}
		}

		/// <summary>
		/// Converts this instance to a <see cref="LargeStreamImage"/> and writes to the specified filename.
		/// </summary>
		/// <param name="fileName">Name of the file to write to.</param>
		/// <param name="descriptor">If set to true, a .imagedescription file will also be written.</param>
		/// <returns>A LargeStreamImage.</returns>
		public LargeStreamImage ToLargeStreamImage(string fileName, bool descriptor)
		{
			// Initialize the new image
			LargeStreamImage lsi = LargeStreamImage.CreateNew(fileName, Width, Height, Encoding, BitDepth,
				descriptor);

			Size tileSize = pyramid.TileSize;

			// Implementation avoiding memory images that are too large
			int numTilesX = (int)Math.Ceiling((double)Width / (double)tileSize.Width);
			// Ceiling counts the partial edge tile: a height of 2500 with 1024-pixel tiles gives 3
			// rows.
			int numTilesY = (int)Math.Ceiling((double)Height / (double)tileSize.Height);

			// now copy the image in chunks, assuming that image pyramid tiles have not become fragmented meanwhile
			for (int y = 0; y < numTilesY; y++)
			{
				int newTileSizeHeight = tileSize.Height;
				if (y == numTilesY - 1 && Height % tileSize.Height > 0)
				{
					// The last row takes only the leftover pixels: 2500 % 1024 = 452.
					newTileSizeHeight = Height % tileSize.Height;
				}
				for (int x = 0; x < numTilesX; x++)
				{
					int newTileSizeWidth = tileSize.Width;
					if (x == numTilesX - 1 && Width % tileSize.Width > 0)
					{
						newTileSizeWidth = Width % tileSize.Width;
					}

					int subImgX = x * tileSize.Width;
					int subImgY = y * tileSize.Height;
					Rectangle r = new Rectangle(subImgX, subImgY, newTileSizeWidth, newTileSizeHeight);
					// Reading one tile-sized rectangle at a time keeps each in-memory image no
					// larger than a tile.
					RawImage subImage = GetImageData(r);

					lsi.SetImageData(subImgX, subImgY, subImage);
					subImage.Dispose();
				}
			}
			
			return lsi;
		}

		#region ILargeImage Members

		/// <summary>
		/// Gets the width of the image.
		/// </summary>
		/// <value>The width.</value>
		public int Width
		{
			get { ThrowIfDisposed(); return pyramid.ImageSize.Width; }
		}

		/// <summary>
		/// Gets the height of the image.
		/// </summary>
		/// <value>The height.</value>
		public int Height
		{
			get { ThrowIfDisposed(); return pyramid.ImageSize.Height; }
		}

		private int bits;

		/// <summary>
		/// Gets the bit depth.
		/// </summary>
		/// <value>The bit depth.</value>
		public int BitDepth
		{
			get { ThrowIfDisposed(); return bits; }
		}

		private RawImage.Encoding encoding;

		/// <summary>
		/// Gets the encoding.
		/// </summary>
		/// <value>The encoding.</value>
		public RawImage.Encoding Encoding
		{
			get { ThrowIfDisposed(); return encoding; }
		}

		/// <summary>
		/// Gets the underlying <see cref="ImagePyramid"/> as an object.
		/// </summary>
		/// <returns></returns>
		public object GetUnderlyingObject()
		{
			ThrowIfDisposed();
			return pyramid;
		}

		/// <summary>
		/// Gets the image data.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <returns></returns>
		public RawImage GetImageData(int x, int y, int width, int height)
		{
			ThrowIfDisposed();

            RangeChecker.ThrowIfExceedingImageBounds(x, y, width, height, "");
            Bitmap bmp = (Bitmap)pyramid.ReadImage(new Rectangle(x, y, width, height));
			// The copy below detaches the data from the bitmap so both can be disposed before
			// returning.
			RawImage image = new RawImage(bmp);
			// this is to get a RawImage != DIB, because it gets disposed with the bmp otherwise
			RawImage temp = image.Clone(RawImage.Access.Write);
			image.Dispose();
			bmp.Dispose();
			return temp;
		}

		/// <summary>
		/// Gets the image data.
		/// </summary>
		/// <param name="area">The area.</param>
		/// <returns></returns>
		public RawImage GetImageData(Rectangle area)
		{
			ThrowIfDisposed();
            // This repeats the check made in the overload it calls, but names "area" in the
            // exception.
            RangeChecker.ThrowIfExceedingImageBounds(area, "area");
			return GetImageData(area.X, area.Y, area.Width, area.Height);
		}

		/// <summary>
		/// Sets the image data.
		/// </summary>
		/// <param name="x">Coordinate to draw the subImage in the source X coordinate</param>
		/// <param name="y">Coordinate to draw the subImage in the source Y coordinate</param>
		/// <param name="subImage">Image to draw on source image</param>
		public void SetImageData(int x, int y, RawImage subImage)
		{
			ThrowIfDisposed();
			// The whole sub-image must fit before any chunk is drawn, so a failed check writes
			// nothing.
			RangeChecker.ThrowIfExceedingImageBounds(x, y, subImage.Descriptor.Width, subImage.Descriptor.Height,
				"subImage at (x,y)");

			// Windows bitmap drawing can only handle up to 4096 bitmaps, so for larger ones
			// we're doing it in chunks of 2048, so this is quite silentlty supported now.
			if (subImage.Descriptor.Width >= 4096 || subImage.Descriptor.Height >= 4096)
			{
				// calculate the largest 'divisor' for subregion writing
				// this will have performance implications, because
				// it means (potentially) many more calls to DrawImage,
				// but it's the safe way to enable high resolution filter images
				// until the ImagePyramid class can support images in multiple tiles.
                int chunkSize = 2048;

				int subRegionWidth = subImage.Descriptor.Width;
				int subRegionHeight = subImage.Descriptor.Height;

				// Calculate the chunk size
				while (subRegionWidth > chunkSize)
				{
					// Halving stops at or below 2048: a width of 5000 gives 2500, then 1250.
					subRegionWidth /= 2;
				}

				while (subRegionHeight > chunkSize)
				{
					subRegionHeight /= 2;
				}

				// With a width of 5000 and chunks of 1250 this gives 4 full blocks and no
				// remainder; 4100 gives 2 blocks of 2050 and no remainder.
				int numBlocksX = subImage.Descriptor.Width / subRegionWidth;
				int numBlocksY = subImage.Descriptor.Height / subRegionHeight;

				// Calculate remaining blocks
				int xRemainder = subImage.Descriptor.Width - (numBlocksX * subRegionWidth);
				int yRemainder = subImage.Descriptor.Height - (numBlocksY * subRegionHeight);

				// Create 2048x2048 tiles, apart from the last row and column
				// The last ones we only create if we have remaining blocks
				using (RawImage regionArray = new RawImage(subRegionWidth, subRegionHeight, subImage.Descriptor.Encoding,
					subImage.Descriptor.Bits, RawImage.Access.ReadWrite))
				{
					// The buffer is reused for every block, since each block is copied in full
					// before it is drawn.
					for (int i = 0; i < numBlocksY; i++)
					{
						for (int j = 0; j < numBlocksX; j++)
						{
							int startX = x + (j * subRegionWidth);
							int startY = y + (i * subRegionHeight);

							// fill subregion
							// Src RawImage, source rect, dest RawImage, destposition
							ImageUtilities.CopySubImage(subImage, new Rectangle(startX - x, startY - y, subRegionWidth,
								subRegionHeight), regionArray);

							// draw data to image
							DrawSubImageToPyramid(regionArray, startX, startY);
						}
					}
				}

				// deal with remainder on x-axis
				if (xRemainder > 0)
				{
					// create filter array
					using (var colArray = new RawImage(xRemainder, subImage.Descriptor.Height,
						subImage.Descriptor.Encoding, subImage.Descriptor.Bits, RawImage.Access.ReadWrite))
					{
						// The remainder column spans the full height, so the row below stops short
						// of it.
						int startX = x + subImage.Descriptor.Width - xRemainder;
						int startY = y;

						// fill subregion
						ImageUtilities.CopySubImage(subImage, new Rectangle(startX - x, startY - y, xRemainder,
							subImage.Descriptor.Height), colArray);


						// draw data to image
						DrawSubImageToPyramid(colArray, startX, startY);
					}
				}

				// deal with remainder on y-axis
				if (yRemainder > 0)
				{
					// the remainder column on the x-axis already covers the full height
					var rowWidth = subImage.Descriptor.Width - xRemainder;

					// create filter array
					using (RawImage rowArray = new RawImage(rowWidth, yRemainder,
						subImage.Descriptor.Encoding, subImage.Descriptor.Bits, RawImage.Access.ReadWrite))
					{
						int startX = x;
						int startY = y + subImage.Descriptor.Height - yRemainder;

						// fill subregion
						ImageUtilities.CopySubImage(subImage, new Rectangle(startX - x, startY - y,
							rowWidth, yRemainder), rowArray);

						// draw data to image
						DrawSubImageToPyramid(rowArray, startX, startY);
					}
				}
			}
			else
			{
				// Sub-images under 4096 in both directions are drawn in a single call.
				DrawSubImageToPyramid(subImage, x, y);
			}
		}

		private void DrawSubImageToPyramid(RawImage subImage, int x, int y)
		{
			BitmapSource subBMS;

			// Wrap the RawImage in a BitmapSource
			if ((subImage.Descriptor.Encoding == RawImage.Encoding.BGR_Alpha) &&
				(subImage.Descriptor.Bits == 32))
			{
				// The pointer is valid only inside the using block, so the BitmapSource must be
				// created before the accessor is disposed.
				using (RawImage.ReadAccessor<Color> accessor = subImage.GetReadAccess<Color>())
				{
					// The buffer size is stride times height, so row padding is included.
					subBMS = BitmapSource.Create(subImage.Descriptor.Width, subImage.Descriptor.Height,
						96, 96, System.Windows.Media.PixelFormats.Bgra32, null,
						accessor.Ptr(0), subImage.Descriptor.StrideY * subImage.Descriptor.Height,
						subImage.Descriptor.StrideY);
				}
			}
			else if ((subImage.Descriptor.Encoding == RawImage.Encoding.BGR) &&
				(subImage.Descriptor.Bits == 24))
			{
				using (RawImage.ReadAccessor<Color> accessor = subImage.GetReadAccess<Color>())
				{
					subBMS = BitmapSource.Create(subImage.Descriptor.Width, subImage.Descriptor.Height,
						96, 96, System.Windows.Media.PixelFormats.Bgr24, null,
						accessor.Ptr(0), subImage.Descriptor.StrideY * subImage.Descriptor.Height,
						subImage.Descriptor.StrideY);
				}
			}
			else if ((subImage.Descriptor.Encoding == RawImage.Encoding.Monochrome) &&
				(subImage.Descriptor.Bits == 8))
			{
				using (RawImage.ReadAccessor<byte> accessor = subImage.GetReadAccess<byte>())
				{
					subBMS = BitmapSource.Create(subImage.Descriptor.Width, subImage.Descriptor.Height,
						96, 96, System.Windows.Media.PixelFormats.Gray8, null,
						accessor.Ptr(0), subImage.Descriptor.StrideY * subImage.Descriptor.Height,
						subImage.Descriptor.StrideY);
				}
			}
			else if ((subImage.Descriptor.Encoding == RawImage.Encoding.Monochrome) &&
				(subImage.Descriptor.Bits == 16))
			{
				using (RawImage.ReadAccessor<ushort> accessor = subImage.GetReadAccess<ushort>())
				{
					subBMS = BitmapSource.Create(subImage.Descriptor.Width, subImage.Descriptor.Height,
						96, 96, System.Windows.Media.PixelFormats.Gray16, null,
						accessor.Ptr(0), subImage.Descriptor.StrideY * subImage.Descriptor.Height,
						subImage.Descriptor.StrideY);
				}
			}
			else
				throw new ArgumentException("Unsupported pixel format", "subImage");

			// Draw it to the pyramid
			pyramid.DrawImage(subBMS, new Rectangle(x, y, subImage.Descriptor.Width, subImage.Descriptor.Height));
		}

		/// <summary>
		/// Gets a preview of the image
		/// </summary>
		/// <param name="width">Width of the preview. Height is calculated automatically.</param>
		/// <returns></returns>
		public RawImage GetPreview(int width)
		{
			ThrowIfDisposed();
			// Integer math keeps the aspect ratio, rounding down: width 300 on a 4000x3000 image
			// gives 225.
			int height = (width * Height) / Width;

			using(var image = pyramid.Paint(new Rectangle(0, 0, Width, Height), new Size(width, height)) as Bitmap)
			{
                RawImage rawImage = new RawImage(image);
				// A clone, as in GetImageData, since rawImage gets disposed with the bitmap
				RawImage temp = rawImage.Clone(RawImage.Access.Write);
				rawImage.Dispose();
				return temp;
			}
		}

		#endregion
		#region IDisposable Members

		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Throws if disposed.
		/// </summary>
		private void ThrowIfDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException("LargePyramidImage");
			}
		}

		private bool disposed = false;

		/// <summary>
		/// Releases the disposable resources.
		/// </summary>
		public void Dispose()
		{
			// Repeated calls are ignored, so Close and Dispose can both be called.
			if (!disposed)
			{
				disposed = true;
				pyramid.Dispose();
			}
		}

		#endregion
	}
}
