/*
 * Helpers for addresses and connectivity. The top-level methods convert IPv6 addresses into four
 * Int32 words and parse address strings. DNS finds the local IPv4 address and the DNS servers of
 * active adapters, and InternetStatus checks reachability by HTTP GET and by ping with bounded
 * waits. GetLocalIpAddress and GetSystemDNSAddrArray pick adapters by the same test: Ethernet or
 * Wi-Fi, operationally up, with at least one gateway, and with regard to whether a unicast address
 * has a preferred lifetime of uint.MaxValue.
 */
using Microsoft.AppCenter.Crashes;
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

namespace UnicornWinUtil
{
    public static class UnicornWinNetworkApi
    {
        /// <summary>
        /// Splits the 16 address bytes into four groups of four and reads each group with
        /// BitConverter in machine byte order. For example, leading bytes 20 01 0D B8 give
        /// 0xB80D0120 on a little-endian machine. An address that is not 16 bytes long, such as an
        /// IPv4 address, yields four zeros.
        /// </summary>
        public static int[] GetIPv6Address(IPAddress ipv6addr)
        {
            int[] ret = new int[4] { 0, 0, 0, 0 };
            byte[] bytes = ipv6addr.GetAddressBytes();
            if (bytes.Length != 16)
            {
                return ret;
            }

            byte[] bip1 = new byte[4] 
            {
                bytes[0],
                bytes[1],
                bytes[2],
                bytes[3]
            };
            byte[] bip2 = new byte[4]
            {
                bytes[4],
                bytes[5],
                bytes[6],
                bytes[7]
            };
            byte[] bip3 = new byte[4]
            {
                bytes[8],
                bytes[9],
                bytes[10],
                bytes[11]
            };
            byte[] bip4 = new byte[4]
            {
                bytes[12],
                bytes[13],
                bytes[14],
                bytes[15]
            };

            ret[0] = BitConverter.ToInt32(bip1, 0);
            ret[1] = BitConverter.ToInt32(bip2, 0);
            ret[2] = BitConverter.ToInt32(bip3, 0);
            ret[3] = BitConverter.ToInt32(bip4, 0);

            return ret;
        }
        /// <summary>
        /// Builds one row per list entry, with columns 0 to 3 taken from that entry's first four
        /// elements. Every entry needs at least four values, and an empty list gives a 0 x 4 array.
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
        /// <summary>
        /// TryParse leaves the out value null on failure, so unparsable strings are skipped rather
        /// than added. Valid entries keep their input order.
        /// </summary>
        public static List<IPAddress> GetIPAddresses(StringCollection ipCollection)
        {
            List<IPAddress> ipList = new List<IPAddress>();
            foreach (string item in ipCollection)
            {
                IPAddress.TryParse(item, out IPAddress ipAddress);
                if (ipAddress == null)
                    continue;
                ipList.Add(ipAddress);
            }
            return ipList;
        }

        public static class DNS
        {
            /// <summary>
            /// Returns up to two IPv4 DNS servers of the adapter that owns the local IPv4 address,
            /// each packed as an Int32 in machine byte order. Unfilled slots stay 0. Only the first
            /// matching adapter is used, and the loop stops even if it has no DNS servers.
            /// </summary>
            public static int[] GetUserDNSAddr()
            {
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                // This is null when no adapter qualifies; then no unicast address matches and the
                // result stays { 0, 0 }.
                IPAddress localIPv4Addr = GetLocalIpAddress();

                int[] dnsAddr = new int[2] { 0, 0 };

                foreach (NetworkInterface adapter in adapters)
                {
                    if (adapter.OperationalStatus != OperationalStatus.Up)
                        continue;

                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    UnicastIPAddressInformationCollection ipAddrs = properties.UnicastAddresses;
                    
                    bool isLocalAdapter = false;
                    foreach (UnicastIPAddressInformation addr in ipAddrs)
                    {
                        // The loop keeps scanning after a match, because the flag only records
                        // whether any address equals the local one.
                        if (addr.Address.Equals(localIPv4Addr) == true)
                            isLocalAdapter = true;
                    }

                    if (isLocalAdapter == false)
                        continue;

                    IPAddressCollection dnses = properties.DnsAddresses;
                    if (dnses.Count <= 0)
                        break;

                    int dnsIdx = 0;
                    foreach (IPAddress dnsIP in dnses)
                    {
                        // The index stops at 2, the array size; IPv6 servers are skipped without
                        // using up a slot.
                        if (dnsIdx > 1)
                            break;
                        // An IPv6 server does not fit the IPv4 slots.
                        if (dnsIP.AddressFamily != AddressFamily.InterNetwork)
                            continue;
                        dnsAddr[dnsIdx++] = BitConverter.ToInt32(dnsIP.GetAddressBytes(), 0);
                    }
                    break;
                }
                return dnsAddr;
            }

