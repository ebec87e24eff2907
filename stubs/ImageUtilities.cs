// Stand-in for ImageUtilities of the maker's utility library (Rendario.Applications.Common.Utils),
// which can't be had: the one member that the large-image library calls.
using System.Drawing;
using Rendario.Imaging;

namespace Rendario.Applications.Common.Utils
{
	public static class ImageUtilities
	{
		/// <summary>
		/// Copies sourceArea of source to the target's top-left corner.
		/// </summary>
		public static void CopySubImage(RawImage source, Rectangle sourceArea, RawImage target)
		{
			RawImage.CopyPixels(source, sourceArea, target, Point.Empty);
		}
	}
}
