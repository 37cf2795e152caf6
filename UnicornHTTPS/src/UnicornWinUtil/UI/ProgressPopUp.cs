using System;
using System.Windows;

namespace UnicornWinUtil.UI
{
    /// <summary>
    /// Shows a Progress window when it is constructed and closes it when disposed, so it fits a
    /// using block.
    /// </summary>
    public class ProgressPopUp : IDisposable
    {
        Progress _Progress;

        public ProgressPopUp(string title, Window owner)
        {
            _Progress = new Progress(title, owner);
            _Progress.Open();
        }

        public void Dispose()
        {
            _Progress?.Close();
        }
    }
}
