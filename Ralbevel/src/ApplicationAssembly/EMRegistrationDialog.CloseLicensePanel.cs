/*
 * Handles the license panel's close button by hiding the panel and restoring the start area and
 * message button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Closing the key panel.
    /// </summary>
    public partial class EMRegistrationDialog : Window
    {
        private void btnCloseLicense_Click(object sender, RoutedEventArgs e)
        {
            // Clicking with Control alone keeps the panel visible; the comparison is exact, so
            // Control plus another modifier still collapses it.
            if (System.Windows.Forms.Form.ModifierKeys != System.Windows.Forms.Keys.Control)
            {
                borderLicense.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Runs either way, so the start area is re-enabled even while the panel stays open.
            borderStart.IsEnabled = true;
            btnMessage.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
