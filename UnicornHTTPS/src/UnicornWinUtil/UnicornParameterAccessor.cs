/*
 * Holds fixed values: the base address of the update service and the support mail address.
 */
namespace UnicornWinUtil
{
    public static class UnicornParameterAccessor
    {
        public static string UnicornHttpsUpdateBaseURL
        {
            get
            {
                return "https://api.update-server.example/";
            }
        }
        public const string UNICORN_QNA_MAIL_ADDR = "qna@support-mail.example";

    }
}
