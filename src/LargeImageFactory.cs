using System;
using System.Drawing;
using System.Drawing.Imaging;
using Rendario.Imaging;
using RawImage = Rendario.Imaging.RawImage;

namespace Rendario.Applications.Common.LargeImage
{
	/// <summary>
	/// Exposes a way to create new LargeImages
	/// </summary>
	public abstract class LargeImageFactory : ILargeImageFactory
	{
		#region ILargeImageFactory members

		/// <summary>
		/// Creates a new large image
		/// </summary>
		/// <param name="imageSize">Size of the image.</param>
		/// <param name="encoding">RawImage encoding of the image.</param>
		/// <param name="bitDepth">Bit depth of the image.</param>
		/// <returns></returns>
		protected abstract ILargeImage CreateNewImage(Size imageSize, RawImage.Encoding encoding, int bitDepth);

		/// <summary>
		/// Creates a new large image
		/// </summary>
		/// <param name="imageSize">Size of the image.</param>
		/// <param name="encoding">RawImage encoding of the image.</param>
		/// <param name="bitDepth">Bit depth of the image.</param>
		/// <returns></returns>
		public ILargeImage Create(Size imageSize, RawImage.Encoding encoding, int bitDepth)
		{
			// The public overloads all end here, so a subclass only implements this one method.
			return CreateNewImage(imageSize, encoding, bitDepth);
		}

		/// <summary>
		/// Creates a new large image.
		/// </summary>
		/// <param name="imageSize">Size of the image.</param>
		/// <param name="pixelFormat">Pixel format of the image.</param>
		/// <returns></returns>
		public ILargeImage Create(Size imageSize, PixelFormat pixelFormat)
		{
			RawImage.Encoding encoding;
			int bitDepth;
			// Throws NotSupportedException for formats outside the conversion table, before any
			// image is created.
			LargeImageTypeConversion.ToEncoding(pixelFormat, out encoding, out bitDepth);
			return Create(imageSize, encoding, bitDepth);
		}

		/// <summary>
		/// Creates a new large image.
		/// </summary>
		/// <param name="imageSize">Size of the image.</param>
		/// <param name="pixelType">Type of the pixel.</param>
		/// <returns></returns>
		public ILargeImage Create(Size imageSize, Type pixelType)
		{
			RawImage.Encoding encoding;
			int bitDepth;
			// Supported types are bool, byte, int, uint, float and Color; any other type throws
			// here.
			LargeImageTypeConversion.ToEncoding(pixelType, out encoding, out bitDepth);
			return Create(imageSize, encoding, bitDepth);
		}

		/// <summary>
		/// Creates a new large image.
		/// </summary>
		/// <typeparam name="TPixel">The type of the pixel.</typeparam>
		/// <param name="imageSize">Size of the image.</param>
		/// <returns></returns>
		public ILargeImage Create<TPixel>(Size imageSize) where TPixel : struct
		{
			// Only the static type is used, so Create<byte>(size) is the same call as Create(size,
			// typeof(byte)).
			Type pixelType = typeof(TPixel);
			return Create(imageSize, pixelType);
		}

		#endregion
	}
}
