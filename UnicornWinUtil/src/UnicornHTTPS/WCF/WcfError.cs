/*
 * Wraps a failure as a data contract that carries a kind, a message and a stack trace. One
 * constructor sorts a caught exception and maps a missing native DLL or entry point to a fixed
 * generic exception. The other records a WinDivert failure by its type and numeric error code.
 */
using System;
using System.Runtime.Serialization;

namespace UnicornHTTPS.WCF
{
    [DataContract]
    public class WcfError
    {                       
        [DataMember]
        public Exception Ex { get; set; } = new Exception("WCF UNKNOWN_ERROR");

        /// <summary>
        /// ex에 써야하는 일관된 expception이 있음 그 외 stractTrace가 주 로그가됨
        /// </summary>
        [DataMember]
        public string StractTrace { get; set; } = string.Empty;

        [DataMember]
        public EnumWcfError ErrorType { get; set; } = EnumWcfError.UNKNOWN_ERROR;

        /// <summary>
        /// appCenter toast용
        /// </summary>
        [DataMember]
        public string ErrorMsg { get; set; } = string.Empty;

        [DataMember]
        public ulong WinDivertErrorCode { get; set; }

        /// <summary>
        /// ex must not be null, because its StackTrace and Message are read directly. StractTrace
        /// and ErrorMsg keep the original details even when Ex is replaced below; any other
        /// exception type keeps Ex as given and ErrorType UNKNOWN_ERROR.
        /// </summary>
        public WcfError(Exception ex)
        {
            this.Ex = ex;
            this.StractTrace = ex.StackTrace;
            this.ErrorMsg = ex.Message;
            if(ex is EntryPointNotFoundException)
            {
                this.ErrorType = EnumWcfError.CORE_DLL_ENTRYPOINT_ERROR;
                this.Ex = new Exception("Core DLL Entry Point Error");
            }
            else if(ex is DllNotFoundException)
            {
                this.ErrorType = EnumWcfError.CORE_DLL_LOAD_ERROR;
                this.Ex = new Exception("Core DLL Load Error");
            }
        }

        /// <summary>
        /// For example, a type whose ToString is "X" with code 5 gives ErrorMsg "WinDivert Type :
        /// X, Error Code : 5"; StractTrace stays empty here.
        /// </summary>
        public WcfError(EnumWinDivertType winDivertType, UInt64 winDivertErrorCode)
        {
            this.Ex = new Exception("WinDivert Error");
            this.ErrorMsg = String.Format("WinDivert Type : {0}, Error Code : {1}",winDivertType.ToString(), winDivertErrorCode);
            this.ErrorType = EnumWcfError.WINDIVERT_OPEN_ERROR;
            this.WinDivertErrorCode = winDivertErrorCode;
        }
    }

}
