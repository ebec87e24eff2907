// Stand-in for ImagePyramid of the maker's tiled-pyramid component
// (Rendario.Applications.Common.Pyramid), which can't be had: one level of tiles read and written
// through an ITileImageProvider, with only the members that the large-image library calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Int32Rect = System.Windows.Int32Rect;
using System.Windows.Media.Imaging;

namespace Rendario.Applications.Common.Pyramid
{
	/// <summary>
	/// An image of ImageSize pixels kept in tiles of TileSize, its top-left at origin in the tiles.
	/// </summary>
	public class ImagePyramid : IDisposable
	{
		/// <summary>
		/// Names a tile file from its column ({0}) and row ({1}).
		/// </summary>
		public static readonly string DefaultTilePathTemplate = "tile_{0}_{1}.raw";

		private const string DefinitionFileName = "pyramid.def";

		private readonly Point origin;
		private readonly ITileImageProvider provider;

		public ImagePyramid(Size tileSize, Point origin, Size imageSize, ITileImageProvider provider)
		{
			TileSize = tileSize;
			this.origin = origin;
			ImageSize = imageSize;
			this.provider = provider;
		}

		public Size TileSize { get; private set; }

		public Size ImageSize { get; private set; }

		public class PyramidParameters
		{
			public Size ImageSize { get; set; }
			public Size TileSize { get; set; }
		}

		/// <summary>
		/// Writes the image and tile size to a text file in folder, creating the folder.
		/// </summary>
		public void WriteDefinitionFiles(string folder)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, DefinitionFileName),
				string.Join(" ", ImageSize.Width, ImageSize.Height, TileSize.Width, TileSize.Height));
		}

		public static PyramidParameters ReadDefinitionFile(string folder)
		{
			int[] sizes = File.ReadAllText(Path.Combine(folder, DefinitionFileName)).Split(' ').Select(int.Parse).ToArray();
			return new PyramidParameters { ImageSize = new Size(sizes[0], sizes[1]), TileSize = new Size(sizes[2], sizes[3]) };
		}

		private int PixelBytes
		{
			get { return Image.GetPixelFormatSize(provider.Format) / 8; }
		}

		/// <summary>
		/// Calls visit for each tile that area covers, with the tile's column and row, the covered
		/// part in the tile's own coordinates, and where that part starts within area.
		/// </summary>
		private void ForEachTile(Rectangle area, Action<int, int, Rectangle, Point> visit)
		{
			area.Offset(origin);
			int width = TileSize.Width, height = TileSize.Height;
			for (int row = area.Top / height; row * height < area.Bottom; row++)
			{
				for (int column = area.Left / width; column * width < area.Right; column++)
				{
					Rectangle part = Rectangle.Intersect(area, new Rectangle(column * width, row * height, width, height));
					visit(column, row, new Rectangle(part.X - column * width, part.Y - row * height, part.Width, part.Height),
						new Point(part.X - area.X, part.Y - area.Y));
				}
			}
		}

		/// <summary>
		/// A bitmap in the provider's format holding the pixels of area.
		/// </summary>
		public Image ReadImage(Rectangle area)
		{
			Bitmap bitmap = new Bitmap(area.Width, area.Height, provider.Format);
			BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, area.Size), ImageLockMode.WriteOnly, provider.Format);
			int pixelBytes = PixelBytes;
			ForEachTile(area, (column, row, part, at) =>
			{
				byte[] tile = provider.ReadTile(column, row);
				for (int y = 0; y < part.Height; y++)
				{
					Marshal.Copy(tile, ((part.Y + y) * TileSize.Width + part.X) * pixelBytes,
						data.Scan0 + (at.Y + y) * data.Stride + at.X * pixelBytes, part.Width * pixelBytes);
				}
			});
			bitmap.UnlockBits(data);
			return bitmap;
		}

		/// <summary>
		/// Copies the source's pixels into the tiles that area covers, and writes those tiles.
		/// </summary>
		public void DrawImage(BitmapSource source, Rectangle area)
		{
			int pixelBytes = PixelBytes;
			ForEachTile(area, (column, row, part, at) =>
			{
				byte[] tile = provider.ReadTile(column, row);
				source.CopyPixels(new Int32Rect(at.X, at.Y, part.Width, part.Height), tile, TileSize.Width * pixelBytes,
					(part.Y * TileSize.Width + part.X) * pixelBytes);
				provider.WriteTile(column, row, tile);
			});
		}

		/// <summary>
		/// A 32-bit ARGB bitmap of that size showing area, each pixel taken from the one it falls on.
		/// </summary>
		public Image Paint(Rectangle area, Size size)
		{
			int[] sourceX = Enumerable.Range(0, size.Width).Select(i => (int)((long)i * area.Width / size.Width)).ToArray();
			int[] sourceY = Enumerable.Range(0, size.Height).Select(j => (int)((long)j * area.Height / size.Height)).ToArray();
			int[] argb = new int[size.Width * size.Height];
			int pixelBytes = PixelBytes;
			ForEachTile(area, (column, row, part, at) =>
			{
				byte[] tile = null;
				for (int j = 0; j < size.Height; j++)
				{
					int y = sourceY[j] - at.Y;
					if (y < 0 || y >= part.Height) continue;
					for (int i = 0; i < size.Width; i++)
					{
						int x = sourceX[i] - at.X;
						if (x < 0 || x >= part.Width) continue;
						tile = tile ?? provider.ReadTile(column, row);
						argb[j * size.Width + i] = provider
							.GetColor(tile, ((part.Y + y) * TileSize.Width + part.X + x) * pixelBytes).ToArgb();
					}
				}
			});

			Bitmap bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
			BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.WriteOnly,
				PixelFormat.Format32bppArgb);
			Marshal.Copy(argb, 0, data.Scan0, argb.Length);
			bitmap.UnlockBits(data);
			return bitmap;
		}

		public void Dispose()
		{
			provider.Dispose();
		}
	}
}
