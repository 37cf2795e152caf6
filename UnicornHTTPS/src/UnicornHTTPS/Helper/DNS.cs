/*
 * Sets up which DNS servers the service uses as bypass resolvers, based on the stored DNS setting.
 * InitialDNS first reads the machine's current DNS addresses and registers them with the service
 * client. It then starts or stops the service's DNS change according to the setting. Last, it
 * sends a pair of IPv4 and IPv6 server lists: the fixed Google or Cloudflare lists, or lists built
 * from the user's saved strings. Server addresses and lists are created on first read and cached
 * in static fields, so later calls reuse the same instances.
 */
using System.Collections.Generic;
using System.Net;
using UnicornHTTPS.WCF;
using UnicornWinUtil;

namespace UnicornHTTPS.Helper
{
    class DNS
    {
        //////////////////////////////////////////////////////////////////////////////////////////
        // Notice - Google : 8.8.8.8 / 8.8.4.4 / 2001:4860:4860::8888 / 2001:4860:4860::8844
        // Notice - Cloudflare : 1.1.1.1 / 1.0.0.1 / 2606:4700:4700::1111 / 2606:4700:4700::1001
        //////////////////////////////////////////////////////////////////////////////////////////

        #region DNS Setting Type
        public const int CLOUDFLARE = 0;

        public const int GOOGLE = 1;

        public const int USER = 2;

        /// <summary>
        /// Any value other than the first three, SYSTEM included, makes InitialDNS stop the DNS
        /// change and send no bypass list.
        /// </summary>
        public const int SYSTEM = 3;
        #endregion

        #region Google DNS
        /// <summary>
        /// Main DNS - IPv4 - 8.8.8.8
        /// </summary>
        private static IPAddress _GoogleMainDNSv4 = null;
        public static IPAddress GoogleMainDNSv4
        {
            get
            {
                // Parsed on the first read and kept in the backing field, so every later read
                // returns that same instance.
                return _GoogleMainDNSv4 ?? (_GoogleMainDNSv4 = IPAddress.Parse("8.8.8.8"));
            }
        }

        /// <summary>
        /// Sub DNS - IPv4 - 8.8.4.4
        /// </summary>
        private static IPAddress _GoogleSubDNSv4 = null;
        public static IPAddress GoogleSubDNSv4
        {
            get
            {
                return _GoogleSubDNSv4 ?? (_GoogleSubDNSv4 = IPAddress.Parse("8.8.4.4"));
            }
        }

        /// <summary>
        /// Main DNS - IPv6 - 2001:4860:4860::8888
        /// </summary>
        private static IPAddress _GoogleMainDNSv6 = null;
        public static IPAddress GoogleMainDNSv6
        {
            get
            {
                return _GoogleMainDNSv6 ?? (_GoogleMainDNSv6 = IPAddress.Parse("2001:4860:4860::8888"));
            }
        }

        /// <summary>
        /// Sub DNS - IPv6 - 2001:4860:4860::8844
        /// </summary>
        private static IPAddress _GoogleSubDNSv6 = null;
        public static IPAddress GoogleSubDNSv6
        {
            get
            {
                return _GoogleSubDNSv6 ?? (_GoogleSubDNSv6 = IPAddress.Parse("2001:4860:4860::8844"));
            }
        }

        private static List<IPAddress> _GoogleDNSIPv4List = null;
        private static List<IPAddress> GoogleDNSIPv4List
        {
            get
            {
                // Main server first, then sub server. The list is built once and the same instance
                // goes to the service on every call, so a change made to it would persist.
                return _GoogleDNSIPv4List ?? (_GoogleDNSIPv4List = new List<IPAddress>() { GoogleMainDNSv4, GoogleSubDNSv4 });
            }
        }

        private static List<IPAddress> _GoogleDNSIPv6List = null;
        private static List<IPAddress> GoogleDNSIPv6List
        {
            get
            {
                return _GoogleDNSIPv6List ?? (_GoogleDNSIPv6List = new List<IPAddress>() { GoogleMainDNSv6, GoogleSubDNSv6 });
            }
        }
        #endregion

        #region CloudFlare DNS
        /// <summary>
        /// Main DNS - IPv4 - 1.1.1.1
        /// </summary>
        private static IPAddress _CloudFlareMainDNSv4 = null;
        public static IPAddress CloudFlareMainDNSv4
        {
            get
            {
                return _CloudFlareMainDNSv4 ?? (_CloudFlareMainDNSv4 = IPAddress.Parse("1.1.1.1"));
            }
        }

