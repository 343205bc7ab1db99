/*
 * Exposes the start-maximized option: reading returns the saved application setting, while writing
 * only switches the main window between maximized and normal.
 */
using System.Windows;

namespace FreeTunes4.ViewModel
{
    class OptionsViewModel : ViewModelBase
    {
        public bool StartMaximized
        {
            get
            {
                return FreeTunes4.Properties.Settings.Default.StartMaximized;
            }

            set
            {
                App.Current.MainWindow.WindowState = (value == true) ? WindowState.Maximized : WindowState.Normal;
            }

        }

        static OptionsViewModel instance;

        public static OptionsViewModel Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        public OptionsViewModel()
        {
            // Each construction overwrites the static Instance, so it refers to the newest view
            // model.
            Instance = this;
        }
    }
}
