using System;
using System.Drawing;
using System.Drawing.Imaging;
using Rendario.Imaging;
using Encoding = Rendario.Imaging.RawImage.Encoding;

namespace Rendario.Applications.Common.LargeImage
{
    /// <summary>
    /// The LargeImage wrapper around RawImage
    /// </summary>
    public class LargeRawImage : ILargeImage, IDisposable
    {
        /// <summary>
        /// The underlying RawImage 
        /// </summary>
        private RawImage _underlyingImage;
        /// <summary>
        /// Image range checker
        /// </summary>
        private LargeImageRangeChecker _rangeChecker;
        /// <summary>
        /// The instance of associated RIPL system if requested 
        /// </summary>
        private RIPL _ripl;
        /// <summary>
        /// Cached width of the underlying image
        /// </summary>
        private int _cacheWidth;
        /// <summary>
        /// Cached height of the underlying image
        /// </summary>
        private int _cacheHeight;

        /// <summary>
        /// True if the instance is disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// C-tor used to wrap existing instance of RawImage
        /// </summary>
        /// <param name="underlyingImage"></param>
        public LargeRawImage(RawImage underlyingImage)
        {
            // The wrapped image gives the dimensions and format, so a null image cannot be
            // accepted.
            if (underlyingImage == null)
            {
                throw new ArgumentNullException("underlyingImage");
            }
            SetImage(underlyingImage);
            // A wrapper does not own the image, so Dispose leaves it to the caller.
            IsWrapper = true;
        }

        /// <summary>
        /// Creates an instance of <see cref="LargeRawImage"/>
        /// </summary>
        /// <param name="width">The width of the image</param>
        /// <param name="height">The height of the image</param>
        /// <param name="encoding">The encoding of the image</param>
        /// <param name="bitDepth">The bit depth per key unit (character/unit/etc.)</param>
        public LargeRawImage(int width, int height, Encoding encoding, int bitDepth)
        {
            // This instance allocated the image itself and therefore disposes it.
            var newArray = new RawImage(width, height, encoding, bitDepth, RawImage.Access.Write);
            SetImage(newArray);
            IsWrapper = false;
        }

        /// <summary>
        /// Sets the image and initializes bounds checkers
        /// </summary>
        /// <param name="underlyingImage"></param>
        private void SetImage(RawImage underlyingImage)
        {
            // Width and Height are cached here so they stay readable after Dispose, unlike
            // BitDepth and Encoding.
            _underlyingImage = underlyingImage;
            _cacheWidth = underlyingImage.Descriptor.Width;
            _cacheHeight = underlyingImage.Descriptor.Height;
            // The range checker is built from this instance, so the image and cached sizes must be
            // set before it.
            _rangeChecker = new LargeImageRangeChecker(this);
        }

        /// <summary>
        /// True if the created instance is warpper (i.e. no actual raw data)
        /// </summary>
        public bool IsWrapper { get; private set; }

        /// <summary>
        /// The access to the RIPL system within this image
        /// </summary>
        private RIPL Ripl
        {
            get
            {
                // RIPL is created only on first use, so images that are never copied, pasted or
                // scaled never allocate it.
                if (_ripl == null)
                {
                    _ripl = new RIPL();
                }
                return _ripl;
            }
        }

        /// <summary>
        /// Gets the width of the image
        /// </summary>
        public int Width { get { return _cacheWidth; } }

        /// <summary>
        /// Gets the height of the image
        /// </summary>
        public int Height { get { return _cacheHeight; } }

        /// <summary>
        /// Gets the bit depth of the image
        /// </summary>
        public int BitDepth
        {
            get
            {
                ThrowIfDisposed();
                return _underlyingImage.Descriptor.Bits;
            }
        }

        /// <summary>
        /// Gets the encoding of the image
        /// </summary>
        public Encoding Encoding
        {
            get
            {
                ThrowIfDisposed();
                return _underlyingImage.Descriptor.Encoding;
            }
        }

        /// <summary>
        /// Returns the instance of underlying structure 
        /// </summary>
        /// <returns></returns>
        public object GetUnderlyingObject()
        {
            ThrowIfDisposed();
            return _underlyingImage;
        }