        /// <summary>
        /// Sub DNS - IPv4 - 1.0.0.1
        /// </summary>
        private static IPAddress _CloudFlareSubDNSv4 = null;
        public static IPAddress CloudFlareSubDNSv4
        {
            get
            {
                return _CloudFlareSubDNSv4 ?? (_CloudFlareSubDNSv4 = IPAddress.Parse("1.0.0.1"));
            }
        }

        /// <summary>
        /// Main DNS - IPv6 - 2606:4700:4700::1111
        /// </summary>
        private static IPAddress _CloudFlareMainDNSv6 = null;
        public static IPAddress CloudFlareMainDNSv6
        {
            get
            {
                return _CloudFlareMainDNSv6 ?? (_CloudFlareMainDNSv6 = IPAddress.Parse("2606:4700:4700::1111"));
            }
        }

        /// <summary>
        /// Sub DNS - IPv6 - 2606:4700:4700::1001
        /// </summary>
        private static IPAddress _CloudFlareSubDNSv6 = null;
        public static IPAddress CloudFlareSubDNSv6
        {
            get
            {
                return _CloudFlareSubDNSv6 ?? (_CloudFlareSubDNSv6 = IPAddress.Parse("2606:4700:4700::1001"));
            }
        }

        private static List<IPAddress> _CloudFlareDNSIPv4List = null;
        private static List<IPAddress> CloudFlareDNSIPv4List
        {
            get
            {
                // Same shape as the Google lists: main then sub, built once and reused.
                return _CloudFlareDNSIPv4List ?? (_CloudFlareDNSIPv4List = new List<IPAddress>() { CloudFlareMainDNSv4, CloudFlareSubDNSv4 });
            }
        }

        private static List<IPAddress> _CloudFlareDNSIPv6List = null;
        private static List<IPAddress> CloudFlareDNSIPv6List
        {
            get
            {
                return _CloudFlareDNSIPv6List ?? (_CloudFlareDNSIPv6List = new List<IPAddress>() { CloudFlareMainDNSv6, CloudFlareSubDNSv6 });
            }
        }
        #endregion

        /// <summary>
        /// DNS 초기화
        /// </summary>
        /// <returns></returns>
        public static bool InitialDNS()
        {
            #region System DNS Save
            // Both lists are filled by the out call below and passed on unchanged.
            List<IPAddress> systemIPv4List;
            List<IPAddress> systemIPv6List;

            UnicornWinNetworkApi.DNS.GetSystemDNSAddrArray(out systemIPv4List, out systemIPv6List);
            // The current system DNS is recorded with the service before any change starts. If
            // that fails, nothing else is attempted and false is returned.
            var isSet = UnicornHttpsServiceClient.SetSystemDNSAddr(systemIPv4List, systemIPv6List);

            if (isSet == false)
            {
                return false;
            }
            #endregion

            // CLOUDFLARE, GOOGLE and USER (0, 1, 2) start the service's DNS change. Any other
            // value stops it and leaves isSet true from the save step, so the method ends up
            // returning true without sending bypass lists.
            switch (ParamAccessor.DNSSetting)
            {
                case DNS.CLOUDFLARE:
                case DNS.GOOGLE:
                case DNS.USER:
                    isSet = UnicornHttpsServiceClient.StartDnsChange();
                    break;

                default:
                    UnicornHttpsServiceClient.StopDnsChange();
                    break;
            }

            // A failed start skips the bypass list step and reports false.
            if (isSet == false)
            {
                return isSet;
            }

            // Only the three bypass settings send lists. For any other value nothing matches here
            // and isSet keeps its earlier value.
            switch (ParamAccessor.DNSSetting)
            {
                case DNS.GOOGLE:
                    isSet = UnicornHttpsServiceClient.SetBypassDNSAddr(GoogleDNSIPv4List, GoogleDNSIPv6List);
                    break;

                case DNS.CLOUDFLARE:
                    isSet = UnicornHttpsServiceClient.SetBypassDNSAddr(CloudFlareDNSIPv4List, CloudFlareDNSIPv6List);
                    break;

                case DNS.USER:
                    // User strings are converted through the library. Empty lists are sent as they
                    // are.
                    var userIPv4List = UnicornWinNetworkApi.GetIPAddresses(ParamAccessor.UserDnsIPv4List);
                    // Each saved collection of strings is converted separately, so the IPv4 and
                    // IPv6 lists can differ in length.
                    var userIPv6List = UnicornWinNetworkApi.GetIPAddresses(ParamAccessor.UserDnsIPv6List);
                    isSet = UnicornHttpsServiceClient.SetBypassDNSAddr(userIPv4List, userIPv6List);
                    break;
            }

            // True only when every step that ran reported success.
            return isSet;
        }
    }
}
