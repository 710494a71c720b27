/*
 * Dialog that asks for an email address twice and requests a trial with it. OK checks both
 * entries, shows a wait cursor, parses the address and calls Authentication.RequestTrial, closing
 * only on an HTTP OK reply. Window_Closing clears the cursor on every close.
 */
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cordova
{
    /// <summary>
    /// Interaction logic for RequestLicenseKey.xaml
    /// </summary>
    public partial class RequestLicenseKey : Window
    {
        #region Constructors
        public RequestLicenseKey()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            if ((txtEmailAddress1.Text.Trim().Length == 0) ||
                (txtEmailAddress2.Text.Trim().Length == 0)) return;
            // The entries are compared untrimmed, so entries that differ only in surrounding
            // spaces are refused without a message.
            if (txtEmailAddress1.Text != txtEmailAddress2.Text) return;
            try
            {
                // The wait cursor is not reset here; it stays until Window_Closing runs, even
                // after a failed request.
                Mouse.OverrideCursor = Cursors.Wait;
                // Throws FormatException for a malformed address, which the empty catch swallows,
                // leaving the dialog open.
                MailAddress mailAddress = new MailAddress(txtEmailAddress1.Text);
                Authentication authentication =
                    new Authentication("<client-id>",
                                       "<tenant-id>",
                                       "<client-secret>");
                if (authentication.RequestTrial(txtEmailAddress1.Text) == System.Net.HttpStatusCode.OK)
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        #endregion
    }
}
