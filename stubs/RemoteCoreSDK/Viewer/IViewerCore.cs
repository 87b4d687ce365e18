// Stand-in for the viewer-core SDK, which cannot be had here: what the control asks of a core.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using GalreRo.RemoteCoreSDK.Viewer.FileTransfer;
using GalreRo.RemoteCoreSDK.Viewer.Input;
using GalreRo.RemoteCoreSDK.Viewer.Logging;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    public interface IViewerCore : IRFBPointerEventsSender
    {
        ViewerCoreEventsProvider EventsProvider { get; }

        bool WasStarted { get; }

        void Start(string host, ushort port, bool shared);

        void Start(Socket socket, bool shared);

        void Start(Stream stream, bool shared);

        void Stop();

        void SetLogger(ILogger logger);

        void RegisterExtension(FileTransferExtension extension);

        void AllowCopyRect(bool allow);

        void SetPreferredEncoding(Enum encoding);

        void SetCompression(CompressionCode code);

        void SetJpegQuality(JpegQualityCode code);

        void EnableCursorShapeUpdates(bool enable);

        void IgnoreCursorShapeUpdates(bool ignore);

        void DeferUpdateRequests(int milliseconds);

        void ForceFullUpdateRequests(bool force);

        void SetPixelFormat(BppType bppType);

        void SetTightSecurityEnabled(bool enabled);

        void SetClipboardEncoding(Encoding encoding);

        void StopUpdating();

        void ResumeUpdating();

        void RefreshFrameBuffer();

        string GetRemoteDesktopName();

        string GetProtocolString();

        void FrameBufferCaputre();
    }

    public static class ViewerCoreFactory
    {
        public static IViewerCore Create()
        {
            return new ViewerCore();
        }
    }
}
