/*
 * Error kinds for the WCF layer, split by WinDivert, core DLL or unknown cause.
 */
using Newtonsoft.Json;
using System.ServiceModel;

namespace UnicornHTTPS.WCF
{    
    public enum EnumWcfError
    {
        WINDIVERT_OPEN_ERROR,
        CORE_DLL_LOAD_ERROR,
        CORE_DLL_ENTRYPOINT_ERROR,
        UNKNOWN_ERROR, 
    }
}
