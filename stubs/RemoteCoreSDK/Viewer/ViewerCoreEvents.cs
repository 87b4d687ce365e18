// Stand-in for the viewer-core SDK, which cannot be had here: the core's events and their arguments.
using System;
using System.Drawing;
using GalreRo.RemoteCoreSDK.Viewer.Drawing;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    /// <summary>The core's events, raised on its session thread.</summary>
    public class ViewerCoreEventsProvider
    {
        public event EventHandler Connected;
        public event EventHandler Established;
        public event EventHandler Disconnected;
        public event EventHandler Bell;
        public event EventHandler<RequestPasswordEventArgs> RequestPassword;
        public event EventHandler<AuthErrorEventArgs> AuthError;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<FrameBufferSizeChangedEventArgs> FrameBufferSizeChanged;
        public event EventHandler<FrameBufferUpdatedEventArgs> FrameBufferUpdated;
        public event EventHandler<FrameBufferCapturedEventArgs> FrameBufferCaptured;

        internal void OnConnected(object core) => Connected?.Invoke(core, EventArgs.Empty);
        internal void OnEstablished(object core) => Established?.Invoke(core, EventArgs.Empty);
        internal void OnDisconnected(object core) => Disconnected?.Invoke(core, EventArgs.Empty);
        internal void OnBell(object core) => Bell?.Invoke(core, EventArgs.Empty);
        internal void OnRequestPassword(object core, RequestPasswordEventArgs args) => RequestPassword?.Invoke(core, args);
        internal void OnAuthError(object core, AuthErrorEventArgs args) => AuthError?.Invoke(core, args);
        internal void OnError(object core, ErrorEventArgs args) => Error?.Invoke(core, args);
        internal void OnFrameBufferSizeChanged(object core, FrameBufferSizeChangedEventArgs args) => FrameBufferSizeChanged?.Invoke(core, args);
        internal void OnFrameBufferUpdated(object core, FrameBufferUpdatedEventArgs args) => FrameBufferUpdated?.Invoke(core, args);
        internal void OnFrameBufferCaptured(object core, FrameBufferCapturedEventArgs args) => FrameBufferCaptured?.Invoke(core, args);
    }

    /// <summary>Asks for the VNC password; the handler sets Password before it returns.</summary>
    public class RequestPasswordEventArgs : EventArgs
    {
        public string Password { get; set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class AuthErrorEventArgs : ErrorEventArgs
    {
        public AuthErrorEventArgs(string message)
            : base(message)
        {
        }
    }

    public class FrameBufferSizeChangedEventArgs : EventArgs
    {
        public FrameBufferSizeChangedEventArgs(int width, int height, int bitsPerPixel, FrameBufferPixelFormat format)
        {
            Width = width;
            Height = height;
            BitsPerPixel = bitsPerPixel;
            FrameBufferPixelFormat = format;
        }

        public int Width { get; }
        public int Height { get; }
        public int BitsPerPixel { get; }
        public FrameBufferPixelFormat FrameBufferPixelFormat { get; }
    }

    public class FrameBufferUpdatedEventArgs : EventArgs
    {
        public FrameBufferUpdatedEventArgs(FrameBuffer remoteFrameBuffer, Rectangle updatedRectangle)
        {
            RemoteFrameBuffer = remoteFrameBuffer;
            UpdatedRectangle = updatedRectangle;
        }

        public FrameBuffer RemoteFrameBuffer { get; }
        public Rectangle UpdatedRectangle { get; }
    }

    public class FrameBufferCapturedEventArgs : EventArgs
    {
        public FrameBufferCapturedEventArgs(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        /// <summary>A copy of the frame at the time of the capture.</summary>
        public Bitmap Bitmap { get; }
    }
}
