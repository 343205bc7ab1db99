/*
 * Panel whose buttons drive the main window: cancel hands off to the burn control's CancelBurn,
 * and done slides back to the burn control and re-enables the settings and burn buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FreeTunes4
{
    public partial class ucBurnProgress : UserControl
    {

        private MainWindow mainWindow;

        public ucBurnProgress()
        {
            // Required to initialize variables
            InitializeComponent();

            // Looked up once at construction; both handlers depend on this reference.
            this.mainWindow = Application.Current.MainWindow as MainWindow;

        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Use the existing sub
            this.mainWindow.ctrlBurn.CancelBurn();
        }

        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {

            this.mainWindow.SlideTo(this.mainWindow.ctrlBurn);

            // Re-enable the button bar
            mainWindow.btnSettings.IsEnabled = true;
            mainWindow.btnBurn.IsEnabled = true;

        }

    }

}
