/*
 * Turns the public JpegQualityLevel and CompressionLevel settings into the JpegQualityCode and
 * CompressionCode values using explicit switch statements, with one case per level from 0 to 9.
 * Each level maps to the code whose name carries the same number. A value outside the ten named
 * members, such as an integer 10 cast to the enum, reaches the default branch and raises
 * ArgumentException.
 */
using System;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Data
{
    ///<summary>Extend JpegQualityLevel and CompressionLevel.</summary>
    internal static class DataExtensions
    {
        
        /** <summary>Converts JpegQualityLevel into JpegQualityCode.</summary>
            <param name="level">The value to be converted.</param>
            <returns>The converted value.</returns>*/
        public static JpegQualityCode GetCode(this JpegQualityLevel level)
        {
            // The mapping goes by member name rather than by numeric cast, so JpegQualityCode
            // values need not share the level's integer; a new level needs its own case here or it
            // will throw.
            switch (level)
            {
                case JpegQualityLevel.JpegLevel0:
                    return JpegQualityCode.JpegQualityLevel0;
                case JpegQualityLevel.JpegLevel1:
                    return JpegQualityCode.JpegQualityLevel1;
                case JpegQualityLevel.JpegLevel2:
                    return JpegQualityCode.JpegQualityLevel2;
                case JpegQualityLevel.JpegLevel3:
                    return JpegQualityCode.JpegQualityLevel3;
                case JpegQualityLevel.JpegLevel4:
                    return JpegQualityCode.JpegQualityLevel4;
                case JpegQualityLevel.JpegLevel5:
                    return JpegQualityCode.JpegQualityLevel5;
                // JpegLevel6 is the default of EncodingsConfiguration.JpegQualityLevel, so an
                // unchanged configuration yields JpegQualityLevel6.
                case JpegQualityLevel.JpegLevel6:
                    return JpegQualityCode.JpegQualityLevel6;
                case JpegQualityLevel.JpegLevel7:
                    return JpegQualityCode.JpegQualityLevel7;
                case JpegQualityLevel.JpegLevel8:
                    return JpegQualityCode.JpegQualityLevel8;
                case JpegQualityLevel.JpegLevel9:
                    return JpegQualityCode.JpegQualityLevel9;
                // Only reachable for values cast from integers outside 0–9, because an enum
                // variable can hold any value of its underlying type; the message is just the
                // parameter name.
                default:
                    throw new ArgumentException("level");
            }
        }

        /** <summary>Converts CompressionLevel into CompressionCode.</summary>
            <param name="level">The value to be converted.</param>
            <returns>The converted value.</returns>*/
        public static CompressionCode GetCode(this CompressionLevel level)
        {
            // Same name-to-name pattern as the JPEG mapping, so the CompressionCode values are
            // free to differ numerically from the level.
            switch (level)
            {
                case CompressionLevel.CompressionLevel0:
                    return CompressionCode.CompressionLevel0;
                case CompressionLevel.CompressionLevel1:
                    return CompressionCode.CompressionLevel1;
                case CompressionLevel.CompressionLevel2:
                    return CompressionCode.CompressionLevel2;
                case CompressionLevel.CompressionLevel3:
                    return CompressionCode.CompressionLevel3;
                case CompressionLevel.CompressionLevel4:
                    return CompressionCode.CompressionLevel4;
                case CompressionLevel.CompressionLevel5:
                    return CompressionCode.CompressionLevel5;
                // CompressionLevel6 is the default of EncodingsConfiguration.CompressionLevel.
                case CompressionLevel.CompressionLevel6:
                    return CompressionCode.CompressionLevel6;
                case CompressionLevel.CompressionLevel7:
                    return CompressionCode.CompressionLevel7;
                case CompressionLevel.CompressionLevel8:
                    return CompressionCode.CompressionLevel8;
                case CompressionLevel.CompressionLevel9:
                    return CompressionCode.CompressionLevel9;
                default:
                    // Hit only by an out-of-range cast value, for example (CompressionLevel)12,
                    // which matches no case.
                    throw new ArgumentException("level");
            }
        }
    }
}