            /// <summary>
            /// Collects DNS servers from every qualifying adapter, splits them by address family
            /// and drops duplicates across adapters. Both lists are assigned first, so callers
            /// always get lists, empty if nothing was found.
            /// </summary>
            public static void GetSystemDNSAddrArray(out List<IPAddress> dnsIPv4List, out List<IPAddress> dnsIPv6List)
            {
                dnsIPv4List = new List<IPAddress>();
                dnsIPv6List = new List<IPAddress>();

                try
                {
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (adapter.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 && adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                            continue;

                        if (adapter.OperationalStatus != OperationalStatus.Up)
                            continue;

                        IPInterfaceProperties ipProperty = adapter.GetIPProperties();
                        if (ipProperty == null)
                            continue;

                        if (ipProperty.GatewayAddresses.Count < 1)
                            continue;

                        // An adapter qualifies only if some unicast address has a preferred
                        // lifetime other than uint.MaxValue; the address itself is not used
                        // further.
                        var unicastIp = ipProperty.UnicastAddresses.FirstOrDefault(item => item.AddressPreferredLifetime != (long)uint.MaxValue);
                        if (unicastIp == null)
                            continue;

                        foreach (IPAddress dnsIp in ipProperty.DnsAddresses)
                        {
                            // Addresses of any other family go into neither list.
                            if (dnsIp.AddressFamily == AddressFamily.InterNetwork && dnsIPv4List.Contains(dnsIp) == false)
                            {
                                dnsIPv4List.Add(dnsIp);
                            }
                            else if(dnsIp.AddressFamily == AddressFamily.InterNetworkV6 && dnsIPv6List.Contains(dnsIp) == false)
                            {
                                dnsIPv6List.Add(dnsIp);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On any exception, the lists keep what was gathered so far. A text report is
                    // then sent to App Center as an attachment with the error; it holds the counts
                    // and, for every adapter, the type, status, gateway count, address lifetimes
                    // and DNS servers. Exceptions raised while building this report are not
                    // caught.
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine("DNS Address");
                    stringBuilder.AppendLine(string.Format("- IPv4 count : {0}", dnsIPv4List.Count));
                    stringBuilder.AppendLine(string.Format("- IPv6 count : {0}", dnsIPv6List.Count));
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("Addapter");
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) 
                    {
                        IPInterfaceProperties ipProperty = adapter.GetIPProperties();
                        if (ipProperty == null)
                        {
                            stringBuilder.AppendLine("ip property empty...");
                            continue;
                        }
                        stringBuilder.AppendLine(string.Format("Type : {0}, Status : {1}, Gateway Count : {2}", adapter.NetworkInterfaceType, adapter.OperationalStatus,ipProperty.GatewayAddresses.Count));
                        foreach (UnicastIPAddressInformation informationIp in ipProperty.UnicastAddresses) 
                        {
                            stringBuilder.AppendLine(string.Format("- unicast ip life time: {0}", informationIp.AddressPreferredLifetime));
                        }
                        foreach (IPAddress dnsIp in ipProperty.DnsAddresses)
                        {
                            stringBuilder.AppendLine(string.Format("- dns ip : {0}/{1}", dnsIp.ToString(), dnsIp.AddressFamily));
                        }
                        stringBuilder.AppendLine();
                    }

                    var attachments = new[] { ErrorAttachmentLog.AttachmentWithText(stringBuilder.ToString(),"DNSSetting.txt") };
                    // The shared property set is copied into a new dictionary before it is passed
                    // to TrackError.
                    var properties = new Dictionary<string, string>(UnicornAppCenterApi.AppCenterProperty);
                    Crashes.TrackError(ex, properties, attachments);
                }
            }
            /// <summary>
            /// Returns the first IPv4 unicast address found on a qualifying adapter in enumeration
            /// order, or null when there is none.
            /// </summary>
            private static IPAddress GetLocalIpAddress()
            {
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    if (!(adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                          adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                        continue;

                    if (adapter.OperationalStatus != OperationalStatus.Up)
                        continue;

                    // The Where test ignores the address and checks the adapter. So either every
                    // address of the adapter is scanned, or none are when it has no gateway.
                    foreach (var ip in adapter.GetIPProperties().UnicastAddresses.Where(x => adapter.GetIPProperties().GatewayAddresses.Count > 0))
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // An address with this lifetime is passed over, and the scan moves on
                            // to the next address.
                            if (ip.AddressPreferredLifetime == (long)uint.MaxValue)
                                continue;
                            return ip.Address;
                        }
                    }
                }
                return null;
            }
        }
        
