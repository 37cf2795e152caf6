/*
 * A WPF window showing an indeterminate progress bar, which can be opened either at once or after
 * a delay.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace UnicornWinUtil.UI
{
    /// <summary>
    /// Progress.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Progress : Window
    {
        public Progress()
        {
            InitializeComponent();
            mainProgressBar.Value = 0.0;
        }

        public Progress(string title, Window owner) : this()
        {
            this.Title = title;
            this.Owner = owner;
        }

        public void Open()
		{
            mainProgressBar.IsIndeterminate = true;
            this.Show();
            this.Activate();
        }

        /// <summary>
        /// The delay runs on a thread-pool task, and Show and Activate are marshalled back to the
        /// application dispatcher because the window belongs to the UI thread. The call itself
        /// returns at once.
        /// </summary>
        public void Open(int delayTime)
        {
            mainProgressBar.IsIndeterminate = true;
            Task.Run(() => {
                Task.Delay(delayTime).Wait();
                System.Windows.Application.Current.Dispatcher.Invoke(() =>{
                    this.Show();
                    this.Activate();
                });
            });
        }
    }
}
