/*
 * Keeps an image's raw pixels in a seekable stream, row after row with no padding and starting at
 * offset zero, optionally followed by a binary-serialized descriptor of width, height, bit depth
 * and encoding. The static CreateNew methods zero-fill a stream and append the descriptor. The
 * CreateFrom methods open an existing stream, taking the descriptor from the stream's tail, from
 * the caller, or from a file name. Region reads and writes and both preview paths turn pixel
 * coordinates into byte offsets from that one descriptor. They then move one row at a time between
 * the stream and a RawImage through typed accessors. The stream stays open until Close.
 */
using System;
using System.Linq;
using System.Text;
using Rendario.Imaging;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Rendario.Applications.Common.LargeImage
{
    #region LargeStreamImage

    /// <summary>
    /// An instance keeps one stream and one descriptor for its whole life; the header is never
    /// re-read after construction.
    /// </summary>
    public class LargeStreamImage : ILargeImage
    {
        /// <summary>
        /// Written by BinaryFormatter as the stream's trailing header. CreateFrom measures the
        /// header with a default instance, so its serialized length must not depend on the field
        /// values.
        /// </summary>
        [Serializable]
        public struct LargeImageDescriptor
        {
            public int Width;
            public int Height;
            /// <summary>
            /// Bits per pixel across all channels; only multiples of 8 pass the constructor.
            /// </summary>
            public int BitDepth;
            public RawImage.Encoding Encoding;

            public LargeImageDescriptor(int width, int height, int bits, RawImage.Encoding encoding)
            {
                Width = width;
                Height = height;
                BitDepth = bits;
                Encoding = encoding;
            }
        }

        /// <summary>
        /// Chooses how GetPreview shrinks the image when the requested width differs from Width.
        /// </summary>
        public enum ScalingMode
        {
            NearestNeighbor,
            Rescale
        };

        /// <summary>
        /// Chunk size in bytes for AllocateStream's zero-fill. It is static, so a change affects
        /// every later allocation, but only in how many writes are made, not in the bytes written.
        /// </summary>
        public static int BufferSize = 1024;

        /// <summary>
        /// Edge length in pixels of the square tiles that GetScaledPreview reads and scales one at
        /// a time when shrinking.
        /// </summary>
        public static int PreviewUnit = 1024;

        /// <summary>
        /// Every read and write seeks to an absolute offset before each row, so the stream's
        /// current position carries nothing between calls.
        /// </summary>
        private Stream stream;

        private LargeImageDescriptor Descriptor { get; set; }

        /// <summary>
        /// Start of the pixel data within the stream. It is 0 in all shown paths because a header,
        /// when present, is written after the pixels.
        /// </summary>
        private int ImageDataOffset { get; set; }

        /// <summary>
        /// Bounds checks for GetImageData and SetImageData, built from this instance.
        /// </summary>
        private LargeImageRangeChecker RangeChecker { get; set; }

        // Constructor is same as constructor for external stream
        private LargeStreamImage(Stream stream, LargeImageDescriptor descriptor, bool containsDescriptor)
        {
            // Checked before anything else because every offset below assumes whole bytes per
            // pixel. For example, 12 bits would round up to 2 bytes in GetWordLength but is
            // refused here.
            if (descriptor.BitDepth % 8 != 0) throw new NotSupportedException("Number of bits should be multiple of 8");

            Descriptor = descriptor;
            this.stream = stream;
            this.ImageDataOffset = 0;
            PreviewMode = ScalingMode.NearestNeighbor;

            // With a header, the length must equal image plus header exactly, so stale bytes past
            // that point are refused. Without a header, any stream at least as long as the pixel
            // data is accepted.
            if (containsDescriptor)
            {
                if (stream.Length != GetValidStreamSize(descriptor)) throw new ArgumentException("The stream has wrong size");
            }
            else
            {
                if (stream.Length < GetImageSize(descriptor)) throw new ArgumentException("The stream has wrong size");
            }

            // Created last, after Descriptor has been assigned.
            RangeChecker = new LargeImageRangeChecker(this);
        }

        /// <summary>
        /// Writes the trailing header by default.
        /// </summary>
        public static LargeStreamImage CreateNew(string fileName, int width, int height, RawImage.Encoding encoding, int bits)
        {
            return CreateNew(fileName, width, height, encoding, bits, true);
        }

        public static LargeStreamImage CreateNew(string fileName, int width, int height, RawImage.Encoding encoding, int bits, bool descriptor)
        {
            // FileMode.Create truncates an existing file, so the exact-length check in the
            // constructor sees only what CreateNew wrote.
            FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);

            try
            {
                return CreateNew(stream, width, height, encoding, bits, descriptor);
            }
            catch
            {
                // On any failure, including a rejected bit depth, the partly written file is
                // closed and deleted before the exception is rethrown.
                stream.Close();
                File.Delete(fileName);
                throw;
            }
        }

        public static LargeStreamImage CreateNew(Stream emptyStream, int width, int height, RawImage.Encoding encoding, int bits)
        {
            return CreateNew(emptyStream, width, height, encoding, bits, true);
        }

        public static LargeStreamImage CreateNew(Stream emptyStream, int width, int height, RawImage.Encoding encoding, int bits, bool descriptor)
        {
            LargeImageDescriptor desc = new LargeImageDescriptor(width, height, bits, encoding);
            // Writing starts at position 0 wherever the caller left the stream, which keeps
            // ImageDataOffset valid.
            emptyStream.Seek(0, SeekOrigin.Begin);
            // Zeroed pixels come first and the header directly after them. AllocateStream runs
            // before the constructor validates BitDepth, so a rejected depth still leaves the
            // zero-filled bytes in the stream.
            AllocateStream(emptyStream, desc);
            if (descriptor)
            {
                WriteHeader(emptyStream, desc);
            }
            // The constructor checks the final length. With a header, a caller's stream that
            // already held more bytes than image plus header fails here, because seeking and
            // writing do not shorten it.
            LargeStreamImage image = new LargeStreamImage(emptyStream, desc, descriptor);

            return image;
        }

        public static LargeStreamImage CreateFrom(Stream stream)
        {
            try
            {
                // Header size comes from serializing a default descriptor. Reading then starts at
                // Length minus that size, the position where CreateNew put the header.
                int headerSize = GetHeaderSize(new LargeImageDescriptor());
                long offset = stream.Length - headerSize;
                // A stream shorter than one header cannot hold a descriptor.
                if (offset < 0) throw new IOException("Image header not found.");
                stream.Seek(offset, SeekOrigin.Begin);
                LargeImageDescriptor descriptor = ReadHeader(stream);
                return new LargeStreamImage(stream, descriptor, true);
            }
            catch (Exception e)
            {
                // Every failure, whether deserialization, a wrong cast or a length mismatch, comes
                // out as IOException. CreateFrom(string) catches that type to switch to its
                // file-name fallback.
                throw new IOException("Stream data is not compatible with large images", e);
            }

        }

        /// <summary>
        /// For raw pixel data with no header; the stream must hold at least width × height × bytes
        /// per pixel.
        /// </summary>
        public static LargeStreamImage CreateFrom(Stream stream, int width, int height, RawImage.Encoding encoding, int bits)
        {
            LargeImageDescriptor desc = new LargeImageDescriptor(width, height, bits, encoding);
            return new LargeStreamImage(stream, desc, false);
        }

        public static LargeStreamImage CreateFrom(String fileName)
        {
            // The file must already exist; it is opened for both reading and writing.
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite);
            try
            {
                return CreateFrom(fs); // If we have a standard header one simply has to open the stream
            }
            catch (IOException)
            {
                 // Reached only on IOException; CreateFrom(Stream) wraps all of its errors as
                 // IOException. The same FileStream is reused, and its moved position does not
                 // matter because later reads seek absolutely.
                 FileInfo finfo= new FileInfo(fileName);
                try
                {
                    LargeImageDescriptor desc= AssumeDescriptor(fileName, finfo.Length);
                    return new LargeStreamImage(fs, desc, false);
                }
                catch
                {
                    // On success the returned image keeps fs open; it is closed here only when the
                    // fallback also fails.
                    fs.Close();
                    throw;
                }

            }

        }

        /// <summary>
        /// Worked case: "scan_2048x1024.raw" of 6291456 bytes gives width 2048 and height 1024.
        /// Then 6291456 / 2097152 = 3 bytes, so 24 bits and Rgb.
        /// </summary>
        public static LargeImageDescriptor AssumeDescriptor (string fileName, long size)
        {

            // The strategy here is to match width and height from filename. (WxH.raw)
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(fileName, @"\d+x\d+\.raw$");
            // The match is case-sensitive and needs a lower-case x and a ".raw" ending. Inside
            // CreateFrom(string) this exception leads to the stream being closed and the error
            // rethrown.
            if (!m.Success) throw new Exception("Cannot match width and height in filename: " + fileName);

            System.Text.RegularExpressions.Match mw = System.Text.RegularExpressions.Regex.Match(m.Value, @"^\d+");
            System.Text.RegularExpressions.Match mh = System.Text.RegularExpressions.Regex.Match(m.Value, @"x\d+");

            int width = int.Parse(mw.Value);
            // The height match includes the leading x, which Substring(1) removes.
            int height = int.Parse(mh.Value.Substring(1));

            // Then get bit-depth from total size
            RawImage.Encoding encoding;
            // The integer division happens before the multiply by 8, so the result is whole bytes
            // per pixel times 8. Leftover bytes fewer than width × height are ignored, and the
            // constructor then accepts the file because it is at least the image size.
            long pixelDepth = size / (((long)width)*((long)height))* 8; // bits per pixel
            // 8 and 16 bits both become Unsigned, so Integer, Float and HSV data can never be
            // inferred this way.
            if ((pixelDepth) == 8 || (pixelDepth) == 16)
            {
                encoding = RawImage.Encoding.Unsigned;
            }
            else if (pixelDepth == 24)
            {
                encoding = RawImage.Encoding.Rgb;
            }
            else if (pixelDepth == 32)
            {
                encoding = RawImage.Encoding.Rgba;
            }
            else
            {
                throw new FormatException("Unknown pixel depth/encoding.");
            }

            return new LargeImageDescriptor(width, height, (int) pixelDepth, encoding);

        }

        public static LargeStreamImage CreateFrom(String fileName, int width, int height, RawImage.Encoding encoding, int bits)
        {
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite);
            try
            {
                return CreateFrom(fs, width, height, encoding, bits);
            }
            catch
            {
                fs.Close();
                throw;
            }
        }

        /// <summary>
        /// Serializes at the stream's current position, which CreateNew leaves just past the
        /// pixels.
        /// </summary>
        private static void WriteHeader(Stream stream, LargeImageDescriptor descriptor)
        {
            IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(stream, descriptor);
        }

        /// <summary>
        /// Measured by serializing into a scratch MemoryStream; the position after writing equals
        /// the bytes produced.
        /// </summary>
        private static int GetHeaderSize(LargeImageDescriptor descriptor)
        {
            Stream memStream = new MemoryStream();
            WriteHeader(memStream, descriptor);
            int size = (int)memStream.Position;
            memStream.Dispose();
            return size;
        }

        /// <summary>
        /// Reads from the current position, so the caller must seek to the header first.
        /// </summary>
        private static LargeImageDescriptor ReadHeader(Stream stream)
        {
            IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new HeaderBinder();
            Object header = formatter.Deserialize(stream);
            return (LargeImageDescriptor)header;
        }

        /// <summary>
        /// Limits the types the header's deserialization can resolve to the descriptor and its
        /// Encoding field type. Any other type name throws, which CreateFrom reports as
        /// IOException.
        /// </summary>
        private sealed class HeaderBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(LargeImageDescriptor).FullName) return typeof(LargeImageDescriptor);
                if (typeName == typeof(RawImage.Encoding).FullName) return typeof(RawImage.Encoding);
                throw new SerializationException("Unexpected type in image header: " + typeName);
            }
        }

        /// <summary>
        /// Example: a 50×50 image at 8 bits is 2500 bytes, which with BufferSize 1024 means two
        /// full writes plus a 452-byte remainder.
        /// </summary>
        private static void AllocateStream(Stream stream, LargeImageDescriptor descriptor)
        {
            int bytes = GetWordLength(descriptor);
            long imageSize = ((long)descriptor.Width) * ((long)descriptor.Height) * bytes;

            long startPos = stream.Position;

            byte[] buffer = new byte[BufferSize];
            int i;

            for (i = 0; i < imageSize / buffer.Length; i++)
            {
                stream.Write(buffer, 0, buffer.Length);
            }

            long rest = imageSize % buffer.Length;
            if (rest > 0) stream.Write(buffer, 0, (int)rest);

            long endPos = stream.Position;
            // Compares positions rather than trusting Write; the position must advance by exactly
            // imageSize.
            if (endPos - startPos != imageSize) throw new IOException("Number of written bytes does not match expected length");
        }

        /// <summary>
        /// Ceiling division; for accepted depths it is exact, for example 24 bits gives 3 bytes.
        /// </summary>
        private static int GetWordLength(LargeImageDescriptor descriptor)
        {
            return (int)Math.Ceiling(((double)descriptor.BitDepth) / 8);
        }

        /// <summary>
        /// The exact stream length the constructor demands when a header is present.
        /// </summary>
        private static long GetValidStreamSize(LargeImageDescriptor descriptor)
        {
            return GetHeaderSize(descriptor) + GetImageSize(descriptor);
        }

        private static long GetImageSize(LargeImageDescriptor descriptor)
        {
            int bytes = GetWordLength(descriptor);
            // Width is widened to long before multiplying, so 50000 × 50000 × 4 = 10000000000 does
            // not overflow int.
            return ((long)descriptor.Width * descriptor.Height * bytes);
        }

        #region ILargeImage Members

        public int Width
        {
            get
            {
                return Descriptor.Width;
            }
        }

        public int Height
        {
            get
            {
                return Descriptor.Height;
            }
        }

        public int BitDepth
        {
            get
            {
                return Descriptor.BitDepth;
            }
        }

        public RawImage.Encoding Encoding
        {
            get
            {
                return Descriptor.Encoding;
            }
        }

        public object GetUnderlyingObject()
        {
            return stream;
        }

        /// <summary>
        /// The bounds are checked first. It then fills a new RawImage row by row from the stream,
        /// each row coming from one seek and one contiguous read.
        /// </summary>
        public RawImage GetImageData(int x, int y, int width, int height)
        {
            RangeChecker.ThrowIfExceedingImageBounds(x, y, width, height, "xyWidthHeight");

            RawImage rawImage = new RawImage(width, height, Encoding, BitDepth, RawImage.Access.Write);
            Type dataType;
            object accessor = GetWriteAccessor(rawImage, out dataType);

            // The stream is addressed with the RawImage's StrideX as its per-pixel byte step (tsx)
            // and rows of tsx × Width bytes (tsy). sy is the RawImage's own row step.
            int sx = rawImage.Descriptor.StrideX;
            int sy = rawImage.Descriptor.StrideY;
            int tsx = sx;
            int tsy = tsx * Width;

            byte[] stripBuffer = new byte[width * sx];

            // Example: Width 4000, tsx 3, x 10, y 2 give tsy 12000 and a start of 30 + 24000 =
            // 24030. Row j then begins at 24030 + 12000 × j.
            long offsetX = (long)x * tsx + (long)y * tsy + ImageDataOffset;

            for (int j = 0; j < height; j++)
            {
                stream.Seek(offsetX + (long)j * tsy, SeekOrigin.Begin);
                // Reads only the requested span of width × tsx bytes, not the whole stream row.
                stream.Read(stripBuffer, 0, width * tsx);

                IntPtr dataPtr = GetWriteAccessorPtr(accessor, dataType, j * sy);
                Marshal.Copy(stripBuffer, 0, dataPtr, width * sx);
            }

            // Disposed only after all rows have been copied, since every row pointer comes from
            // this accessor.
            IDisposable disposableAccessor = accessor as IDisposable;
            if (disposableAccessor != null) disposableAccessor.Dispose();

            return rawImage;
        }

        public RawImage GetImageData(Rectangle area)
        {
            return GetImageData(area.X, area.Y, area.Width, area.Height);
        }

        /// <summary>
        /// The reverse of GetImageData: each row of the supplied image is copied into a buffer,
        /// then written at its absolute stream offset.
        /// </summary>
        public void SetImageData(int x, int y, RawImage imageData)
        {
            // The region checked is the supplied image's own size placed at (x, y).
            RangeChecker.ThrowIfExceedingImageBounds(x, y, imageData.Descriptor.Width, imageData.Descriptor.Height, "imageData at (x,y)");
            // LargeImageTypeConversion.AreEqualEncoding must accept the supplied image against
            // this image's encoding and bit depth, so no conversion happens during the copy.
            ThrowIfInvalidEncoding(imageData);

            Type dataType;
            object accessor = GetReadAccessor(imageData, out dataType);

            int width = imageData.Descriptor.Width;
            int height = imageData.Descriptor.Height;

            int sx = imageData.Descriptor.StrideX;
            int sy = imageData.Descriptor.StrideY;
            int tsx = sx;
            int tsy = tsx * Width;

            byte[] stripBuffer = new byte[width * sx]; // We choose the source image as the reference

            long offsetX = (long)x * tsx + (long)y * tsy + ImageDataOffset;

            for (int j = 0; j < height; j++)
            {
                IntPtr dataPtr = GetReadAccessorPtr(accessor, dataType, j * sy);
                // Copies row j of the RawImage, found at j × sy, into the buffer before seeking in
                // the stream.
                Marshal.Copy(dataPtr, stripBuffer, 0, width * sx);

                stream.Seek(offsetX + (long)j * tsy, SeekOrigin.Begin);
                stream.Write(stripBuffer, 0, width * tsx);
            }

            IDisposable disposableAccessor = accessor as IDisposable;
            if (disposableAccessor != null) disposableAccessor.Dispose();
        }

        private void ThrowIfInvalidEncoding(RawImage imageData)
        {
            if (!LargeImageTypeConversion.AreEqualEncoding(Encoding, BitDepth, imageData))
            {
                throw new ArgumentException("Supplied image data has different formatting then large image");
            }
        }

        /// <summary>
        /// A width equal to Width returns the whole image unscaled, whatever PreviewMode is.
        /// Otherwise the preview height follows the aspect ratio.
        /// </summary>
        public RawImage GetPreview(int width)
        {
            if (width == Width)
            {
                return GetImageData(0, 0, Width, Height);
            }

            switch (PreviewMode)
            {
                case ScalingMode.Rescale:
                    return GetScaledPreview(width);
                case ScalingMode.NearestNeighbor:
                    return GetFastPreview(width);
                default:
                    throw new NotSupportedException("Unsupported scaling mode");
            }
        }

        private RawImage GetFastPreview(int previewWidth)
        {
            RawImage preview = null;
            // Enlarging always goes to GetScaledPreview, even in NearestNeighbor mode.
            if (previewWidth >= Width)
            {
                preview = GetScaledPreview(previewWidth);
            }
            else
            {
                double aspectRatio = ((double)Height) / ((double)Width);
                // Truncated: 4000×3000 at width 400 gives aspect 0.75 and height 300.
                int previewHeight = (int)(previewWidth * aspectRatio);

                preview = new RawImage(previewWidth, previewHeight, Encoding, BitDepth, RawImage.Access.Write);

                int sx = preview.Descriptor.StrideX;
                int sy = preview.Descriptor.StrideY;
                int tsx = sx;
                int tsy = tsx * Width;

                Type dataType;
                object accessor = GetWriteAccessor(preview, out dataType);

                byte[] destStrip = new byte[previewWidth * sx]; // We choose the destination image as the reference
                // Source pixels per preview pixel; 4000 / 400 gives 10.
                double scale = 1.0 * Width / previewWidth;

                for (int j = 0; j < previewHeight; j++)
                {
                    // The source row is the truncated j × scale, so preview row 7 reads image row
                    // 70. Each preview row reads one whole source row of tsy bytes into a fresh
                    // buffer.
                    long loffset = (long)(j * scale);
                    long roffset = ImageDataOffset + loffset * tsy;
                    byte[] srcStrip = new byte[tsy];

                    stream.Seek(roffset, SeekOrigin.Begin);
                    stream.Read(srcStrip, 0, tsy);

                    for (int i = 0; i < previewWidth; i++)
                    {
                        // The source column is the truncated i × scale; each pixel's tsx bytes are
                        // copied unchanged.
                        long i2 = ((long)(i * scale));
                        Array.Copy(srcStrip, i2 * tsx, destStrip, i * sx, tsx);
                    }

                    IntPtr dataPtr = GetWriteAccessorPtr(accessor, dataType, j * sy);
                    Marshal.Copy(destStrip, 0, dataPtr, previewWidth * sx);
                }

                IDisposable disposableAccessor = accessor as IDisposable;
                if (disposableAccessor != null) disposableAccessor.Dispose();

            }

            return preview;
        }

        /// <summary>
        /// Uses RIPL's Geometric.Scale and Conversions.Paste. When shrinking it works tile by tile
        /// so that only one tile of source pixels is in memory at a time.
        /// </summary>
        private RawImage GetScaledPreview(int width)
        {
            RawImage result = null;

            using (RIPL ripl = new RIPL())
            {
                double aspectRatio = ((double)Height) / ((double)Width);
                int height = (int)(width * aspectRatio);
                if (width < Width)
                {
                    result = new RawImage(width, height, Encoding, BitDepth, RawImage.Access.Write);
                    double scale = ((double)width) / Width;
                    // Tile counts round up. For example, a 3000×2000 image gives 3 columns and 2
                    // rows of 1024-pixel tiles.
                    for (int strip = PreviewUnit, n = 0; n < (int)Math.Ceiling(((double)Height) / strip); n++)
                    {
                        for (int m = 0; m < (int)Math.Ceiling(((double)Width) / strip); m++)
                        {
                            Rectangle src = new Rectangle(m * strip, n * strip, strip, strip);
                            // Edge tiles are clipped to the image. With 3000×2000, tile (m 2, n 1)
                            // starts at (2048, 1024) and becomes 952×976.
                            if (src.Right > Width) src.Width = Width - src.X;
                            if (src.Bottom > Height) src.Height = Height - src.Y;

                            // The position and size of each target are rounded up. At width 600
                            // (scale 0.2, height 400), that edge tile maps to (410, 205) with size
                            // 191×196.
                            Rectangle target = new Rectangle((int)Math.Ceiling(m * strip * scale), (int)Math.Ceiling(n * strip * scale),
                                (int)Math.Ceiling(src.Width * scale), (int)Math.Ceiling(src.Height * scale));
                            // Rounding up can overshoot the preview by a pixel. The example tile
                            // is trimmed to 190×195 so it ends at 600×400.
                            if (target.Right > width) target.Width = width - target.X;
                            if (target.Bottom > height) target.Height = height - target.Y;

                            RawImage srcImage = GetImageData(src.X, src.Y, src.Width, src.Height);
                            RawImage stripScaled = ripl.Geometric.Scale(srcImage, target.Size);
                            ripl.Conversions.Paste(result, stripScaled, target.Location);
                            // Both tiles are released before the next iteration.
                            srcImage.Dispose();
                            stripScaled.Dispose();
                        }
                    }
                }
                else
                {
                    // Enlarging reads the whole image into a single RawImage before scaling it, so
                    // memory holds the full image plus the result.
                    RawImage source = GetImageData(0, 0, Width, Height);
                    result = ripl.Geometric.Scale(source, new Size(width, height));
                    source.Dispose();
                }

            }

            return result;
        }

        /// <summary>
        /// Closes the shared stream; the Stream property returns this same object, so it is closed
        /// for holders of that reference too.
        /// </summary>
        public void Close()
        {
            stream.Close();
        }

        #endregion

        #region LargeStreamImage Extended Interface

        public Stream Stream
        {
            get
            {
                return this.stream;
            }
        }

        /// <summary>
        /// Set to NearestNeighbor by the constructor.
        /// </summary>
        public ScalingMode PreviewMode
        {
            get;
            set;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Maps encoding and bit depth to an accessor element type. Every colour encoding shares
        /// Color, and 8-bit Integer maps to Char. dataType is returned so GetReadAccessorPtr can
        /// cast the untyped accessor back.
        /// </summary>
        private static Object GetReadAccessor(RawImage image, out Type dataType)
        {
            object accessor = null;

            if (image.Descriptor.Encoding == RawImage.Encoding.Integer
                && image.Descriptor.Bits == 8)
            {
                accessor = image.GetReadAccess<Char>();
                dataType = typeof(Char);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Integer
                && image.Descriptor.Bits == 16)
            {
                accessor = image.GetReadAccess<Int16>();
                dataType = typeof(Int16);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Integer
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetReadAccess<Int32>();
                dataType = typeof(Int32);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Unsigned
                && image.Descriptor.Bits == 8)
            {
                accessor = image.GetReadAccess<Byte>();
                dataType = typeof(Byte);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Unsigned
                && image.Descriptor.Bits == 16)
            {
                accessor = image.GetReadAccess<UInt16>();
                dataType = typeof(UInt16);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Unsigned
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetReadAccess<UInt32>();
                dataType = typeof(UInt32);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Float
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetReadAccess<Single>();
                dataType = typeof(Single);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Float
                && image.Descriptor.Bits == 64)
            {
                accessor = image.GetReadAccess<Double>();
                dataType = typeof(Double);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.HSV
                && image.Descriptor.Bits == 24)
            {
                accessor = image.GetReadAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.HSV
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetReadAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Rgb
                && image.Descriptor.Bits == 24)
            {
                accessor = image.GetReadAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Rgb
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetReadAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.YCbCr
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetReadAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Rgba
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetReadAccess<Color>();
                dataType = typeof(Color);
            }
            else
            {
                // Any pairing not listed, such as 24-bit Integer, is refused.
                throw new ArgumentException("Encoding and bit depth not supported.");
            }

            return accessor;
        }

        /// <summary>
        /// Same mapping as GetReadAccessor, but produces write accessors for filling a RawImage.
        /// </summary>
        private static Object GetWriteAccessor(RawImage image, out Type dataType)
        {
            object accessor = null;

            if (image.Descriptor.Encoding == RawImage.Encoding.Integer
                && image.Descriptor.Bits == 8)
            {
                accessor = image.GetWriteAccess<Char>();
                dataType = typeof(Char);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Integer
                && image.Descriptor.Bits == 16)
            {
                accessor = image.GetWriteAccess<Int16>();
                dataType = typeof(Int16);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Integer
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetWriteAccess<Int32>();
                dataType = typeof(Int32);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Unsigned
                && image.Descriptor.Bits == 8)
            {
                accessor = image.GetWriteAccess<Byte>();
                dataType = typeof(Byte);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Unsigned
                && image.Descriptor.Bits == 16)
            {
                accessor = image.GetWriteAccess<UInt16>();
                dataType = typeof(UInt16);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Unsigned
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetWriteAccess<UInt32>();
                dataType = typeof(UInt32);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Float
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetWriteAccess<Single>();
                dataType = typeof(Single);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Float
                && image.Descriptor.Bits == 64)
            {
                accessor = image.GetWriteAccess<Double>();
                dataType = typeof(Double);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.HSV
                && image.Descriptor.Bits == 24)
            {
                accessor = image.GetWriteAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.HSV
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetWriteAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Rgb
                && image.Descriptor.Bits == 24)
            {
                accessor = image.GetWriteAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Rgb
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetWriteAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.YCbCr
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetWriteAccess<Color>();
                dataType = typeof(Color);
            }
            else if (image.Descriptor.Encoding == RawImage.Encoding.Rgba
                && image.Descriptor.Bits == 32)
            {
                accessor = image.GetWriteAccess<Color>();
                dataType = typeof(Color);
            }
            else
            {
                throw new ArgumentException("Encoding and bit depth not supported.");
            }

            return accessor;
        }

        /// <summary>
        /// dataType must be the type that GetReadAccessor reported for this accessor, or the cast
        /// fails. One Color branch serves every colour encoding.
        /// </summary>
        private static IntPtr GetReadAccessorPtr(object accessor, Type dataType, int offset)
        {
            IntPtr pointer;

            if (dataType == typeof(Char))
            {
                pointer = ((RawImage.ReadAccessor<Char>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Int16))
            {
                pointer = ((RawImage.ReadAccessor<Int16>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Int32))
            {
                pointer = ((RawImage.ReadAccessor<Int32>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Byte))
            {
                pointer = ((RawImage.ReadAccessor<Byte>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(UInt16))
            {
                pointer = ((RawImage.ReadAccessor<UInt16>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(UInt32))
            {
                pointer = ((RawImage.ReadAccessor<UInt32>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Single))
            {
                pointer = ((RawImage.ReadAccessor<Single>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Double))
            {
                pointer = ((RawImage.ReadAccessor<Double>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Color))
            {
                pointer = ((RawImage.ReadAccessor<Color>)accessor).Ptr(offset);
            }
            else
            {
                throw new ArgumentException("Unsupported data type.");
            }

            return pointer;
        }

        /// <summary>
        /// Mirror of GetReadAccessorPtr for the accessors made by GetWriteAccessor.
        /// </summary>
        private static IntPtr GetWriteAccessorPtr(object accessor, Type dataType, int offset)
        {
            IntPtr pointer;

            if (dataType == typeof(Char))
            {
                pointer = ((RawImage.WriteAccessor<Char>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Int16))
            {
                pointer = ((RawImage.WriteAccessor<Int16>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Int32))
            {
                pointer = ((RawImage.WriteAccessor<Int32>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Byte))
            {
                pointer = ((RawImage.WriteAccessor<Byte>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(UInt16))
            {
                pointer = ((RawImage.WriteAccessor<UInt16>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(UInt32))
            {
                pointer = ((RawImage.WriteAccessor<UInt32>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Single))
            {
                pointer = ((RawImage.WriteAccessor<Single>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Double))
            {
                pointer = ((RawImage.WriteAccessor<Double>)accessor).Ptr(offset);
            }
            else if (dataType == typeof(Color))
            {
                pointer = ((RawImage.WriteAccessor<Color>)accessor).Ptr(offset);
            }
            else
            {
                throw new ArgumentException("Unsupported data type.");
            }

            return pointer;
        }
        #endregion

    }

    #endregion

}
