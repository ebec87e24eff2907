// Stand-in for the tile providers of the maker's tiled-pyramid component
// (Rendario.Applications.Common.Pyramid), which can't be had. A tile is a file in the provider's
// folder, named by the template from its column and row, holding the tile's rows as raw bytes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Rendario.Applications.Common.Pyramid
{
	/// <summary>
	/// Reads and writes the tiles of an <see cref="ImagePyramid"/>.
	/// </summary>
	public interface ITileImageProvider : IDisposable
	{
		/// <summary>
		/// The pixel format of the tiles.
		/// </summary>
		PixelFormat Format { get; }

		/// <summary>
		/// The tile's rows as raw bytes; a tile with no file reads as zeros.
		/// </summary>
		byte[] ReadTile(int column, int row);

		void WriteTile(int column, int row, byte[] pixels);

		/// <summary>
		/// The colour that painting shows for the pixel at offset bytes into a tile.
		/// </summary>
		Color GetColor(byte[] tile, int offset);
	}

	/// <summary>
	/// Tiles as raw files, with at most cacheSize bytes of tiles kept in memory.
	/// </summary>
	public abstract class TileImageProvider : ITileImageProvider
	{
		private readonly string folder;
		private readonly Size tileSize;
		private readonly string tilePathTemplate;
		private readonly long cacheSize;
		private readonly Dictionary<Point, byte[]> cache = new Dictionary<Point, byte[]>();
		private readonly Queue<Point> cacheOrder = new Queue<Point>();
		private long cachedBytes;

		protected TileImageProvider(string folder, Size tileSize, string tilePathTemplate, long cacheSize,
			PixelFormat format)
		{
			this.folder = folder;
			this.tileSize = tileSize;
			this.tilePathTemplate = tilePathTemplate;
			this.cacheSize = cacheSize;
			Format = format;
		}

		public PixelFormat Format { get; private set; }

		public byte[] ReadTile(int column, int row)
		{
			byte[] tile;
			if (!cache.TryGetValue(new Point(column, row), out tile))
			{
				string path = TilePath(column, row);
				tile = File.Exists(path)
					? File.ReadAllBytes(path)
					: new byte[tileSize.Width * tileSize.Height * Image.GetPixelFormatSize(Format) / 8];
				Cache(new Point(column, row), tile);
			}
			return tile;
		}

		public void WriteTile(int column, int row, byte[] pixels)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(TilePath(column, row), pixels);
			Cache(new Point(column, row), pixels);
		}

		public abstract Color GetColor(byte[] tile, int offset);

		private string TilePath(int column, int row)
		{
			return Path.Combine(folder, string.Format(tilePathTemplate, column, row));
		}

		/// <summary>
		/// Keeps the tile, then lets the oldest tiles go until at most cacheSize bytes are kept.
		/// </summary>
		private void Cache(Point key, byte[] tile)
		{
			byte[] old;
			if (cache.TryGetValue(key, out old))
			{
				cachedBytes -= old.Length;
			}
			else
			{
				cacheOrder.Enqueue(key);
			}
			cache[key] = tile;
			cachedBytes += tile.Length;

			while (cachedBytes > cacheSize)
			{
				Point oldest = cacheOrder.Dequeue();
				cachedBytes -= cache[oldest].Length;
				cache.Remove(oldest);
			}
		}

		public void Dispose()
		{
			cache.Clear();
			cacheOrder.Clear();
			cachedBytes = 0;
		}
	}

	/// <summary>
	/// 8-bit grey tiles.
	/// </summary>
	public class GrayscaleTileImageProvider : TileImageProvider
	{
		/// <param name="flag">False in every call; it has no effect here.</param>
		public GrayscaleTileImageProvider(string folder, Size tileSize, string tilePathTemplate, long cacheSize, bool flag)
			: base(folder, tileSize, tilePathTemplate, cacheSize, PixelFormat.Format8bppIndexed)
		{
		}

		public override Color GetColor(byte[] tile, int offset)
		{
			return Color.FromArgb(tile[offset], tile[offset], tile[offset]);
		}
	}

	/// <summary>
	/// 8-bit grey tiles whose zero pixels paint fully transparent.
	/// </summary>
	public class TransparentGrayscaleTileImageProvider : GrayscaleTileImageProvider
	{
		public TransparentGrayscaleTileImageProvider(string folder, Size tileSize, string tilePathTemplate,
			long cacheSize, bool flag)
			: base(folder, tileSize, tilePathTemplate, cacheSize, flag)
		{
		}

		public override Color GetColor(byte[] tile, int offset)
		{
			return tile[offset] == 0 ? Color.Transparent : base.GetColor(tile, offset);
		}
	}

	/// <summary>
	/// 16-bit grey tiles, little-endian; they paint by their high byte.
	/// </summary>
	public class Gray16TileImageProvider : TileImageProvider
	{
		public Gray16TileImageProvider(string folder, Size tileSize, string tilePathTemplate, long cacheSize, bool flag)
			: base(folder, tileSize, tilePathTemplate, cacheSize, PixelFormat.Format16bppGrayScale)
		{
		}

		public override Color GetColor(byte[] tile, int offset)
		{
			byte high = tile[offset + 1];
			return Color.FromArgb(high, high, high);
		}
	}

	/// <summary>
	/// 16-bit grey tiles whose zero pixels paint fully transparent.
	/// </summary>
	public class TransparentGray16TileImageProvider : Gray16TileImageProvider
	{
		public TransparentGray16TileImageProvider(string folder, Size tileSize, string tilePathTemplate,
			long cacheSize, bool flag)
			: base(folder, tileSize, tilePathTemplate, cacheSize, flag)
		{
		}

		public override Color GetColor(byte[] tile, int offset)
		{
			return (tile[offset] | tile[offset + 1]) == 0 ? Color.Transparent : base.GetColor(tile, offset);
		}
	}

	/// <summary>
	/// 32-bit ARGB tiles, stored B, G, R, A.
	/// </summary>
	public class PerseusTileImageProvider : TileImageProvider
	{
		public PerseusTileImageProvider(string folder, Size tileSize, string tilePathTemplate, long cacheSize, bool flag)
			: base(folder, tileSize, tilePathTemplate, cacheSize, PixelFormat.Format32bppArgb)
		{
		}

		public override Color GetColor(byte[] tile, int offset)
		{
			return Color.FromArgb(tile[offset + 3], tile[offset + 2], tile[offset + 1], tile[offset]);
		}
	}
}
