/*
 * Groups a license key, password and computer name into one settable data object.
 */
namespace Cordova
{
    public class LicenseKeyRequest
    {
        #region Properties
        public string LicenseKey { get; set; }
        public string Password { get; set; }
        public string ComputerName { get; set; }
        #endregion
    }
}
