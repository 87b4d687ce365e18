/*
 * Lists ten stream compression levels whose numeric values 0 through 9 match their names;
 * DataExtensions.GetCode maps each one to a CompressionCode.
 */
namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Data
{
    ///<summary>Stream compression levels (available only for Tight encoding).</summary>
    public enum CompressionLevel
    {
        CompressionLevel0 = 0,
        CompressionLevel1 = 1,
        CompressionLevel2 = 2,
        CompressionLevel3 = 3,
        CompressionLevel4 = 4,
        CompressionLevel5 = 5,
        CompressionLevel6 = 6,
        CompressionLevel7 = 7,
        CompressionLevel8 = 8,
        CompressionLevel9 = 9
    }
}
