/*
 * Modal yes/no prompt whose caller reads Result after it closes; Result starts at No, so only the
 * Yes button yields Yes and closing from the title bar counts as No.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UnicornHTTPS.Helper;

namespace UnicornHTTPS.Views.MsgBox
{
    /// <summary>
    /// MsgBoxYesNo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MsgBoxYesNo : Window
    {
        public MessageBoxResult Result { get; set; }

        public MsgBoxYesNo()
        {
            InitializeComponent();

            this.Title = ParamAccessor.UnicornTitle;
            this.Result = MessageBoxResult.No;
        }
        public MsgBoxYesNo(string text)
            : this()
        {
            this.tbDesc.Text = text;

            // Shows the text unchanged and measures it with the text block's own font, so the
            // window fits what is drawn.
            FormattedText textToFormat = new FormattedText(
            this.tbDesc.Text,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(tbDesc.FontFamily, tbDesc.FontStyle, tbDesc.FontWeight, tbDesc.FontStretch),
            tbDesc.FontSize,
            Brushes.Black,
            new NumberSubstitution(),
            TextFormattingMode.Display);

            // Width and height are the measured text plus 80 and 130; 300 by 40 text gives a 380
            // by 170 window.
            this.Width = textToFormat.Width + 80;
            this.Height = textToFormat.Height + 130;
        }

        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Yes;
            this.Close();
        }

        private void btNo_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            this.Close();
        }
    }
}
