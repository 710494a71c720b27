/*
 * Lets the user enter, validate and release a license key stored in the application settings. Each
 * server action builds its own Authentication object, and settings change only when the reply is
 * HttpStatusCode.OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cordova
{
    /// <summary>
    /// Interaction logic for License.xaml
    /// </summary>
    public partial class License : Window
    {
        #region Constructors
        public License()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtLicenseKey.Text = Properties.Settings.Default.LicenseKey;
            // Release is offered only when a non-blank key is already stored; Hidden keeps the
            // menu's layout space.
            if (txtLicenseKey.Text.Trim() != "")
            {
                mnuReleaseLicenseKey.Visibility = Visibility.Visible;
            }
            else
            {
                mnuReleaseLicenseKey.Visibility = Visibility.Hidden;
            }
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            if (Microsoft.TeamFoundation.Common.TFCommonUtil.IsNullOrEmpty(this.txtLicenseKey.Text)) return;
            // A whitespace-only entry is also rejected silently, with no message shown.
            if (Microsoft.TeamFoundation.Common.TFCommonUtil.IsNullOrEmpty(this.txtLicenseKey.Text.Trim())) return;
            // Writing the trimmed value back means the key that is validated and saved has no
            // surrounding spaces.
            this.txtLicenseKey.Text = this.txtLicenseKey.Text.Trim();
            Authentication authentication =
                new Authentication("<client-id>",
                                   "<tenant-id>",
                                   "<client-secret>");
            // Any status other than OK leaves the dialog open and the stored key unchanged.
            if (authentication.ValidateLicenseKey(txtLicenseKey.Text) == System.Net.HttpStatusCode.OK)
            {
                Properties.Settings.Default.LicenseKey = this.txtLicenseKey.Text;
                Properties.Settings.Default.Save();
                // Setting DialogResult closes a dialog opened with ShowDialog and hands true back
                // to its caller.
                this.DialogResult = true;
            }
        }

        private void mnuRequestTrialLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            RequestLicenseKey requestLicenseKey = new RequestLicenseKey();
            requestLicenseKey.Owner = this;
            // Opens modally and owned by this window, so this dialog waits until the request
            // dialog closes.
            requestLicenseKey.ShowDialog();
        }

        private void mnuReleaseLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            Authentication authentication =
                new Authentication("<client-id>",
                                   "<tenant-id>",
                                   "<client-secret>");
            if (authentication.ReleaseLicenseKey() == System.Net.HttpStatusCode.OK)
            {
                // The local key and saved setting are cleared only after the server reports a
                // successful release.
                this.txtLicenseKey.Text = "";
                Properties.Settings.Default.LicenseKey = "";
                Properties.Settings.Default.Save();
                MessageBox.Show("License key has successfully been released.");
                this.DialogResult = false;
            }
        }
        #endregion
    }
}
