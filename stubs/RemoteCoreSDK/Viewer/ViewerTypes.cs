// Stand-in for the viewer-core SDK, which cannot be had here: the core's settings and its exception.
using System;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    /// <summary>The pixel format asked of the server; the frame buffer is always 32-bit.</summary>
    public enum BppType
    {
        Bpp32 = 0,
        Bpp16 = 1,
        Bpp8 = 2
    }

    /// <summary>The RFB compression-level pseudo-encodings.</summary>
    public enum CompressionCode
    {
        CompressionLevel0 = -256,
        CompressionLevel1 = -255,
        CompressionLevel2 = -254,
        CompressionLevel3 = -253,
        CompressionLevel4 = -252,
        CompressionLevel5 = -251,
        CompressionLevel6 = -250,
        CompressionLevel7 = -249,
        CompressionLevel8 = -248,
        CompressionLevel9 = -247
    }

    /// <summary>The RFB JPEG-quality-level pseudo-encodings.</summary>
    public enum JpegQualityCode
    {
        JpegQualityLevel0 = -32,
        JpegQualityLevel1 = -31,
        JpegQualityLevel2 = -30,
        JpegQualityLevel3 = -29,
        JpegQualityLevel4 = -28,
        JpegQualityLevel5 = -27,
        JpegQualityLevel6 = -26,
        JpegQualityLevel7 = -25,
        JpegQualityLevel8 = -24,
        JpegQualityLevel9 = -23
    }

    /// <summary>A true-colour pixel layout: each channel is (pixel >> shift) &amp; max.</summary>
    public class FrameBufferPixelFormat
    {
        public short RedShift { get; set; }
        public short GreenShift { get; set; }
        public short BlueShift { get; set; }
        public short RedMax { get; set; }
        public short GreenMax { get; set; }
        public short BlueMax { get; set; }
    }

    public class ViewerCoreException : Exception
    {
        public ViewerCoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
