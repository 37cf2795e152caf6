using System.Windows;

namespace UnicornWinUtil.UI.MsgBox
{
    /// <summary>
    /// MsgBoxQNA.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MsgBoxQNA : Window
    {
        /// <summary>
        /// True only after the 문의하기 button; the caller then opens the QnA window.
        /// </summary>
        public bool IsQNA { get; set; }

        public MsgBoxQNA(string title, string text)
        {
            InitializeComponent();

            this.Title = title;
            this.IsQNA = false;
            SetText(text);
        }

        public void SetText(string text)
        {
            this.tbDesc.Text = text;
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btQNA_Click(object sender, RoutedEventArgs e)
        {
            this.IsQNA = true;
            this.Close();
        }
    }
}
