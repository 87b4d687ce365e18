// Stand-in for the viewer-core SDK, which cannot be had here: a 32-bit pixel buffer (B G R X in
// memory, Width * 4 bytes a row) that remembers the area changed since it was last read.
using System;
using System.Drawing;

namespace GalreRo.RemoteCoreSDK.Viewer.Drawing
{
    public class FrameBuffer : IDisposable
    {
        private Rectangle _changed;

        /// <summary>Held by whoever reads or writes the pixels from another thread.</summary>
        public object BufferLock { get; } = new object();

        public byte[] Buffer { get; private set; } = new byte[0];

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool IsChanged
        {
            get { lock (BufferLock) return !_changed.IsEmpty; }
        }

        /// <summary>Sizes the buffer anew, black and unchanged.</summary>
        public void SetProperties(int width, int height)
        {
            lock (BufferLock)
            {
                Width = width;
                Height = height;
                Buffer = new byte[width * height * 4];
                _changed = Rectangle.Empty;
            }
        }

        /// <summary>Copies a rectangle of the source into this buffer and adds it to the changed area.</summary>
        public void UpdatePixels(FrameBuffer source, Rectangle rect)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            lock (BufferLock)
            {
                for (int row = rect.Top; row < rect.Bottom; row++)
                {
                    System.Buffer.BlockCopy(source.Buffer, (row * source.Width + rect.X) * 4,
                        Buffer, (row * Width + rect.X) * 4, rect.Width * 4);
                }
                _changed = _changed.IsEmpty ? rect : Rectangle.Union(_changed, rect);
            }
        }

        /// <summary>Returns the changed area and empties it.</summary>
        public Rectangle ResetChangedRect()
        {
            lock (BufferLock)
            {
                Rectangle changed = _changed;
                _changed = Rectangle.Empty;
                return changed;
            }
        }

        public void Dispose()
        {
            SetProperties(0, 0);
        }
    }
}
