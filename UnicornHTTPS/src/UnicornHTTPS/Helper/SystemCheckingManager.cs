/*
 * Checks that the program's files have the expected versions before the app continues. When the
 * library reports mismatched files, the list is logged, sent as a handled error with the list
 * attached, and shown to the user, and the method returns false. A null or empty report returns
 * true.
 */
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using UnicornWinUtil;

namespace UnicornHTTPS.Helper
{
    public static class SystemCheckingManager
    {
        /// <summary>
        /// 프로그램 파일의 버전을 처리한다.
        /// </summary>
        public static bool CheckFileVersion()
        {
            var incorrectVersionFileList = UnicornAppCenterApi.GetIncorrectVersionFileList();

            if (!string.IsNullOrEmpty(incorrectVersionFileList))
            {
                var logFileList = new ErrorAttachmentLog[]
                {
                    ErrorAttachmentLog.AttachmentWithText(incorrectVersionFileList, "incorrectVerCrashLog.txt"),
                };

                var properties = new Dictionary<string, string>(UnicornAppCenterApi.AppCenterProperty);

                UnicornWinLogApi.LogWriter.Write("version incorrect", incorrectVersionFileList);
                Crashes.TrackError(new System.Exception("version incorrect"), properties, logFileList);
                // The popup includes the mismatched file list and asks the user to reinstall or
                // contact an administrator.
                WindowPopupManager.PopupMsgBoxQNABySetText("프로그램 버전 불일치 문제가 발생하였습니다.\n" + incorrectVersionFileList + "\n프로그램을 재설치 하시거나 관리자에게 문의해주세요. ");

                return false;
            }

            return true;
        }
    }
}
