/*
 * Shows a title and a message with one OK button. The constructor fills both after
 * InitializeComponent has created tbDesc, and OK only closes the window.
 */
using System.Windows;

namespace UnicornWinUtil.UI.MsgBox
{
    /// <summary>
    /// MsgBoxInfo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MsgBoxInfo : Window
    {
        public MsgBoxInfo(string title, string text)
        {
            InitializeComponent();

            this.Title = title;
            this.tbDesc.Text = text;
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
