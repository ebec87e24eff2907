/*
 * Builds test images filled with a repeating byte pattern and copies any image's pixels out as a
 * byte array. Tests can then compare images byte for byte, including any row padding counted in
 * StrideY.
 */
using System.Runtime.InteropServices;
using Rendario.Imaging;

namespace Rendario.Applications.Common.LargeImage.Tests
{
	/// <summary>
	/// Reads and writes a RawImage's pixels as bytes, as a caller of the library would.
	/// </summary>
	internal static class Pixels
	{
		public static RawImage Image(int width, int height, RawImage.Encoding encoding, int bits, int seed = 1)
		{
			var image = new RawImage(width, height, encoding, bits, RawImage.Access.ReadWrite);
			byte[] bytes = new byte[image.Descriptor.StrideY * height];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = (byte)(i * 7 + seed);
			using (var access = image.GetWriteAccess<byte>())
				Marshal.Copy(bytes, 0, access.Ptr(0), bytes.Length);
			return image;
		}

		public static byte[] Bytes(RawImage image)
		{
			byte[] bytes = new byte[image.Descriptor.StrideY * image.Descriptor.Height];
			using (var access = image.GetReadAccess<byte>())
				Marshal.Copy(access.Ptr(0), bytes, 0, bytes.Length);
			return bytes;
		}
	}
}
