using System;
using GalreRo.RemoteCoreSDK.Viewer.WPF.Data;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Configuration
{
    ///<summary>This is the "total configuration" class. One ViewerConfiguration contains all
    ///         elements required to set up a viewer.</summary>
    public class ViewerConfiguration
    {
        ///<summary>Connection related configuration.</summary>
        public ConnectionConfiguration ConnectionConfiguration { get; set; } = new ConnectionConfiguration();

        ///<summary>Image encoding related configuration.</summary>
        public EncodingsConfiguration EncodingsConfiguration { get; set; } = new EncodingsConfiguration();

        ///<summary>Session related configuration.</summary>
        public SessionConfiguration SessionConfiguration { get; set; } = new SessionConfiguration();

        ///<summary>Cursor handling related configuration.</summary>
        public CursorSettings CursorSettings { get; set; } = new CursorSettings();
    }

   ///<summary>Represents configuration about a connection.</summary>
    public class ConnectionConfiguration
    {
        ///<summary>Host name of the remote endpoint which is used to connect.</summary>
        public string HostAddress { get; set; } = String.Empty;

        ///<summary>Host port of the remote endpoint which is used to connect.</summary>
        public ushort HostPort { get; set; } = 15009;

        ///<summary>Defines if a new connection should be created or an existing should be used.</summary>
        public ConnectionMode ConnectionMode { get; set; }
    }

   ///<summary>Represents configuration about image encoding rules.</summary>
    public class EncodingsConfiguration
    {
        ///<summary>Sets preferred encoding (Hextitle or Tight).</summary>
        public Encodings Encoding { get; set; } = Encodings.Tight;

        /** <summary>
            Sets the preferred screen pixel format to be used with the remote host.
            </summary> */
        public BppType BppType { get; set; }

        ///<summary>Sets servers JPEG compressor image quality level (available only for Tight encoding).</summary>
        public JpegQualityLevel JpegQualityLevel { get; set; } = JpegQualityLevel.JpegLevel6;

        ///<summary>Attempt to use copyRect encoding or not.</summary>
        public bool AllowCopyRect { get; set; } = true;

        ///<summary>Enabled Jpeg or not.</summary>
        public bool AllowJpeg { get; set; }

        ///<summary>Sets servers stream compression level (available only for Tight encoding).</summary>
        public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.CompressionLevel6;

        ///<summary>Enable stream compression or not (available only for Tight encoding).</summary>
        public bool AllowCompression { get; set; }
    }

    ///<summary> Configuration about session handling </summary>
    public class SessionConfiguration
    {
        ///<summary>Force requesting of the full screen updates or not.</summary>
        public bool ForceFullUpdate { get; set; }

        ///<summary>Set whether to enable TightSecurity or not.</summary>
        public bool TightExtensionsEnabled { get; set; } = true;

        ///<summary>Set whether this session should be shared or not.</summary>
        public bool IsSessionShared { get; set; } = true;

        /** <summary>Set the updating rate in milliseconds.
                     Note that it does not affect the updating rate for local cursor updates.</summary> */
        public int UpdateDelay { get; set; }

        ///<summary>Set whether to auto set the scale factor or not.</summary>
        public bool IsAutoScaled { get; set; }

        ///<summary>Scales viewer's image by this value (percent).</summary>
        public int Scale { get; set; } = 100;

        ///<summary>Set whether to ignore the input from keyboard and pointer or not.</summary>
        public bool IgnoreInput { get; set; }
    }

    ///<summary> Contains configuration values for the cursor handling. </summary>
    public class CursorSettings
    {
        /** <summary>Track cursor mode (when local cursor should be used like in 'LocalCursor'-encoding).</summary>
            <remarks>Available only with Tight encoding type.</remarks> */
        public CursorTrackingMode CursorTrackingMode { get; set; }
    }
}
