using System.Windows.Controls;

namespace UnicornHTTPS.UC
{
    /// <summary>
    /// A spinning circle shown while the switch waits for the service.
    /// </summary>
    public partial class LoadingCircle : UserControl
    {
        public LoadingCircle()
        {
            InitializeComponent();
        }
    }
}
