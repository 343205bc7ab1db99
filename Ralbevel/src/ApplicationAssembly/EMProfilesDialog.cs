/*
 * WPF dialog window with handlers that let the user drag it with the mouse, minimize it together
 * with its owner, or close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EMRegSysLib;

namespace Ralbevel.ApplicationAssembly
{
    public partial class EMProfilesDialog : Window
    {
        public EMProfilesDialog(Window owner, int demodays, int trialdays)
        {
            InitializeComponent();
        }

        private void DragWindow(object c, MouseButtonEventArgs e)
        {
            // WPF's DragMove needs the left mouse button held down and throws
            // InvalidOperationException otherwise.
            DragMove();
        }

        private void OnMinimizeWindow(object c, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
            // Owner stays null unless one was assigned, so the owner is minimized only when there
            // is one.
            if (this.Owner != null)
            {
                this.Owner.WindowState = System.Windows.WindowState.Minimized;
            }
        }
        
        private void OnCloseWindow(object c, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
