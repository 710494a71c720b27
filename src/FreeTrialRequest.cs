/*
 * Plain data object describing a free trial request: hardware ID, application, request time,
 * email, IP address and license key, each a settable property.
 */
using System;
using static log4net.Appender.RollingFileAppender;

namespace Cordova
{
    public class FreeTrialRequest
    {
        #region Properties
        public string HardwareID { get; set; }
        public string Application { get; set; }
        public DateTime RequestedDateTime { get; set; }
        public string Email { get; set; }
        
        public string IPAddress { get; set; }

        public string LicenseKey { get; set; }

        #endregion
    }
}
