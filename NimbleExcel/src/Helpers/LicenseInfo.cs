/*
 * Carries a user's licence state, contact details, machine-derived ids and the data-feed endpoint.
 * GetInfo builds the starting instance: it fills both ids through SysInfo, leaves contact fields
 * empty and the licence flags and expiry at their defaults, and assigns EndPoint last. That
 * assignment runs ApplyEndpoint, so EndPointHost and EndPointPort always come from the current
 * EndPoint text.
 */
namespace Helpers{
    using System;

    /// <summary>
    /// Licence and endpoint details. Setting EndPoint also sets EndPointHost and EndPointPort; the
    /// app setting "EndPoint" (host:port) replaces the default endpoint.
    /// </summary>
    public class LicenseInfo
    {
        private const string _endpoint = "datafeed.example:4525";
        private const string _appName = "NimbleExcel";
        private const string _brokerName = "beltatix";

        private string _endPoint;

        public string UserName { get; set; }

        public string UserEmail { get; set; }

        public string Phone { get; set; }

        public string EndPointHost { get; private set; }

        public int EndPointPort { get; private set; }

        public string EndPoint {
            get { return this._endPoint; }
            set {
                // Parsing runs only when the text changes, so assigning the same value keeps the
                // current host and port.
                if (this._endPoint != value) {
                    this._endPoint = value;
                    ApplyEndpoint();
                }
            }
        }

        public string BrokerName { get; set; }

        public string AppName { get; set; }

        public string ApiKey { get; set; }

        public bool Enabled { get; set; }

        public bool Activated { get; set; }

        public bool Premium { get; set; }

        public DateTime LicenseExpiration { get; set; }

        public string AppId { get; set; }

        public string HardwareID { get; set; }

        public static string GetHiddenAppId(string id)
        {
            // Keeps the first and last four characters, so "ABCD1234EFGH" becomes
            // "ABCD-XXXX-EFGH". The id must have at least four characters, or Substring throws.
            var prefix = id.Substring(0, 4);
            var suffix = id.Substring(id.Length - 4);

            return prefix + "-XXXX-" + suffix;
        }

        public static LicenseInfo GetInfo()
        {
            return new LicenseInfo()
            {
                UserName = string.Empty,
                UserEmail = string.Empty,
                Phone = string.Empty,
                HardwareID = SysInfo.GetApplicaitonID(),
                AppId = SysInfo.GetBackCompatibleAppID(),
                AppName = _appName,
                BrokerName = _brokerName,
                EndPoint = System.Configuration.ConfigurationManager.AppSettings["EndPoint"] ?? _endpoint,
            };
        }

        private void ApplyEndpoint()
        {
            // Both values are cleared first, so text that fails to parse leaves a null host and
            // port 0 rather than the previous values.
            this.EndPointHost = null;
            this.EndPointPort = 0;
            if (!String.IsNullOrEmpty(this.EndPoint))
            {
                var parts = EndPoint.Split(new char[] { ':' });
                // Only the first two parts are read. "h:80" gives host h and port 80, and "h:80:x"
                // gives the same. "h" or "h:x" gives nothing.
                if (parts.Length > 1)
                {
                    int port = 0;
                    if (int.TryParse(parts[1], out port))
                    {
                        this.EndPointPort = port;
                        this.EndPointHost= parts[0];
                    }
                }
            }
        }
    }
}
