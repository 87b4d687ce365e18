namespace GalreRo.RemoteCoreSDK.Viewer.WPF
{
	/// <summary>
	/// Provides a class intended as an argument for RequestingPassword event of the RCViewerCore class.
	/// </summary>
	public class PasswordRequestedEventArgs : RequestPasswordEventArgs
	{
		/// <summary>
		/// Provides the state whether password requesting operation is canceled.
		/// </summary>
		public bool Cancel {get; set;}
	}
}
