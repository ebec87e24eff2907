using System;
using System.Drawing;

namespace Rendario.Applications.Common.LargeImage
{
	/// <summary>
	/// Exposes range checking helper methods for LargeImages
	/// </summary>
	public class LargeImageRangeChecker
	{
		/// <summary>
		/// Gets or sets the large image.
		/// </summary>
		/// <value>The large image.</value>
		private ILargeImage LargeImage { get; set; }

		/// <summary>
		/// Gets the width of the image.
		/// </summary>
		/// <value>The width.</value>
		private int Width
		{
			// Read on every check, so a checker always tests against the image's current size.
			get { return this.LargeImage.Width; }
		}

		/// <summary>
		/// Gets the height of the image.
		/// </summary>
		/// <value>The height.</value>
		private int Height
		{
			get { return this.LargeImage.Height; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LargeImageRangeChecker"/> class.
		/// </summary>
		/// <param name="image">The image.</param>
		public LargeImageRangeChecker(ILargeImage image)
		{
			// The checker keeps a reference to the image rather than a copy of its size.
			this.LargeImage = image;
		}

		/// <summary>
		/// Check if the given X-coordinate is within image bounds.
		/// </summary>
		/// <param name="x">The X value to check.</param>
		/// <returns>True if within image bounds, false otherwise - also for zero or negative widths</returns>
		public bool CheckRangeX(int x)
		{
			// Valid range is 0..Width-1; with Width 0 the upper bound is -1, so every x fails.
			if ((x < 0) || (x > Width - 1))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Check if the given X-coordinate, combined with the given width, is within image bounds.
		/// </summary>
		/// <param name="x">The X value to check.</param>
		/// <param name="width">The width value to check.</param>
		/// <returns>True if within image bounds, false otherwise - also for zero or negative widths</returns>
		public bool CheckRangeX(int x, int width)
		{
			// A zero or negative width is refused, as documented.
			if (width <= 0)
				return false;

			// The end is exclusive: x 100 and width 24 on a 124-wide image passes, width 25 fails.
			return (x >= 0) && (!(x + width > Width));
		}
		
		/// <summary>
		/// Check if the given Y-coordinate is within image bounds.
		/// </summary>
		/// <param name="y">The Y value to check.</param>
		/// <returns>True if within image bounds, false otherwise - also for zero or negative heights</returns>
		public bool CheckRangeY(int y)
		{
			// Valid range is 0..Height-1; a zero height rejects every y.
			if ((y < 0) || (y > Height - 1))
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Check if the given Y-coordinate, combined with the given height, is within image bounds.
		/// </summary>
		/// <param name="y">The Y value to check.</param>
		/// <param name="height">The Height value to check.</param>
		/// <returns>True if within image bounds, false otherwise - also for zero or negative heights</returns>
		public bool CheckRangeY(int y, int height)
		{
			if (height <= 0)
				return false;

			// The end is exclusive, as for the X check.
			return (y >= 0) && (!(y + height > Height));
		}

		/// <summary>
		/// Convenience wrapper for CheckRangeX and CheckRangeY.
		/// </summary>
		/// <param name="rect">The rect.</param>
		/// <returns>True if Rectangle fits within image boundaries.</returns>
		public bool CheckRange(Rectangle rect)
		{
			return CheckRangeX(rect.X, rect.Width) && CheckRangeY(rect.Y, rect.Height);
		}

		/// <summary>
		/// Convenience wrapper exception thrower for CheckRange.
		/// </summary>
		/// <param name="rect">The rect.</param>
		/// <param name="paramName">Name of the param.</param>
		public void ThrowIfExceedingImageBounds(Rectangle rect, string paramName)
		{
			if (!CheckRange(rect))
			{
				throw new ArgumentOutOfRangeException(paramName, "Rectangle exceeds image boundaries");
			}
		}

		/// <summary>
		/// Convenience wrapper exception thrower for CheckRange.
		/// </summary>
		/// <param name="x">The x parameter.</param>
		/// <param name="y">The y parameter.</param>
		/// <param name="width">The width parameter.</param>
		/// <param name="height">The height parameter.</param>
		/// <param name="paramName">Name of the param.</param>
		public void ThrowIfExceedingImageBounds(int x, int y, int width, int height, string paramName)
		{
			// Builds the rectangle only to reuse the same X and Y rules as the Rectangle overload.
			if (!CheckRange(new Rectangle(x, y, width, height)))
			{
				throw new ArgumentOutOfRangeException(paramName, "Rectangle exceeds image boundaries");
			}
		}

		/// <summary>
		/// Convenience wrapper exception thrower for CheckRangeX.
		/// </summary>
		/// <param name="x">The x parameter.</param>
		/// <param name="paramName">Name of the param.</param>
		public void ThrowIfXExceedsImageBounds(int x, string paramName)
		{
			if (!CheckRangeX(x))
			{
				throw new ArgumentOutOfRangeException(paramName, "Coordinate does not fall within image boundaries");
			}
		}

		/// <summary>
		/// Convenience wrapper exception thrower for CheckRangeY.
		/// </summary>
		/// <param name="y">The y parameter.</param>
		/// <param name="paramName">Name of the param.</param>
		public void ThrowIfYExceedsImageBounds(int y, string paramName)
		{
			if (!CheckRangeY(y))
			{
				throw new ArgumentOutOfRangeException(paramName, "Coordinate does not fall within image boundaries");
			}
		}
	}
}
