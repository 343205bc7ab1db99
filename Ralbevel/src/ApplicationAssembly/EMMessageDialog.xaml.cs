/*
 * A modal message box window. The constructor shows only the buttons named in the flags, fills in
 * the message and product title, and picks an icon and a localized header from the image kind.
 * Each button handler sets DialogResult, which closes the window and becomes the return value of
 * ShowDialog. Ok, Apply and Yes give true; Cancel, No and the close button give false, so a caller
 * cannot tell apart buttons that share a result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;

namespace Ralbevel.ApplicationAssembly
{
    public partial class EMMessageDialog : Window
    {
        /// <summary>
        /// Wraps this window for access to its native handle, which stays zero until the window is
        /// shown.
        /// </summary>
        System.Windows.Interop.WindowInteropHelper wInteropHelper;

        public EMMessageDialog(Window owner, string message, EMMessageDialogButtons buttonflags, EMMessageBoxImage messageBoxImage)
        {

            wInteropHelper = new System.Windows.Interop.WindowInteropHelper(this);
            InitializeComponent();
            // An owned window stays in front of its owner, and btnMinimize_Click relies on this
            // reference.
            this.Owner = owner;

            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;

            // The flags combine, so ButtonOk | ButtonCancel shows both of these buttons.
            // Collapsed, unlike Hidden, frees the layout space, so the buttons that remain close
            // ranks.
            if(buttonflags.HasFlag( EMMessageDialogButtons.ButtonOk ))
            {
                btnOk.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnOk.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (buttonflags.HasFlag(EMMessageDialogButtons.ButtonCancel))
            {
                btnCancel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnCancel.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (buttonflags.HasFlag(EMMessageDialogButtons.ButtonApply))
            {
                btnApply.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnApply.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (buttonflags.HasFlag(EMMessageDialogButtons.ButtonYes))
            {
                btnYes.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnYes.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (buttonflags.HasFlag(EMMessageDialogButtons.ButtonNo))
            {
                btnNo.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnNo.Visibility = System.Windows.Visibility.Collapsed;
            }

            txtMessage.Text = message;

            switch( messageBoxImage )
            {
                // Hidden keeps the icon's and header's layout space, so the message stays where it
                // would be with an icon.
                case EMMessageBoxImage.None:
                    MessageBoxImage.Visibility = System.Windows.Visibility.Hidden;
                    txtHeaderInformation.Visibility = System.Windows.Visibility.Hidden;
                    break;

                case EMMessageBoxImage.Information:
                    MessageBoxImage.Visibility = System.Windows.Visibility.Visible;
                    // A pack URI that loads the image as a resource compiled into the Ralbevel
                    // assembly.
                    MessageBoxImage.Source = new BitmapImage(new System.Uri("/Ralbevel;component/src/ApplicationAssembly/Images/information-mdpi.png", System.UriKind.RelativeOrAbsolute));
                    // The header text comes from the translation table by key, so it follows the
                    // current language.
                    txtHeaderInformation.Text = TranslationManager.Instance.GetString("window.messagebox.header.information");
                    break;

                case EMMessageBoxImage.Question:
                    MessageBoxImage.Visibility = System.Windows.Visibility.Visible;
                    MessageBoxImage.Source = new BitmapImage(new System.Uri("/Ralbevel;component/src/ApplicationAssembly/Images/question-mdpi.png", System.UriKind.RelativeOrAbsolute));
                    txtHeaderInformation.Text = TranslationManager.Instance.GetString("window.messagebox.header.question");
                    break;

                case EMMessageBoxImage.Exclamation:
                    MessageBoxImage.Visibility = System.Windows.Visibility.Visible;
                    MessageBoxImage.Source = new BitmapImage(new System.Uri("/Ralbevel;component/src/ApplicationAssembly/Images/warning-mdpi.png", System.UriKind.RelativeOrAbsolute));
                    txtHeaderInformation.Text = TranslationManager.Instance.GetString("window.messagebox.header.warning");
                    break;

                // Any image value without a case here leaves the icon and header as the markup
                // defines them.
                case EMMessageBoxImage.Error:
                    MessageBoxImage.Visibility = System.Windows.Visibility.Visible;
                    MessageBoxImage.Source = new BitmapImage(new System.Uri("/Ralbevel;component/src/ApplicationAssembly/Images/critical-mdpi.png", System.UriKind.RelativeOrAbsolute));
                    txtHeaderInformation.Text = TranslationManager.Instance.GetString("window.messagebox.header.error");
                    break;
            }
        }

        /// <summary>
        /// Lets the user move the window by dragging its header. DragMove must run while the left
        /// button is still down, which this event guarantees.
        /// </summary>
        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Minimizes the owner too, so the whole application goes to the taskbar instead of leaving
        /// the owner visible behind a minimized modal dialog.
        /// </summary>
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;

            if (Owner != null)
            {
                Owner.WindowState = WindowState.Minimized;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, but only when it was opened with ShowDialog;
            // otherwise WPF throws InvalidOperationException.
            this.DialogResult = false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

            this.DialogResult = false;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {

            // Apply returns the same true as Ok and Yes.
            this.DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {

            // No returns the same false as Cancel and the close button.
            this.DialogResult = false;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {

            this.DialogResult = true;
        }
    }
}
