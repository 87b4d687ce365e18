using System.ComponentModel;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF
{
    ///<summary>Defines how the viewer connects to the remote host.</summary>
    public enum ConnectionMode
    {
        /// <summary>
        /// Zero is the default, so a ConnectionConfiguration that never sets a mode opens a new
        /// connection.
        /// </summary>
        [Description("Creates new connection through passing the remote host adress and port.")]
        NewConnection = 0,

        [Description("Use socket.")]
        Socket = 1,

        [Description("Use I/O-stream.")]
        Stream = 2
    }
}
