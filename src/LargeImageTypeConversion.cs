using System;
using System.Drawing;
using System.Drawing.Imaging;
using Rendario.Imaging;
using RawImage = Rendario.Imaging.RawImage;

namespace Rendario.Applications.Common.LargeImage
{
    /// <summary>
    /// Conversions between RawImage.Encoding, System.Drawing.Imaging.PixelFormat and System.Type
    /// </summary>
    public static class LargeImageTypeConversion
    {
		/// <summary>
		/// Converts the encoding of a RawImage to a .NET PixelFormat
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		/// <exception cref="NotSupportedException">If the RawImage cannot be converted to a PixelFormat</exception>
		public static PixelFormat ToPixelFormat(RawImage image)
		{
			// Throws NullReferenceException rather than NotSupportedException when image is null.
			return ToPixelFormat(image.Descriptor.Encoding, image.Descriptor.Bits);
		}
        
		/// <summary>
        /// Converts the specified RawImage encoding and bitdepth to a .NET PixelFormat.
        /// </summary>
        /// <param name="encoding">The encoding.</param>
        /// <param name="bitDepth">The bit depth.</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException">If the RawImage cannot be converted to a PixelFormat</exception>
        public static PixelFormat ToPixelFormat(RawImage.Encoding encoding, int bitDepth) 
        {
			// Stays Undefined when the encoding is known but the bit depth is not, so Monochrome
			// at 12 bits throws below.
			PixelFormat pixelFormat = PixelFormat.Undefined;

            switch (encoding) 
            {
                case RawImage.Encoding.Monochrome:
                    if (bitDepth == 1)
					{
						pixelFormat = PixelFormat.Format1bppIndexed;
					}
                    if (bitDepth == 8)
                    {
                        pixelFormat = PixelFormat.Format8bppIndexed;
                    }
                    if (bitDepth == 16)
                    {
                        pixelFormat = PixelFormat.Format16bppGrayScale;
                    }
                    break;

                case RawImage.Encoding.RGB:
                    if (bitDepth == 24)
                    {
                        pixelFormat = PixelFormat.Format24bppRgb;
                    }
                    if (bitDepth == 32) 
                    {
                        pixelFormat = PixelFormat.Format32bppRgb;
                    }
                    break;

				case RawImage.Encoding.RGB_Alpha:
					if (bitDepth == 32)
					{
						pixelFormat = PixelFormat.Format32bppArgb;	
					}
					break;
                default:
                    // Encodings missing from the switch throw, and so do unmapped bit depths
                    // below; the callers' NotSupportedException catch relies on this.
                    throw new NotSupportedException("Image encoding is not compatible with .NET PixelFormat");
            }

            if (pixelFormat == PixelFormat.Undefined)
            {
                throw new NotSupportedException("Image bit depth is not compatible with .NET PixelFormat");
            }
            return pixelFormat;
        }

        /// <summary>
        /// Converts a .NET type to a PixelFormat.
        /// </summary>
        /// <param name="pixelType">The System.Type to convert.</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException">If the System.Type does not map on a .NET PixelFormat</exception>
        public static PixelFormat ToPixelFormat(Type pixelType) 
        {
			if (pixelType == typeof(bool)) 
			{
				return PixelFormat.Format1bppIndexed;
			}
			if (pixelType == typeof(byte)) 
			{
				return PixelFormat.Format8bppIndexed;
			}
			if (pixelType == typeof(int)) 
			{
				// A 16-bit grayscale pixel maps to int, not ushort, matching ToPixelType and
				// ToEncoding.
				return PixelFormat.Format16bppGrayScale;
			}
			if (pixelType == typeof(Color)) 
			{
				return PixelFormat.Format24bppRgb;
			}
			
			// Format32bppRgb and Format32bppArgb have no pixel type, so these mappings do not
			// round-trip.
			throw new NotSupportedException("The supplied type does not map on a .NET PixelFormat");
        }

		/// <summary>
		/// Converts the PixelFormat to a .NET type.
		/// </summary>
		/// <param name="pixelFormat">The PixelFormat to convert.</param>
		/// <returns></returns>
		/// <exception cref="NotSupportedException">If the System.PixelFormat does not map to .NET Type</exception>
		public static Type ToPixelType(PixelFormat pixelFormat) 
		{
			switch(pixelFormat)
			{
				case PixelFormat.Format1bppIndexed:
					return typeof(bool);
				case PixelFormat.Format8bppIndexed:
					return typeof(byte);
				case PixelFormat.Format16bppGrayScale:
					return typeof(int);
				case PixelFormat.Format24bppRgb:
					return typeof(System.Drawing.Color);
				default:
					throw new NotSupportedException("The supplied PixelFormat does not map on a .NET type");
			}
		}

		/// <summary>
		/// Converts the encoding of a RawImage to a .NET type.
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		/// <exception cref="NotSupportedException">If the RawImage cannot be converted to a .NET type</exception>
		public static Type ToPixelType(RawImage image)
		{
			return ToPixelType(image.Descriptor.Encoding, image.Descriptor.Bits);
		}
		
