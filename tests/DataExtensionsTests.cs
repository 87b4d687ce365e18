/*
 * Checks that GetCode turns each JpegQualityLevel and CompressionLevel member into the SDK code of
 * the matching name, and that it throws ArgumentException for the two cast values tried.
 */
using System;
using GalreRo.RemoteCoreSDK.Viewer.WPF.Data;
using Xunit;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Tests
{
    public class DataExtensionsTests
    {
        [Fact]
        public void GetCode_MapsEveryLevelToTheCodeOfItsName_AndRejectsOthers()
        {
            foreach (JpegQualityLevel level in Enum.GetValues(typeof(JpegQualityLevel)))
            {
                // "JpegLevel" in a member's name is swapped for "JpegQualityLevel" before
                // comparing, so a member named JpegLevel3 must give JpegQualityLevel3.
                Assert.Equal(level.ToString().Replace("JpegLevel", "JpegQualityLevel"), level.GetCode().ToString());
            }
            foreach (CompressionLevel level in Enum.GetValues(typeof(CompressionLevel)))
            {
                Assert.Equal(level.ToString(), level.GetCode().ToString());
            }
            // GetCode must throw here rather than return a code.
            Assert.Throws<ArgumentException>(() => ((JpegQualityLevel)10).GetCode());
            Assert.Throws<ArgumentException>(() => ((CompressionLevel)(-1)).GetCode());
        }
    }
}
