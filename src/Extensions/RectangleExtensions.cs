using System.Windows;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Extensions
{

    ///<summary>Extends the System.Drawing.Rectangle.</summary>
    internal static class RectangleExtensions
    {

        /** <summary>Transforms a 'System.Drawing.Rectangle' into a 'System.Windows.Int32Rect'.</summary>
            <param name="rect">The 'System.Drawing.Rectangle' to transform.</param>
            <returns>The transformed 'System.Windows.Int32Rect' - object.</returns> */
        internal static Int32Rect ToWpfRect(this System.Drawing.Rectangle rect)
        {
            // Both types store origin and size in the same int order, so the fields copy one to
            // one without any conversion.
            return new Int32Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