		/// <summary>
        /// Converts a RawImage encoding and bit depth to a .NET type.
        /// </summary>
        /// <param name="encoding">The encoding of the RawImage to convert.</param>
        /// <param name="bitDepth">The bit depth of the RawImage to convert.</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException">If the RawImage does not map on a System.Type</exception>
        public static Type ToPixelType(RawImage.Encoding encoding, int bitDepth)
        {
            // Null marks "no match", so an unknown encoding and an unknown bit depth both end in
            // the same exception.
            Type pixelType = null;
            switch (encoding)
            {
                case RawImage.Encoding.Monochrome:
                    if (bitDepth == 1)
                    {
                        pixelType = typeof(bool);
                    }
                    if (bitDepth == 8)
                    {
                        pixelType = typeof(byte);
                    }
                    if (bitDepth == 16)
                    {
                        pixelType = typeof(int);
                    }
                    break;

                // Only 16-bit unsigned monochrome is mapped, and it maps to uint.
                case RawImage.Encoding.Monochrome_Unsigned:
                    if (bitDepth == 16)
                    {
                        pixelType = typeof(uint);
                    }
                    break;

                case RawImage.Encoding.Monochrome_Float:
                    if (bitDepth == 32)
                    {
                        pixelType = typeof(float);
                    }
                    break;

                case RawImage.Encoding.RGB:
                    if (bitDepth == 24)
                    {
                        pixelType = typeof(Color);
                    }
                    break;
            }

        	// Like ToPixelFormat, this never returns a placeholder; any unmapped pair throws.
        	if (pixelType == null)
			{
				throw new NotSupportedException("Unsupported image encoding");
			}

        	return pixelType;
        }

		/// <summary>
		/// Convert a .NET Type to a <see cref="RawImage.Encoding"/>.
		/// </summary>
		/// <param name="pixelType">The .NET Type to convert.</param>
		/// <param name="encoding">The resulting RawImage.Encoding.</param>
		/// <param name="bits">The resulting bit depth.</param>
		/// <exception cref="NotSupportedException">If the .NET Type does not map onto a known <see cref="RawImage.Encoding"/>.</exception>
		public static void ToEncoding(Type pixelType, out RawImage.Encoding encoding, out int bits)
		{
			// The out parameters must be assigned before the throw at the end, so both start at
			// their defaults.
			encoding = default(RawImage.Encoding);
			bits = default(int);

			if (pixelType == typeof(bool)) 
			{
				encoding = RawImage.Encoding.Monochrome;
				bits = 1;
				return;
			}
			
			if (pixelType == typeof(byte)) 
			{
				encoding = RawImage.Encoding.Monochrome;
				bits = 8;
				return;
			}

			if (pixelType == typeof(int)) 
			{
				encoding = RawImage.Encoding.Monochrome;
				bits = 16;
				return;
			}

			// uint and int are both 16 bits, told apart only by the Monochrome_Unsigned encoding.
			if (pixelType == typeof(uint)) 
			{
				encoding = RawImage.Encoding.Monochrome_Unsigned;
				bits = 16;
				return;
			}

			if (pixelType == typeof(float)) 
			{
				encoding = RawImage.Encoding.Monochrome_Float;
				bits = 32;
				return;
			}

			if (pixelType == typeof(Color)) 
			{
				encoding = RawImage.Encoding.RGB;
				bits = 24;
				return;
			}

			throw new NotSupportedException("Unsupported image format");
		}

		/// <summary>
		/// Converts a <see cref="PixelFormat"/> to a <see cref="RawImage.Encoding"/>.
		/// </summary>
		/// <param name="pixelFormat">The PixelFormat to convert.</param>
		/// <param name="encoding">The resulting RawImage.Encoding.</param>
		/// <param name="bits">The resulting bit depth.</param>
		/// <exception cref="NotSupportedException">If the PixelFormat does not map onto a known <see cref="RawImage.Encoding"/>.</exception>
		public static void ToEncoding(PixelFormat pixelFormat, out RawImage.Encoding encoding, out int bits)
		{
			encoding = default(RawImage.Encoding);
			bits = default(int);

			switch (pixelFormat)
			{
				case PixelFormat.Format1bppIndexed:
					encoding =  RawImage.Encoding.Monochrome;
					bits = 1;
					break;
				case PixelFormat.Format8bppIndexed:
					encoding = RawImage.Encoding.Monochrome;
					bits = 8;
					break;
				case PixelFormat.Format16bppGrayScale:
					encoding = RawImage.Encoding.Monochrome;
					bits = 16;
					break;
				case PixelFormat.Format24bppRgb:
					encoding = RawImage.Encoding.RGB;
					bits = 24;
					break;
				case PixelFormat.Format32bppArgb:
					encoding = RawImage.Encoding.RGB_Alpha;
					bits = 32;
					break;
				// Both 24- and 32-bit formats map to RGB, so the bit depth is the only way to tell
				// them apart.
				case PixelFormat.Format32bppRgb:
					encoding = RawImage.Encoding.RGB;
					bits = 32;
					break;
				default:
					throw new NotSupportedException("Unsupported pixel format");
			}
		}

