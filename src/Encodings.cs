using System.ComponentModel;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF
{
    ///<summary>The image encodings the viewer may prefer.</summary>
    public enum Encodings
    {
        /// <summary>
        /// The member values are not continuous, so a plain int cast from an index will not match
        /// them.
        /// </summary>
        [Description("Raw")]
        Raw = 0,

        [Description("Hextitle")]
        Hextitle = 5,

        [Description("Tight")]
        Tight = 7,

        [Description("ZRLE")]
        ZRLE = 16
    }
}
