using System.Windows.Media.Imaging;
using GalreRo.RemoteCoreSDK.Viewer.Drawing;
using GalreRo.RemoteCoreSDK.Viewer.WPF.Extensions;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Buffer
{
    /// <summary>
    /// The class is used to hold the images of the "WriteableBitmap" in the ".NET"-environment.
    /// This is the class that will hold the image data sent by the remote.
    /// </summary>
    class BitmapBuffer : FrameBuffer
    {
        public void WritePixelsToBitmapSource(WriteableBitmap destBuffer)
        {
            // The lock keeps the changed rectangle and the pixels it covers consistent while they
            // are read and then reset.
            lock (BufferLock)
            {
                System.Drawing.Rectangle dstRect = ResetChangedRect();

                // The stride is Width times 4, which assumes 4 bytes per pixel. The last two
                // arguments offset into the source so that only the changed rectangle is copied.
                destBuffer.WritePixels(dstRect.ToWpfRect(), Buffer, Width * 4, dstRect.X, dstRect.Y);
            }
        }
    }
}