		/// <summary>
		/// Determines whether a RawImage can be converted to a .NET Type
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		public static bool CanConvertToType(RawImage image)
		{
			// The try/catch turns the converter's exception into a bool; only
			// NotSupportedException is swallowed.
			try
			{
				ToPixelType(image);
				return true;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether a PixelFormat can be converted to a .NET Type
		/// </summary>
		/// <param name="pixelFormat"></param>
		/// <returns></returns>
		public static bool CanConvertToType(PixelFormat pixelFormat)
		{
			try
			{
				ToPixelType(pixelFormat);
				return true;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether a RawImage can be converted to a PixelFormat
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		public static bool CanConvertToPixelFormat(RawImage image)
		{
			try
			{
				ToPixelFormat(image);
				return true;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether a .NET type can be converted to a PixelFormat
		/// </summary>
		/// <param name="pixelType"></param>
		/// <returns></returns>
		public static bool CanConvertToPixelFormat(Type pixelType)
		{
			try
			{
				ToPixelFormat(pixelType);
				return true;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether a .NET type can be converted to a RawImage
		/// </summary>
		/// <param name="pixelType"></param>
		/// <returns></returns>
		public static bool CanConvertToRawImage(Type pixelType)
		{
			try
			{
				RawImage.Encoding encoding;
				int bits;
				ToEncoding(pixelType, out encoding, out bits);
				return true;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether a PixelFormat can be converted to a RawImage
		/// </summary>
		/// <param name="pixelFormat"></param>
		/// <returns></returns>
		public static bool CanConvertToRawImage(PixelFormat pixelFormat)
		{
			try
			{
				RawImage.Encoding encoding;
				int bits;
				ToEncoding(pixelFormat, out encoding, out bits);
				return true;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether a System.Type is compatible with a RawImage.
		/// </summary>
		/// <param name="pixelType">Type of the pixel.</param>
		/// <param name="image">The image.</param>
		/// <returns>True if the pixel type is compatible with the encoding of the RawImage, false otherwise.</returns>
		public static bool AreCompatible(Type pixelType, RawImage image)
		{
			try
			{
				Type rawImagePixelType = ToPixelType(image);
				// Exact type equality, so int and uint never match even at the same bit depth.
				return rawImagePixelType == pixelType;
			}
			catch(NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether a System.Drawing.Imaging.PixelFormat is compatible with a RawImage.
		/// </summary>
		/// <param name="pixelFormat">The pixel format.</param>
		/// <param name="image">The image.</param>
		/// <returns>True if the pixel format is compatible with the encoding of the RawImage, false otherwise.</returns>
		public static bool AreCompatible(PixelFormat pixelFormat, RawImage image)
		{
			try
			{
				PixelFormat rawImagePixelFormat = ToPixelFormat(image);
				return rawImagePixelFormat == pixelFormat;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether a System.Type is compatible with a System.Drawing.Imaging.PixelFormat
		/// </summary>
		/// <param name="pixelType">Type of the pixel.</param>
		/// <param name="pixelFormat">The pixel format.</param>
		/// <returns>True if the System.Type is compatible with the System.Drawing.Imaging.PixelFormat, false otherwise.</returns>
		public static bool AreCompatible(Type pixelType, PixelFormat pixelFormat)
		{
			try
			{
				Type formatType = ToPixelType(pixelFormat);
				return formatType == pixelType;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether two RawImage objects have the same encoding and bit depth.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <param name="imageToCheck">The image to check.</param>
		/// <returns>True if the encoding and bit depth match in both images, false otherwise.</returns>
		public static bool AreEqualEncoding(RawImage reference, RawImage imageToCheck)
		{
			// Both images must be non-null; only the descriptors are compared, not the pixels.
			return ((reference.Descriptor.Encoding == imageToCheck.Descriptor.Encoding) &&
			        (reference.Descriptor.Bits == imageToCheck.Descriptor.Bits));
		}

		/// <summary>
		/// Determines whether a RawImage object has the same encoding and bit depth as otherwise given.
		/// </summary>
		/// <param name="referenceEncoding">The reference encoding.</param>
		/// <param name="referenceBits">The reference bitdepth.</param>
		/// <param name="imageToCheck">The image to check.</param>
		/// <returns>True if the encoding and bit depth match in both images, false otherwise.</returns>
		public static bool AreEqualEncoding(RawImage.Encoding referenceEncoding, int referenceBits, RawImage imageToCheck)
		{
			return ((referenceEncoding == imageToCheck.Descriptor.Encoding) &&
					(referenceBits == imageToCheck.Descriptor.Bits));
		}
    }
}
