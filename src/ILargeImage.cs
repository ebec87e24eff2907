/*
 * Contract for an image of fixed width, height, bit depth and encoding whose pixels are read and
 * written in rectangular RawImage regions, with a scaled preview and Close.
 */
using System;
using System.Text;
using System.Drawing;
using Rendario.Imaging;


namespace Rendario.Applications.Common.LargeImage
{
    public interface ILargeImage
    {
        
        int Width { get; }
        int Height { get; }

        int BitDepth { get; }

        RawImage.Encoding Encoding { get; }

        Object GetUnderlyingObject();

        RawImage GetImageData(int x, int y, int width, int height);

        RawImage GetImageData(Rectangle area);

        void SetImageData(int x, int y, RawImage subImage);

        RawImage GetPreview(int width);

        void Close();

    }
}
