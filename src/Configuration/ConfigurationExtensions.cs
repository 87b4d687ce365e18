namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Configuration
{
    /// <summary>Provide methods to easily read and put viewer configuration.</summary>
    public static class ConfigurationExtensions
    {
        /** <summary>Apply specific configuration to control.</summary>
            <param name="ctrl">The RemoteDesktopControl to apply the configuration to.</param>
            <param name="conf">The configuration to apply to the control.</param> */
        public static void ApplyConfiguration(this RemoteDesktopControl ctrl, ViewerConfiguration conf)
        {
            //Connection configuration----------------------------------------------------------
            ctrl.RemoteHostAddress = conf?.ConnectionConfiguration?.HostAddress ?? ctrl.RemoteHostAddress;
            // Each setting falls back to the control's current value when the configuration or its
            // section is null, so a partial configuration changes only what it supplies.
            ctrl.Port = conf?.ConnectionConfiguration?.HostPort ?? ctrl.Port;
            ctrl.ConnectionMode = conf?.ConnectionConfiguration?.ConnectionMode ?? ctrl.ConnectionMode;

            //Encoding configuration------------------------------------------------------------
            ctrl.AllowCopyRect = conf?.EncodingsConfiguration?.AllowCopyRect ?? ctrl.AllowCopyRect;
            ctrl.AllowJPEG = conf?.EncodingsConfiguration?.AllowJpeg ?? ctrl.AllowJPEG;
            ctrl.JpegQualityLevel =
                conf?.EncodingsConfiguration?.JpegQualityLevel ?? ctrl.JpegQualityLevel;
            ctrl.CustomCompressionLevelEnabled =
                conf?.EncodingsConfiguration?.AllowCompression ?? ctrl.CustomCompressionLevelEnabled;
            ctrl.CustomCompressionLevel = conf?.EncodingsConfiguration?.CompressionLevel ??
                                          ctrl.CustomCompressionLevel;
            // Value-type members such as this one are never null once their section exists, so a
            // section that is present always overwrites every field it holds.
            ctrl.PixelFormat = conf?.EncodingsConfiguration?.BppType ?? ctrl.PixelFormat;
            ctrl.PreferredEncoding = conf?.EncodingsConfiguration?.Encoding ?? ctrl.PreferredEncoding;

            //Session configuration-------------------------------------------------------------
            var sessionConfig = conf?.SessionConfiguration;
            // The section is read once, so every session line falls back on the same null check.
            ctrl.ForceFullUpdateRequests = sessionConfig?.ForceFullUpdate ?? ctrl.ForceFullUpdateRequests;
            ctrl.UpdateRequestsDelay = sessionConfig?.UpdateDelay ?? ctrl.UpdateRequestsDelay;
            ctrl.TightSecurityEnabled = sessionConfig?.TightExtensionsEnabled ?? ctrl.TightSecurityEnabled;
            ctrl.IsSessionShared = sessionConfig?.IsSessionShared ?? ctrl.IsSessionShared;
            ctrl.IsAutoScale = sessionConfig?.IsAutoScaled ?? ctrl.IsAutoScale;
            // This is applied after IsAutoScale, so both values are set in the order the control
            // receives them.
            ctrl.Scale = sessionConfig?.Scale ?? ctrl.Scale;
            ctrl.IgnoreInput = sessionConfig?.IgnoreInput ?? ctrl.IgnoreInput;

            //Cursor configuration--------------------------------------------------------------
            ctrl.CursorTrackingMode = conf?.CursorSettings?.CursorTrackingMode ?? ctrl.CursorTrackingMode;
        }

        ///<summary>Create instance of ViewerConfiguration from RemoteDesktopControl.</summary>
        ///<param name="ctrl">The RemoteDesktopControl which configuration should get created of.
        ///                   See Remark for more details.</param>
        ///<returns>The ViewerConfiguration object created from the RemoteDesktopControl.</returns>
        ///<remarks>
        ///1. The RemoteDesktopControl has to be fully loaded and connected already.
        ///2. If it is not loaded or connected the config values will be incomplete.
        ///3. In case of 2. the values of the object will be null or have default values,
        ///   depending on action.
        ///</remarks>
        public static ViewerConfiguration GetConfiguration(this RemoteDesktopControl ctrl)
        {
            // The nested initializers fill the sub-objects that the constructor already created
            // instead of replacing them, and every field is copied from the control even when the
            // control is not yet loaded.
            return new ViewerConfiguration
            {
                ConnectionConfiguration =
                {
                    HostAddress = ctrl.RemoteHostAddress,
                    HostPort = ctrl.Port,
                    ConnectionMode = ctrl.ConnectionMode
                },
                EncodingsConfiguration =
                {
                    AllowCopyRect = ctrl.AllowCopyRect,
                    AllowJpeg = ctrl.AllowJPEG,
                    JpegQualityLevel = ctrl.JpegQualityLevel,
                    AllowCompression = ctrl.CustomCompressionLevelEnabled,
                    CompressionLevel = ctrl.CustomCompressionLevel,
                    BppType = ctrl.PixelFormat,
                    Encoding = ctrl.PreferredEncoding
                },
                SessionConfiguration =
                {
                    ForceFullUpdate = ctrl.ForceFullUpdateRequests,
                    IgnoreInput = ctrl.IgnoreInput,
                    IsAutoScaled = ctrl.IsAutoScale,
                    IsSessionShared = ctrl.IsSessionShared,
                    Scale = ctrl.Scale,
                    TightExtensionsEnabled = ctrl.TightSecurityEnabled,
                    UpdateDelay = ctrl.UpdateRequestsDelay
                },
                CursorSettings =
                {
                    CursorTrackingMode = ctrl.CursorTrackingMode
                }
            };
        }
    }
}
