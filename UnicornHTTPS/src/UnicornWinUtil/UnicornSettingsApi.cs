using System;
using System.Configuration;
using System.IO;
using System.Management;

namespace UnicornWinUtil
{
    public static class UnicornSettingsApi
    {
        /// <summary>
        /// Returns the per-user config path. On a config load error it passes out the exception and
        /// the broken file's text, then deletes that file. Returns null when the path taken from
        /// the error is not an existing file.
        /// </summary>
        public static string OpenPropertiesFile(out ConfigurationErrorsException openPropertiesFileEx, out Exception deletePropertiesFileEx, out string propertiesFileContent)
        {
            openPropertiesFileEx = null;
            deletePropertiesFileEx = null;
            propertiesFileContent = null;

            string userConfigPath = null; //프로퍼티 파일 경로(full path)..

            try
            {
                userConfigPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                return userConfigPath;
            }
            catch(ConfigurationErrorsException openEx)
            {
                openPropertiesFileEx = openEx;
                userConfigPath = UnicornExceptionApi.GetFileNameByCfgErrorEx(openEx);
                propertiesFileContent = UnicornExceptionApi.GetPropertyFileContent(userConfigPath);

                try
                {
                    if (!File.Exists(userConfigPath))
                        return null;

                    FileInfo fInfo = new FileInfo(userConfigPath);

                    using (FileSystemWatcher watcher = new FileSystemWatcher(fInfo.Directory.FullName, fInfo.Name))
                    {
                        File.Delete(userConfigPath);

                        // A file can still exist right after Delete while another handle holds it
                        // open. In that case this waits up to 5 seconds for the Deleted event, and a
                        // timeout is passed out as an exception instead of being thrown, unless the
                        // file went away before the wait began.
                        if (File.Exists(userConfigPath))
                        {
                             var waitResult = watcher.WaitForChanged(WatcherChangeTypes.Deleted, 5 * 1000); // TimeOut : 5 sec...

                            if (waitResult.TimedOut && File.Exists(userConfigPath)) // Timeout ????
                                deletePropertiesFileEx = new Exception("Timeout Delete Property File"); //삭제 체크에 실패했네...
                        }
                    }
                }
                catch(Exception ex)
                {
                    deletePropertiesFileEx = ex; // IO 에러..
                }                
            }

            return userConfigPath;
        }
    }
}
