/*
 * Builds pyramid-backed large images for the LargeImageFactory base, either by returning a pyramid
 * that is already open or by creating a new one on disk. Each path-based constructor chains to the
 * four-argument one, filling in the default cache size and a false transparency flag.
 * CreateNewImage picks a tile image provider from the stored pixel format and transparency flag.
 * Every provider is rooted at the "data" subfolder and uses 1024x1024 tiles, and it is handed to
 * LargePyramidImage.Create together with the root folder.
 */
using System;
using System.Drawing;
using System.IO;
using Rendario.Applications.Common.Pyramid;
using Rendario.Imaging;
using Encoding = Rendario.Imaging.RawImage.Encoding;

namespace Rendario.Applications.Common.LargeImage
{
    public class LargePyramidImageFactory : LargeImageFactory
    {
        /// <summary>
        /// 140 MiB, that is 146,800,640, computed as a long and passed to the tile provider when a
        /// constructor gets no cache size.
        /// </summary>
        public static readonly long DefaultCacheSize = 140L * 1024 * 1024;

        /// <summary>
        /// Set only by the single-argument constructor; when it is non-null, CreateNewImage returns
        /// from it and reads no other field.
        /// </summary>
        private readonly ImagePyramid existingImage;
        private readonly string fileSystemLocation;
        private readonly System.Drawing.Imaging.PixelFormat pyramidPixelFormat;
        private readonly long cacheSize;
        private readonly bool zeroIsTransparent;
        /// <summary>
        /// The path, format and cache fields keep their default values here, but the
        /// existing-pyramid branch in CreateNewImage returns before any of them is read.
        /// </summary>
        public LargePyramidImageFactory(ImagePyramid pyramid)
        {
            this.existingImage = pyramid;
        }

        public LargePyramidImageFactory(string fileSystemLocation,
                                        System.Drawing.Imaging.PixelFormat pyramidPixelFormat)
            : this(fileSystemLocation, pyramidPixelFormat, DefaultCacheSize)
        {
        }

        public LargePyramidImageFactory(string fileSystemLocation,
                                        System.Drawing.Imaging.PixelFormat pyramidPixelFormat, long cacheSize)
            : this(fileSystemLocation, pyramidPixelFormat, cacheSize, false)
        {
        }

        public LargePyramidImageFactory(string fileSystemLocation,
                                        System.Drawing.Imaging.PixelFormat pyramidPixelFormat,
                                        bool zeroIsTransparent)
            : this(fileSystemLocation, pyramidPixelFormat, DefaultCacheSize, zeroIsTransparent)
        {
        }

        /// <summary>
        /// The other path-based constructors end here, so this is the only place those four fields
        /// are assigned.
        /// </summary>
        public LargePyramidImageFactory(string fileSystemLocation,
                                        System.Drawing.Imaging.PixelFormat pyramidPixelFormat,
                                        long cacheSize, bool zeroIsTransparent)
        {
            this.fileSystemLocation = fileSystemLocation;
            this.pyramidPixelFormat = pyramidPixelFormat;
            this.cacheSize = cacheSize;
            this.zeroIsTransparent = zeroIsTransparent;
        }

        protected override ILargeImage CreateNewImage(System.Drawing.Size imageSize, Encoding encoding, int bitDepth)
        {
            // In this branch the requested size, encoding and bit depth have no effect on the
            // image returned.
            if (this.existingImage != null)
            {
                return LargePyramidImage.FromPyramid(this.existingImage);
            }

            // The same tile size goes to the provider and to LargePyramidImage.Create, so both use
            // one tiling.
            var defaultTileSize = new Size(1024, 1024);

            ITileImageProvider provider;
            // Only 8-bit indexed, 16-bit grayscale and 32-bit ARGB have a case; any other value
            // throws below.
            switch (this.pyramidPixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                    // For the grayscale formats the flag picks the transparent provider variant
                    // instead of the plain one.
                    if (zeroIsTransparent)
                    {
                        provider = new TransparentGrayscaleTileImageProvider(
                            Path.Combine(this.fileSystemLocation, "data"),
                            defaultTileSize, ImagePyramid.DefaultTilePathTemplate, this.cacheSize, false);
                    }
                    else
                    {
                        provider = new GrayscaleTileImageProvider(Path.Combine(this.fileSystemLocation, "data"),
                                                                  defaultTileSize,
                                                                  ImagePyramid.DefaultTilePathTemplate, this.cacheSize,
                                                                  false);
                    }
                    break;

                case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale:

                    if (this.zeroIsTransparent)
                    {
                        provider = new TransparentGray16TileImageProvider(Path.Combine(this.fileSystemLocation, "data"),
                                                                          defaultTileSize,
                                                                          ImagePyramid.DefaultTilePathTemplate,
                                                                          this.cacheSize,
                                                                          false);
                    }
                    else
                    {
                        provider = new Gray16TileImageProvider(Path.Combine(this.fileSystemLocation, "data"),
                                                               defaultTileSize,
                                                               ImagePyramid.DefaultTilePathTemplate, this.cacheSize,
                                                               false);
                    }

                    break;

                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    // The 32-bit ARGB case has a single provider, so zeroIsTransparent has no
                    // effect on it.
                    provider = new PerseusTileImageProvider(Path.Combine(this.fileSystemLocation, "data"),
                                                            defaultTileSize,
                                                            ImagePyramid.DefaultTilePathTemplate, this.cacheSize,
                                                            false);
                    break;

                default:
                    // The format check happens when an image is created rather than in the
                    // constructor, so a bad format is reported at this point.
                    throw new ArgumentException("Unsupported pixel format", "pyramidPixelFormat");
            }

            return LargePyramidImage.Create(imageSize, this.fileSystemLocation, provider, defaultTileSize);
        }
    }
}
