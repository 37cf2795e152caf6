/*
 * Wraps control of the UnicornHttpsService. StartService talks to the Windows service controller
 * directly. Every other operation goes through Call, which builds a new named-pipe channel factory
 * with timeouts from ParamAccessor.WcfTimeOut, runs one contract method and turns the WcfError it
 * returns into a bool. No channel or factory is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceProcess;
using Microsoft.AppCenter.Crashes;
using UnicornHTTPS.Helper;
using UnicornHTTPS.Helper.Enums;
using UnicornWinUtil;

namespace UnicornHTTPS.WCF
{
    /// <summary>
    /// Drives the UnicornHttpsService over its named pipe. Each call opens a channel, and a
    /// returned WcfError or a communication failure is logged, reported and gives false.
    /// </summary>
    public static class UnicornHttpsServiceClient
    {
        #region ================================ Variable ================================
        /// <summary>
        /// Name the service controller looks up; it has to match the installed service's name.
        /// </summary>
        private const string _ServiceName = "UnicornHttpsService";
        /// <summary>
        /// Pipe address the service listens on; the client's endpoint has to match it.
        /// </summary>
        private const string _WcfPipeAddr = "net.pipe://localhost/UnicornHttpsServiceAddr";
        #endregion

        #region ================================ Service ================================
        /// <summary>
        /// Starts the Windows service when it is not running and waits until it runs.
        /// </summary>
        public static bool StartService()
        {
            try
            {
                using (var ctl = new ServiceController(_ServiceName))
                {
                    // A service that is already running is left alone and the method returns true
                    // at once.
                    if (ctl.Status != ServiceControllerStatus.Running)
                    {
                        // A service that is already starting is not started again; only the wait
                        // below is done.
                        if (ctl.Status != ServiceControllerStatus.StartPending)
                        {
                            ctl.Start();
                        }
                        // If the service is not running within
                        // ParamAccessor.ServiceStartStopTimeOut seconds, WaitForStatus throws and
                        // the catch returns false.
                        ctl.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(ParamAccessor.ServiceStartStopTimeOut));
                    }
                }
            }
            catch (Exception ex)
            {
                // This also covers reading Status for a service that is not installed, which
                // throws.
                UnicornWinLogApi.LogWriter.Write(ex, "Start Service");
                Crashes.TrackError(ex, UnicornAppCenterApi.AppCenterProperty);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The result of Call is dropped, so a failed stop is only logged and reported.
        /// </summary>
        public static void StopService()
        {
            Call(service => service.WCF_StopUnicornService(), "Stop Service");
        }
        #endregion

        #region ================================ Operations ================================
        public static bool StartBypass(BypassType bypassType)
        {
            return Call(service => service.WCF_StartBypass(bypassType), "Start Bypass");
        }

        public static bool StopBypass()
        {
            return Call(service => service.WCF_StopBypass(), "Stop Bypass");
        }

        public static bool StartDnsChange()
        {
            return Call(service => service.WCF_StartDnsChange(), "Start DNS Change");
        }

        public static bool StopDnsChange()
        {
            return Call(service => service.WCF_StopDnsChange(), "Stop DNS Change");
        }

        public static bool SetSystemDNSAddr(List<IPAddress> sysDNSipv4, List<IPAddress> sysDNSipv6)
        {
            return Call(service => service.WCF_SetSystemDNSAddr(sysDNSipv4, sysDNSipv6), "Set System DNS");
        }

        public static bool SetBypassDNSAddr(List<IPAddress> bypassDNSipv4, List<IPAddress> bypassDNSipv6)
        {
            return Call(service => service.WCF_SetBypassDNSAddr(bypassDNSipv4, bypassDNSipv6), "Set Bypass DNS");
        }

        /// <summary>
        /// processNames.Length is read inside the lambda, so it runs within Call's try block; a
        /// null array is caught there and gives false.
        /// </summary>
        public static bool UpdateBypassProcessList(string[] processNames)
        {
            return Call(service => service.WCF_UpdateBypassFilteringList(processNames, processNames.Length), "Update Bypass Process List");
        }
        #endregion

        #region ================================ Channel ================================
        private static bool Call(Func<IWCFUnicornHttpsServiceContract, WcfError> operation, string title)
        {
            // All four timeouts use the same number of seconds.
            var pipeBinding = new NetNamedPipeBinding();
            pipeBinding.OpenTimeout = TimeSpan.FromSeconds(ParamAccessor.WcfTimeOut);
            pipeBinding.CloseTimeout = TimeSpan.FromSeconds(ParamAccessor.WcfTimeOut);
            pipeBinding.SendTimeout = TimeSpan.FromSeconds(ParamAccessor.WcfTimeOut);
            pipeBinding.ReceiveTimeout = TimeSpan.FromSeconds(ParamAccessor.WcfTimeOut);

            // A new factory is built on every call and is closed or aborted before Call returns.
            var factory = new ChannelFactory<IWCFUnicornHttpsServiceContract>(pipeBinding, new EndpointAddress(_WcfPipeAddr));
            WcfError wcfError;
            try
            {
                // The channel is created and used for a single operation. Closing the factory
                // afterwards also closes the channels it made.
                wcfError = operation(factory.CreateChannel());
                factory.Close();
            }
            catch (Exception ex)
            {
                // Abort is used here because the factory may already be faulted, and Close could
                // then throw from inside this catch.
                factory.Abort();
                UnicornWinLogApi.LogWriter.Write(ex, "WCF " + title);
                Crashes.TrackError(ex, UnicornAppCenterApi.AppCenterProperty);
                return false;
            }

            // A null WcfError means the operation succeeded; otherwise its exception and message
            // are logged and reported.
            if (wcfError != null)
            {
                UnicornWinLogApi.LogWriter.Write(wcfError.Ex, "WCF " + title, wcfError.ErrorMsg);
                Crashes.TrackError(wcfError.Ex, UnicornAppCenterApi.AppCenterProperty);
                return false;
            }

            return true;
        }
        #endregion
    }
}
