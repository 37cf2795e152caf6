/*
 * Adds an HTTPS bypass flag, defaulting to true, to an app entry built from a file path or copied
 * from another VmAppInfo. Setting HttpsBypassEnable stores the value through the inherited Set and
 * then runs the owner's callback. SetHttpsBypassEnable writes the field directly and skips both
 * Set and the callback.
 */
using System;
using System.Windows;
using UnicornHTTPS.ViewModels.SubInstalledAppBrowser;

namespace UnicornHTTPS.ViewModels.SubFilteringList
{
    public class VmAppFilteringInfo : VmAppInfo
    {
        private bool _HttpsBypassEnable;
        public bool HttpsBypassEnable
        {
            get
            {
                return _HttpsBypassEnable;
            }
            set
            {
                // An equal value returns early, so the callback never fires for an assignment that
                // changes nothing.
                if (_HttpsBypassEnable == value)
                {
                    return;
                }
                Set(ref _HttpsBypassEnable, value);

                _ModifyCallback();
            }
        }

        public VmAppFilteringInfo(Action modifyCallback, string appFilePath)
            : base(appFilePath)
        {
            _ModifyCallback = modifyCallback;
            _HttpsBypassEnable = true;
        }

        public VmAppFilteringInfo(Action modifyCallback, VmAppInfo appInfo)
            : base(appInfo)
        {
            _ModifyCallback = modifyCallback;
            _HttpsBypassEnable = true;
        }

        public void SetHttpsBypassEnable(bool httpsFilteringEnable)
        {
            _HttpsBypassEnable = httpsFilteringEnable;
        }

        private Action _ModifyCallback;
    }

}
