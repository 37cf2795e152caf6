/*
 * Modal retry prompt whose caller reads Result and IsQNA after it closes. Result starts at No, so
 * closing from the title bar counts as a decline; Retry sets Yes, Cancel keeps No, and the QNA
 * button keeps No but sets IsQNA so the caller can tell it apart from Cancel. The text constructor
 * appends the retry question and sizes the window to the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UnicornHTTPS.Helper;

namespace UnicornHTTPS.Views.MsgBox
{
    /// <summary>
    /// MsgBoxRetry.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MsgBoxRetry : Window
    {
        public bool IsQNA { get; set; }
        public MessageBoxResult Result { get; set; }

        public MsgBoxRetry()
        {
            InitializeComponent();

            this.Title = ParamAccessor.UnicornTitle;
            this.Result = MessageBoxResult.No;
            this.IsQNA = false;
        }
        public MsgBoxRetry(string text)
            : this()
        {
            this.tbDesc.Text = text + " 재시도 하시겠습니까?";

            // Measured with the text block's own font so the size fits what is drawn.
            FormattedText textToFormat = new FormattedText(
            tbDesc.Text,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(tbDesc.FontFamily, tbDesc.FontStyle, tbDesc.FontWeight, tbDesc.FontStretch),
            tbDesc.FontSize,
            Brushes.Black,
            new NumberSubstitution(),
            TextFormattingMode.Display);

            // Size is the measured text plus fixed padding: 200 by 20 text gives a 280 by 150
            // window.
            this.Width = textToFormat.Width + 80;
            this.Height = textToFormat.Height + 130;
        }

        private void btRetry_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Yes;
            this.Close();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            this.Close();
        }

        private void btQNA_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            this.IsQNA = true;
            this.Close();
        }
    }
}
