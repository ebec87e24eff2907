/*
 * Checks that an ImageEventArgs raised through an ImageEventHandler reaches the subscriber with
 * its image, metadata and caption, and that the one-argument constructor leaves both null.
 */
using Xunit;

namespace Rendario.Applications.Common.LargeImage.Tests
{
	public class ImageEventTests
	{
		/// <summary>
		/// A field-like event, so the test can raise it directly.
		/// </summary>
		private event ImageEventHandler<ILargeImage, string> ImageReady;

		[Fact]
		public void HandlerReceivesTheImageItsMetadataAndCaption()
		{
			ILargeImage image = new LargeRawImageFactory().Create<byte>(new System.Drawing.Size(2, 2));
			ImageEventArgs<ILargeImage, string> received = null;
			ImageReady += (sender, ev) => received = ev;

			ImageReady(this, new ImageEventArgs<ILargeImage, string>(image, "scan 7", "Preview"));
			Assert.Same(image, received.Image);
			Assert.Equal("scan 7", received.MetaData);
			Assert.Equal("Preview", received.Text);

			ImageReady(this, new ImageEventArgs<ILargeImage, string>(image));
			Assert.Null(received.MetaData);
			Assert.Null(received.Text);
		}
	}
}
