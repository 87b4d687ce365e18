using System;
using System.Windows;
using GalreRo.RemoteCoreSDK.Viewer.WPF;

namespace Viewer
{
    /// <summary>Shows a remote desktop in a window: Viewer.exe HOST [PORT].</summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            RemoteDesktopControl control = new RemoteDesktopControl { RemoteHostAddress = args[0], IsAutoScale = true };
            if (args.Length > 1)
            {
                control.Port = ushort.Parse(args[1]);
            }
            Window window = new Window { Title = "Viewer - " + args[0], Width = 1024, Height = 768, Content = control };

            // The template is applied by the time the window is loaded. With no PasswordRequested
            // handler, the control asks for the password with its own dialog.
            window.Loaded += (sender, e) => control.StartCommand.Execute(null);
            window.Closing += (sender, e) => control.StopCommand.Execute(null);
            new Application().Run(window);
        }
    }
}
