/*
 * Shows a modal upgrade prompt filled with the product title, a translated header and warning, and
 * an exclamation image. Apply starts an external executable and closes the dialog with a true
 * result, while Cancel and Close end it with false. Setting DialogResult is what closes the window
 * and makes ShowDialog return.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Dialog window for the Upgrade dialog.
    /// </summary>
    public partial class EMUpgradeDialog : Window
    {
        #region private/protected members

        private WindowInteropHelper _windowInteropHelper;

        #endregion

        #region constructor/destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="EMUpgradeDialog"/> class.
        /// </summary>
        /// <param name="owner">Owning window.</param>
        public EMUpgradeDialog(Window owner)
        {
            InitializeComponent();
            // The owner is needed so the minimize handler can minimize it along with the dialog.
            this.Owner = owner;
            txtHeaderProduct.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle;
            txtHeaderInformation.Text = TranslationManager.Instance.GetString("__AppNameUpgrade");

            txtContent.Visibility = Visibility.Visible;
            string tmpTranslation = TranslationManager.Instance.GetString("__AppNameUpgradeWarning");
            // The translation is appended to any text the XAML already holds, and only then are
            // the {NewLine} markers replaced, so markers in the translation become real line
            // breaks, e.g. "A{NewLine}B" shows as two lines.
            txtContent.Text = txtContent.Text + tmpTranslation;
            txtContent.Text = txtContent.Text.Replace("{NewLine}", Environment.NewLine);

            // Relative pack URI, resolved against the resources compiled into the Ralbevel
            // assembly.
            MessageBoxImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Ralbevel;component/src/ApplicationAssembly/Images/exclamation.png", UriKind.Relative));
            MessageBoxImage.Visibility = Visibility.Visible;
        }
        #endregion

        #region private/protected methods

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, which this event guarantees, so the
            // header acts as a drag handle.
            this.DragMove();
        }

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
            if (this.Owner != null)
            {
                this.Owner.WindowState = System.Windows.WindowState.Minimized;
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return false.
            DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            string path = "FASTTUNNEL.exe";

            // If Process.Start throws, DialogResult is never set and the dialog stays open.
            System.Diagnostics.Process.Start(path.ResolveParameter());

            DialogResult = true;
        }

        #endregion
    }
}
