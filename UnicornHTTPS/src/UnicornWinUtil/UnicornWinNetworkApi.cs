/*
 * Network helpers that convert IPv6 addresses to ints and parse a string list of addresses. They
 * also find the DNS servers of active adapters and probe internet reachability over HTTP or ping.
 * DNS.GetUserDNSAddr picks the adapter holding the address from GetLocalIpAddress and packs up to
 * two of its IPv4 DNS servers as ints. GetSystemDNSAddrArray collects distinct IPv4 and IPv6 DNS
 * servers from qualifying adapters and reports a failure to App Center with a dump of every
 * adapter. InternetStatus tries two fixed hosts in order and counts any error as offline; ping
 * probes are bounded by a timeout task.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace UnicornWinUtil
{
    public static class UnicornWinNetworkApi
    {
        /// <summary>
        /// Splits the 16 address bytes into four 4-byte groups, each read by BitConverter in the
        /// machine's byte order. On little-endian hardware, bytes 20 01 0d b8 become 0xB80D0120. An
        /// address of any other length, such as a 4-byte IPv4 one, gives four zeros.
        /// </summary>
        public static int[] GetIPv6Address(IPAddress ipv6addr)
        {
            int[] ret = new int[] { 0, 0, 0, 0 }; // IPv6는 4개의 int 로 표현됨

            var addrByte = ipv6addr.GetAddressBytes();

            if (addrByte.Length != 16) // IPv6 16byte
                return ret;

            byte[] s1, s2, s3, s4;
            s1 = new byte[] { addrByte[0], addrByte[1], addrByte[2], addrByte[3] };
            s2 = new byte[] { addrByte[4], addrByte[5], addrByte[6], addrByte[7] };
            s3 = new byte[] { addrByte[8], addrByte[9], addrByte[10], addrByte[11] };
            s4 = new byte[] { addrByte[12], addrByte[13], addrByte[14], addrByte[15] };

            ret[0] = BitConverter.ToInt32(s1, 0);
            ret[1] = BitConverter.ToInt32(s2, 0);
            ret[2] = BitConverter.ToInt32(s3, 0);
            ret[3] = BitConverter.ToInt32(s4, 0);

            return ret;
        }

        /// <summary>
        /// Row i holds the four ints of list entry i, so each entry needs at least four elements.
        /// An empty list gives a 0 by 4 array.
        /// </summary>
        public static int[,] GetIPv6AddressMatrix(List<int[]> ipv6List)
        {
            int[,] ret = new int[ipv6List.Count, 4];

            for (int i = 0; i < ipv6List.Count; i++)
            {
                ret[i, 0] = ipv6List[i][0];
                ret[i, 1] = ipv6List[i][1];
                ret[i, 2] = ipv6List[i][2];
                ret[i, 3] = ipv6List[i][3];
            }

            return ret;
        }

        public static List<IPAddress> GetIPAddresses(StringCollection ipCollection)
        {
            List<IPAddress> ipList = new List<IPAddress>();

            foreach (var iter in ipCollection)
            {
                var ip = string.Empty;
                IPAddress outIP;

                // A non-string entry becomes null and fails TryParse, which sets outIP to null.
                // Unparseable text is skipped the same way, while duplicates and order are kept.
                ip = iter as string;
                IPAddress.TryParse(ip, out outIP);
                if (outIP != null)
                    ipList.Add(outIP);
            }

            return ipList;
        }

        public static class DNS
        { 
            public static int[] GetUserDNSAddr()
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                // May be null, in which case no adapter matches and both slots stay 0.
                var localIP = GetLocalIpAddress();

                // Two slots, with 0 meaning no server found for that slot.
                int[] dnsAddrArray = new int[] {0, 0};
                int dnsAddrCount = 0;

                foreach (NetworkInterface adapter in networkInterfaces)
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties ip_prop = adapter.GetIPProperties();

                        var ipList = ip_prop.UnicastAddresses;
                        bool isHaveCurrnetIp = false;
                        foreach (var ipv4Stats in ipList)
                        {
                            if (ipv4Stats.Address.Equals(localIP))
                            {
                                isHaveCurrnetIp = true;
                                break;
                            }
                        }


                        if (isHaveCurrnetIp)
                        {
                            IPAddressCollection dnsServers = ip_prop.DnsAddresses;
                            // This break ends the adapter loop: the first adapter holding the
                            // local address decides the result, even when it lists no DNS server.
                            if (dnsServers.Count <= 0)
                                break;

                            foreach (var dnsAddr in dnsServers)
                            {
                                // Stops once both slots are filled.
                                if (dnsAddrCount > 1) // 어차피 2개 까지만 사용함
                                    break;
                                // An IPv6 server does not fit the IPv4 slots.
                                if (dnsAddr.AddressFamily != AddressFamily.InterNetwork)
                                    continue;

                                dnsAddrArray[dnsAddrCount++] = BitConverter.ToInt32(dnsAddr.GetAddressBytes(), 0);
                            }

                            break;
                        }

                    }
                }

                return dnsAddrArray;
            }

            /// <summary>
            /// An adapter qualifies when it is Wi-Fi or Ethernet, up, has at least one gateway, and
            /// has a unicast address whose preferred lifetime is not 0xFFFFFFFF.
            /// </summary>
            public static void GetSystemDNSAddrArray(out List<IPAddress> dnsIPv4List, out List<IPAddress> dnsIPv6List)
            {
                dnsIPv4List = new List<IPAddress>();
                dnsIPv6List = new List<IPAddress>();

                try
                {
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                            adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            if (adapter.OperationalStatus == OperationalStatus.Up)
                            {
                                var ipProper = adapter.GetIPProperties();
                                if (ipProper != null && ipProper.GatewayAddresses.Count >= 1 &&
                                    ipProper.UnicastAddresses.FirstOrDefault(item => (item.AddressPreferredLifetime != 0xFFFFFFFF)) != null)
                                {
                                    foreach (var ipAddr in ipProper.DnsAddresses)
                                    {
                                        // Contains compares by address value, so a server listed
                                        // by two adapters appears once.
                                        if (ipAddr.AddressFamily == AddressFamily.InterNetwork && !dnsIPv4List.Contains(ipAddr))
                                        {
                                            dnsIPv4List.Add(ipAddr);
                                        }
                                        else if (ipAddr.AddressFamily == AddressFamily.InterNetworkV6 && !dnsIPv6List.Contains(ipAddr))
                                        {
                                            dnsIPv6List.Add(ipAddr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // On failure, the lists keep whatever was added before the exception. The
                    // report lists the counts and, for every adapter, its type, status, gateway
                    // count, unicast lifetimes and DNS servers. The dump itself is not inside a
                    // try, so an exception raised there propagates to the caller.
                    StringBuilder builder = new StringBuilder();
                    builder.AppendLine("DNS Address");
                    builder.AppendLine(string.Format("- IPv4 count : {0}", dnsIPv4List.Count));
                    builder.AppendLine(string.Format("- IPv6 count : {0}", dnsIPv6List.Count));
                    builder.AppendLine();
                    builder.AppendLine("Addapter");
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        var ipProper = adapter.GetIPProperties();
                        if (ipProper == null)
                        {
                            builder.AppendLine("ip property empty...");
                        }
                        else
                        {
                            builder.AppendLine(string.Format("Type : {0}, Status : {1}, Gateway Count : {2}", adapter.NetworkInterfaceType, adapter.OperationalStatus, ipProper.GatewayAddresses.Count));
                            foreach (var info in ipProper.UnicastAddresses)
                            {
                                builder.AppendLine(string.Format("- unicast ip life time: {0}", info.AddressPreferredLifetime));
                            }
                            foreach (var dns in ipProper.DnsAddresses)
                            {
                                builder.AppendLine(string.Format("- dns ip : {0}/{1}", dns.ToString(), dns.AddressFamily));
                            }
                            builder.AppendLine();
                        }
                    }

                    // App Center로 Log 결과를 보냄..
                    var attachments = new[] { Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(builder.ToString(), "DNSSetting.txt") };
                    // Track error..
                    {
                        // The shared properties are copied into a new dictionary before being
                        // passed to TrackError.
                        var properties = new Dictionary<string, string>(UnicornAppCenterApi.AppCenterProperty);
                        Crashes.TrackError(e, properties, attachments);
                    }
                }
            }

            /// <summary>
            /// Returns the first IPv4 address on an up Wi-Fi or Ethernet adapter with at least one
            /// gateway whose preferred lifetime is not 0xFFFFFFFF. Returns null when no address
            /// qualifies.
            /// </summary>
            static private IPAddress GetLocalIpAddress()
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                for (int i = 0; i < networkInterfaces.Length; ++i)
                {
                    NetworkInterface adapter = networkInterfaces[i];

                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        if (adapter.OperationalStatus == OperationalStatus.Up)
                        {
                            // The predicate ignores x and tests the adapter's gateways, so it
                            // keeps either all unicast addresses or none.
                            var infos = adapter.GetIPProperties().UnicastAddresses.Where((x) => { return adapter.GetIPProperties().GatewayAddresses.Count > 0; });

                            foreach (var ip in infos)
                            {
                                if (ip.Address.AddressFamily == AddressFamily.InterNetwork && ip.AddressPreferredLifetime != 0xFFFFFFFF)
                                    return ip.Address;
                            }
                        }
                    }
                }

                return null;
            }
        }

        public static class InternetStatus
        {
            static public bool CheckInternetConnectionByHttp()
            {
                // The second URL is tried only when the first fails.
                if (CheckForInternetConnection("http://www.msftncsi.com/ncsi.txt"))
                    return true;

                if (CheckForInternetConnection("http://www.google.com"))
                    return true;

                return false;
            }

            static public bool CheckForInternetConnection(string url)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Http.Get;
                // Each request waits up to 10 seconds, so two failing URLs can take about 20
                // seconds.
                request.Timeout = 10000;

                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // Only 200 counts as connected; GetResponse throws on error statuses, and
                        // the catch turns that into false.
                        return (response.StatusCode == HttpStatusCode.OK);
                    }
                }
                catch (Exception )
                {
                    return false;
                }
            }

            static public bool CheckInternetConnectionByPing()
            {
                // Two hosts with 2000 ms each, tried in order.
                if (CheckPing("www.google.com", 2000))
                    return true;

                if (CheckPing("www.microsoft.com", 2000))
                    return true;

                return false;
            }

            static private bool CheckPing(string hostAddr, int timeout)
            {
                bool isConnect = true;

                try
                {
                    PingReply r = TimeoutPing(hostAddr, timeout);

                    // A null reply means the timeout task won the race or Send threw.
                    if (r == null)
                    {
                        isConnect = false;
                    }
                    else
                    {
                        isConnect = (r.Status == System.Net.NetworkInformation.IPStatus.Success);
                    }
                }
                catch (Exception )
                {
                    isConnect = false;
                }

                return isConnect;
            }

            // Ping Timeout 을 위한 처리 
            static private PingReply TimeoutPing(string hostname, int timeout)
            {
                // reply is written by the ping task and read after the race, so it holds whatever
                // the task had stored by the time the first of the two tasks finished.
                PingReply reply = null;
                CancellationTokenSource cancelPingTask = new CancellationTokenSource();

                var timeoutTask = Task.Delay(timeout, cancelPingTask.Token);
                var pingTask = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        using (System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping())
                        {
                            reply = p.Send(hostname, timeout);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }, cancelPingTask.Token);

                // Blocks until the ping or the delay finishes, then cancels the token. Cancelling
                // stops the delay task, but the ping body never checks the token, so a running
                // Send is not interrupted.
                Task.WhenAny(new Task[] { pingTask, timeoutTask }).ContinueWith(t => {
                    cancelPingTask.Cancel();

                }).Wait();

                return reply;
            }

        }
    }
}
