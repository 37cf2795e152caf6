/*
 * Carries error details as a WCF data contract. One constructor builds them from an exception: it
 * maps core DLL load and entry-point failures to their enum values and replaces Ex with a generic
 * exception. The message and stack trace strings of the original are kept. The other constructor
 * records a WinDivert open failure from its type and error code. Any member not set keeps its
 * default.
 */
using System;
using System.Runtime.Serialization;
using UnicornHTTPS.WinDivertAPI;

namespace UnicornHTTPS.WCF
{
    [DataContract]
    public class WcfError
    {
        [DataMember]
        public Exception Ex { get; set; } = new Exception("WCF UNKNOWN_ERROR");
        [DataMember]
        public ulong WinDivertErrorCode { get; set; }
        [DataMember]
        public string StractTrace { get; set; } = string.Empty;
        [DataMember]
        public EnumWcfError ErrorType { get; set; } = EnumWcfError.UNKNOWN_ERROR;
        [DataMember]
        public string ErrorMsg { get; set; } = string.Empty;

        //=====================================================================================
        /// <param name="ex">InvalidOperationException, DllNotFoundException</param>
        public WcfError(Exception ex)
        {
            Ex = ex;
            // The message and stack trace are copied before Ex may be replaced, so the original
            // details survive the replacement.
            StractTrace = ex.StackTrace;
            ErrorMsg = ex.Message;
            // Any other exception type keeps UNKNOWN_ERROR as its error type and the original
            // exception as Ex.
            if (ex is EntryPointNotFoundException)
            {
                ErrorType = EnumWcfError.CORE_DLL_ENTRYPOINT_ERROR;
                Ex = new Exception("Core DLL Entry Point Error");
            }
            else if (ex is DllNotFoundException)
            {
                ErrorType = EnumWcfError.CORE_DLL_LOAD_ERROR;
                Ex = new Exception("Core DLL Load Error");
            }
        }

        //=====================================================================================
        public WcfError(EnumWinDivertType winDivertType, ulong winDivertErrorCode)
        {
            // StractTrace keeps its empty default here, because there is no exception to take a
            // stack trace from.
            Ex = new Exception("WinDivert Error");
            ErrorMsg = $"WinDivert Type : {winDivertType.ToString()}, Error Code : {winDivertErrorCode}";
            ErrorType = EnumWcfError.WINDIVERT_OPEN_ERROR;
            WinDivertErrorCode = winDivertErrorCode;
        }
    }
}
