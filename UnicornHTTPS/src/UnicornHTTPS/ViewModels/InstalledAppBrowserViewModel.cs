/*
 * Drives the picker of installed programs. Init loads every installed program path on a background
 * task behind a progress window, builds one VmInstalledAppInfo per path in up to four parallel
 * ranges, drops duplicate paths and sorts by description. The search text narrows the shown list,
 * while BackupInstalledAppInfo keeps the full list for searches that must widen again. The add
 * command gathers the selected items, first one per file name, into SelectedInstalledAppInfo and,
 * if any, closes the window given to the constructor. Icons load on a worker thread for the rows
 * in view, and CancelProgress signals the load's token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UnicornHTTPS.Helper;
using UnicornHTTPS.Properties;
using UnicornHTTPS.ViewModels.SubInstalledAppBrowser;
using UnicornHTTPS.WCF;
using UnicornWinUtil;
using UnicornWinUtil.UI;
using static UnicornWinUtil.UnicornWinLogApi;
using static UnicornWinUtil.UnicornWinProgramApi;
using unicorn_win_util_dotnet.UnicornWinMVVM;




namespace UnicornHTTPS.ViewModels
{
    public class InstalledAppBrowserViewModel : Observable
    {
        private string _SearchTextBox = String.Empty;

        public string SearchTextBox
        {
            get { return _SearchTextBox; }
            set
            {
                // For example, going from "ch" to "chr" narrows the current list, while going from
                // "ch" to an empty text takes the branch below and shows the whole backup, since
                // an empty text does not contain "ch".
                IEnumerable<VmInstalledAppInfo> filteredInstalledAppInfo = null;
                // A query that does not contain the current one may match items that the current
                // list already dropped, so the search restarts from the full backup; a query that
                // extends the current one only narrows the current list.
                if (value.IndexOf(SearchTextBox, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    if (String.IsNullOrEmpty(value))
                    {
                        filteredInstalledAppInfo = BackupInstalledAppInfo;
                    }
                    else
                    {
                        filteredInstalledAppInfo = BackupInstalledAppInfo.Where(item => item.CheckMatch(value));
                    }
                }
                else
                {
                    filteredInstalledAppInfo = InstalledAppInfo.Where(item => item.CheckMatch(value));
                }

                // The shown list is replaced before the stored text changes, because the test
                // above reads the old text through SearchTextBox.
                InstalledAppInfo = new ObservableCollection<VmInstalledAppInfo>(filteredInstalledAppInfo);
                this.Set(ref _SearchTextBox, value);
            }
        }

        private ObservableCollection<VmInstalledAppInfo> _InstalledAppInfo;

        public ObservableCollection<VmInstalledAppInfo> InstalledAppInfo
        {
            get { return _InstalledAppInfo; }
            set { this.Set(ref _InstalledAppInfo, value); }
        }

        private ICommand _AddAppCommand;

        public ICommand AddAppCommand
        {
            get
            {
                return _AddAppCommand ??
                       (_AddAppCommand = new RelayCommand(() =>
                       {
                           // Items with the same file name are added only once, so the first one
                           // in list order wins. Selected items hidden by the search count too.
                           HashSet<string> fileNameSet = new HashSet<string>();
                           List<VmInstalledAppInfo> selectedAppInfo = new List<VmInstalledAppInfo>();
                           // File names are compared case-sensitively here by the default HashSet
                           // comparer.
                           foreach (var installedAppInfo in BackupInstalledAppInfo)
                           {
                               if (installedAppInfo.ItemSelected == true && fileNameSet.Contains(installedAppInfo.FileName) == false)
                               {
                                   fileNameSet.Add(installedAppInfo.FileName);
                                   selectedAppInfo.Add(installedAppInfo);
                               }
                           }

                           SelectedInstalledAppInfo = selectedAppInfo;

                           // With nothing selected the window stays open and
                           // SelectedInstalledAppInfo is left empty.
                           if (SelectedInstalledAppInfo.Count < 1)
                           {
                               return;
                           }

                           _Window.Close();
                       }
                    ));
            }
        }

        private ICommand _ItemClickedCommand;

        public ICommand ItemClickedCommand
        {
            get
            {
                return _ItemClickedCommand ??
                       (_ItemClickedCommand = new RelayCommand<object>((obj) =>
                       {
                           // Parameters that are not a VmInstalledAppInfo, null included, are
                           // ignored.
                           var item = obj as VmInstalledAppInfo;
                           if (item == null)
                           {
                               return;
                           }

                           item.ItemSelected = !item.ItemSelected;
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
                           System.Threading.Tasks.Task.Run(() =>
                           {
                               // A search may replace the bound collection while this loop runs.
                               var installedAppInfo = InstalledAppInfo;
                               // Offset and viewport height act as item positions: offset 0 and
                               // height 12.5 refresh items 0 to 11, with toIdx clamped to the
                               // list's Count.
                               int toIdx = (int) (scrollChangeParam.VerticalOffset + scrollChangeParam.ViewportHeight);
                               if (toIdx > installedAppInfo.Count)
                               {
                                   toIdx = installedAppInfo.Count;
                               }

                               for (int idx = (int) scrollChangeParam.VerticalOffset; idx < toIdx; idx++)
                               {
                                   installedAppInfo[idx].UpdateIconImage();
                               }
                           });
                       })
                    );
            }
        }

        private bool _AddButtonUIEnable;

        public bool AddButtonUIEnable
        {
            get { return _AddButtonUIEnable; }
            set { this.Set(ref _AddButtonUIEnable, value); }
        }

        private bool _MainBrowserUIEnable;

        public bool MainBrowserUIEnable
        {
            get { return _MainBrowserUIEnable; }
            set { this.Set(ref _MainBrowserUIEnable, value); }
        }

        /// <summary>
        /// Filled by the add command for the caller; Init and a failed load reset it to an empty
        /// list.
        /// </summary>
        public List<VmInstalledAppInfo> SelectedInstalledAppInfo { get; set; }
        /// <summary>
        /// Full loaded list that widening searches restart from; it is the same instance as
        /// InstalledAppInfo after a load until the first search replaces the shown list.
        /// </summary>
        private ObservableCollection<VmInstalledAppInfo> BackupInstalledAppInfo;
        private Progress _Progress;
        /// <summary>
        /// Window the add command closes once at least one item is selected.
        /// </summary>
        private Window _Window;

        public InstalledAppBrowserViewModel(Window window)
        {
            this._Window = window;
        }

        /// <summary>
        /// Count of selected items behind UpdateAddButtonEnable, reset by Init and changed through
        /// IncreaseSelectedItemCount and DecreaseSelectedItemCount.
        /// </summary>
        public int _ItemSelectCount;

        public void Init()
        {
            // Each Init starts over: the add button and main UI stay disabled until the finally
            // block re-enables the main UI, and the search text is cleared through Set without
            // running the filtering setter.
            _ItemSelectCount = 0;
            AddButtonUIEnable = false;
            MainBrowserUIEnable = false;

            SelectedInstalledAppInfo = new List<VmInstalledAppInfo>();
            InstalledAppInfo = new ObservableCollection<VmInstalledAppInfo>();
            // Searches restart from the backup, which stays this empty list until a load succeeds.
            BackupInstalledAppInfo = InstalledAppInfo;
            this.Set(ref _SearchTextBox, String.Empty);
            // A fresh source for each load; its token also goes to Task.Run, so a cancel before
            // the task starts skips the whole body, the progress window and the finally block
            // included.
            _CancellationTokenSource = new CancellationTokenSource();
            Task.Run(
                () =>
                {
                    try
                    {
                        // The progress window is a UI object, so it is built and opened on the
                        // dispatcher thread; Invoke waits for that before the search starts.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _Progress = new Progress("설치 프로그램 검색 중", WindowPopupManager.GetTopWindow());
                            _Progress.Topmost = true;
                            _Progress.Open();
                        });

                        var installedAppPath = UnicornWinUtil.UnicornWinProgramApi.InstalledProgram.GetInstalledAppPath(_CancellationTokenSource).AsEnumerable();
                        List<VmInstalledAppInfo> installedAppInfo = new List<VmInstalledAppInfo>();
                        
                        object lockObj = new object();
                        
                        // Builds items for the inclusive range startIdx to endIdx; the lock is
                        // needed because several ranges append to the same List<T> at once.
                        Action<int, int> initInstalledAppInfo = new Action<int, int>(
                            (startIdx, endIdx) =>
                            {
                                for (int idx = startIdx; idx < endIdx+1; idx++)
                                {
                                    var filePath = installedAppPath.ElementAt(idx);
                                    VmInstalledAppInfo info = new VmInstalledAppInfo(this, filePath);
                                    lock (lockObj)
                                    {
                                        installedAppInfo.Add(info);
                                    }
                                }
                            });
                        
                        // Above three paths the indexes are split into four ranges run in
                        // parallel, the last taking the remainder: 10 paths give part 2 and rest
                        // 2, so 0-1, 2-3, 4-5 and 6-9. Otherwise one range runs on this thread,
                        // and with no paths its loop runs zero times.
                        if (installedAppPath.Count() > 3)
                        {
                            int part = installedAppPath.Count() / 4;
                            int rest = installedAppPath.Count() % 4;

                            var part1 = new Tuple<int, int>(0, part - 1);
                            var part2 = new Tuple<int, int>(part, (part * 2) - 1);
                            var part3 = new Tuple<int, int>((part * 2), (part * 3) - 1);
                            var part4 = new Tuple<int, int>((part * 3), (part * 4) + rest-1);
                            List<Tuple<int, int>> indexRangeList = new List<Tuple<int, int>>(){part1, part2, part3, part4};
                            Parallel.ForEach(indexRangeList, 
                                (range) =>
                                {
                                    initInstalledAppInfo(range.Item1, range.Item2);
                                });
                        }
                        else
                        {
                            initInstalledAppInfo(0,installedAppPath.Count()-1);
                        }

                        // The parallel fill order varies, so duplicate paths are dropped keeping
                        // the first one met, and the list is then sorted by AppDescription for
                        // display.
                        List<VmInstalledAppInfo> exceptDupilcation = new List<VmInstalledAppInfo>();
                        HashSet<string> filePathSet = new HashSet<string>();
                        foreach(var app in installedAppInfo)
                        {
                            if (filePathSet.Contains(app.FilePath)==false)
                            {
                                filePathSet.Add(app.FilePath);
                                exceptDupilcation.Add(app);
                            }
                        }

                        installedAppInfo = exceptDupilcation;

                        installedAppInfo.Sort((arg1, arg2) => arg1.AppDescription.CompareTo(arg2.AppDescription));
                        InstalledAppInfo = new ObservableCollection<VmInstalledAppInfo>(installedAppInfo);
                        BackupInstalledAppInfo = InstalledAppInfo;
                    }
                    catch (Exception ex)
                    {
                        // On failure the lists are emptied, the error is logged and reported to
                        // App Center, and a message box is shown; the finally block still runs.
                        SelectedInstalledAppInfo = new List<VmInstalledAppInfo>();
                        InstalledAppInfo = new ObservableCollection<VmInstalledAppInfo>();
                        LogWriter.Write(ex, "Installed App Browser Init");
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex,UnicornAppCenterApi.AppCenterProperty);
                        WindowPopupManager.PopupMsgBoxQNA("프로그램에 문제가 발생하였습니다");
                    }
                    finally
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Runs after success or failure, so the progress window closes and the
                            // main UI is enabled either way.
                            _Progress.Close();
                            MainBrowserUIEnable = true;
                        });
                    }

                    // Clearing the source makes CancelProgress do nothing once the load has ended.
                    _CancellationTokenSource = null;
                }, _CancellationTokenSource.Token);
        }

        private CancellationTokenSource _CancellationTokenSource;

        public void CancelProgress()
        {
            if (_CancellationTokenSource != null)
            {
                _CancellationTokenSource.Cancel();
            }
        }

        public void IncreaseSelectedItemCount()
        {
            _ItemSelectCount++;
        }

        public void DecreaseSelectedItemCount()
        {
            _ItemSelectCount--;
        }

        public void UpdateAddButtonEnable()
        {
            // Enabled once at least one item is counted; the count is not rebuilt from the items
            // here.
            if (_ItemSelectCount < 1)
            {
                AddButtonUIEnable = false;
            }
            else
            {
                AddButtonUIEnable = true;
            }
        }
    }
}
