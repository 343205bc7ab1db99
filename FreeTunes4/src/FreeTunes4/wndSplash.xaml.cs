using System.Windows;

namespace FreeTunes4
{
    /// <summary>
    /// The start picture the main window shows while it starts.
    /// </summary>
    public partial class wndSplash : Window
    {
        public wndSplash()
        {
            InitializeComponent();
        }
    }
}
