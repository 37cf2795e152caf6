/*
 * Fetches one event notice from the update server, turns it into a NotifyInformation and filters
 * out notices the user has already confirmed. LoadEventNotifyIdSet must run before GetNotify,
 * because it builds the in-memory set of confirmed ids from the saved settings. GetNotify
 * remembers the id of the notice it returns, and ConfirmCurrentNotify adds that id to both the
 * saved list and the set, then saves the settings. A failed download or parse is logged and yields
 * null instead of an exception.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnicornWinUtil;
using Newtonsoft.Json.Linq;

namespace UnicornHTTPS.Helper
{
    /// <summary>
    /// Shape of the notice JSON; Newtonsoft ToObject fills these properties from the object's keys.
    /// </summary>
    public class NotifyInformation
    {
        public int id { get; set; }

        public string title { get; set; }

        public string badgeTitle { get; set; }

        public string imageUrl { get; set; }

        public string content { get; set; }

        public string link { get; set; }
    }

    public static class EventNotifyer
    {
        /// <summary>
        /// Id of the last notice GetNotify returned. ConfirmCurrentNotify stores this value, so it
        /// should follow a GetNotify call that returned a notice.
        /// </summary>
        private static string _CurrentEventNotifyId;

        private static HashSet<string> _EventNotifyIdSet;

        public static NotifyInformation GetNotify()
        {
            string jsonData = GetNotifyJson();

            if (string.IsNullOrEmpty(jsonData))
            {
                return null;
            }

            NotifyInformation eventNotify = ParseNotifyJson(jsonData);

            if (eventNotify == null)
            {
                return null;
            }

            // Ids are compared as strings because the saved list is a StringCollection. For
            // example, a notice with id 42 is skipped once "42" has been confirmed.
            if (_EventNotifyIdSet.Contains(eventNotify.id.ToString()))
            {
                return null;
            }

            _CurrentEventNotifyId = eventNotify.id.ToString();

            return eventNotify;
        }

        public static void ConfirmCurrentNotify()
        {
            ParamAccessor.EventNotifyIdList.Add(_CurrentEventNotifyId);
            _EventNotifyIdSet.Add(_CurrentEventNotifyId);

            ParamAccessor.Save();
        }

        public static void LoadEventNotifyIdSet()
        {
            if (ParamAccessor.EventNotifyIdList == null)
            {
                // A missing saved list is replaced with an empty one, so that ConfirmCurrentNotify
                // can add to it.
                ParamAccessor.EventNotifyIdList = new System.Collections.Specialized.StringCollection();
            }

            _EventNotifyIdSet = new HashSet<string>();

            foreach (var item in ParamAccessor.EventNotifyIdList)
            {
                _EventNotifyIdSet.Add(item);
            }
        }

        private static string GetNotifyJson()
        {
            string jsonData = null;

            try
            {
                using (var client = new WebClient())
                {
                    // A null Proxy makes WebClient connect directly instead of through the system
                    // proxy.
                    client.Proxy = null;
                    client.Encoding = Encoding.UTF8;

                    // The path is appended directly to the base URL, so that URL must end with a
                    // slash. The language code selects the notice language.
                    string url = $"{UnicornParameterAccessor.UnicornHttpsUpdateBaseURL}unicornhttps/v1/event?osType=windows&languageCode={UnicornWinVersionApi.GetLanguageCode()}";
                    jsonData = client.DownloadString(url);
                }
            }
            catch (System.Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex, "Get Event Notify Json");
            }

            return jsonData;
        }

        private static NotifyInformation ParseNotifyJson(string jsonData)
        {
            NotifyInformation notify = null;

            if (string.IsNullOrEmpty(jsonData))
            {
                return notify;
            }

            try
            {
                notify = JObject.Parse(jsonData).ToObject<NotifyInformation>();
            }
            catch (System.Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex, "Parse Event Notify Json");
                // The raw text is logged too, to show what failed to parse.
                UnicornWinLogApi.LogWriter.Write(jsonData);
            }

            return notify;
        }
    }
}
