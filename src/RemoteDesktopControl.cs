/*
 * Shows a remote desktop session inside a WPF control: a templated Image displays the remote frame
 * buffer, and mouse and keyboard input on the control is sent back to the viewer core.
 * StartCommand creates the core, pushes the settings cached from the dependency properties,
 * subscribes to its events and starts it. Frame updates are copied into a BitmapBuffer on the
 * core's thread, and a 10 ms timer copies changed pixels into a WriteableBitmap on the UI thread.
 * Core events are moved onto the dispatcher and raised again as this control's events; errors,
 * authentication failures and disconnects all end in Clean, which detaches and disposes the core
 * so that a new start is allowed. A second group of methods drives the static ft field's Core for
 * listing, transfer, deletion and folder creation, blocking the caller on OperationFinished after
 * each request.
 */
namespace GalreRo.RemoteCoreSDK.Viewer.WPF
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Sockets;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Threading;
	using System.Threading;

	using GalreRo.RemoteCoreSDK.Input;
	using GalreRo.RemoteCoreSDK.Viewer.Input;
	using GalreRo.RemoteCoreSDK.Viewer.WPF.Data;
	using GalreRo.RemoteCoreSDK.Viewer.WPF.Input;
	using System.Diagnostics;
	using GalreRo.RemoteCoreSDK.Viewer.WPF.Dialogs;
	using GalreRo.RemoteCoreSDK.Viewer.Logging;
	using GalreRo.RemoteCoreSDK.Viewer.FileTransfer.Events;
	using GalreRo.RemoteCoreSDK.Viewer.FileTransfer;
	using GalreRo.RemoteCoreSDK.Viewer.FileTransfer.Data;
	using GalreRo.RemoteCoreSDK.Viewer.FileTransfer.Operations;

	using System.Text;
	using GalreRo.RemoteCoreSDK.Viewer.WPF.Buffer;

	/// <summary>
	/// The control template must contain an Image with this name. OnApplyTemplate throws without
	/// it, and the mouse handlers are attached to that Image.
	/// </summary>
	[TemplatePart(Name = "PART_RemoteDesktopImage", Type = typeof(System.Windows.Controls.Image))]
	public class RemoteDesktopControl : Control, IDisposable
	{
		/// <summary>
		/// WriteLog and Close are given 1 with the host address after a connect, and 2 after an
		/// authentication failure that was not cancelled.
		/// </summary>
		private LOG log = new LOG();

		/// <summary>
		/// Null while no session exists. CanStart refuses to start while it is set, and Clean and
		/// Dispose set it back to null. The Core property returns this same reference.
		/// </summary>
		public IViewerCore _core;
		private bool _isDisposed;

		/// <summary>
		/// Null when no bitmap has been created yet, after Clean clears the source, or when the
		/// source is not a WriteableBitmap, because of the as cast.
		/// </summary>
		protected WriteableBitmap WritableDesktop
		{
			get
			{
				return DesktopBitmapSource as WriteableBitmap;
			}
		}

		/// <summary>
		/// Used both as the initial _port and as the Port property's metadata default, so the field
		/// and the property agree before any change.
		/// </summary>
		private const ushort DefaultPort = 15009;
		/// <summary>
		/// Copied from RemoteHostAddress by AddressChanged. It is read by CanStart and CoreStart,
		/// and it is also used in the title text and the log calls.
		/// </summary>
		private string _hostAddress;
		/// <summary>
		/// Copied from Port by PortChanged. It must start at the same default because WPF does not
		/// call a change callback for the metadata default.
		/// </summary>
		private ushort _port = DefaultPort;
		/// <summary>
		/// Set by RegisterLowLevelHooks and cleared by UnregisterLowLevelHooks. While it is set,
		/// OnIsKeyboardFocusWithinChanged installs and removes the hooks as keyboard focus enters
		/// and leaves the control.
		/// </summary>
		private bool _isLlHookRegistred;
		/// <summary>
		/// A new buffer is made at each Start. FrameBufferUpdatedHandler writes pixels into it from
		/// the core's thread, and OnTimedEvent copies them to the bitmap on the UI thread. Clean
		/// and Dispose dispose it.
		/// </summary>
		private BitmapBuffer _buffer;

		/// <summary>
		/// The controller lives as long as the control. Start gives it the core as its sender, and
		/// CleanCore resets that sender when the session ends.
		/// </summary>
		private readonly MouseController _mouseController = new MouseController();
		private readonly KeyboardController _keyboardController = new KeyboardController();
		/// <summary>
		/// The interval is 10 ms, and Elapsed is raised on a thread-pool thread. Besides driving
		/// bitmap refreshes, Enabled serves as a gate: FrameBufferSizeChangedHandler turns it off
		/// while buffer and bitmap are resized.
		/// </summary>
		private readonly System.Timers.Timer _timer = new System.Timers.Timer(10);
		private System.Windows.Controls.Image _remoteDesktopImagePart;
		/// <summary>
		/// Both sizes stay 0 until the first frame buffer size event, so ChangeScaledSize yields 0
		/// × 0 before then.
		/// </summary>
		private int _remoteFbWidth;
		private int _remoteFbHeight;
        /// <summary>
        /// Static, so every instance of this control shares one value. Start registers it with each
        /// new core, and the file methods below all work through its Core.
        /// </summary>
        public static FileTransferExtension ft = new FileTransferExtension();

		//***************************************************************************
		// Data connection used to upload and download	
		//***************************************************************************

		#region Avaiable Dependency Properties

		private bool _allowCopyRect = true;

		/// <summary>
		/// Set by CustomClEnabledChanged. SetCompressionLevel uses it to choose between the custom
		/// level's code and -1.
		/// </summary>
		private bool _customCompressionLevelEnabled;

		/// <summary>
		/// Tight matches the PreferredEncoding metadata default. The change callback never runs for
		/// a default, so SetCoreSettings relies on this initializer to send the same value the
		/// property reports.
		/// </summary>
		private Encodings _preferredEncoding = Encodings.Tight;

		/// <summary>
		/// CompressionLevel6 matches the CustomCompressionLevel default, for the same reason as the
		/// encoding field above.
		/// </summary>
		private CompressionLevel _customCompressionLevel = CompressionLevel.CompressionLevel6;

		private bool _allowJpeg;

		/// <summary>
		/// JpegLevel6 matches the JpegQualityLevel default, so a core gets the level the property
		/// shows even if it was never changed.
		/// </summary>
		private JpegQualityLevel _jpegQualityLevel = JpegQualityLevel.JpegLevel6;

		/// <summary>
		/// Set when the password prompt is cancelled. OnAuthErrorHandler reads it and clears it, so
		/// reporting is skipped for the one authentication error that follows.
		/// </summary>
		private bool _authEscaped;

		private CursorTrackingMode _cursorTrackingMode;

		private bool _forceFullUpdate;

		/// <summary>
		/// Milliseconds or not, the value is passed as is to DeferUpdateRequests, both live and
		/// from SetCoreSettings.
		/// </summary>
		private int _updateDelay;

		/// <summary>
		/// Passed to SetPixelFormat, live by PixelFormatChangedCallback and at start by
		/// SetCoreSettings.
		/// </summary>
		private BppType _bppType;

		private BppType _lastBppType;

		/// <summary>
		/// True matches the TightSecurityEnabled default. SetCoreSettings is the only place this
		/// value reaches the core.
		/// </summary>
		private bool _enabledTightSecurity = true;

		/// <summary>
		/// Matches the ClipboardEncoding default. As with tight security, SetCoreSettings is the
		/// only place it reaches the core.
		/// </summary>
		private System.Text.Encoding _clipboardEncoding = System.Text.Encoding.Default;

		/// <summary>
		/// Kept so that a core created by a later Start receives the logger given to SetLogger
		/// before it.
		/// </summary>
		private ILogger _logger;

		/// <summary>
		/// Read-only to callers; only this class can set it, through the key.
		/// FrameBufferSizeChangedHandler replaces it with a bitmap of the new size, and Clean sets
		/// it to null.
		/// </summary>
		private static readonly DependencyPropertyKey DesktopBitmapSourcePropertyKey =
			DependencyProperty.RegisterReadOnly("DesktopBitmapSource", typeof(BitmapSource), typeof(RemoteDesktopControl),
				new PropertyMetadata(null));

		public static readonly DependencyProperty DesktopBitmapSourceProperty = DesktopBitmapSourcePropertyKey.DependencyProperty;


		public BitmapSource DesktopBitmapSource
		{
			get { return (BitmapSource)GetValue(DesktopBitmapSourceProperty); }
			private set { SetValue(DesktopBitmapSourcePropertyKey, value); }
		}

		/// <summary>
		/// Read-only. The constructor sets it to a RelayCommand that pairs Start with CanStart.
		/// </summary>
		private static readonly DependencyPropertyKey StartCommandPropertyKey =
			DependencyProperty.RegisterReadOnly("StartCommand", typeof(ICommand), typeof(RemoteDesktopControl),
				new PropertyMetadata(null));

		public static readonly DependencyProperty StartCommandProperty = StartCommandPropertyKey.DependencyProperty;

		public ICommand StartCommand
		{
			get { return (ICommand)GetValue(StartCommandProperty); }
		}

		/// <summary>
		/// Decides whether a session can start, from the connection mode and the source that mode
		/// needs.
		/// </summary>
		private bool CanStart(object o)
		{
			// Only one core exists per control, so a start is refused until Clean or Dispose has
			// released the current core.
			if (_core != null)
			{
				return false;
			}
			switch (ConnectionMode)
			{
				case ConnectionMode.NewConnection:
					if (_hostAddress == null)
					{
						return false;
					}
					// A host address of "  " trims to empty and is refused. Port is a ushort, so
					// only 0 fails the second test.
					return !string.IsNullOrEmpty(_hostAddress.Trim()) && _port > 0;
				case ConnectionMode.Socket:
					// Socket and Stream modes need only their property to be non-null; the address
					// and port are not checked.
					return Socket != null;
				case ConnectionMode.Stream:
					return Stream != null;
				// Any other mode value cannot start.
				default:
					return false;
			}
		}

		/// <summary>
		/// Builds and starts a session. The order matters: settings and the logger reach the core
		/// before it starts, and the handlers are attached before CoreStart.
		/// </summary>
		private void Start(object o)
		{
			// Checked again here, so executing the command directly without CanExecute does
			// nothing when a start is not allowed.
			if (CanStart(o))
			{
				//Debug to avoid the endless buffer error refresh
				_buffer = new BitmapBuffer();

				// _core is still null at this point, so the PauseUpdates callback makes no core
				// call. It only clears a pause left over from an earlier session.
				PauseUpdates = false;

				#region Init core

				// From here until Clean, the control holds this core.
				_core = ViewerCoreFactory.Create();
				_core.SetLogger(_logger);
				// Runs after _core is set, because SetCoreSettings returns early when _core is
				// null.
				SetCoreSettings();
				// The shared ft instance is registered with each new core.
				_core.RegisterExtension(ft);

                #endregion

				//Activate events
				#region Active events
				_core.EventsProvider.FrameBufferSizeChanged += FrameBufferSizeChangedHandler;
				// Every subscription in this block has a matching removal in CleanCore. A handler
				// added here must also be removed there, or it would keep the old core's events
				// attached.
				_core.EventsProvider.FrameBufferUpdated += FrameBufferUpdatedHandler;
				_core.EventsProvider.RequestPassword += RequestPasswordHandler;
				_core.EventsProvider.AuthError += OnAuthErrorHandler;
				_core.EventsProvider.Error += ErrorHandler;
				_core.EventsProvider.Connected += OnConnectEventHandler;
				_core.EventsProvider.Disconnected += OnDisconnectEventHandler;
				_core.EventsProvider.Established += OnEstablishedEventHandler;
				_core.EventsProvider.FrameBufferCaptured += OnCapturedEventHandler;
				_core.EventsProvider.Bell += OnBellEventHandler;
				#endregion

				// The core raises its events from its own thread as soon as it starts, so it is
				// started once they are attached.
				CoreStart();

				// Besides setting the flag, the IsStarted setter clears IsConnected, which in turn
				// clears IsEstablished, and sets titleText to the connecting form.
				IsStarted = true;

				_mouseController.SetSender(_core);
				// The core must also implement IRFBKeyEventsSender, otherwise this cast throws.
				_keyboardController.SetSender((IRFBKeyEventsSender)_core);
				// Clean removes this handler, so repeated sessions do not stack handlers on the
				// shared timer.
				_timer.Elapsed += OnTimedEvent;
				_timer.Start();

				// Gives the image keyboard focus, so that key events reach KeyDown and KeyUp on
				// this control.
				_remoteDesktopImagePart.Focus();
			}
		}

		/// <summary>
		/// Starts the core with the source chosen by ConnectionMode, passing IsSessionShared as the
		/// last argument. A mode outside the three cases starts nothing, although CanStart already
		/// refuses it.
		/// </summary>
		private void CoreStart()
		{
			switch (ConnectionMode)
			{
				case ConnectionMode.NewConnection:
					_core.Start(_hostAddress, _port, IsSessionShared);
					break;
				case ConnectionMode.Socket:
					_core.Start(Socket, IsSessionShared);
					break;
				case ConnectionMode.Stream:
					_core.Start(Stream, IsSessionShared);
					break;
			}
		}

		/// <summary>
		/// Pushes every cached setting into a newly created core. Most of these are also pushed
		/// live by their change callbacks while a core exists.
		/// </summary>
		private void SetCoreSettings()
		{
			if (_core == null)
			{
				return;
			}
			_core.AllowCopyRect(_allowCopyRect);
			_core.SetPreferredEncoding(_preferredEncoding);
			SetCompressionLevel();
			SetJpegQualityLevel();
			SetCursorTrackingMode();
			_core.DeferUpdateRequests(_updateDelay);
			_core.ForceFullUpdateRequests(_forceFullUpdate);
			_core.SetPixelFormat(_bppType);
			// For TightSecurityEnabled and ClipboardEncoding, these two calls are the only place
			// the values reach the core.
			_core.SetTightSecurityEnabled(_enabledTightSecurity);
			_core.SetClipboardEncoding(_clipboardEncoding);
		}

		#region Avaiable Dependency Properties registration

		public bool CustomCompressionLevelEnabled
		{
			get { return (bool)GetValue(CustomCompressionLevelEnabledProperty); }
			set { SetValue(CustomCompressionLevelEnabledProperty, value); }
		}

		// ReSharper disable once InconsistentNaming
		public static readonly DependencyProperty CustomCompressionLevelEnabledProperty =
			DependencyProperty.Register("CustomCompressionLevelEnabled", typeof(bool), typeof(RemoteDesktopControl),
				new PropertyMetadata(false, CustomClEnabledChanged));

		/// <summary>
		/// Stores the flag and reapplies compression, so turning it off sends -1 and turning it on
		/// sends the current custom level's code.
		/// </summary>
		private static void CustomClEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = o as RemoteDesktopControl;
			bool newVal = (bool)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._customCompressionLevelEnabled = newVal;
			control.SetCompressionLevel();
		}

		#endregion
		#region Avaiable Dependency Properties registration

		// ReSharper disable once InconsistentNaming
		public static readonly DependencyProperty CustomCompressionLevelProperty = DependencyProperty.Register(
			"CustomCompressionLevel", typeof(CompressionLevel), typeof(RemoteDesktopControl),
			new PropertyMetadata(CompressionLevel.CompressionLevel6, CustomClChanged, Level10CoerceValueCallback));

		/// <summary>
		/// Used by both CustomCompressionLevel and JpegQualityLevel. It unboxes the enum straight
		/// to int, which relies on both enums having an int underlying type, and returns a value of
		/// the property's own enum. For example, 12 becomes level 9 and -3 becomes level 0.
		/// </summary>
		private static object Level10CoerceValueCallback(DependencyObject dependencyObject, object baseValue)
		{
			int val = (int)baseValue;
			if (val > 9)
			{
				return Enum.ToObject(baseValue.GetType(), 9);
			}
			if (val < 0)
			{
				return Enum.ToObject(baseValue.GetType(), 0);
			}
			return baseValue;
		}

		/// <summary>
		/// By the time this runs, NewValue has already passed Level10CoerceValueCallback, so it
		/// lies in 0..9 and is unboxed as int.
		/// </summary>
		private static void CustomClChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = o as RemoteDesktopControl;
			int newVal = (int)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._customCompressionLevel = (CompressionLevel)newVal;
			control.SetCompressionLevel();
		}

		public CompressionLevel CustomCompressionLevel
		{
			get { return (CompressionLevel)GetValue(CustomCompressionLevelProperty); }
			set { SetValue(CustomCompressionLevelProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration

		// ReSharper disable once InconsistentNaming
		public static readonly DependencyProperty AllowJPEGProperty = DependencyProperty.Register("AllowJPEG",
			typeof(bool), typeof(RemoteDesktopControl), new PropertyMetadata(false, AllowJpegChanged));

		/// <summary>
		/// Stores the flag and reapplies JPEG quality, so the core gets -1 when JPEG is off and the
		/// level's code when it is on.
		/// </summary>
		private static void AllowJpegChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = o as RemoteDesktopControl;
			bool newVal = (bool)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._allowJpeg = newVal;
			control.SetJpegQualityLevel();
		}

		public bool AllowJPEG
		{
			get { return (bool)GetValue(AllowJPEGProperty); }
			set { SetValue(AllowJPEGProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration

		// ReSharper disable once InconsistentNaming
		public static readonly DependencyProperty JpegQualityLevelProperty = DependencyProperty.Register(
			"JpegQualityLevel", typeof(JpegQualityLevel), typeof(RemoteDesktopControl),
			new PropertyMetadata(JpegQualityLevel.JpegLevel6, JpegQualityLevelChanged, Level10CoerceValueCallback));

		/// <summary>
		/// NewValue is already coerced to 0..9. It is stored as the enum and sent through
		/// SetJpegQualityLevel.
		/// </summary>
		private static void JpegQualityLevelChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = o as RemoteDesktopControl;
			int newVal = (int)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._jpegQualityLevel = (JpegQualityLevel)newVal;
			control.SetJpegQualityLevel();
		}


		public JpegQualityLevel JpegQualityLevel
		{
			get { return (JpegQualityLevel)GetValue(JpegQualityLevelProperty); }
			set { SetValue(JpegQualityLevelProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		/// <summary>
		/// TrackLocally is the default. SetCursorTrackingMode only acts once a core exists.
		/// </summary>
		public static readonly DependencyProperty CursorTrackingModeProperty = DependencyProperty.Register("CursorTrackingMode",
			typeof(CursorTrackingMode), typeof(RemoteDesktopControl),
			new PropertyMetadata(CursorTrackingMode.TrackLocally, CursorTrackingModeChanged));

		private static void CursorTrackingModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = o as RemoteDesktopControl;
			CursorTrackingMode newVal = (CursorTrackingMode)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._cursorTrackingMode = newVal;
			control.SetCursorTrackingMode();
		}

		/// <summary>
		/// Maps the mode to two core flags. DontShow sends enable true and ignore true, TrackRemote
		/// sends enable false and ignore true, and TrackLocally sends enable true and ignore false.
		/// </summary>
		private void SetCursorTrackingMode()
		{
			if (_core != null)
			{
				switch (_cursorTrackingMode)
				{
					// A value outside these three cases leaves both core flags untouched.
					default:
						return;
					case CursorTrackingMode.DontShow:
						_core.EnableCursorShapeUpdates(true);
						_core.IgnoreCursorShapeUpdates(true);
						break;
					case CursorTrackingMode.TrackRemote:
						_core.EnableCursorShapeUpdates(false);
						_core.IgnoreCursorShapeUpdates(true);
						break;
					case CursorTrackingMode.TrackLocally:
						_core.EnableCursorShapeUpdates(true);
						_core.IgnoreCursorShapeUpdates(false);
						break;
				}
			}
		}

		public CursorTrackingMode CursorTrackingMode
		{
			get { return (CursorTrackingMode)GetValue(CursorTrackingModeProperty); }
			set { SetValue(CursorTrackingModeProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		/// <summary>
		/// Read only when CoreStart runs, so a change takes effect at the next start.
		/// </summary>
		public static readonly DependencyProperty IsSessionSharedProperty = DependencyProperty.Register("IsSessionShared",
			typeof(bool), typeof(RemoteDesktopControl), new PropertyMetadata(true));

		public bool IsSessionShared
		{
			get { return (bool)GetValue(IsSessionSharedProperty); }
			set { SetValue(IsSessionSharedProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		/// <summary>
		/// Read by CanStart and CoreStart; changing it during a session affects only the next
		/// start.
		/// </summary>
		public static readonly DependencyProperty ConnectionModeProperty = DependencyProperty.Register("ConnectionMode",
			typeof(ConnectionMode), typeof(RemoteDesktopControl),
			new PropertyMetadata(ConnectionMode.NewConnection));

		public ConnectionMode ConnectionMode
		{
			get { return (ConnectionMode)GetValue(ConnectionModeProperty); }
			set { SetValue(ConnectionModeProperty, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port",
			typeof(ushort), typeof(RemoteDesktopControl), new PropertyMetadata(DefaultPort, PortChanged));

		/// <summary>
		/// Casts directly rather than with as, so the callback assumes the owner is always this
		/// control type.
		/// </summary>
		private static void PortChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			((RemoteDesktopControl)o)._port = (ushort)args.NewValue;
		}

		public ushort Port
		{
			get { return (ushort)GetValue(PortProperty); }
			set { SetValue(PortProperty, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty RemoteHostAddressProperty = DependencyProperty.Register("RemoteHostAddress",
			typeof(string), typeof(RemoteDesktopControl), new PropertyMetadata(null, AddressChanged));

		/// <summary>
		/// Stores the new address. null is allowed and makes CanStart refuse NewConnection mode.
		/// </summary>
		private static void AddressChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			((RemoteDesktopControl)o)._hostAddress = (string)args.NewValue;
		}

		public string RemoteHostAddress
		{
			get { return (string)GetValue(RemoteHostAddressProperty); }
			set { SetValue(RemoteHostAddressProperty, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		/// <summary>
		/// Used only in Socket mode, and passed to the core as it is.
		/// </summary>
		public static readonly DependencyProperty SocketProperty = DependencyProperty.Register("Socket",
			typeof(Socket), typeof(RemoteDesktopControl), new PropertyMetadata(null));

		public Socket Socket
		{
			get { return (Socket)GetValue(SocketProperty); }
			set { SetValue(SocketProperty, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		/// <summary>
		/// Used only in Stream mode, and passed to the core as it is.
		/// </summary>
		public static readonly DependencyProperty StreamProperty = DependencyProperty.Register("Stream",
			typeof(System.IO.Stream), typeof(RemoteDesktopControl), new PropertyMetadata(null));

		public System.IO.Stream Stream
		{
			get { return (System.IO.Stream)GetValue(StreamProperty); }
			set { SetValue(StreamProperty, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		private static readonly DependencyPropertyKey IsStartedPropertyKey =
			DependencyProperty.RegisterReadOnly("IsStarted", typeof(bool), typeof(RemoteDesktopControl), new PropertyMetadata(false));

		public static readonly DependencyProperty IsStartedProperty = IsStartedPropertyKey.DependencyProperty;

		/// <summary>
		/// True from Start until Clean.
		/// </summary>
		public bool IsStarted
		{
			get { return (bool)GetValue(IsStartedProperty); }
			private set
			{
				IsConnected = false;
				// For an address "desk1" the title becomes "desk1 (Connecting...)". The title is
				// written on every set, including Clean's set to false.
				titleText = _hostAddress + " (Connecting...)";
				SetValue(IsStartedPropertyKey, value);
			}
		}

		#endregion

		#region Avaiable Dependency Properties registration
		private static readonly DependencyPropertyKey IsConnectedPropertyKey =
			DependencyProperty.RegisterReadOnly("IsConnected", typeof(bool), typeof(RemoteDesktopControl),
				new PropertyMetadata(false));

		public static readonly DependencyProperty IsConnectedProperty = IsConnectedPropertyKey.DependencyProperty;

		/// <summary>
		/// Setting it cascades: IsEstablished becomes false before the new value is stored.
		/// </summary>
		public bool IsConnected
		{
			get { return (bool)GetValue(IsConnectedProperty); }
			private set
			{
				IsEstablished = false;
				SetValue(IsConnectedPropertyKey, value);
			}
		}

		#endregion

		#region Avaiable Dependency Properties registration
		private static readonly DependencyPropertyKey titleTextPropertyKey =
			DependencyProperty.RegisterReadOnly("titleText", typeof(string), typeof(RemoteDesktopControl),
				new PropertyMetadata(null));

		public static readonly DependencyProperty titleTextProperty = titleTextPropertyKey.DependencyProperty;

		/// <summary>
		/// Written by the IsStarted setter and again in the posted connect callback.
		/// </summary>
		public string titleText
		{
			get { return (string)GetValue(titleTextProperty); }
			private set { SetValue(titleTextPropertyKey, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		private static readonly DependencyPropertyKey IsEstablishedPropertyKey =
			DependencyProperty.RegisterReadOnly("IsEstablished", typeof(bool), typeof(RemoteDesktopControl),
				new PropertyMetadata(false));

		public static readonly DependencyProperty IsEstablishedProperty = IsEstablishedPropertyKey.DependencyProperty;

		public bool IsEstablished
		{
			get { return (bool)GetValue(IsEstablishedProperty); }
			private set { SetValue(IsEstablishedPropertyKey, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		/// <summary>
		/// A percentage, defaulting to 100, that is limited to 1..400 by coercion.
		/// </summary>
		public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale",
			typeof(int), typeof(RemoteDesktopControl),
			new PropertyMetadata(100, ScaleChangedCallback, ScaleCoerceValueCallback));

		/// <summary>
		/// 500 becomes 400, while 0 and -20 become 1; values in range are returned unchanged.
		/// </summary>
		private static object ScaleCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
		{
			int value = (int)baseValue;
			if (value > 400)
			{
				return 400;
			}
			if (value < 1)
			{
				return 1;
			}
			return baseValue;
		}

		public int Scale
		{
			get { return (int)GetValue(ScaleProperty); }
			set { SetValue(ScaleProperty, value); }
		}

		private static void ScaleChangedCallback(DependencyObject dpObj, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = dpObj as RemoteDesktopControl;
			if (control != null)
			{
				control.ChangeScaledSize();
			}
		}

		/// <summary>
		/// With Scale 150 and a 1920 × 1080 frame buffer, the ratio is 1.5, so ScaledWidth becomes
		/// 2880 and ScaledHeight 1620.
		/// </summary>
		private void ChangeScaledSize()
		{
			double ratio = Scale / 100.0;
			ScaledWidth = ratio * _remoteFbWidth;
			ScaledHeight = ratio * _remoteFbHeight;
		}

		#endregion

		#region Avaiable Dependency Properties registration
		private static readonly DependencyPropertyKey ScaledWidthPropertyKey = DependencyProperty.RegisterReadOnly("ScaledWidth",
			typeof(double), typeof(RemoteDesktopControl), new PropertyMetadata(0.0));

		public static readonly DependencyProperty ScaledWidthProperty = ScaledWidthPropertyKey.DependencyProperty;

		public double ScaledWidth
		{
			get { return (double)GetValue(ScaledWidthProperty); }
			private set { SetValue(ScaledWidthPropertyKey, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		private static readonly DependencyPropertyKey ScaledHeightPropertyKey = DependencyProperty.RegisterReadOnly("ScaledHeight",
			typeof(double), typeof(RemoteDesktopControl), new PropertyMetadata(0.0));

		public static readonly DependencyProperty ScaledHeightProperty = ScaledHeightPropertyKey.DependencyProperty;

		public double ScaledHeight
		{
			get { return (double)GetValue(ScaledHeightProperty); }
			private set { SetValue(ScaledHeightPropertyKey, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty IgnoreInputProperty = DependencyProperty.Register("IgnoreInput",
			typeof(bool), typeof(RemoteDesktopControl), new PropertyMetadata(false, IgnoreInputChangedCallback));

		/// <summary>
		/// Blocks or unblocks both input controllers together. The controllers are kept across
		/// sessions, so the block outlives a session.
		/// </summary>
		private static void IgnoreInputChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = depObj as RemoteDesktopControl;
			bool newVal = (bool)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._keyboardController.IsBlocked = newVal;
			control._mouseController.IsBlocked = newVal;
		}

		public bool IgnoreInput
		{
			get { return (bool)GetValue(IgnoreInputProperty); }
			set { SetValue(IgnoreInputProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty PauseUpdatesProperty = DependencyProperty.Register("PauseUpdates",
			typeof(bool), typeof(RemoteDesktopControl), new PropertyMetadata(false, PauseUpdatesChangedCallback));

		/// <summary>
		/// True stops updates in the core. False resumes them and then asks the core to refresh the
		/// frame buffer, in that order.
		/// </summary>
		private static void PauseUpdatesChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = depObj as RemoteDesktopControl;
			bool newVal = (bool)args.NewValue;
			// Without a core only the property changes; Start sets it back to false before
			// creating a core.
			if (control?._core != null)
			{
				if (newVal)
				{
					control._core.StopUpdating();
				}
				else
				{
					control._core.ResumeUpdating();
					control._core.RefreshFrameBuffer();
				}
			}
		}

		public bool PauseUpdates
		{
			get { return (bool)GetValue(PauseUpdatesProperty); }
			set { SetValue(PauseUpdatesProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty AllowCopyRectProperty = DependencyProperty.Register("AllowCopyRect",
			typeof(bool), typeof(RemoteDesktopControl), new PropertyMetadata(true, AllowCopyRectChangedCallback));

		private static void AllowCopyRectChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = o as RemoteDesktopControl;
			bool newVal = (bool)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._allowCopyRect = newVal;
			// When no session exists, only the field changes, and SetCoreSettings sends it at the
			// next start.
			control._core?.AllowCopyRect(newVal);
		}

		public bool AllowCopyRect
		{
			get { return (bool)GetValue(AllowCopyRectProperty); }
			set { SetValue(AllowCopyRectProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty PreferredEncodingProperty = DependencyProperty.Register("PreferredEncoding",
			typeof(Encodings), typeof(RemoteDesktopControl),
			new PropertyMetadata(Encodings.Tight, PreferredEncodingChangedCallback));

		private static void PreferredEncodingChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = o as RemoteDesktopControl;
			Encodings newVal = (Encodings)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._preferredEncoding = newVal;
			// As with copy-rect, the core receives the value now if it exists, otherwise at the
			// next start.
			control._core?.SetPreferredEncoding(newVal);
		}

		public Encodings PreferredEncoding
		{
			get { return (Encodings)GetValue(PreferredEncodingProperty); }
			set { SetValue(PreferredEncodingProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration

		/// <summary>
		/// Sends the custom level's code when custom compression is on; otherwise it sends the
		/// value -1 cast to CompressionCode.
		/// </summary>
		private void SetCompressionLevel()
		{
			CompressionCode compressionCode = _customCompressionLevelEnabled
				? _customCompressionLevel.GetCode()
				: (CompressionCode)(-1);
			_core?.SetCompression(compressionCode);
		}

		#endregion

		#region Avaiable Dependency Properties registration
		/// <summary>
		/// Sends the JPEG level's code when JPEG is allowed, otherwise -1 cast to JpegQualityCode.
		/// Without a core the call is skipped.
		/// </summary>
		private void SetJpegQualityLevel()
		{
			JpegQualityCode jpegQC = _allowJpeg
				? _jpegQualityLevel.GetCode()
				: (JpegQualityCode)(-1);
			_core?.SetJpegQuality(jpegQC);
		}

		#endregion
		#region Avaiable Dependency Properties registration
		/// <summary>
		/// Filled from the core on connect and cleared to empty on disconnect, both on the UI
		/// thread.
		/// </summary>
		private static readonly DependencyPropertyKey RemoteDesktopNamePropertyKey =
			DependencyProperty.RegisterReadOnly("RemoteDesktopName", typeof(string), typeof(RemoteDesktopControl),
				new PropertyMetadata(null));

		public static readonly DependencyProperty RemoteDesktopNameProperty = RemoteDesktopNamePropertyKey.DependencyProperty;

		public string RemoteDesktopName
		{
			get { return (string)GetValue(RemoteDesktopNameProperty); }
			private set { SetValue(RemoteDesktopNamePropertyKey, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		/// <summary>
		/// Set and cleared at the same points as RemoteDesktopName.
		/// </summary>
		private static readonly DependencyPropertyKey ProtocolStringPropertyKey = DependencyProperty.RegisterReadOnly("ProtocolString",
			typeof(string), typeof(RemoteDesktopControl), new PropertyMetadata(null));

		public static readonly DependencyProperty ProtocolStringProperty = ProtocolStringPropertyKey.DependencyProperty;

		public string ProtocolString
		{
			get { return (string)GetValue(ProtocolStringProperty); }
			private set { SetValue(ProtocolStringPropertyKey, value); }
		}

		#endregion

		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty IsAutoScaleProperty = DependencyProperty.Register("IsAutoScale",
			typeof(bool), typeof(RemoteDesktopControl), new PropertyMetadata(false));

		public bool IsAutoScale
		{
			get { return (bool)GetValue(IsAutoScaleProperty); }
			set { SetValue(IsAutoScaleProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty ForceFullUpdateRequestsProperty = DependencyProperty.Register("ForceFullUpdateRequests",
			typeof(bool), typeof(RemoteDesktopControl), new PropertyMetadata(false, ForceFullUpdateRequestChangedCallback));

		private static void ForceFullUpdateRequestChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = depObj as RemoteDesktopControl;
			bool newVal = (bool)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._forceFullUpdate = newVal;
			// Applied at once when a core exists, and at start otherwise.
			control._core?.ForceFullUpdateRequests(newVal);
		}

		public bool ForceFullUpdateRequests
		{
			get { return (bool)GetValue(ForceFullUpdateRequestsProperty); }
			set { SetValue(ForceFullUpdateRequestsProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty UpdateRequestsDelayProperty = DependencyProperty.Register("UpdateRequestsDelay",
			typeof(int), typeof(RemoteDesktopControl), new PropertyMetadata(0, UpdateTimeoutChangedCallback));

		private static void UpdateTimeoutChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = depObj as RemoteDesktopControl;
			int newVal = (int)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._updateDelay = newVal;
			// Sent to the core's DeferUpdateRequests without any range check.
			control._core?.DeferUpdateRequests(newVal);
		}

		public int UpdateRequestsDelay
		{
			get { return (int)GetValue(UpdateRequestsDelayProperty); }
			set { SetValue(UpdateRequestsDelayProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty PixelFormatProperty = DependencyProperty.Register("PixelFormat",
			typeof(BppType), typeof(RemoteDesktopControl),
			new PropertyMetadata(default(BppType), PixelFormatChangedCallback));

		private static void PixelFormatChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = depObj as RemoteDesktopControl;
			BppType newVal = (BppType)args.NewValue;
			if (control == null)
			{
				return;
			}
			control._bppType = newVal;
			// Only the core receives the format; the bitmap format is chosen later from
			// BitsPerPixel in the size-changed event.
			control._core?.SetPixelFormat(newVal);
		}

		public BppType PixelFormat
		{
			get { return (BppType)GetValue(PixelFormatProperty); }
			set { SetValue(PixelFormatProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty ClipboardEncodingProperty = DependencyProperty.Register("ClipboardEncoding",
			typeof(Encoding), typeof(RemoteDesktopControl), new PropertyMetadata(Encoding.Default, ClipboardEncodingChangedCallback));

		private static void ClipboardEncodingChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = depObj as RemoteDesktopControl;
			Encoding newVal = (Encoding)args.NewValue;
			if (control == null)
			{
				return;
			}
			// Only the field is updated; SetCoreSettings passes it on at the next start.
			control._clipboardEncoding = newVal;
		}

		public Encoding ClipboardEncoding
		{
			get { return (Encoding)GetValue(ClipboardEncodingProperty); }
			set { SetValue(ClipboardEncodingProperty, value); }
		}

		#endregion
		#region Avaiable Dependency Properties registration
		public static readonly DependencyProperty TightSecurityEnabledProperty = DependencyProperty.Register("TightSecurityEnabled",
			typeof(bool), typeof(RemoteDesktopControl), new PropertyMetadata(true, TightSecurityEnabledChangedCallback));

		private static void TightSecurityEnabledChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
		{
			RemoteDesktopControl control = depObj as RemoteDesktopControl;
			bool newVal = (bool)args.NewValue;
			if (control == null)
			{
				return;
			}
			// Only the field is updated; SetCoreSettings passes it on at the next start.
			control._enabledTightSecurity = newVal;
		}


		public bool TightSecurityEnabled
		{
			get { return (bool)GetValue(TightSecurityEnabledProperty); }
			set { SetValue(TightSecurityEnabledProperty, value); }
		}

		#endregion
		#endregion

		#region Avaiable Routed Events Handlers


		/// <summary>
		/// When any handler is attached, it replaces the built-in authentication dialog.
		/// </summary>
		public event EventHandler<PasswordRequestedEventArgs> PasswordRequested;

		public event EventHandler<ErrorEventArgs> AuthenticationError;

		/// <summary>
		/// Called by the core when it needs a password. Both branches use Dispatcher.Invoke, which
		/// blocks, so args.Password is already set when this handler returns.
		/// </summary>
		private void RequestPasswordHandler(object o, RequestPasswordEventArgs args)
		{
			EventHandler<PasswordRequestedEventArgs> requested = PasswordRequested;
			if (requested != null)
			{
				Dispatcher.Invoke((Action)(() =>
				{
					PasswordRequestedEventArgs requestedArgs = new PasswordRequestedEventArgs();
					requested(this, requestedArgs);
					// A handler that leaves Password null yields an empty string. A handler's
					// Cancel flag is kept in _authEscaped.
					args.Password = requestedArgs.Password ?? string.Empty;
					_authEscaped = requestedArgs.Cancel;
				}));
			}
			else
			{
				Dispatcher.Invoke((Action)(() =>
				{
					AuthenticationDialog authDialog = new AuthenticationDialog();
					// With address "desk1" and the default port, the dialog shows "desk1::15009";
					// with no address it shows "::15009".
					authDialog.HostName = (RemoteHostAddress ?? string.Empty) + "::" + Port;
					// Owned by the application's main window, so the dialog is modal to it.
					authDialog.Owner = Application.Current.MainWindow;
					// As in the branch above, a cancelled prompt is remembered for the authentication
					// error that follows.
					_authEscaped = authDialog.ShowDialog() != true;
					args.Password = _authEscaped ? string.Empty : authDialog.Password;
				}));
			}
		}

		public event EventHandler<ErrorEventArgs> Error;

		public event EventHandler Connect;

		/// <summary>
		/// Runs on the thread that raises Connected. The name and protocol are read there, and only
		/// the property writes are posted to the UI thread.
		/// </summary>
		private void OnConnectEventHandler(object sender, EventArgs args)
		{
			string name = _core.GetRemoteDesktopName();
			string protocolString = _core.GetProtocolString();
			Dispatcher.BeginInvoke((Action)(() =>
			{
				RemoteDesktopName = name;
				ProtocolString = protocolString;
			}));

			EventHandler connect = Connect;
			if (connect != null)
			{
				// The Connect subscribers, logging and status updates are all posted together and
				// run on the UI thread.
				Dispatcher.BeginInvoke((Action)(() =>
				{
					connect(this, args);

					log.MakeLogFile();
					log.WriteLog(1, _hostAddress);
					log.Close(1, _hostAddress);
					IsConnected = true;
					titleText = _hostAddress + " (Connected)";

				}));
			}
		}

		public event EventHandler Disconnect;

		/// <summary>
		/// Posts the Established subscribers and the IsEstablished update to the UI thread.
		/// </summary>
		private void OnEstablishedEventHandler(object sender, EventArgs args)
		{
			EventHandler established = Established;
			if (established != null)
			{
				Dispatcher.BeginInvoke((Action)(() =>
				{
					established(this, args);
					IsEstablished = true;
				}));
			}
		}



		public event EventHandler Established;

		public event EventHandler<FrameBufferCapturedEventArgs> Captured;

		public event EventHandler Bell;

		/// <summary>
		/// Unlike the other events, Captured is raised directly on the calling thread without the
		/// dispatcher, so subscribers that touch UI elements must marshal the work themselves.
		/// </summary>
		private void OnCapturedEventHandler(object sender, FrameBufferCapturedEventArgs args)
		{
			Captured?.Invoke(this, args);
		}

		//Delet the name and the protocol info that appeared on the program when it exits!

		private void OnDisconnectEventHandler(object sender, EventArgs args)
		{
			// Clean is queued before the Disconnect subscribers at the same priority, and the
			// dispatcher runs them in order. By the time subscribers run, _core is null and
			// IsStarted is false.
			Dispatcher.BeginInvoke((Action)(() =>
			{
				RemoteDesktopName = string.Empty;
				ProtocolString = string.Empty;
				Clean();
			}));
			EventHandler disconnect = Disconnect;
			if (disconnect != null)
			{
				Dispatcher.BeginInvoke((Action)(() =>
				{
					disconnect(this, args);
					IsConnected = false;
				}));
			}
		}



		#endregion

		/// <summary>
		/// Ends a session in a fixed order: the timer stops first, so no refresh writes during
		/// teardown. Events are detached while _core is still set, then the core is disposed and
		/// released, which lets CanStart allow a new start.
		/// </summary>
		private void Clean()
		{
			_timer.Elapsed -= OnTimedEvent;
			_timer.Stop();
			CleanCore();
			// The image is cleared, so the last frame is not left on screen.
			DesktopBitmapSource = null;
			((IDisposable)_core)?.Dispose();
			_core = null;
			IsStarted = false;
			_buffer?.Dispose();
		}

		//Deactivate all the events!
		private void CleanCore()
		{
			// The senders are reset even when no core exists, so input stops reaching an old core.
			_keyboardController.ResetSender();
			_mouseController.ResetSender();
			// The events below can only be detached while the core is known, so Clean calls this
			// before nulling _core.
			if (_core == null)
			{
				return;
			}
			_core.EventsProvider.FrameBufferSizeChanged -= FrameBufferSizeChangedHandler;
			_core.EventsProvider.FrameBufferUpdated -= FrameBufferUpdatedHandler;
			_core.EventsProvider.RequestPassword -= RequestPasswordHandler;
			_core.EventsProvider.AuthError -= OnAuthErrorHandler;
			_core.EventsProvider.Error -= ErrorHandler;
			_core.EventsProvider.Connected -= OnConnectEventHandler;
			_core.EventsProvider.Disconnected -= OnDisconnectEventHandler;
			_core.EventsProvider.Established -= OnEstablishedEventHandler;
			_core.EventsProvider.FrameBufferCaptured -= OnCapturedEventHandler;
			_core.EventsProvider.Bell -= OnBellEventHandler;
		}

		private void OnBellEventHandler(object sender, EventArgs args)
		{
			// Copied to a local before the null check and posted to the UI thread, like the other
			// forwarded events.
			EventHandler bell = Bell;
			if (bell != null)
			{
				Dispatcher.BeginInvoke((Action)(() =>
				{
					bell(this, args);
				}));
			}
		}

		/// <summary>
		/// Read-only view of _core, null outside a session.
		/// </summary>
		public IViewerCore Core
		{
			get { return _core; }
		}

		/// <summary>
		/// Runs Dispose(true) and then suppresses finalization, since managed cleanup has already
		/// happened.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Makes repeated Dispose calls harmless.
			if (_isDisposed)
			{
				return;
			}
			_isDisposed = true;
			// Only the explicit Dispose path touches managed objects; the finalizer path only
			// marks the instance as disposed.
			if (disposing)
			{
				_timer?.Dispose();
				CleanCore();
				((IDisposable)_core)?.Dispose();
				_core = null;
				_keyboardController?.Dispose();
				_buffer?.Dispose();
			}
		}

		/// <summary>
		/// Passes false, so no managed members are touched during finalization.
		/// </summary>
		~RemoteDesktopControl()
		{
			Dispose(false);
		}

		#region Avaiable handlers

		#region Avaiable methods

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The part must be an Image. A missing part, or one of another type, gives null and
			// the method throws.
			_remoteDesktopImagePart = GetTemplateChild("PART_RemoteDesktopImage") as Image;
			if (_remoteDesktopImagePart == null)
			{
				throw new NullReferenceException("Remote desktop image template's part is not available");
			}
			// Attaches the input handlers once per template application.
			AttachEventsToRemoteDesktopImage();
		}

		#endregion

		/// <summary>
		/// Installs the hooks now and sets the flag, so focus changes then keep reinstalling and
		/// removing them.
		/// </summary>
		public void RegisterLowLevelHooks()
		{
			RegisterLlHooksInternal();
			_isLlHookRegistred = true;
		}

		/// <summary>
		/// Works before or during a session: it is stored for later cores and forwarded to the
		/// current one if there is one.
		/// </summary>
		public void SetLogger(ILogger logger)
		{
			_logger = logger;
			_core?.SetLogger(_logger);
		}

		/// <summary>
		/// Removes the hooks and clears the flag, so focus changes no longer touch them.
		/// </summary>
		public void UnregisterLowLevelHooks()
		{
			UnregisterLlHooksInternal();
			_isLlHookRegistred = false;
		}

		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
		{
			if (_isLlHookRegistred)
			{
				// With hooks enabled, they are active only while keyboard focus is inside the
				// control.
				if ((bool)e.NewValue)
				{
					RegisterLlHooksInternal();
				}
				else
				{
					UnregisterLlHooksInternal();
				}
			}
			else if (!(bool)e.NewValue)
			{
				// Without hooks, losing focus tells the keyboard controller, and what it does with
				// that is its own concern.
				_keyboardController.FocusLoss();
			}
			base.OnIsKeyboardFocusWithinChanged(e);
		}

		/// <summary>
		/// Timer callback on a thread-pool thread. It copies changed buffer pixels into the bitmap
		/// on the UI thread.
		/// </summary>
		private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
		{
			// This first check, made off the UI thread, avoids a dispatcher call every 10 ms when
			// nothing changed.
			if (_buffer == null || _buffer.IsChanged)
			{
				Dispatcher.Invoke((Action)(() =>
				 {
					 // Checked again on the UI thread, because the buffer can change between the
					 // first check and the time the queued call runs.
					 if (_buffer == null || !_buffer.IsChanged)
					 {
						 return;
					 }
					 // Nothing is written while a resize has the timer disabled, or before any
					 // bitmap exists, so pixels from one size never go into a bitmap of another
					 // size.
					 if (_timer.Enabled && WritableDesktop != null)
					 {
						 WriteableBitmap wb = WritableDesktop;
						 _buffer.WritePixelsToBitmapSource(wb);
					 }
				 }), DispatcherPriority.Normal);
			}
		}

		/// <summary>
		/// Runs on the core's thread and only fills the buffer. The bitmap is updated later by
		/// OnTimedEvent.
		/// </summary>
		private void FrameBufferUpdatedHandler(object sender, FrameBufferUpdatedEventArgs args)
		{
			// Rectangles that arrive during a resize, or after Clean stopped the timer, are
			// dropped.
			if (!_timer.Enabled)
			{
				return;
			}
			System.Drawing.Rectangle rect = args.UpdatedRectangle;
			_buffer.UpdatePixels(args.RemoteFrameBuffer, rect);
		}

		/// <summary>
		/// Runs on the core's thread when the remote screen size or format changes, and rebuilds
		/// the buffer and the bitmap to match.
		/// </summary>
		private void FrameBufferSizeChangedHandler(object sender, FrameBufferSizeChangedEventArgs args)
		{
			_remoteFbWidth = args.Width;
			_remoteFbHeight = args.Height;

			// Updates and bitmap writes are suspended until both the buffer and the bitmap have
			// the new size. The dispatcher call is waited for without a time limit, so the timer is
			// enabled again only once both are rebuilt.
			_timer.Enabled = false;
			_lastBppType = _bppType;

			// The mouse controller gets the new size before the bitmap is rebuilt.
			_mouseController.SetSize(args.Width, args.Height);
			Dispatcher.Invoke((Action)(() =>
			{
				_buffer.SetProperties(args.Width, args.Height);
				// If Clean has already released the core, the buffer is resized but no new bitmap
				// is created.
				if (_core != null)
				{
					if (args.BitsPerPixel == 8)
					{
						BitmapPalette palette = Get8BppBitmapPalette(args.FrameBufferPixelFormat);

						// At 96 DPI the bitmap's size in WPF units equals its pixel count. An
						// 8-bit remote format is shown through a palette built from that format.
						DesktopBitmapSource = new WriteableBitmap(args.Width, args.Height, 96, 96, PixelFormats.Indexed8, palette);
					}
					else
					{
						// Any depth other than 8 bits gets a 32-bit Bgr32 bitmap with no palette.
						DesktopBitmapSource = new WriteableBitmap(args.Width, args.Height, 96, 96, PixelFormats.Bgr32, null);
					}
					// Recomputes ScaledWidth and ScaledHeight from the new frame buffer size at
					// the current Scale.
					ChangeScaledSize();
				}
			}), DispatcherPriority.Normal);

			// Reached only after Invoke has returned, so both the buffer and the bitmap already
			// have the new size.
			_timer.Enabled = true;
		}

		/// <summary>
		/// Builds a 256-entry palette in which entry i holds the colour that the 8-bit pixel value
		/// i encodes under the given shifts and maxima.
		/// </summary>
		private static BitmapPalette Get8BppBitmapPalette(FrameBufferPixelFormat pixelFormat)
		{
			List<Color> colors = new List<Color>();

			short redShift = pixelFormat.RedShift;
			short greenShift = pixelFormat.GreenShift;
			short blueShift = pixelFormat.BlueShift;
			short redMax = pixelFormat.RedMax;
			short greenMax = pixelFormat.GreenMax;
			short blueMax = pixelFormat.BlueMax;
			for (int i = 0; i < 256; i ++)
			{
				// Each channel is extracted and stretched to 0..255. For i = 200 with red shift 5
				// and max 7: 200 >> 5 = 6, 6 & 7 = 6, and 255 × 6 / 7 = 218. Green uses shift 2
				// and max 7 (50 & 7 = 2, giving 72), and blue uses shift 0 and max 3 (giving 0).
				byte colR = (byte)(255 * ((i >> redShift) & redMax) / redMax);
				byte colG = (byte)(255 * ((i >> greenShift) & greenMax) / greenMax);
				byte colB = (byte)(255 * ((i >> blueShift) & blueMax) / blueMax);
				colors.Add(Color.FromRgb(colR, colG, colB));
			}

			return new BitmapPalette(colors);
		}

		/// <summary>
		/// Called by the core after authentication fails. A cancelled prompt is consumed silently;
		/// otherwise the failure is logged and reported. Either way the session is cleaned.
		/// </summary>
		private void OnAuthErrorHandler(object sender, AuthErrorEventArgs args)
		{
			if (_authEscaped)
			{
				_authEscaped = false;
			}
			else
			{
				EventHandler<ErrorEventArgs> authenticationError = AuthenticationError;
				log.MakeLogFile();
				log.WriteLog(2, _hostAddress);//type2: failure
				log.Close(2, _hostAddress);


				// A subscriber gets the message synchronously on the UI thread. Without one, a
				// message box is shown from the calling thread.
				if (authenticationError != null)
				{
					Dispatcher.Invoke((Action)(() => authenticationError(this, new ErrorEventArgs(args.Message))));
				}
				else
				{
					MessageBox.Show(args.Message, "Authentication error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			// Queued rather than run here, so Clean runs on the UI thread after any reporting.
			Dispatcher.BeginInvoke((Action)(Clean)); // Cleaning the last screenshot
		}

		/// <summary>
		/// Asks the user for each existing target: Yes replaces it, and any other answer skips it.
		/// </summary>
		private void FileExistHandler(object sender, TargetFileExistEventArgs args)
		{
			if (MessageBox.Show("file is exist, do you want overwrite?", "pc2link", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				args.Action = TargetFileExistAction.Replace;
			}
			else
			{
				args.Action = TargetFileExistAction.Skip;
			}
		}


		/// <summary>
		/// Reports a core error to subscribers, or in a message box when there are none, and then
		/// queues Clean, so any core error ends the session.
		/// </summary>
		private void ErrorHandler(object sender, ErrorEventArgs args)
		{
			EventHandler<ErrorEventArgs> error = Error;
			if (error != null)
			{
				// Invoke blocks the core's thread until the subscribers have finished.
				Dispatcher.Invoke((Action)(() => error(this, args)));
			}
			else
			{
				MessageBox.Show(args.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			Dispatcher.BeginInvoke((Action)(Clean)); // cleaning the last screenshot
		}

		/// <summary>
		/// Mouse events come from the image part, while key events come from the control itself,
		/// which therefore needs keyboard focus.
		/// </summary>
		private void AttachEventsToRemoteDesktopImage()
		{
			_remoteDesktopImagePart.MouseMove += _mouseController.MouseMoveHandler;
			_remoteDesktopImagePart.MouseDown += _mouseController.MouseDownHandler;
			// A click on the image pulls keyboard focus into the control, so keys typed after a
			// click reach the keyboard controller.
			_remoteDesktopImagePart.MouseDown += (sender, args) =>
			{
				if (!IsKeyboardFocusWithin)
				{
					Focus();
				}
			};
			_remoteDesktopImagePart.MouseUp += _mouseController.MouseUpHandler;
			_remoteDesktopImagePart.MouseWheel += _mouseController.MouseWheelHandler;
			_remoteDesktopImagePart.MouseEnter += _mouseController.MouseEnterEventHandler;
			KeyDown += _keyboardController.KeyDownHandler;
			KeyUp += _keyboardController.KeyUpHandler;
		}

		/// <summary>
		/// Any failure while installing the hook is wrapped in a ViewerCoreException and thrown to
		/// the caller.
		/// </summary>
		private void RegisterLlHooksInternal()
		{
			try
			{
				_keyboardController.RegisterLLHook();
			}
			catch (Exception ex)
			{
				throw new ViewerCoreException("Some error occured while viewer core was registering low level hooks.", ex);
			}
		}

		/// <summary>
		/// Failures while removing the hook are wrapped in the same way.
		/// </summary>
		private void UnregisterLlHooksInternal()
		{
			try
			{
				_keyboardController.UnregisterLLHook();
			}
			catch (Exception ex)
			{
				throw new ViewerCoreException("Some error occures while viewer core was unregistering low level hooks.", ex);
			}
		}
		#endregion

		#region command function
		public System.Windows.Input.ICommand StopCommand
		{
			get { return (ICommand)GetValue(StopCommandProperty); }
		}

		/// <summary>
		/// Allowed only while a core exists and reports that it was started.
		/// </summary>
		private bool CanStop(object o)
		{
			return _core != null && _core.WasStarted;
		}

		/// <summary>
		/// Only asks the core to stop. Clean runs later, from the disconnect, error or
		/// authentication handlers.
		/// </summary>
		private void Stop(object o)
		{
			if (CanStop(o))
			{
				_core.Stop();
			}
		}

		public System.Windows.Input.ICommand CaptureCommand
		{
			get { return (ICommand)GetValue(CaptureCommandProperty); }
		}

		private bool CanCapture(object o)
		{
			return _core != null && _core.WasStarted;
		}

		/// <summary>
		/// Requests a frame buffer capture. The result arrives through the Captured event.
		/// </summary>
		private void Capture(object o)
		{
			if (CanCapture(o))
			{
				_core.FrameBufferCaputre();
			}
		}
		public System.Windows.Input.ICommand SendCadCommand
		{
			get { return (ICommand)GetValue(SendCadCommandProperty); }
		}

		private bool CanSendCad(object o)
		{
			return _core != null && _core.WasStarted && _keyboardController != null;
		}

		/// <summary>
		/// Sends the key combination through the keyboard controller, which uses the core given to
		/// it in Start.
		/// </summary>
		private void SendCad(object o)
		{
			if (CanSendCad(o))
			{
				_keyboardController.SendCAD();
			}
		}

		private static readonly DependencyPropertyKey StopCommandPropertyKey =
			DependencyProperty.RegisterReadOnly("StopCommand", typeof(ICommand), typeof(RemoteDesktopControl),
				new PropertyMetadata(null));

		public static readonly DependencyProperty StopCommandProperty = StopCommandPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey CaptureCommandPropertyKey =
			DependencyProperty.RegisterReadOnly("CaptureCommand", typeof(ICommand), typeof(RemoteDesktopControl),
				new PropertyMetadata(null));

		public static readonly DependencyProperty CaptureCommandProperty = CaptureCommandPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey SendCadCommandPropertyKey =
			DependencyProperty.RegisterReadOnly("SendCadCommand", typeof(ICommand), typeof(RemoteDesktopControl),
				new PropertyMetadata(null));

		public static readonly DependencyProperty SendCadCommandProperty = SendCadCommandPropertyKey.DependencyProperty;

		/// <summary>
		/// Each command is set per instance because a metadata default would be one object shared
		/// by every control. Each RelayCommand is bound to this instance's methods.
		/// </summary>
		public RemoteDesktopControl()
		{
			SetValue(StartCommandPropertyKey, new RelayCommand(Start, CanStart));
			SetValue(StopCommandPropertyKey, new RelayCommand(Stop, CanStop));
			SetValue(SendCadCommandPropertyKey, new RelayCommand(SendCad, CanSendCad));
			SetValue(CaptureCommandPropertyKey, new RelayCommand(Capture, CanCapture));
		}

		/// <summary>
		/// Makes WPF look up the default style keyed by this type, which supplies the template
		/// holding the image part.
		/// </summary>
		static RemoteDesktopControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RemoteDesktopControl),
				new FrameworkPropertyMetadata(typeof(RemoteDesktopControl)));
		}
		#endregion

		/// <summary>
		/// This function gets the names of all files and directories in the current local directory and the names of the parent directories.
		/// </summary>
		/// <param name="dir">The local directory to list.</param>
		/// <returns>
		/// List all names.
		/// </returns>
		public ICollection<FileTransferInfo> getLocalFileList(string dir)
		{
			// The caller blocks until the file transfer core raises OperationFinished.
			// CurrentLocalFiles is read only after that signal. The handlers are then removed from
			// the shared core, and an error of the core is thrown to the caller.
			ManualResetEvent ev = new ManualResetEvent(false);
			// Filled from the core's Error event. Only the last message is kept and thrown after
			// the wait.
			string error = null;
			EventHandler<ErrorEventArgs> errorHandler = ((sender1, eventArgs) => error = eventArgs.Message);
			EventHandler finishedHandler =
			((sender1, eventArgs) =>
			{
				ev.Set();
			});
			ft.Core.Error += errorHandler;
			ft.Core.OperationFinished += finishedHandler;
			// The request only starts the listing; the result is read from CurrentLocalFiles after
			// OperationFinished.
			ft.Core.LocalFileList(dir);
			// Waits with no timeout, so the caller hangs if OperationFinished never arrives.
			ev.WaitOne();
			ev.Reset();
			ft.Core.Error -= errorHandler;
			ft.Core.OperationFinished -= finishedHandler;
			if (error != null)
			{
				throw new Exception(error);
			}
			// The returned list starts with a ".." entry, followed by the listed entries decorated
			// by setFolderString.
			return setFolderString(ft.Core.CurrentLocalFiles);
		}
		/// <summary>
		/// This function is attached to a list of path objects and sets the attributes of local and remote files.
		/// </summary>
		/// <param name="dataSet">This parameter provides a list of detailed properties about files.</param>
		/// <returns>
		/// Return a list of all initialized detailed file variables.
		/// </returns>
		public ICollection<FileTransferInfo> setFolderString(ICollection<FileTransferInfo> dataSet)
		{
			// Builds a new list and mutates the given entries in place. dataSet must not be null,
			// since the loop enumerates it. An empty input returns a list holding only "..".
			ICollection<FileTransferInfo> tmpSet = dataSet;
			ICollection<FileTransferInfo> set = new List<FileTransferInfo>();
			// Every returned list starts with this parent entry, which has none of the decorations
			// set below.
			FileTransferInfo returnPath = new FileTransferInfo("..");
			set.Add(returnPath);
			foreach (var remoteFile in tmpSet)
			{
				if (remoteFile.IsDirectory)
				{
					remoteFile.IsDirectoryString = "<folder>";
					remoteFile.ImagePath = "icons/folderListView.png";
					// Directories show no size: Size becomes 0 and SizeKB becomes empty.
					remoteFile.Size = 0;
					remoteFile.SizeKB = "";
				}
				else
				{
					remoteFile.ImagePath = "icons/file.png";
					// A file with Size 42 gets SizeKB "42KB"; the number is not converted.
					remoteFile.SizeKB = remoteFile.Size + "KB";
				}
				set.Add(remoteFile);
			}
			return set;
		}
		/// <summary>
		/// This function gets the names of all files and directories in the current subdirectory and the names of the parent directories.
        /// </summary>
        /// <param name="dir">The remote directory to list.</param>
		/// <returns>
		/// List all names.
        /// </returns>
        public ICollection<FileTransferInfo> getRemoteFileList(string dir)
		{
			// The caller blocks until OperationFinished. CurrentRemoteFiles is read only after
			// that signal. As for the local list, the handlers are then removed, and an error is
			// thrown to the caller.
			ManualResetEvent ev = new ManualResetEvent(false);
			// Set by the Error handler; it is thrown after the handlers have been removed.
			string error = null;
			EventHandler<ErrorEventArgs> errorHandler = ((sender1, eventArgs) => error = eventArgs.Message);
          
            EventHandler finishedHandler =
			((sender1, eventArgs) =>
			{
				ev.Set( );
               
			});
			ft.Core.Error += errorHandler;
			ft.Core.OperationFinished += finishedHandler;
            // The result is read from CurrentRemoteFiles once OperationFinished has been raised.
            ft.Core.RemoteFileList(dir);
			ev.WaitOne();
			ev.Reset();
			ft.Core.Error -= errorHandler;
			ft.Core.OperationFinished -= finishedHandler;
			if (error != null)
			{
				throw new Exception(error);
			}
		    
            // Decorated in the same way as the local list, with ".." first.
            ICollection<FileTransferInfo> rr= setFolderString(ft.Core.CurrentRemoteFiles);
            return rr;
        }

        /// <summary>
        /// Upload files.
        /// </summary>
        /// <param name="fileName">The local file to be uploaded. </param>
        /// <param name="remoteroot">The remote target root. </param>
        /// <param name="localroot">The local target root. </param>
        public void uploadFile(string fileName, string remoteroot, string localroot)
		{
			// Existing targets are decided by asking the user. The handlers are removed from the
			// shared core once the upload has been waited for, or the name was not found, and an
			// error of the core is then thrown to the caller.
			ft.Core.TargetFileExist += FileExistHandler;

			// Set on the shared core, so the setting stays on after this call.
			ft.Core.ShowProgress = true;
			string error = null;
			EventHandler<ErrorEventArgs> errorHandler = ((sender1, eventArgs) =>
			{
				Console.WriteLine("error: " + eventArgs.Message);
				error = eventArgs.Message;
			});
			ft.Core.Error += errorHandler;
			ManualResetEvent ev = new ManualResetEvent(false);
	
			EventHandler finishedHandler =
			((sender1, eventArgs) =>
			{
				ev.Set();
			});
			ft.Core.OperationFinished += finishedHandler;
			// The local root is listed first, so that CurrentLocalFiles holds the entry for
			// fileName.
			ft.Core.LocalFileList(localroot);
			ev.WaitOne();
			// The event is reset so it can be reused to wait for the upload's own
			// OperationFinished.
			ev.Reset();
			try
			{
				// Throws when no entry matches. That happens inside try, so the handlers are still
				// removed.
				FileTransferInfo fileInfo = GetFileInfo(ft.Core.CurrentLocalFiles, fileName);

				// Upload takes the remote root before the local one. Download below takes them in
				// the opposite order.
				ft.Core.Upload(new FileTransferInfo[] { fileInfo }, remoteroot, localroot);

				ev.WaitOne();
			}
			finally
			{
				ft.Core.TargetFileExist -= FileExistHandler;
				ft.Core.Error -= errorHandler;
				ft.Core.OperationFinished -= finishedHandler;
			}
			if (error != null)
			{
				throw new Exception(error);
			}
		}

        /// <summary>
        /// Lists the remote root, finds fileName there and downloads it into localroot, waiting for
        /// completion. Existing local targets are decided by asking the user.
        /// </summary>
        public void downloadFile(string fileName, string remoteroot, string localroot)
		{
			// The dialog handler is shared with uploadFile and is removed in the finally block.
			ft.Core.TargetFileExist += FileExistHandler;

			ft.Core.ShowProgress = true;
			string error = null;
			EventHandler<ErrorEventArgs> errorHandler = ((sender1, eventArgs) =>
			{
				Console.WriteLine("error: " + eventArgs.Message);
				error = eventArgs.Message;
			});
			ft.Core.Error += errorHandler;
			ManualResetEvent ev = new ManualResetEvent(false);
		
			EventHandler finishedHandler =
			((sender1, eventArgs) =>
			{
				ev.Set();
			});
			ft.Core.OperationFinished += finishedHandler;
            // Lists the remote root, so that CurrentRemoteFiles contains fileName's entry.
            ft.Core.RemoteFileList(remoteroot);	
			ev.WaitOne();
			ev.Reset();
			// As in uploadFile, the handlers are removed however this ends, and an error of the
			// core is thrown to the caller.
			try
			{
				FileTransferInfo fileInfo = GetFileInfo(ft.Core.CurrentRemoteFiles, fileName);
				// When localroot is "/", the user is told and no download is started. The method
				// then returns without an exception.
				if (localroot == "/")
				{
					MessageBox.Show("can't copy to root", "pc2link");
				}
				else
				{
					// Waits on the event reset after the listing, so the wait ends at the
					// download's OperationFinished.
					ft.Core.Download(new FileTransferInfo[] { fileInfo }, localroot, remoteroot);
					ev.WaitOne();
				}
			}
			finally
			{
				ft.Core.TargetFileExist -= FileExistHandler;
				ft.Core.Error -= errorHandler;
				ft.Core.OperationFinished -= finishedHandler;
			}
			if (error != null)
			{
				throw new Exception(error);
			}
		}
		/// <summary>
		/// Delete files on the remote server.
		/// </summary>
		/// <param name="fileName">The remote file to be deleted. </param>
		/// <param name="remoteroot">The remote target root. </param>
		/// <param name="localroot">The local target root. </param>
		public void deleteFile(string fileName, string remoteroot, string localroot)
		{
			// Any existing target is replaced without asking. As in uploadFile, the handlers are
			// removed however this ends, and an error of the core is thrown to the caller.
			EventHandler<TargetFileExistEventArgs> existHandler = ((sender1, evArgs) =>
			{
				evArgs.Action = TargetFileExistAction.Replace;
			});
			ft.Core.TargetFileExist += existHandler;
			ft.Core.ShowProgress = true;
			string error = null;
			EventHandler<ErrorEventArgs> errorHandler = ((sender1, eventArgs) =>
			{
				Console.WriteLine("error: " + eventArgs.Message);
				error = eventArgs.Message;
			});
			ft.Core.Error += errorHandler;
			ManualResetEvent ev = new ManualResetEvent(false);
			EventHandler finishedHandler =
			((sender1, eventArgs) =>
			{
				ev.Set();
			});
			ft.Core.OperationFinished += finishedHandler;
			// Lists the remote root, so that the entry to delete can be found by name.
			ft.Core.RemoteFileList(remoteroot);
			ev.WaitOne();
			ev.Reset();
			try
			{
				FileTransferInfo fileInfo = GetFileInfo(ft.Core.CurrentRemoteFiles, fileName);
				// Deletes the single matched entry and waits on the reset event for the deletion
				// to finish.
				ft.Core.RemoteFilesDelete(new FileTransferInfo[] { fileInfo }, remoteroot);
				ev.WaitOne();
			}
			finally
			{
				ft.Core.TargetFileExist -= existHandler;
				ft.Core.Error -= errorHandler;
				ft.Core.OperationFinished -= finishedHandler;
			}
			if (error != null)
			{
				throw new Exception(error);
			}
		}
		/// <summary>
		/// Delete local files.
		/// </summary>
		/// <param name="fileName"> The local file to be deleted. </param>
		/// <param name="remoteroot">The remote target root. </param>
		/// <param name="localroot">The local target root. </param>
		public void deleteFile_local( string fileName, string remoteroot, string localroot)
		{
			EventHandler<TargetFileExistEventArgs> existHandler = ((sender1, evArgs) =>
			{
				evArgs.Action = TargetFileExistAction.Replace;
			});
			ft.Core.TargetFileExist += existHandler;
			ft.Core.ShowProgress = true;
			string error = null;
			EventHandler<ErrorEventArgs> errorHandler = ((sender1, eventArgs) =>
			{
				Console.WriteLine("error: " + eventArgs.Message);
				error = eventArgs.Message;
			});
			ft.Core.Error += errorHandler;
			ManualResetEvent ev = new ManualResetEvent(false);
			EventHandler finishedHandler =
			((sender1, eventArgs) =>
			{
				ev.Set();
			});
			ft.Core.OperationFinished += finishedHandler;
			// The local root is listed so that the entry to delete can be looked up in
			// CurrentLocalFiles.
			ft.Core.LocalFileList(localroot);
			ev.WaitOne();
			ev.Reset();
			// As in deleteFile, the handlers are removed however this ends, and an error of the
			// core is thrown to the caller.
			try
			{
				FileTransferInfo fileInfo = GetFileInfo(ft.Core.CurrentLocalFiles, fileName);
				// Deletes the single matched local entry, then waits for OperationFinished.
				ft.Core.LocalFilesDelete(new FileTransferInfo[] { fileInfo }, localroot);
				ev.WaitOne();
			}
			finally
			{
				ft.Core.TargetFileExist -= existHandler;
				ft.Core.Error -= errorHandler;
				ft.Core.OperationFinished -= finishedHandler;
			}
			if (error != null)
			{
				throw new Exception(error);
			}
        }

       /// <summary>
       /// Creates a remote folder named name under remoteroot and blocks until the core reports the
       /// operation as finished.
       /// </summary>
       public void makeDir(string remoteroot, string name)
        {
            EventHandler<TargetFileExistEventArgs> existHandler = ((sender1, evArgs) =>
            {
                evArgs.Action = TargetFileExistAction.Replace;
            });
            ft.Core.TargetFileExist += existHandler;
            ft.Core.ShowProgress = true;
            string error = null;
            EventHandler<ErrorEventArgs> errorHandler = ((sender1, eventArgs) =>
            {
                Console.WriteLine("error: " + eventArgs.Message);
                error = eventArgs.Message;
            });
            ft.Core.Error += errorHandler;
            ManualResetEvent ev = new ManualResetEvent(false);
            EventHandler finishedHandler =
            ((sender1, eventArgs) =>
            {
                ev.Set();
            });
            ft.Core.OperationFinished += finishedHandler;
  
            // The remote root is listed and waited for before the folder is created. Folder
            // creation then signals the same reset event. The handlers are removed afterwards,
            // and an error of the core is thrown to the caller.
            ft.Core.RemoteFileList(remoteroot);
            ev.WaitOne();
            ev.Reset();
    
            // The new folder is described only by its name; no listing entry is looked up.
            FileTransferInfo fileInfo = new FileTransferInfo(name);
            // Waits on the event reset after the listing, so this wait ends when folder creation
            // finishes.
            ft.Core.RemoteFolderCreate(fileInfo, remoteroot); 	
            ev.WaitOne();
            ft.Core.TargetFileExist -= existHandler;
            ft.Core.Error -= errorHandler;
            ft.Core.OperationFinished -= finishedHandler;
            if (error != null)
            {
                throw new Exception(error);
            }
        }

      /// <summary>
      /// Creates a local folder without waiting for OperationFinished and without subscribing to
      /// Error. An exception thrown by the call is shown in a message box and is not passed to the
      /// caller.
      /// </summary>
      public void makeDir_local(string localroot, string name)
        {
            try
            {
                FileTransferInfo fileInfo = new FileTransferInfo(name);
                ft.Core.LocalFolderCreate(fileInfo, localroot);
            }
            catch
            {
                MessageBox.Show("can't make folder to " + localroot, "pc2link");
            }
        }

		/// <summary>
		/// Returns the first entry whose name equals fileName under an ordinal, case-insensitive
		/// comparison. It throws when none matches.
		/// </summary>
		private static FileTransferInfo GetFileInfo(ICollection<FileTransferInfo> remoteFiles, string fileName)
		{
			// "Report.TXT" matches an entry named "report.txt". When two names differ only in
			// case, the first one in collection order is returned.
			var file = remoteFiles.FirstOrDefault(fi => String.Equals(fi.Name, fileName, StringComparison.OrdinalIgnoreCase));
			if (file == null)
			{
				// The message includes the requested name. Callers run this inside try, so their
				// handlers are still removed.
				throw new Exception("Specified file '" + fileName + "' does not exist");
			}
			return file;
		}
       
	}
}
