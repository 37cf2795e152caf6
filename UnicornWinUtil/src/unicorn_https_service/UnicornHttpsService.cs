/*
 * Runs as a Windows service that hosts a WCF endpoint on a local named pipe and serves the
 * contract class in the other file. When the service stops, it closes that host and stops HTTPS,
 * HTTP and DNS filtering through the core API. The constructor hooks an unhandled-exception
 * handler, starts AppCenter, sets the working directory, and then initializes the log writer and
 * user id in that order. An exception caught by the handler is kept in _AsyncException and
 * rethrown at the end of OnStop, after the cleanup.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using UnicornWinUtil;

using unicorn_https_service.Marshalling;
using unicorn_https_service.WCF;

namespace unicorn_https_service
{
    public class UnicornHttpsService : ServiceBase
    {
        #region ================================ Variable ================================

        /// <summary>
        /// Seconds allowed for the open, close and send timeouts of the pipe binding.
        /// </summary>
        private const int _WcfTimeOut = 10;

        /// <summary>
        /// Set only by the unhandled-exception handler; OnStop rethrows it once the host and
        /// filtering are shut down.
        /// </summary>
        private Exception _AsyncException = null;

        /// <summary>
        /// A NetNamedPipeBinding address reaches only processes on the same machine, and clients
        /// must use this exact address and contract.
        /// </summary>
        private const string _WcfPipeAddr = "net.pipe://localhost/UnicornHttpsServiceAddr";
        private ServiceHost _Host = null;

        private System.ComponentModel.IContainer components = null;

        #endregion


        #region ================================ Build In Functions ================================

        public UnicornHttpsService()
        {
            // Set up UI component.
            InitializeComponent();

            // Catch Unhandled Exception and Log it before program terminated.
            AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs e) =>
            {
                // The "as" cast gives null when the thrown object is not an Exception, and OnStop
                // then has nothing to rethrow.
                _AsyncException = e.ExceptionObject as Exception;
                UnicornWinLogApi.LogWriter.Write(_AsyncException, "Unhandled Exception");

                // Stop runs OnStop, which closes the host and all filtering before the process
                // ends.
                Stop();
            };

            // Initialize AppCenter.
            // https://docs.microsoft.com/en-us/appcenter/sdk/analytics/windows
            // https://docs.microsoft.com/en-us/appcenter/sdk/getting-started/windows
            try
            {
                AppCenter.Start("<APP_CENTER_SECRET>",
                                   typeof(Analytics),
                                   typeof(Crashes));
            }
            catch (Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex, "Start AppCenter");
                Stop();

                // Returning here skips the working directory, log writer and user id setup.
                return;
            }

            // Make sure current directory is where main application executiong file.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // Initialize LogWriter.
            UnicornWinLogApi.FilePath.Init("Unicorn HTTPS");
            // The log directory comes from FilePath.Init, so that call must come before this line.
            string serviceLogFileName = Path.Combine(UnicornWinLogApi.FilePath.LOG_DIRECTORY_PATH, UnicornWinLogApi.FilePath.SERVICE_LOG_FILE_NAME);
            UnicornWinLogApi.LogWriter.Init(serviceLogFileName, false);

            // Initialize UserId
            UnicornUserIdApi.Init(UnicornWinLogApi.FilePath.USER_ID_FILE_PATH, false);
            // USER_ID_FILE_PATH also depends on FilePath.Init, and the id read here tags later
            // AppCenter reports.
            AppCenter.SetUserId(UnicornUserIdApi.UserId);
        }

        protected override void OnStart(string[] args)
        {
            UnicornWinLogApi.LogWriter.Write("Start Service");
            UnicornWinLogApi.LogWriter.Write("Working Directory : " + AppDomain.CurrentDomain.BaseDirectory);

            // If the host cannot open, the service stops itself instead of running with no
            // endpoint for clients.
            if (OpenListeningServiceHost() == false)
            {
                Stop();
                return;
            }
        }
        protected override void OnStop()
        {
            UnicornWinLogApi.LogWriter.Write("Stop Service");

            // Host close.
            try
            {
                // Close has its own try block so that a failure here still lets the filtering
                // below be stopped.
                _Host.Close();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, UnicornAppCenterApi.AppCenterProperty);
                UnicornWinLogApi.LogWriter.Write(ex, "Close Service Host");
            }

            // Stop VPN.
            try
            {
                // The three filters stop in this order; an exception from one skips the rest and
                // is logged as "Stop VPN".
                UnicornHttpsCoreApi.StopHTTPSFiltering();
                UnicornHttpsCoreApi.StopHTTPFiltering();
                UnicornHttpsCoreApi.StopDNSFiltering();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, UnicornAppCenterApi.AppCenterProperty);
                UnicornWinLogApi.LogWriter.Write(ex, "Stop VPN");
            }

            if (_AsyncException != null)
            {
                // The stored exception is rethrown only after shutdown, so the cleanup above runs
                // first.
                throw _AsyncException;
            }
        }
        #endregion


        #region ================================ Open WCF listening service ================================
        // ====================================================================================================
        // Open listening service and serve UnicornViewer(CSharp) <-> UnicornHTTPS(CSharp)
        // ====================================================================================================
        /// <summary>
        /// Open a listening WCF Service
        /// </summary>
        private bool OpenListeningServiceHost()
        {
            UnicornWinLogApi.LogWriter.Write("Open Service Host");

            NetNamedPipeBinding pipeBinding = new NetNamedPipeBinding();
            pipeBinding.OpenTimeout = TimeSpan.FromSeconds(_WcfTimeOut);
            pipeBinding.CloseTimeout = TimeSpan.FromSeconds(_WcfTimeOut);
            pipeBinding.SendTimeout = TimeSpan.FromSeconds(_WcfTimeOut);
            // With MaxValue, an idle client connection is not dropped between calls; the other
            // timeouts stay at 10 seconds.
            pipeBinding.ReceiveTimeout = TimeSpan.MaxValue;

            // The host is built from the type, so WCF creates WCFUnicornHttpsServiceContract
            // instances itself through its implicit parameterless constructor.
            _Host = new ServiceHost(typeof(WCFUnicornHttpsServiceContract));
            _Host.AddServiceEndpoint(
                typeof(UnicornHTTPS.WCF.IWCFUnicornHttpsServiceContract),
                pipeBinding,
                _WcfPipeAddr);

            // Enable IncludeExceptionDetailInFaults for convenient to trace exception.
            var serviceDebugBehavior = _Host.Description.Behaviors.Find<System.ServiceModel.Description.ServiceDebugBehavior>();
            // Exception details end up on in faults sent to clients, whether or not a debug
            // behavior was already present.
            if (serviceDebugBehavior == null)
            {
                _Host.Description.Behaviors.Add(new System.ServiceModel.Description.ServiceDebugBehavior() { IncludeExceptionDetailInFaults = true });
            }
            else
            {
                if (serviceDebugBehavior.IncludeExceptionDetailInFaults == false)
                {
                    serviceDebugBehavior.IncludeExceptionDetailInFaults = true;
                }
            }

            // Open service Host.
            try
            {
                // An open failure is logged and reported as false, and OnStart then stops the
                // service.
                _Host.Open();
            }
            catch (Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex, "Open Service Host");

                return false;
            }

            return true;
        }
        #endregion


        #region ================================ IDisposable ================================ 
        // ====================================================================================================
        // IDisposable
        // ====================================================================================================
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base class releases the ServiceBase resources after the container is disposed.
            base.Dispose(disposing);
        }
        #endregion


        #region ================================ Setting UI Component ================================
        /// <summary>
        /// This name must match _ServiceName in the contract class, because WCF_StopUnicornService
        /// finds this service by it.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "UnicornHttpsService";
        }
        #endregion
    }
}
