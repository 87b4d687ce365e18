namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Data
{
    ///<summary>JPEG image quality levels (available only for Tight encoding).</summary>
    public enum JpegQualityLevel
    {
        /// <summary>
        /// These values are continuous from 0 to 9 and match the range of the CompressionLevel
        /// enum.
        /// </summary>
        JpegLevel0 = 0,
        JpegLevel1 = 1,
        JpegLevel2 = 2,
        JpegLevel3 = 3,
        JpegLevel4 = 4,
        JpegLevel5 = 5,
        JpegLevel6 = 6,
        JpegLevel7 = 7,
        JpegLevel8 = 8,
        JpegLevel9 = 9
    }
}
