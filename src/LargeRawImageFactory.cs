using System.Drawing;
using Encoding = Rendario.Imaging.RawImage.Encoding;

namespace Rendario.Applications.Common.LargeImage
{
    /// <summary>
    /// Provides a object implementing <see cref="ILargeImage"/> interface based on RawImage class.
    /// </summary>
    public class LargeRawImageFactory : LargeImageFactory
    {
        /// <summary>
        /// The image is always a fresh in-memory raw image that this instance owns and disposes.
        /// </summary>
        protected override ILargeImage CreateNewImage(Size imageSize, Encoding encoding, int bitDepth)
        {
            return new LargeRawImage(imageSize.Width, imageSize.Height, encoding, bitDepth);
        }

        /// <summary>
        /// The returned image wraps the caller's RawImage and does not dispose it.
        /// </summary>
        public ILargeImage CreateFrom(Imaging.RawImage underlyingImage)
        {
            return new LargeRawImage(underlyingImage);
        }
    }
}
