/*
 * Chooses whether an IP address entry box takes IPv4 or IPv6.
 */
namespace UnicornHTTPS.Views
{
    public enum EnumIPAddBoxType
    {
        IPv4, 
        IPv6, 
    }
}
