// Stand-in for the WPFToggleSwitch package's ToggleSwitch control, which the package registry does
// not serve: a plain ToggleButton, so MainWindow.xaml's switch compiles and binds IsChecked.
using System.Windows.Controls.Primitives;

namespace WPFToggleSwitch
{
    public class ToggleSwitch : ToggleButton
    {
    }
}
