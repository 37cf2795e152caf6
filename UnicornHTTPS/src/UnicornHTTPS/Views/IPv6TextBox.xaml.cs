/*
 * Wraps one TextBox for an IPv6 address and mirrors its text in the two-way InputValue property:
 * InputValueChanged copies a new non-null value into the box, and each edit in the box writes the
 * box text back to InputValue. The address format is not checked here.
 */
using System.Windows;
using System.Windows.Controls;

namespace UnicornHTTPS.Views
{
    /// <summary>
    /// IPv6TextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class IPv6TextBox : UserControl
    {
        public static readonly DependencyProperty InputValueProperty =
          DependencyProperty.Register(
              "InputValue",
              typeof(string),
              typeof(IPv6TextBox),
              new FrameworkPropertyMetadata(
                  null,
                  InputValueChanged)
              { BindsTwoWayByDefault = true });

        /// <summary>
        /// A null new value leaves the box's current text as it is.
        /// </summary>
        private static void InputValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var ipTextBox = dependencyObject as IPv6TextBox;

            if (ipTextBox != null)
            {
                var inputValue = e.NewValue as string;
                if (inputValue != null)
                {
                    ipTextBox.ipv6InputBox.Text = inputValue;
                }
            }
        }

        public string InputValue
        {
            get { return (string)GetValue(InputValueProperty); }
            set { SetValue(InputValueProperty, value); }
        }

        public IPv6TextBox()
        {
            InitializeComponent();
        }

        private void ipv6InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.InputValue = ipv6InputBox.Text;
        }
    }
}
