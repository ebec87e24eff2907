using System;

namespace Rendario.Applications.Common.LargeImage
{
	/// <summary>
	/// Contains information about an image editor event. 
	/// </summary>
	/// <typeparam name="TImage">Type of the image being passed.</typeparam>
	/// <typeparam name="TMeta">Type of the accompanying metadata object.</typeparam>
	public class ImageEventArgs<TImage, TMeta> : EventArgs
	{
		/// <summary>
		/// Gets or sets the image relevant to the event.
		/// </summary>
		/// <value>The image.</value>
		public TImage Image { get; set; }

		/// <summary>
		/// Gets the image metadata.
		/// </summary>
		/// <value>The image metadata.</value>
		public TMeta MetaData { get; set; }

		/// <summary>
		/// Gets the image text (caption for displaying etc).
		/// </summary>
		/// <value>The image text.</value>
		public string Text { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageEventArgs&lt;TImage,TMeta&gt;"/> class.
		/// </summary>
		/// <param name="image">The image.</param>
		public ImageEventArgs(TImage image) : this(image, default(TMeta), null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageEventArgs&lt;TImage,TMeta&gt;"/> class.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="metaData">The metadata associated with the image.</param>
		public ImageEventArgs(TImage image, TMeta metaData) : this(image, metaData, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageEventArgs&lt;TImage,TMeta&gt;"/> class.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="metaData">The metadata associated with the image.</param>
		/// <param name="text">The image text.</param>
		public ImageEventArgs(TImage image, TMeta metaData, string text)
		{
			// All three public constructors funnel here; metadata and text stay null or default
			// unless passed in.
			this.Image = image;
			this.MetaData = metaData;
			this.Text = text;
		}

	}
}