        public static class InternetStatus
        {                      
            //해당 주소에 packet이 전달되는지 확인
            public static bool CheckInternetConnectionByHttp()
            {
                //tcp over http port 80 test
                if (CheckForInternetConnection("http://www.msftncsi.com/ncsi.txt"))
                    return true;
                // The second probe runs only if the first fails. With a 10-second timeout each, a
                // failing check can take about 20 seconds.
                if (CheckForInternetConnection("http://www.google.com"))
                    return true;
                return false;
            }
            /// <summary>
            /// Only a final 200 status counts. Other status codes make GetResponse throw a
            /// WebException, which is caught like timeouts and name-resolution failures, so all of
            /// these give false. A malformed url throws from WebRequest.Create, which runs outside
            /// the try block.
            /// </summary>
            public static bool CheckForInternetConnection(string url)
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = 10000;
                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        return response.StatusCode == HttpStatusCode.OK;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            //ping 통신이 가능한지 체크
            public static bool CheckInternetConnectionByPing()
            {
                //fist ICMP test
                if (CheckPing("www.google.com"))
                    return true;
                // This host is tried only when the first gives no successful reply; each attempt
                // waits about as long as the 2000 ms default.
                if (CheckPing("www.microsoft.com"))
                    return true;
                return false;
            }
            
            /// <summary>
            /// True only for a reply with Success status; a null reply or any exception gives
            /// false.
            /// </summary>
            private static bool CheckPing(string hostAddr, int timeout = 2000)
            {
                bool ret = true;
                try
                {
                    PingReply reply = TimeoutPing(hostAddr, timeout);

                    if(reply == null)
                    {
                        ret = false;
                    }
                    else
                    { 
                        ret = reply.Status == IPStatus.Success;
                    }
                }
                catch (Exception)
                {
                    ret = false;
                }
                return ret;
            }

            /*
             * Timeout 시간 만큼만 기다릴 수 있도록 변경 
             */

            private static PingReply TimeoutPing(string hostname, int timeout)
            {
                // Races the blocking Ping.Send, on a separate task and with the same timeout,
                // against a Task.Delay of that many milliseconds. Whichever finishes first
                // triggers the continuation that cancels the token, and Wait blocks until then.
                // The result is whatever the ping had stored at that moment: null if the delay
                // won, or if Send threw, since exceptions inside the task are swallowed.
                PingReply result = null;
                var cancellationSource = new CancellationTokenSource();
                var timeoutTask = Task.Delay(timeout, cancellationSource.Token);
                var pingTask = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        using (Ping p = new Ping())
                        {
                            result = p.Send(hostname, timeout);
                        }
                    }
                    catch (Exception )
                    {
                    }
                }, cancellationSource.Token);

                Task.WhenAny(pingTask, timeoutTask).ContinueWith(t => { cancellationSource.Cancel(); }).Wait();

                return result;

            }

        }
    }
}
