/*
 * Lists the three ways the viewer can handle the remote cursor, each with a Description attribute
 * giving readable text.
 */
using System.ComponentModel;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF
{
    ///<summary>Defines how the remote cursor is handled.</summary>
    public enum CursorTrackingMode
    {
        [Description("Track remote cursor locally.")]
        TrackLocally = 0,

        [Description("Let remote server deal with cursor.")]
        TrackRemote = 1,

        [Description("Do not show remot cursor.")]
        DontShow = 2
    }
}
