using System.Windows;

namespace Ralbevel.ApplicationAssembly
{
    public partial class EMRegistrationEmailDialog : Window
    {
        private static void InitializeWindow(Window window)
        {
            Config.SetWindowStandards(window);
        }
    }
}
