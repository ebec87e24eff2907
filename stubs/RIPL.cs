// Stand-in for RIPL, the image-processing entry point of the maker's imaging library
// (Rendario.Imaging), which can't be had: copy, paste and nearest-neighbour scaling of RawImages,
// the only operations that the large-image library calls.
using System;
using System.Drawing;

namespace Rendario.Imaging
{
	/// <summary>
	/// Image operations, grouped as the callers name them.
	/// </summary>
	public class RIPL : IDisposable
	{
		public RIPL()
		{
			Conversions = new ConversionOperations();
			Geometric = new GeometricOperations();
		}

		public ConversionOperations Conversions { get; private set; }

		public GeometricOperations Geometric { get; private set; }

		public class ConversionOperations
		{
			/// <summary>
			/// A new image holding that area of source.
			/// </summary>
			public RawImage Copy(RawImage source, Rectangle area)
			{
				RawImage copy = new RawImage(area.Width, area.Height, source.Descriptor.Encoding, source.Descriptor.Bits,
					RawImage.Access.Write);
				RawImage.CopyPixels(source, area, copy, Point.Empty);
				return copy;
			}

			/// <summary>
			/// Writes source into target at location.
			/// </summary>
			public void Paste(RawImage target, RawImage source, Point location)
			{
				RawImage.CopyPixels(source, source.Bounds, target, location);
			}
		}

		public class GeometricOperations
		{
			/// <summary>
			/// A new image of that size, each pixel taken from the source pixel it falls on.
			/// </summary>
			public unsafe RawImage Scale(RawImage source, Size size)
			{
				RawImage.ImageDescriptor from = source.Descriptor;
				RawImage scaled = new RawImage(size.Width, size.Height, from.Encoding, from.Bits, RawImage.Access.Write);
				int pixelBytes = from.StrideX;
				for (int y = 0; y < size.Height; y++)
				{
					int sourceY = (int)((long)y * from.Height / size.Height);
					for (int x = 0; x < size.Width; x++)
					{
						int sourceX = (int)((long)x * from.Width / size.Width);
						Buffer.MemoryCopy(source.Address(sourceX, sourceY), scaled.Address(x, y), pixelBytes, pixelBytes);
					}
				}
				return scaled;
			}
		}

		/// <summary>
		/// The operations hold no images of their own; they are let go here.
		/// </summary>
		public void Dispose()
		{
			Conversions = null;
			Geometric = null;
		}
	}
}
