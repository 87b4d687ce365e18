/*
 * Code-behind for a modal dialog that collects a host name and password; the caller reads HostName
 * and Password after closing and checks DialogResult, which is true from the confirm button or
 * Return, false otherwise.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for AuthenticationDialog.xaml
    /// </summary>
    internal partial class AuthenticationDialog
    {
        public AuthenticationDialog()
        {
            InitializeComponent();
        }

        public String HostName
        {
            get => HostNameBox.Text;
            set => HostNameBox.Text = value;
        }

        public String Password => PasswordBox.Password;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return submits only once a password has been typed; otherwise the key is ignored.
            if (e.Key != Key.Return || !PasswordBox.Password.Any())
                return;
            Button_Click(null, null);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
