/*
 * Holds constants shared by the updater (a user-facing message for an unresponsive update server
 * and a restart argument) and plain structs that group a host URL, three version strings and
 * update details into one record.
 */
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;

namespace UnicornHttpsUpdater.Helper
{
    public static class ParamAccessor
    {
        public const string UPDATE_SERVER_NOT_RESPONSE = "업데이트 서버가 응답하지 않습니다!";

        public const string ADMIN_ARG = "/adminRestart";
    }

    struct UpdateInfo
    {
        public string ChangeLog;
        public string File;
        public string UpdatedAt;
    }

    struct AppVersion
    {
        public string Min;
        public string Rec;
        public string New;
    }

    struct Host
    {
        public string Url;
    }

    struct UpdateInformation
    {
        public Host host;
        public AppVersion appVersion;
        public UpdateInfo updateInfo;
    }        
}
