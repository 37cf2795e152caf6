/*
 * Keeps the list of programs whose HTTPS bypass flag can be set, and exposes it as a bound
 * collection. It merges entries stored through ProcessFilterManager with the browsers the registry
 * API reports. Programs are added from the installed-program picker or an .exe file dialog and
 * removed through the remove command; after each change UpdateAndWriteFilteringList sends the
 * enabled file names to the service when it runs and saves every path with its flag.
 * _AppVmMemebersData is the working list, and the bound collection is rebuilt from it after each
 * change. Init must run first, since it creates that list and the browser name set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using UnicornHTTPS.Helper;
using UnicornHTTPS.ViewModels.SubFilteringList;
using UnicornHTTPS.WCF;
using static UnicornWinUtil.UnicornWinLogApi;
using static UnicornWinUtil.UnicornWinProgramApi;
using static UnicornWinUtil.UnicornWinRegistryApi;
using unicorn_win_util_dotnet.UnicornWinMVVM;

namespace UnicornHTTPS.ViewModels
{
    public class FilteringListViewModel : Observable
    {
        /// <summary>
        /// Working list in display order; the bound collection is only a copy, so changes go here
        /// first and show up after UpdateAppListView. Null until Init loads it.
        /// </summary>
        private List<VmAppFilteringInfo> _AppVmMemebersData;

        private ICommand _InstalledProgramBrowserCommand;

        public ICommand InstalledProgramBrowserCommand
        {
            get
            {
                return _InstalledProgramBrowserCommand ??
                       (_InstalledProgramBrowserCommand = new RelayCommand(() =>
                       {
                           WindowPopupManager.PopupInstalledBrowserWindow();
                           // The selection is read as soon as PopupInstalledBrowserWindow returns;
                           // an empty list adds nothing, because AddAppMemberes returns before
                           // rebuilding the view or saving.
                           AddAppMemberes(App.InstalledAppBrowserView.VM.SelectedInstalledAppInfo);
                       }));
            }
        }

        private ICommand _FileBrowserCommand;

        public ICommand FileBrowserCommand
        {
            get
            {
                return _FileBrowserCommand ??
                       (_FileBrowserCommand = new RelayCommand(() =>
                       {
                           var openFileDialog = new Microsoft.Win32.OpenFileDialog();
                           openFileDialog.Multiselect = true;
                           openFileDialog.Filter = "(.exe)|*.exe";

                           // Call the ShowDialog method to show the dialog box.
                           bool? userClickedOK = openFileDialog.ShowDialog();

                           // Process input if the user clicked OK.
                           if (userClickedOK == true)
                           {
                               AddAppMemberes(openFileDialog.FileNames.AsEnumerable());
                           }
                       })
                    );
            }
        }

        private ICommand _RemoveSelectedAppInfoCommand;

        public ICommand RemoveSelectedAppInfoCommand
        {
            get
            {
                return _RemoveSelectedAppInfoCommand ??
                       (_RemoveSelectedAppInfoCommand = new RelayCommand(() =>
                       {
                           // Browser entries can never become the selection (see
                           // VmSelectedAppInfo), so this command cannot remove them.
                           if (VmSelectedAppInfo == null)
                           {
                               return;
                           }

                           RemoveAppMember(VmSelectedAppInfo.FileName);
                       })
                    );
            }
        }

        private ICommand _ScrollChangedCommand;

        public ICommand ScrollChangedCommand
        {
            get
            {
                return _ScrollChangedCommand ??
                       (_ScrollChangedCommand = new RelayCommand<object>((obj) =>
                       {
                           var scrollChangeParam = obj as System.Windows.Controls.ScrollChangedEventArgs;
                           // Icons load on a worker thread; it keeps the collection it started
                           // with, since UpdateAppListView may replace the bound one meanwhile.
                           System.Threading.Tasks.Task.Run(() =>
                           {
                               var dataSource = VmAppFilteringInfoDataSource;
                               // Offset and viewport height are used as item positions, which
                               // holds when the list scrolls by item: offset 10 and height 15.6
                               // give toIdx 25, so items 10 to 24 get icons, and toIdx is clamped
                               // to Count at the end of the list.
                               int toIdx = (int) (scrollChangeParam.VerticalOffset + scrollChangeParam.ViewportHeight);
                               if (toIdx > dataSource.Count)
                               {
                                   toIdx = dataSource.Count;
                               }

                               for (int idx = (int) scrollChangeParam.VerticalOffset; idx < toIdx; idx++)
                               {
                                   dataSource[idx].UpdateIconImage();
                               }
                           });
                       })
                    );
            }
        }

        private ObservableCollection<VmAppFilteringInfo> _VmAppFilteringInfoDataSource;

        public ObservableCollection<VmAppFilteringInfo> VmAppFilteringInfoDataSource
        {
            get { return _VmAppFilteringInfoDataSource; }
            set { this.Set(ref _VmAppFilteringInfoDataSource, value); }
        }

        private VmAppFilteringInfo _VmSelectedAppInfo;

        public VmAppFilteringInfo VmSelectedAppInfo
        {
            get { return _VmSelectedAppInfo; }
            set
            {
                // Null passes through; an entry whose file name is in _BrowserFileNameSet, in any
                // letter case, is stored as null instead, so browser rows cannot stay selected.
                if (value == null)
                {
                    this.Set(ref _VmSelectedAppInfo, value);
                }
                else if (_BrowserFileNameSet.Contains(value.FileName) == true)
                {
                    this.Set(ref _VmSelectedAppInfo, null);
                }
                else
                {
                    this.Set(ref _VmSelectedAppInfo, value);
                }
            }
        }

        public void Init()
        {
            // The stored list is read only on the first Init; later calls keep the in-memory list
            // and only merge browsers again and drop missing files.
            if (_AppVmMemebersData == null)
            {
                _AppVmMemebersData = GetAppVmMembersProcessList();
            }

            // Merging comes before the rebuild so the view shows the merged list; Init itself
            // neither sends nor saves the list.
            UpdateAppMembers();
            UpdateAppListView();
        }

        private void AddAppMemberes(IEnumerable<string> filePathList)
        {
            List<VmAppFilteringInfo> VmAppInfoDataList = new List<VmAppFilteringInfo>();
            foreach (string filePath in filePathList)
            {
                var fileName = Path.GetFileName(filePath);
                // Duplicates are checked by file name against the current list, in any letter
                // case, so a second path to an already listed program is dropped.
                if (CheckAppMemberDataIsExists(fileName) == false)
                {
                    var appInfo = new VmAppFilteringInfo(() => { UpdateAndWriteFilteringList(); }, filePath);
                    VmAppInfoDataList.Add(appInfo);
                }
            }

            if (VmAppInfoDataList.Count < 1)
            {
                return;
            }

            foreach (var appInfo in VmAppInfoDataList.AsEnumerable())
            {
                _AppVmMemebersData.Add(appInfo);
            }

            UpdateAppListView();
            UpdateAndWriteFilteringList();
        }

        /// <summary>
        /// Same flow as the path overload, except that each entry is built from a VmAppInfo chosen
        /// in the installed-program picker, whose FileName is used for the duplicate check.
        /// </summary>
        public void AddAppMemberes(IEnumerable<VmAppInfo> appInfoList)
        {
            List<VmAppFilteringInfo> VmAppInfoDataList = new List<VmAppFilteringInfo>();
            foreach (VmAppInfo vmAppInfo in appInfoList)
            {
                if (CheckAppMemberDataIsExists(vmAppInfo.FileName) == false)
                {
                    VmAppInfoDataList.Add(new VmAppFilteringInfo(() => { UpdateAndWriteFilteringList(); }, vmAppInfo));
                }
            }

            if (VmAppInfoDataList.Count < 1)
            {
                return;
            }

            foreach (var appInfo in VmAppInfoDataList.AsEnumerable())
            {
                _AppVmMemebersData.Add(appInfo);
            }

            UpdateAppListView();
            UpdateAndWriteFilteringList();
        }

        public void RemoveAppMember(string fileName)
        {
            if (CheckAppMemberDataIsExists(fileName) == false)
            {
                return;
            }

            RemoveAppMemberData(fileName);
            // selectedIdx is the selection's position in the old bound collection, which still
            // holds the removed entry until UpdateAppListView rebuilds it.
            int selectedIdx = -1;
            if (VmSelectedAppInfo != null)
            {
                selectedIdx = VmAppFilteringInfoDataSource.IndexOf(VmSelectedAppInfo);
            }

            UpdateAppListView();
            // Moves to the entry before the old selection: in A, B, C with B selected and removed,
            // selectedIdx goes from 1 to 0 and A is selected; removing A at 0 gives -1, so the
            // first remaining entry is chosen, or null if none is left.
            selectedIdx--;
            if (selectedIdx < 0)
            {
                if (VmAppFilteringInfoDataSource.Count > 0)
                {
                    VmSelectedAppInfo = VmAppFilteringInfoDataSource[0];
                }
                else
                {
                    VmSelectedAppInfo = null;
                }
            }
            else
            {
                VmSelectedAppInfo = VmAppFilteringInfoDataSource[selectedIdx];
                // The setter turns a browser entry into null; then the next entry is tried, and if
                // that is a browser too or there is none, the selection stays null.
                if (VmSelectedAppInfo == null)
                {
                    selectedIdx++;
                    if (selectedIdx < VmAppFilteringInfoDataSource.Count)
                    {
                        VmSelectedAppInfo = VmAppFilteringInfoDataSource[selectedIdx];
                    }
                }
            }

            UpdateAndWriteFilteringList();
        }

        private void UpdateAppListView()
        {
            // A new collection each time, so a view or icon loop still holding the old one sees no
            // changes under it.
            VmAppFilteringInfoDataSource = new ObservableCollection<VmAppFilteringInfo>(_AppVmMemebersData);
        }

        private void UpdateAndWriteFilteringList()
        {
            // Service first, then file: UpdateFilteringList returns early when the service is not
            // running, but the list is still saved.
            UpdateFilteringList();
            WriteFilteringList();
        }

        private void WriteFilteringList()
        {
            // Every entry is saved, enabled or not, as its full path and flag, in list order.
            List<ProcFilterPair> procFilterList = new List<ProcFilterPair>();
            foreach (var appVmMemeber in _AppVmMemebersData)
            {
                procFilterList.Add(new ProcFilterPair(appVmMemeber.FilePath, appVmMemeber.HttpsBypassEnable));
            }

            ProcessFilterManager.WriteFilteringList(procFilterList);
        }

        private List<VmAppFilteringInfo> GetAppVmMembersProcessList()
        {
            var procList = ProcessFilterManager.GetProcessList();

            List<VmAppFilteringInfo> vmAppMembers = new List<VmAppFilteringInfo>();
            foreach (var proc in procList)
            {
                var appFilteringInfo = new VmAppFilteringInfo(() => { UpdateAndWriteFilteringList(); }, proc.FilePath);
                // FileName comes from the stored record rather than the path, so it can differ
                // from the path's own file name.
                appFilteringInfo.FileName = proc.FileName;
                appFilteringInfo.SetHttpsBypassEnable(proc.IsSet);
                vmAppMembers.Add(appFilteringInfo);
            }

            return vmAppMembers;
        }

        /// <summary>
        /// Browsers are merged before the missing-file sweep, so a browser whose executable is gone
        /// is added and then dropped again.
        /// </summary>
        public void UpdateAppMembers()
        {
            UpdateBrowserAppMember();
            UpdateRemovedAppMember();
        }

        private void UpdateBrowserAppMember()
        {
            var browserFilePathList = UnicornWinUtil.UnicornWinRegistryApi.WebBrowserInfo.GetBrowserFilePathList();
            // Rebuilt on each call and compared ignoring case, which lets the VmSelectedAppInfo
            // setter match names in any letter case.
            _BrowserFileNameSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var browserFilePath in browserFilePathList)
            {
                string browserFileName = Path.GetFileName(browserFilePath);
                // A browser executable named launcher.exe, in any case, is recorded under the
                // fixed name below, both in the name set and as the entry's FileName, so lookups
                // and selection checks use that name.
                if (browserFileName.ToLower() == "launcher.exe")
                {
                    browserFileName = "opera.exe";
                }

                _BrowserFileNameSet.Add(browserFileName);

                var newAppVmMember = new VmAppFilteringInfo(() => { UpdateAndWriteFilteringList(); }, browserFilePath);
                newAppVmMember.FileName = browserFileName;
                // An entry already listed under that name is replaced by the fresh one, so its
                // path follows the registry while its bypass flag is carried over; a new browser
                // is appended with the flag its constructor gives it.
                VmAppFilteringInfo oldAppVmMember = GetAppMemberData(browserFileName);
                if (oldAppVmMember != null)
                {
                    int idx = _AppVmMemebersData.IndexOf(oldAppVmMember);
                    bool bypassEnable = _AppVmMemebersData[idx].HttpsBypassEnable;
                    _AppVmMemebersData[idx] = newAppVmMember;
                    _AppVmMemebersData[idx].SetHttpsBypassEnable(bypassEnable);
                    _AppVmMemebersData[idx].UpdateIconImage();
                }
                else
                {
                    _AppVmMemebersData.Add(newAppVmMember);
                }
            }
        }

        private void UpdateRemovedAppMember()
        {
            // Missing files are collected first and removed afterwards, because removing from a
            // List<T> inside its own foreach throws InvalidOperationException.
            List<VmAppFilteringInfo> deletedAppMebers = new List<VmAppFilteringInfo>();
            foreach (VmAppFilteringInfo appVmMember in _AppVmMemebersData)
            {
                if (File.Exists(appVmMember.FilePath) == false)
                {
                    deletedAppMebers.Add(appVmMember);
                }
            }

            foreach (var deleted in deletedAppMebers)
            {
                _AppVmMemebersData.Remove(deleted);
            }
        }

        public void UpdateFilteringList()
        {
            // Only the file names of enabled entries go out, not their paths; an empty array is
            // still logged and, when the service runs, sent.
            var enabledProcList = _AppVmMemebersData.Where((item) => item.HttpsBypassEnable)
                .Select((item) => item.FileName)
                .ToArray();

            StringBuilder log = new StringBuilder();
            log.AppendLine("Update Bypass Process List - ui change");
            if (enabledProcList != null)
            {
                foreach (var procName in enabledProcList)
                {
                    log.AppendLine($"- {procName}");
                }

                LogWriter.Write(log.ToString());
            }

            // When ParamAccessor.RunStatus is false the change is only logged, not sent.
            if (ParamAccessor.RunStatus == false)
            {
                return;
            }

            UnicornHttpsServiceClient.UpdateBypassProcessList(enabledProcList);
        }

        private bool CheckAppMemberDataIsExists(string fileName)
        {
            return CheckAppMemberDataIsExists(_AppVmMemebersData, fileName);
        }

        private bool CheckAppMemberDataIsExists(List<VmAppFilteringInfo> appMembers, string fileName)
        {
            return GetAppMemberData(appMembers, fileName) != null;
        }

        private VmAppFilteringInfo GetAppMemberData(string fileName)
        {
            return GetAppMemberData(_AppVmMemebersData, fileName);
        }

        private VmAppFilteringInfo GetAppMemberData(List<VmAppFilteringInfo> appMembers, string fileName)
        {
            // Both sides are lower-cased, so App.EXE and app.exe match; the first match in list
            // order is returned, or null.
            var lowerFileName = fileName.ToLower();
            return appMembers.FirstOrDefault((item) => item.FileName.ToLower() == lowerFileName);
        }

        private void RemoveAppMemberData(string appName)
        {
            // Only the first entry with that name is removed; RemoveAppMember checks that one
            // exists before calling this.
            VmAppFilteringInfo appVmMember = GetAppMemberData(appName);
            _AppVmMemebersData.Remove(appVmMember);
        }

        private HashSet<string> _BrowserFileNameSet;
    }
}
