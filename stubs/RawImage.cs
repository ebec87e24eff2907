// Stand-in for RawImage of the maker's imaging library (Rendario.Imaging), which can't be had: an
// image whose pixels lie in one unmanaged buffer, rows without padding, with only the members that
// the large-image library calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Rendario.Imaging
{
	/// <summary>
	/// An image of Width x Height pixels in one unmanaged buffer, rows without padding.
	/// </summary>
	public unsafe class RawImage : IDisposable
	{
		/// <summary>
		/// Pixel encodings. The callers name the same byte layouts in several ways (GDI's 24- and
		/// 32-bit formats are B,G,R(,A) in memory), so those names are synonyms of one value.
		/// </summary>
		public enum Encoding
		{
			Monochrome,
			Monochrome_Unsigned,
			Monochrome_Float,
			RGB,
			RGB_Alpha,
			HSV,
			YCbCr,
			Integer = Monochrome,
			Unsigned = Monochrome_Unsigned,
			Float = Monochrome_Float,
			Rgb = RGB,
			BGR = RGB,
			Rgba = RGB_Alpha,
			BGR_Alpha = RGB_Alpha
		}

		public enum Access
		{
			Write,
			ReadWrite
		}

		/// <summary>
		/// Size and format of a RawImage.
		/// </summary>
		public class ImageDescriptor
		{
			public int Width { get; internal set; }
			public int Height { get; internal set; }
			public int Bits { get; internal set; }
			public Encoding Encoding { get; internal set; }

			/// <summary>
			/// Bytes a pixel.
			/// </summary>
			public int StrideX
			{
				get { return (Bits + 7) / 8; }
			}

			/// <summary>
			/// Bytes a row.
			/// </summary>
			public int StrideY
			{
				get { return StrideX * Width; }
			}
		}

		/// <summary>
		/// Gives the address of the pixels; it can no longer be used once disposed.
		/// </summary>
		public class ReadAccessor<T> : IDisposable
		{
			private RawImage image;

			internal ReadAccessor(RawImage image)
			{
				this.image = image;
			}

			/// <summary>
			/// The buffer's address plus offset bytes.
			/// </summary>
			public IntPtr Ptr(int offset)
			{
				if (image == null)
				{
					throw new ObjectDisposedException("ReadAccessor");
				}
				return (IntPtr)(image.Address(0, 0) + offset);
			}

			public void Dispose()
			{
				image = null;
			}
		}

		public class WriteAccessor<T> : ReadAccessor<T>
		{
			internal WriteAccessor(RawImage image) : base(image)
			{
			}
		}

		private IntPtr buffer;

		public ImageDescriptor Descriptor { get; private set; }

		/// <summary>
		/// Creates a zero-filled image.
		/// </summary>
		public RawImage(int width, int height, Encoding encoding, int bits, Access access)
		{
			Descriptor = new ImageDescriptor { Width = width, Height = height, Bits = bits, Encoding = encoding };
			long length = (long)Descriptor.StrideY * height;
			buffer = Marshal.AllocHGlobal((IntPtr)Math.Max(1, length));
			byte* pixels = (byte*)buffer;
			for (long i = 0; i < length; i++)
			{
				pixels[i] = 0;
			}
		}

		/// <summary>
		/// Copies the pixels of a bitmap, so the image outlives it.
		/// </summary>
		public RawImage(Bitmap bitmap)
			: this(bitmap.Width, bitmap.Height, EncodingOf(bitmap.PixelFormat),
				Image.GetPixelFormatSize(bitmap.PixelFormat), Access.Write)
		{
			BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly,
				bitmap.PixelFormat);
			try
			{
				int rowBytes = Descriptor.StrideY;
				for (int y = 0; y < Descriptor.Height; y++)
				{
					Buffer.MemoryCopy((byte*)data.Scan0 + (long)y * data.Stride, Address(0, y), rowBytes, rowBytes);
				}
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
		}

		private static Encoding EncodingOf(PixelFormat format)
		{
			switch (format)
			{
				case PixelFormat.Format8bppIndexed:
				case PixelFormat.Format16bppGrayScale:
					return Encoding.Monochrome;
				case PixelFormat.Format24bppRgb:
					return Encoding.BGR;
				case PixelFormat.Format32bppArgb:
					return Encoding.BGR_Alpha;
				default:
					throw new NotSupportedException("Unsupported pixel format: " + format);
			}
		}

		public ReadAccessor<T> GetReadAccess<T>()
		{
			return new ReadAccessor<T>(this);
		}

		public WriteAccessor<T> GetWriteAccess<T>()
		{
			return new WriteAccessor<T>(this);
		}

		/// <summary>
		/// A deep copy.
		/// </summary>
		public RawImage Clone(Access access)
		{
			RawImage copy = new RawImage(Descriptor.Width, Descriptor.Height, Descriptor.Encoding, Descriptor.Bits, access);
			CopyPixels(this, Bounds, copy, Point.Empty);
			return copy;
		}

		/// <summary>
		/// Copies area of source into target at location; both must hold the whole rectangle.
		/// </summary>
		internal static void CopyPixels(RawImage source, Rectangle area, RawImage target, Point location)
		{
			if (!source.Bounds.Contains(area) || !target.Bounds.Contains(new Rectangle(location, area.Size)))
			{
				throw new ArgumentOutOfRangeException("area", "Rectangle exceeds image boundaries");
			}

			int rowBytes = area.Width * source.Descriptor.StrideX;
			for (int y = 0; y < area.Height; y++)
			{
				Buffer.MemoryCopy(source.Address(area.X, area.Y + y), target.Address(location.X, location.Y + y),
					rowBytes, rowBytes);
			}
		}

		internal Rectangle Bounds
		{
			get { return new Rectangle(0, 0, Descriptor.Width, Descriptor.Height); }
		}

		/// <summary>
		/// The address of pixel (x, y).
		/// </summary>
		internal byte* Address(int x, int y)
		{
			if (buffer == IntPtr.Zero)
			{
				throw new ObjectDisposedException("RawImage");
			}
			return (byte*)buffer + (long)y * Descriptor.StrideY + (long)x * Descriptor.StrideX;
		}

		public void Dispose()
		{
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
				buffer = IntPtr.Zero;
			}
		}
	}
}
