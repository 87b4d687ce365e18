// Stand-in for the viewer-core SDK, which cannot be had here: what sends input to the remote host.
namespace GalreRo.RemoteCoreSDK.Viewer.Input
{
    /// <summary>Sends RFB PointerEvent messages.</summary>
    public interface IRFBPointerEventsSender
    {
        /// <param name="buttonMask">Bit 0 left, 1 middle, 2 right, 3 wheel up, 4 wheel down.</param>
        void SendPointerEvent(byte buttonMask, int x, int y);
    }
}

namespace GalreRo.RemoteCoreSDK.Input
{
    /// <summary>Sends RFB KeyEvent messages.</summary>
    public interface IRFBKeyEventsSender
    {
        void SendKeyEvent(uint keysym, bool down);
    }
}
