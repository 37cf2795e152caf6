/*
 * Packet kind WinDivert is started for; HTTPS, HTTP, DNS are 0, 1, 2.
 */
namespace UnicornHTTPS.WCF
{
    /// <summary>
    /// WinDivert起動時のオプション
    /// </summary>
    public enum EnumWinDivertType : int
    {
        HTTPS, 
        HTTP,
        DNS,
    }
}
