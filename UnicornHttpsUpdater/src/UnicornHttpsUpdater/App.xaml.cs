/*
 * Runs the update check. OnStartup prepares logging, the user id and the run/kill events, then
 * fetches update information and compares its version with the installed app's. Depending on the
 * result it exits silently, shows a message, opens UpdateWindow or, after an admin restart, goes
 * straight to Update. Update needs administrator rights. It signals the running app to end,
 * downloads the setup file into the temp folder and starts it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using UnicornHttpsUpdater.Helper;
using UnicornWinUtil;
using UnicornWinUtil.UI;

namespace UnicornHttpsUpdater
{
    /// <summary>
    /// Started by the app with /autoUpdate or /manualUpdate, or by itself with /adminRestart once
    /// the user chose to update without administrator rights.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The base startup runs first, before any of the updater's own setup.
            base.OnStartup(e);

            // FriendlyName, used for the version and the admin restart, resolves against it.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Logging is set up before any LogWriter.Write call below, including the startup line.
            UnicornWinLogApi.FilePath.Init("Unicorn HTTPS");
            UnicornWinLogApi.LogWriter.Init(Path.Combine(UnicornWinLogApi.FilePath.LOG_DIRECTORY_PATH, UnicornWinLogApi.FilePath.UPDATER_LOG_FILE_NAME), true);
            UnicornUserIdApi.Init(UnicornWinLogApi.FilePath.USER_ID_FILE_PATH, true);

            EventAccessor.SetRunEvent();
            EventAccessor.SetKillEventWaiter();

            // Arguments are compared as whole, case-sensitive strings; "/ManualUpdate" would not
            // count as a manual update.
            bool isManualUpdate = e.Args.Contains("/manualUpdate");
            bool isAdminRestart = e.Args.Contains(ParamAccessor.ADMIN_ARG);
            UnicornWinLogApi.LogWriter.Write("Updater Start : " + string.Join(" ", e.Args));

            // On failure, a message appears only when the user started the check or chose the
            // update; automatic checks stay silent.
            if (TryGetUpdateInformation(out UpdateInformation updateInformation) == false)
            {
                if (isManualUpdate || isAdminRestart)
                {
                    WindowPopupManager.PopupMsgBoxInfo(ParamAccessor.UPDATE_SERVER_NOT_RESPONSE);
                }
                Shutdown();
                return;
            }

            // Versions are compared number by number, so 1.10.0 counts as newer than 1.9.0. An
            // equal version also ends the updater.
            if (new Version(updateInformation.appVersion.New) <= new Version(UnicornWinVersionApi.GetAppVersion()))
            {
                if (isManualUpdate)
                {
                    WindowPopupManager.PopupMsgBoxInfo("최신 버전입니다.");
                }
                Shutdown();
                return;
            }

            // After an admin restart the user has already chosen to update, so no window is shown
            // and the popups have no owner.
            if (isAdminRestart)
            {
                Update(updateInformation, null);
            }
            else
            {
                new UpdateWindow(updateInformation).Show();
            }
        }

        /// <summary>
        /// False when the server does not answer or its answer carries no readable new version.
        /// </summary>
        private static bool TryGetUpdateInformation(out UpdateInformation updateInformation)
        {
            // An out value is set before the try, so it is assigned even if the request fails.
            updateInformation = default(UpdateInformation);
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    // The path is appended to the base URL exactly as written, so whether the
                    // joined address is well formed depends on the base URL's own trailing slash.
                    string json = client.DownloadString($"{UnicornParameterAccessor.UnicornHttpsUpdateBaseURL}unicornhttps/v1/update?osType=windows");
                    updateInformation = JsonConvert.DeserializeObject<UpdateInformation>(json);
                }
                // The new version is parsed here only to check it. A missing or malformed version
                // fails now, inside this catch, rather than later in OnStartup's version
                // comparison.
                Version.Parse(updateInformation.appVersion.New);
            }
            catch (Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex, "Get Update Information");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restarts as administrator when needed; otherwise closes the app, downloads the setup
        /// file into the temp folder, runs it and exits.
        /// </summary>
        internal static async void Update(UpdateInformation updateInformation, Window owner)
        {
            if (UnicornWinProcessApi.IsAdmin() == false)
            {
                // Ends this process when the elevated start succeeds.
                UnicornWinProcessApi.RestartAsAdmin(ParamAccessor.ADMIN_ARG);
                return;
            }

            // If the running app cannot be asked to end, nothing is downloaded and the updater
            // exits.
            if (EventAccessor.SendTerminateEvent() == false)
            {
                Current.Shutdown();
                return;
            }

            // GetFileName drops any folder part of the server's file name, so "a/b.exe" is saved
            // as "b.exe" directly in the temp folder.
            string setupFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(updateInformation.updateInfo.File));
            try
            {
                // The progress popup lasts only for the download; the using block ends before the
                // setup is started or the error is shown.
                using (new ProgressPopUp("업데이트 다운로드 중...", owner))
                using (var client = new WebClient())
                {
                    // Relative resolution replaces the last segment of a host URL that has no
                    // trailing slash. A host path "/files/v1" with the file "setup.exe" gives
                    // "/files/setup.exe".
                    await client.DownloadFileTaskAsync(new Uri(new Uri(updateInformation.host.Url), updateInformation.updateInfo.File), setupFilePath);
                }
                Process.Start(setupFilePath);
            }
            catch (Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex, "Download Update File");
                WindowPopupManager.PopupMsgBoxInfo(ParamAccessor.UPDATE_SERVER_NOT_RESPONSE, owner);
            }

            // Reached after a successful start of the setup and after a failed download alike, so
            // the updater always exits here.
            Current.Shutdown();
        }
    }
}
