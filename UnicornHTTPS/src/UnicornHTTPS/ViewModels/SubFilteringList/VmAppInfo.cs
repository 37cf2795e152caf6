using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using unicorn_win_util_dotnet.UnicornWinMVVM;
using UnicornHTTPS.Helper;
using UnicornWinUtil;

namespace UnicornHTTPS.ViewModels.SubFilteringList
{
    /// <summary>
    /// One program shown in a list: its path, file name, description and icon.
    /// </summary>
    public class VmAppInfo : Observable
    {
        public string FilePath { get; private set; }

        private string _FileName;
        public string FileName
        {
            get { return _FileName; }
            set { Set(ref _FileName, value); }
        }

        public string AppDescription { get; private set; }

        private ImageSource _IconImage;
        public ImageSource IconImage
        {
            get { return _IconImage; }
            set { Set(ref _IconImage, value); }
        }

        public VmAppInfo(string filePath)
        {
            FilePath = filePath;
            _FileName = Path.GetFileName(filePath);

            // A saved program may be gone; its entry is built before missing ones are dropped.
            string description = null;
            if (File.Exists(filePath))
            {
                description = FileVersionInfo.GetVersionInfo(filePath).FileDescription;
            }
            AppDescription = string.IsNullOrWhiteSpace(description) ? _FileName : description;
        }

        public VmAppInfo(VmAppInfo appInfo)
        {
            FilePath = appInfo.FilePath;
            _FileName = appInfo.FileName;
            AppDescription = appInfo.AppDescription;
            _IconImage = appInfo.IconImage;
        }

        /// <summary>
        /// Loads the file's icon, or the default icon when the file has none.
        /// </summary>
        public void UpdateIconImage()
        {
            IconImage = UnicornWinImageApi.GetIconImageFromFile(FilePath) ?? ParamAccessor.GetDefaultIcon;
        }

        public bool CheckMatch(string query)
        {
            return FileName.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                || AppDescription.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
