/*
 * Plain data object holding a single settable Password string.
 */
namespace Cordova
{
    public class LicenseKeyResponse
    {
        #region Properties
        public string Password { get; set; }
        #endregion
    }
}
