/*
 * Creates every image on the one stream given to its constructor through
 * LargeStreamImage.CreateNew with a trailing header. Each call seeks that stream to its start and
 * rewrites it.
 */
using System.Drawing;
using System.IO;
using System.Text;
using Rendario.Imaging;

namespace Rendario.Applications.Common.LargeImage
{
    public class LargeStreamImageFactory : LargeImageFactory
    {

        private readonly Stream _stream; 

        public LargeStreamImageFactory(Stream emptyStream)
        {
            _stream = emptyStream;

        }

        protected override ILargeImage CreateNewImage(Size imageSize, RawImage.Encoding encoding, int bitDepth)
        {
            return LargeStreamImage.CreateNew(_stream, imageSize.Width, imageSize.Height, encoding, bitDepth);
        }
    }
}