        /// <summary>
        /// Gets the copy of image data within the specified rectangle
        /// </summary>
        /// <param name="x">The X coordinate of the rectangle</param>
        /// <param name="y">The Y coordinate of the rectangle</param>
        /// <param name="width">The width of the rectangle</param>
        /// <param name="height">The height of the rectangle</param>
        /// <returns>New instance of <see cref="RawImage"/> containing the requested data</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the width or height exceed over 
        /// the image boundaries</exception>
        public RawImage GetImageData(int x, int y, int width, int height)
        {
            // This checks bounds before the disposed check that the Rectangle overload runs; the
            // bounds check is then repeated there.
            _rangeChecker.ThrowIfExceedingImageBounds(new Rectangle(x, y, width, height), "x-y-width-height");
            return GetImageData(new Rectangle(x, y, width, height));
        }

        /// <summary>
        /// Gets the copy of image data within the specified rectangle
        /// </summary>
        /// <param name="area">The area to be copied</param>
        /// <returns>New instance of <see cref="RawImage"/> containing the requested data</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the width or height exceed over 
        /// the image boundaries</exception>
        public RawImage GetImageData(Rectangle area)
        {
            ThrowIfDisposed();
            _rangeChecker.ThrowIfExceedingImageBounds(area, "area");
            return Ripl.Conversions.Copy(_underlyingImage, area);
        }

        /// <summary>
        /// Puts the supplied image data at the specified location
        /// </summary>
        /// <param name="x">The X coordinate where to start pasting new data</param>
        /// <param name="y">The Y coordinate where to start pasting new data</param>
        /// <param name="imageData">The image data</param>
        /// <exception cref="ArgumentOutOfRangeException">If the x-y-width-height of imageData exceed over 
        /// the image boundaries</exception>
        /// <exception cref="ArgumentException">If the format of supplied image does not match
        /// existing image</exception>
        public void SetImageData(int x, int y, RawImage imageData)
        {
            ThrowIfDisposed();
            // The format is checked before the bounds, so a mismatched image is reported as
            // ArgumentException even when it is also out of range.
            ThrowIfInvalidFormat(imageData);
            _rangeChecker.ThrowIfExceedingImageBounds(x, y, imageData.Descriptor.Width, imageData.Descriptor.Height,
                                                      "imageData at (x,y)");
            Ripl.Conversions.Paste(_underlyingImage, imageData, new Point(x, y));
        }

        /// <summary>
        /// Generates a low-resolution preview with width fit into specified width
        /// (image aspect ratio is preserved)
        /// </summary>
        /// <param name="width">The width to fit the resulting preview into</param>
        /// <returns>The low-resolution preview image</returns>
        public RawImage GetPreview(int width)
        {
            ThrowIfDisposed();
            // Asking for the full width gives a writable clone rather than a scaled copy, so the
            // caller always gets an image it can change without touching this one.
            if (width == _underlyingImage.Descriptor.Width)
            {
                return _underlyingImage.Clone(RawImage.Access.Write);
            }

            // The height follows the aspect ratio and is truncated: for a 3000x2000 image and
            // width 1000 it is (int)(1000 * 0.6667) = 666.
            double aspectRatio = (double)Height / (double)Width;
            int height = (int)(width * aspectRatio);

            return Ripl.Geometric.Scale(_underlyingImage, new Size(width, height));
        }

        /// <summary>
        /// Closes the object (same as <see cref="Dispose"/>)
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// If provided image has pixel-format differences, throws an exception
        /// </summary>
        /// <exception cref="ArgumentException">In case images differ</exception>
        /// <param name="image"></param>
        private void ThrowIfInvalidFormat(RawImage image)
        {
            if (!LargeImageTypeConversion.AreEqualEncoding(_underlyingImage, image))
            {
                throw new ArgumentException("Supplied image data has different formatting then large image");
            }
        }

        /// <summary>
        /// Throws an <see cref="ObjectDisposedException"/> if the instance was already closed/disposed
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("LargeRawImage");
            }
        }

        /// <summary>
        /// Close
        /// </summary>
        public void Dispose()
        {
            // Calling Dispose again does nothing, so Close and Dispose may both be called.
            if (!disposed)
            {
                // The flag is set first, so ThrowIfDisposed fails from here on even if a dispose
                // below throws.
                disposed = true;
                if (_ripl != null)
                {
                    _ripl.Dispose();
                    _ripl = null;
                }
                // if the image is NOT the wrapper, it was allocated in this class
                // so dispose it.
                if (!IsWrapper)
                {
                    _underlyingImage.Dispose();
                }
            }

        }
    }
}
