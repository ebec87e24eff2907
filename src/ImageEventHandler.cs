using System;

namespace Rendario.Applications.Common.LargeImage
{
    #region ImageEventHandler delegate

    /// <summary>
    /// Delegate to attach event handlers to image events.
    /// </summary>
    public delegate void ImageEventHandler<TImage, TMeta>(Object sender, ImageEventArgs<TImage,TMeta> ev);

    #endregion
}
