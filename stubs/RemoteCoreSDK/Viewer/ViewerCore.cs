// Stand-in for the viewer-core SDK, which cannot be had here: a small RFB (VNC) client after
// RFC 6143. It offers the None and VNC security types, decodes Raw and CopyRect only, always keeps
// a 32-bit frame buffer, and reads and drops cursor shapes, colour maps and clipboard text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GalreRo.RemoteCoreSDK.Input;
using GalreRo.RemoteCoreSDK.Viewer.Drawing;
using GalreRo.RemoteCoreSDK.Viewer.FileTransfer;
using GalreRo.RemoteCoreSDK.Viewer.Logging;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    /// <summary>
    /// Start returns at once; the session runs on a background thread, which raises the events.
    /// </summary>
    public class ViewerCore : IViewerCore, IRFBKeyEventsSender, IDisposable
    {
        private const int RawEncoding = 0, CopyRectEncoding = 1, DesktopSizeEncoding = -223, CursorShapeEncoding = -239;

        private readonly object _writeLock = new object();
        private readonly FrameBuffer _frame = new FrameBuffer();
        private Stream _connection;
        private Stream _reader;
        private ILogger _logger;
        private string _name;
        private string _protocol;
        // True while the session is up; input sent at other times is dropped.
        private bool _open;
        private volatile bool _stopping;
        private volatile bool _updating = true;
        private volatile bool _settingsChanged;
        private bool _fullUpdate;
        // The pixel format the server sends in, as last asked with SetPixelFormat.
        private BppType _serverBppType;

        private volatile bool _allowCopyRect = true;
        private volatile bool _cursorShapes;
        private volatile bool _forceFullUpdates;
        private volatile int _compression = -1;
        private volatile int _jpegQuality = -1;
        private volatile int _delay;
        private volatile BppType _bppType;

#pragma warning disable 0414
        // Kept, and not used: this core decodes Raw and CopyRect only, offers no Tight security
        // type and drops clipboard text.
        private Enum _preferredEncoding;
        private bool _tightSecurity;
        private Encoding _clipboardEncoding;
#pragma warning restore 0414

        public ViewerCoreEventsProvider EventsProvider { get; } = new ViewerCoreEventsProvider();

        public bool WasStarted { get; private set; }

        public void Start(string host, ushort port, bool shared)
        {
            Begin(() => new TcpClient(host, port) { NoDelay = true }.GetStream(), shared);
        }

        public void Start(Socket socket, bool shared)
        {
            Begin(() => new NetworkStream(socket, true), shared);
        }

        public void Start(Stream stream, bool shared)
        {
            Begin(() => stream, shared);
        }

        /// <summary>Closes the connection; the session then raises Disconnected.</summary>
        public void Stop()
        {
            _stopping = true;
            lock (_writeLock)
            {
                _open = false;
            }
            _connection?.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        public void SetLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void RegisterExtension(FileTransferExtension extension)
        {
            // The stand-in's file transfer works on this computer's paths and needs nothing from
            // the session.
        }

        public void AllowCopyRect(bool allow)
        {
            _allowCopyRect = allow;
            _settingsChanged = true;
        }

        public void SetPreferredEncoding(Enum encoding)
        {
            _preferredEncoding = encoding;
        }

        /// <summary>Code -1 asks for no compression level.</summary>
        public void SetCompression(CompressionCode code)
        {
            _compression = (int)code;
            _settingsChanged = true;
        }

        /// <summary>Code -1 asks for no JPEG quality.</summary>
        public void SetJpegQuality(JpegQualityCode code)
        {
            _jpegQuality = (int)code;
            _settingsChanged = true;
        }

        public void EnableCursorShapeUpdates(bool enable)
        {
            _cursorShapes = enable;
            _settingsChanged = true;
        }

        public void IgnoreCursorShapeUpdates(bool ignore)
        {
            // Cursor shapes are always read and dropped: the local pointer shows over the control.
        }

        public void DeferUpdateRequests(int milliseconds)
        {
            _delay = milliseconds;
        }

        public void ForceFullUpdateRequests(bool force)
        {
            _forceFullUpdates = force;
        }

        public void SetPixelFormat(BppType bppType)
        {
            _bppType = bppType;
            _settingsChanged = true;
        }

        public void SetTightSecurityEnabled(bool enabled)
        {
            _tightSecurity = enabled;
        }

        public void SetClipboardEncoding(Encoding encoding)
        {
            _clipboardEncoding = encoding;
        }

        public void StopUpdating()
        {
            _updating = false;
        }

        public void ResumeUpdating()
        {
            _updating = true;
        }

        public void RefreshFrameBuffer()
        {
            Send(UpdateRequest(false));
        }

        public string GetRemoteDesktopName()
        {
            return _name;
        }

        public string GetProtocolString()
        {
            return _protocol;
        }

        /// <summary>Raises FrameBufferCaptured with a copy of the current frame, once there is one.</summary>
        public void FrameBufferCaputre()
        {
            Bitmap bitmap;
            lock (_frame.BufferLock)
            {
                if (_frame.Width == 0)
                {
                    return;
                }
                bitmap = new Bitmap(_frame.Width, _frame.Height, PixelFormat.Format32bppRgb);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, _frame.Width, _frame.Height),
                    ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                Marshal.Copy(_frame.Buffer, 0, data.Scan0, _frame.Buffer.Length);
                bitmap.UnlockBits(data);
            }
            EventsProvider.OnFrameBufferCaptured(this, new FrameBufferCapturedEventArgs(bitmap));
        }

        public void SendPointerEvent(byte buttonMask, int x, int y)
        {
            Send(new byte[] { 5, buttonMask }.Concat(U16(x)).Concat(U16(y)));
        }

        public void SendKeyEvent(uint keysym, bool down)
        {
            Send(new byte[] { 4, (byte)(down ? 1 : 0), 0, 0 }.Concat(S32((int)keysym)));
        }

        private void Begin(Func<Stream> open, bool shared)
        {
            WasStarted = true;
            new Thread(() => Session(open, shared)) { IsBackground = true, Name = "RFB session" }.Start();
        }

        private void Session(Func<Stream> open, bool shared)
        {
            ErrorEventArgs end = null;
            try
            {
                _connection = open();
                if (_stopping)
                {
                    _connection.Close();
                }
                _reader = new BufferedStream(_connection);
                end = Handshake(shared, out int width, out int height);
                if (end == null)
                {
                    Run(width, height);
                }
            }
            catch (Exception ex) when (!_stopping && !(ex is EndOfStreamException))
            {
                end = new ErrorEventArgs(ex.Message);
            }
            catch (Exception)
            {
                // Stopped here, or closed by the server: the session ends with Disconnected.
            }
            lock (_writeLock)
            {
                _open = false;
            }
            _connection?.Close();
            Log(end == null ? "Disconnected" : "Error: " + end.Message);
            if (end is AuthErrorEventArgs authError)
            {
                EventsProvider.OnAuthError(this, authError);
            }
            else if (end != null)
            {
                EventsProvider.OnError(this, end);
            }
            else
            {
                EventsProvider.OnDisconnected(this);
            }
        }

        /// <summary>Version, security and initialisation; returns the failure when authentication fails.</summary>
        private AuthErrorEventArgs Handshake(bool shared, out int width, out int height)
        {
            int minor = int.Parse(Encoding.ASCII.GetString(Read(12), 8, 3));
            minor = minor >= 8 ? 8 : minor == 7 ? 7 : 3;
            _protocol = "RFB 003.00" + minor;
            Write(Encoding.ASCII.GetBytes(_protocol + "\n"));

            // 3.3 servers choose the security type, later ones offer a list; none means failure.
            byte[] types = minor == 3 ? new[] { (byte)ReadInt32() } : Read(ReadByte());
            if (types.Length == 0 || types[0] == 0)
            {
                throw new IOException(ReadString());
            }
            byte security = types.Contains((byte)1) ? (byte)1 : types.Contains((byte)2) ? (byte)2 : (byte)0;
            if (security == 0)
            {
                throw new IOException("no supported security type");
            }
            if (minor > 3)
            {
                Write(new[] { security });
            }
            if (security == 2)
            {
                byte[] challenge = Read(16);
                RequestPasswordEventArgs request = new RequestPasswordEventArgs();
                EventsProvider.OnRequestPassword(this, request);
                Write(Encrypt(challenge, request.Password ?? string.Empty));
            }
            width = height = 0;
            if ((security == 2 || minor == 8) && ReadInt32() != 0)
            {
                return new AuthErrorEventArgs(minor == 8 ? ReadString() : "Authentication failed");
            }

            Write(new[] { (byte)(shared ? 1 : 0) });
            width = ReadUInt16();
            height = ReadUInt16();
            Read(16); // the server's own pixel format: SetPixelFormat replaces it
            _name = ReadString();
            return null;
        }

        private void Run(int width, int height)
        {
            lock (_writeLock)
            {
                _open = !_stopping;
            }
            Log("Connected to " + _name + ", " + _protocol);
            EventsProvider.OnConnected(this);
            SendSettings();
            Resize(width, height);
            Write(UpdateRequest(false));
            bool established = false;
            while (true)
            {
                switch (ReadByte())
                {
                    case 0:
                        ReadUpdate();
                        if (!established)
                        {
                            established = true;
                            EventsProvider.OnEstablished(this);
                        }
                        Thread.Sleep(_delay);
                        if (_settingsChanged)
                        {
                            SendSettings();
                        }
                        if (_updating)
                        {
                            Write(UpdateRequest(!_fullUpdate && !_forceFullUpdates));
                        }
                        break;
                    case 1: // SetColourMapEntries
                        Read(3);
                        Read(ReadUInt16() * 6);
                        break;
                    case 2:
                        EventsProvider.OnBell(this);
                        break;
                    case 3: // ServerCutText
                        Read(3);
                        Read(ReadInt32());
                        break;
                    default:
                        throw new InvalidDataException("Unknown server message.");
                }
            }
        }

        private void ReadUpdate()
        {
            Read(1);
            for (int count = ReadUInt16(); count > 0; count--)
            {
                Rectangle rect = new Rectangle(ReadUInt16(), ReadUInt16(), ReadUInt16(), ReadUInt16());
                int encoding = ReadInt32();
                switch (encoding)
                {
                    case RawEncoding:
                        ReadRaw(rect);
                        break;
                    case CopyRectEncoding:
                        CopyRect(ReadUInt16(), ReadUInt16(), rect);
                        break;
                    case DesktopSizeEncoding:
                        Resize(rect.Width, rect.Height);
                        continue;
                    case CursorShapeEncoding:
                        Read(rect.Width * rect.Height * BytesPerPixel(_serverBppType) + (rect.Width + 7) / 8 * rect.Height);
                        continue;
                    default:
                        throw new InvalidDataException("Unsupported encoding " + encoding + ".");
                }
                EventsProvider.OnFrameBufferUpdated(this, new FrameBufferUpdatedEventArgs(_frame, rect));
            }
        }

        /// <summary>Converts the server's pixels into the 32-bit frame buffer.</summary>
        private void ReadRaw(Rectangle rect)
        {
            int bytes = BytesPerPixel(_serverBppType);
            FrameBufferPixelFormat format = Format(_serverBppType);
            byte[] data = Read(rect.Width * rect.Height * bytes);
            lock (_frame.BufferLock)
            {
                for (int row = 0, source = 0; row < rect.Height; row++)
                {
                    int target = ((rect.Y + row) * _frame.Width + rect.X) * 4;
                    for (int col = 0; col < rect.Width; col++, source += bytes, target += 4)
                    {
                        int pixel = bytes == 4 ? BitConverter.ToInt32(data, source)
                            : bytes == 2 ? BitConverter.ToUInt16(data, source) : data[source];
                        _frame.Buffer[target] = Channel(pixel, format.BlueShift, format.BlueMax);
                        _frame.Buffer[target + 1] = Channel(pixel, format.GreenShift, format.GreenMax);
                        _frame.Buffer[target + 2] = Channel(pixel, format.RedShift, format.RedMax);
                    }
                }
            }
        }

        private void CopyRect(int sourceX, int sourceY, Rectangle rect)
        {
            lock (_frame.BufferLock)
            {
                for (int i = 0; i < rect.Height; i++)
                {
                    // Rows are copied away from the overlap, so none is read after it was written.
                    int row = sourceY < rect.Y ? rect.Height - 1 - i : i;
                    System.Buffer.BlockCopy(_frame.Buffer, ((sourceY + row) * _frame.Width + sourceX) * 4,
                        _frame.Buffer, ((rect.Y + row) * _frame.Width + rect.X) * 4, rect.Width * 4);
                }
            }
        }

        private void Resize(int width, int height)
        {
            _frame.SetProperties(width, height);
            _fullUpdate = true;
            EventsProvider.OnFrameBufferSizeChanged(this,
                new FrameBufferSizeChangedEventArgs(width, height, 32, Format(BppType.Bpp32)));
        }

        /// <summary>Sends SetPixelFormat and SetEncodings as the settings stand.</summary>
        private void SendSettings()
        {
            _settingsChanged = false;
            _serverBppType = _bppType;
            FrameBufferPixelFormat format = Format(_serverBppType);
            int bits = BytesPerPixel(_serverBppType) * 8;
            List<int> encodings = new List<int>();
            if (_allowCopyRect)
            {
                encodings.Add(CopyRectEncoding);
            }
            encodings.Add(RawEncoding);
            encodings.Add(DesktopSizeEncoding);
            encodings.AddRange(new[] { _compression, _jpegQuality }.Where(code => code != -1));
            if (_cursorShapes)
            {
                encodings.Add(CursorShapeEncoding);
            }
            // SetPixelFormat: little-endian true colour; then SetEncodings.
            Write(new byte[] { 0, 0, 0, 0, (byte)bits, (byte)Math.Min(bits, 24), 0, 1 }
                .Concat(U16(format.RedMax)).Concat(U16(format.GreenMax)).Concat(U16(format.BlueMax))
                .Concat(new byte[] { (byte)format.RedShift, (byte)format.GreenShift, (byte)format.BlueShift, 0, 0, 0 })
                .Concat(new byte[] { 2, 0 }).Concat(U16(encodings.Count)).Concat(encodings.SelectMany(S32)).ToArray());
            _fullUpdate = true;
        }

        private byte[] UpdateRequest(bool incremental)
        {
            if (!incremental)
            {
                _fullUpdate = false;
            }
            return new byte[] { 3, (byte)(incremental ? 1 : 0), 0, 0, 0, 0 }
                .Concat(U16(_frame.Width)).Concat(U16(_frame.Height)).ToArray();
        }

        /// <summary>VNC authentication: DES of the challenge, keyed by the password's first 8 bytes, each bit-reversed.</summary>
        private static byte[] Encrypt(byte[] challenge, string password)
        {
            byte[] key = new byte[8];
            byte[] bytes = Encoding.ASCII.GetBytes(password);
            for (int i = 0; i < Math.Min(8, bytes.Length); i++)
            {
                for (int bit = 0; bit < 8; bit++)
                {
                    key[i] |= (byte)(((bytes[i] >> bit) & 1) << (7 - bit));
                }
            }
            DesEngine des = new DesEngine();
            des.Init(true, new KeyParameter(key));
            byte[] response = new byte[16];
            des.ProcessBlock(challenge, 0, response, 0);
            des.ProcessBlock(challenge, 8, response, 8);
            return response;
        }

        private static FrameBufferPixelFormat Format(BppType bppType)
        {
            switch (bppType)
            {
                case BppType.Bpp16:
                    return new FrameBufferPixelFormat { RedMax = 31, GreenMax = 63, BlueMax = 31, RedShift = 11, GreenShift = 5 };
                case BppType.Bpp8:
                    return new FrameBufferPixelFormat { RedMax = 7, GreenMax = 7, BlueMax = 3, GreenShift = 3, BlueShift = 6 };
                default:
                    return new FrameBufferPixelFormat { RedMax = 255, GreenMax = 255, BlueMax = 255, RedShift = 16, GreenShift = 8 };
            }
        }

        private static int BytesPerPixel(BppType bppType)
        {
            return bppType == BppType.Bpp16 ? 2 : bppType == BppType.Bpp8 ? 1 : 4;
        }

        private static byte Channel(int pixel, int shift, int max)
        {
            return (byte)(((pixel >> shift) & max) * 255 / max);
        }

        /// <summary>Writes input from the UI thread, while the session is up.</summary>
        private void Send(IEnumerable<byte> message)
        {
            lock (_writeLock)
            {
                if (!_open)
                {
                    return;
                }
                try
                {
                    Write(message.ToArray());
                }
                catch (IOException)
                {
                    // The session thread sees the broken connection and ends the session.
                }
            }
        }

        private void Write(byte[] message)
        {
            lock (_writeLock)
            {
                _connection.Write(message, 0, message.Length);
                _connection.Flush();
            }
        }

        private byte[] Read(int count)
        {
            byte[] data = new byte[count];
            for (int done = 0, read; done < count; done += read)
            {
                if ((read = _reader.Read(data, done, count - done)) == 0)
                {
                    throw new EndOfStreamException();
                }
            }
            return data;
        }

        private int ReadByte()
        {
            return Read(1)[0];
        }

        private int ReadUInt16()
        {
            byte[] data = Read(2);
            return data[0] << 8 | data[1];
        }

        private int ReadInt32()
        {
            byte[] data = Read(4);
            return data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3];
        }

        private string ReadString()
        {
            return Encoding.UTF8.GetString(Read(ReadInt32()));
        }

        private static IEnumerable<byte> U16(int value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        private static IEnumerable<byte> S32(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private void Log(string message)
        {
            _logger?.Log(message);
        }
    }
}
