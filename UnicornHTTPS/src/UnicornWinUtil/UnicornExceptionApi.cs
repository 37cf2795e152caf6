/*
 * Pulls the path of a configuration or IO file out of an exception, trying structured exception
 * data first and then the quoted text in the message. Reads that file's text through a temporary
 * copy. GetFileNameByCfgErrorEx and GetFileNameByIOException both fall back on
 * GetFilePathFromExceptionMsg, and GetPropertyFileContent takes the path either one produced.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using Microsoft.AppCenter.Crashes;

namespace UnicornWinUtil
{
    public static class UnicornExceptionApi
    {
        public static string GetFileNameByCfgErrorEx(Exception ex)
        {
            // cfgEx is used without a null check, so callers must pass a
            // ConfigurationErrorsException.
            ConfigurationErrorsException cfgEx = ex as ConfigurationErrorsException;
            string filePath = string.Empty;

            if (!string.IsNullOrEmpty(cfgEx.Filename))
            { // 일반적인 경우..
                filePath = cfgEx.Filename;
            }
            else
            {
                ConfigurationErrorsException innerEx = ex.InnerException as ConfigurationErrorsException;
                if (innerEx != null && !string.IsNullOrEmpty(innerEx.Filename))
                { // user.config 파일이 프로그램 경로에 있을때..
                    filePath = innerEx.Filename;
                }
            }         

            // 아무것도 못찾으면 다른 방안으로 강구..
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = GetFilePathFromExceptionMsg(ex);
            }

            return filePath;
        }

        public static string GetPropertyFileContent(string propFileName)
        {
            if (string.IsNullOrEmpty(propFileName))
                return string.Empty;

            StringBuilder builder = new StringBuilder();

            if (File.Exists(propFileName))
            {
                // Reads a copy named proCfg.tmp in the same folder, overwriting any file of that
                // name, and deletes the copy afterwards. A missing file yields an empty string.
                string tmpFile = Path.Combine(Path.GetDirectoryName(propFileName), "proCfg.tmp");
                File.Copy(propFileName, tmpFile, true);

                var lines = File.ReadAllLines(tmpFile);

                foreach(var line in lines)
                    builder.AppendLine(line);

                File.Delete(tmpFile);
            }

            return builder.ToString();
        }

        static private string GetFilePathFromExceptionMsg(Exception ex)
        {
            string exMsg = ex.Message;

            // Takes the text between the first and the last single quote. For "bad 'C:\x.cfg'
            // file", start is the index after the first quote, last is the index before the
            // second, and len covers C:\x.cfg. With no quote, start is 0 and last is -2, so len is
            // -1 and the result is empty. A single quote also gives len -1.
            int start = exMsg.IndexOf("'") + 1;
            int last = exMsg.LastIndexOf("'") - 1;

            int len = last - start + 1;
            if (len < 1)
                return string.Empty;

            return exMsg.Substring(start, len);
        }

        public static string GetFileNameByIOException(Exception ex)
        {
            string maybeFullPath = string.Empty;

            try
            {
                // Reads the non-public field _maybeFullPath of IOException by reflection. Any
                // failure, such as a missing field, a non-IOException argument or a null value,
                // lands in the empty catch and leaves the string empty, so the message is parsed
                // instead.
                maybeFullPath = typeof(IOException).GetField("_maybeFullPath", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase)
                                                   .GetValue(ex as IOException).ToString();
            }
            catch (Exception)
            { 
            }

            if (string.IsNullOrEmpty(maybeFullPath))
                maybeFullPath = GetFilePathFromExceptionMsg(ex);

            return maybeFullPath;
        }

    }
}
