/*
 * Contract for building an empty large image from size, encoding and bit depth.
 */
using System.Text;
using Rendario.Imaging;
using System.Drawing;

namespace Rendario.Applications.Common.LargeImage
{
    public interface ILargeImageFactory
    {

        ILargeImage Create(Size imageSize, RawImage.Encoding encoding, int bitDepth);

    }


}
