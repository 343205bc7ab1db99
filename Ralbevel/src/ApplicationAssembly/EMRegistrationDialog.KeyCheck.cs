/*
 * Handles the register button: it joins five key boxes with dashes, pulls out and upper-cases the
 * first well-formed key, and checks it through one of two registration back ends, picked by the
 * dialog's model setting. On the version-4 path the key is activated, with an e-mail when a serial
 * already exists, and exceptions from that back end become warning messages. On success, the
 * resulting application state picks the message. On the other path the older back end classifies
 * the key, and demo or full keys are written to the registry. Each outcome sets the shared info
 * icon, text and panel, the wait cursor covers the work, and the dialog is refreshed at the end
 * unless an early return skips it.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ralbevel.ApplicationUtils;

using static Ralbevel.ApplicationAssembly.SyreFenAssembly;

namespace Ralbevel.ApplicationAssembly
{
    public partial class EMRegistrationDialog : Window
    {
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // OverrideCursor applies to the whole application and stays until reset, so every exit
            // below sets it back to null. The two early returns clear it themselves and also skip
            // the final RefreshRegistrationDialog.
            Mouse.OverrideCursor = Cursors.Wait;

            // Nine slots hold the five box values with a dash between each pair, so boxes
            // "ab12cd", "EF34GH", … join as "ab12cd-EF34GH-…".
            string[] keyParts = new string[9];

            keyParts[0] = this.txtKey1.Text;
            keyParts[1] = "-";
            keyParts[2] = this.txtKey2.Text;
            keyParts[3] = "-";
            keyParts[4] = this.txtKey3.Text;
            keyParts[5] = "-";
            keyParts[6] = this.txtKey4.Text;
            keyParts[7] = "-";
            keyParts[8] = this.txtKey5.Text;

            // If a box holds extra characters or a whole pasted key, the joined text may still
            // contain a valid key somewhere inside it, and the match below picks up the first one.
            string allKey = String.Concat(keyParts);

            // The pattern is not anchored, so it takes the first key (five groups of six) found in the
            // joined text. IgnoreCase accepts lower-case input and ToUpper normalises it, so
            // "ab12cd-..." becomes "AB12CD-...". When nothing matches, Value is an empty string, not
            // null.
            string matchedKey = Regex.Match(allKey, "[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}", RegexOptions.IgnoreCase).Value.ToUpper();

            // If no key is found, the same invalid-key warning as the INVALID case is shown, and
            // the method returns before any back end is called.
            if (String.IsNullOrEmpty(matchedKey))
            {
                this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/warning_16.png"));
                this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed4_text");
                this.dockKeyInfo.Visibility = Visibility.Visible;

                Mouse.OverrideCursor = null;

                return;
            }

            // From here on, allKey is exactly 34 characters: five groups of six plus four dashes,
            // all upper case.
            allKey = matchedKey;

            // errorShown records that a catch branch has already filled the info panel. This stops
            // the generic invalid-key warning at the end of the version-4 branch from replacing
            // it.
            bool errorShown = false;

            // Both conditions must hold. If the model says version 4 but regSys4 is null, the
            // older regSys path below is used instead.
            if ((this.regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4) && (this.regSys4 != null))
            {
                // These are declared outside the try so that the catch branches and the result
                // display after it can read and set them.
                string response = string.Empty;
                bool registered = false;

                try
                {
                    // A non-empty existingSerial means activation needs an e-mail address passed
                    // along with the key.
                    if ((this.existingSerial != null) && (this.existingSerial.Length > 0))
                    {
                        if ((this.txtEmailForExistingSerialText.Text == null) || (this.txtEmailForExistingSerialText.Text.Length == 0) || !Regex.IsMatch(this.txtEmailForExistingSerialText.Text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase))
                        {
                            Mouse.OverrideCursor = null;

                            // The error dialog is owned by the framework's main window when one
                            // exists, otherwise by the window that hosts this dialog.
                            if (this.ownerFramework != null)
                            {
                                EMMessageDialog dialog = new EMMessageDialog(this.ownerFramework.MainWindow, Application.Current.FindResource("licensed_toolname").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);

                                dialog.ShowDialog();
                            }
                            else
                            {
                                EMMessageDialog dialog = new EMMessageDialog(System.Windows.Window.GetWindow(this), Application.Current.FindResource("licensed_toolname").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);

                                dialog.ShowDialog();
                            }

                            // The key boxes and info panel are left as they were, so the user can
                            // correct the e-mail and press the button again.
                            return;
                        }

                        // Success is judged only by content: a non-empty response that does not
                        // contain "ERROR". Only then are the key and the e-mail, with its spaces
                        // removed, stored through SaveExistingLicense.
                        response = this.regSys4.ActivateLicense(allKey, this.txtEmailForExistingSerialText.Text);

                        if ((response != null) && (response.Length > 0) && !response.Contains("ERROR"))
                        {
                            this.SaveExistingLicense(allKey, this.txtEmailForExistingSerialText.Text.Replace(" ", ""));
                        }
                    }
                    else
                    {
                        response = this.regSys4.ActivateLicense(allKey);
                    }

                    // This same test sets registered for both activation calls. A null, empty or
                    // "ERROR" response leaves it false, which leads to the generic warning at the
                    // end of this branch.
                    if ((response != null) && (response.Length > 0) && !response.Contains("ERROR"))
                    {
                        registered = true;
                    }
                }
                catch (Ralbevel.Registration.RegSys4.RegSys4Exception regSysException)
                {
                    // A key that is already registered is still stored locally, even though
                    // activation threw.
                    if (regSysException.Error == Ralbevel.Registration.RegSys4.RegSys4Exception.REGSYS4_ERRORCODES.LICENSE_ALREADY_EXISTS)
                    {
                        this.SaveExistingLicense(allKey, this.txtEmailForExistingSerialText.Text.Replace(" ", ""));
                    }

                    // Every caught registration error, whatever its code, disables key entry and
                    // the clipboard button.
                    this.btnCopyFromClipboard.IsEnabled = false;
                    this.txtKey1.IsEnabled = false;
                    this.txtKey2.IsEnabled = false;
                    this.txtKey3.IsEnabled = false;
                    this.txtKey4.IsEnabled = false;
                    this.txtKey5.IsEnabled = false;

                    // An already-existing license counts as registered. But response is still
                    // empty because ActivateLicense threw, so the state check below is skipped and
                    // the licensed6_text_1 message set here stays on screen.
                    if (regSysException.Error == Ralbevel.Registration.RegSys4.RegSys4Exception.REGSYS4_ERRORCODES.LICENSE_ALREADY_EXISTS)
                    {
                        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/warning_16.png"));
                        this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed6_text_1");
                        this.dockKeyInfo.Visibility = Visibility.Visible;

                        // Underscores are stripped from the resource text so the button shows it
                        // literally. In WPF, an underscore in string content would otherwise be
                        // read as an access-key marker.
                        this.btnCloseLicenseText.Content = Application.Current.FindResource("licensed_buttonok").ToString();

                        if (this.btnCloseLicenseText.Content != null)
                        {
                            if (this.btnCloseLicenseText.Content.ToString().Contains("_"))
                            {
                                this.btnCloseLicenseText.Content = this.btnCloseLicenseText.Content.ToString().Replace("_", "");
                            }
                        }

                        errorShown = true;

                        registered = true;
                    }
                    else if (regSysException.Error == Ralbevel.Registration.RegSys4.RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
                    {
                        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/warning_16.png"));
                        this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed7_text");
                        this.dockKeyInfo.Visibility = Visibility.Visible;

                        errorShown = true;
                    }
                    else if (regSysException.Error == Ralbevel.Registration.RegSys4.RegSys4Exception.REGSYS4_ERRORCODES.MAX_REGISTRATIONS_EXCEEDED)
                    {
                        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/warning_16.png"));
                        this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed13_text");
                        this.dockKeyInfo.Visibility = Visibility.Visible;

                        errorShown = true;
                    }
                }

                // The cursor is reset before the result is displayed, on both the success path and
                // the failure path.
                Mouse.OverrideCursor = null;

                if (registered)
                {
                    // Response is non-empty only when ActivateLicense returned normally. The
                    // already-exists case therefore keeps the message it set in the catch.
                    if ((response != null) && (response.Length > 0))
                    {
                        // The state reported after activation picks the message: FULL shows the
                        // full-license text, PURE_FEATURE the plugin text, and any other state
                        // except NONE shows licensed8_text. NONE leaves the panel unchanged.
                        Ralbevel.Registration.RegSys4.RegSys4.ApplicationState state = this.regSys4.GetApplicationState();

                        if (state == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL)
                        {
                            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/ok_16.png"));
                            this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed_full_text");
                            this.dockKeyInfo.Visibility = Visibility.Visible;

                            this.btnCloseLicenseText.Content = Application.Current.FindResource("licensed_buttonok").ToString();

                            if (this.btnCloseLicenseText.Content != null)
                            {
                                if (this.btnCloseLicenseText.Content.ToString().Contains("_"))
                                {
                                    this.btnCloseLicenseText.Content = this.btnCloseLicenseText.Content.ToString().Replace("_", "");
                                }
                            }
                        }
                        else if (state == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.PURE_FEATURE)
                        {
                            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/ok_16.png"));
                            this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed_plugin_text");
                            this.dockKeyInfo.Visibility = Visibility.Visible;

                            this.btnCloseLicenseText.Content = Application.Current.FindResource("licensed_buttonok").ToString();

                            if (this.btnCloseLicenseText.Content != null)
                            {
                                if (this.btnCloseLicenseText.Content.ToString().Contains("_"))
                                {
                                    this.btnCloseLicenseText.Content = this.btnCloseLicenseText.Content.ToString().Replace("_", "");
                                }
                            }
                        }
                        else if (state != Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.NONE)
                        {
                            this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/ok_16.png"));
                            this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed8_text");
                            this.dockKeyInfo.Visibility = Visibility.Visible;

                            this.btnCloseLicenseText.Content = Application.Current.FindResource("licensed_buttonok").ToString();

                            if (this.btnCloseLicenseText.Content != null)
                            {
                                if (this.btnCloseLicenseText.Content.ToString().Contains("_"))
                                {
                                    this.btnCloseLicenseText.Content = this.btnCloseLicenseText.Content.ToString().Replace("_", "");
                                }
                            }
                        }
                    }
                }
                else if (!errorShown)
                {
                    this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/warning_16.png"));
                    this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed4_text");
                    this.dockKeyInfo.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // On the older back end, CheckKey classifies the key. Only the DEMOKEY and FULLKEY
                // results write it to the registry here, under "RegistrationKey".
                Ralbevel.Registration.RegSys.RegSys.KeyType keyType = this.regSys.CheckKey(allKey);

                switch (keyType)
                {
                    case Ralbevel.Registration.RegSys.RegSys.KeyType.DEMOKEY:
                        // The key is stored before the success message is shown, so the refresh at
                        // the end of the method runs after the value has been written.
                        AppHelper.Instance.WriteRegistryValue(null, "RegistrationKey", allKey);

                        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/ok_16.png"));
                        this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed8_text");
                        this.dockKeyInfo.Visibility = Visibility.Visible;

                        this.btnCloseLicenseText.Content = Application.Current.FindResource("licensed_buttonok").ToString();

                        if (this.btnCloseLicenseText.Content != null)
                        {
                            if (this.btnCloseLicenseText.Content.ToString().Contains("_"))
                            {
                                this.btnCloseLicenseText.Content = this.btnCloseLicenseText.Content.ToString().Replace("_", "");
                            }
                        }
                        break;

                    case Ralbevel.Registration.RegSys.RegSys.KeyType.FULLKEY:
                        AppHelper.Instance.WriteRegistryValue(null, "RegistrationKey", allKey);

                        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/ok_16.png"));
                        this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed_full_text");
                        this.dockKeyInfo.Visibility = Visibility.Visible;

                        this.btnCloseLicenseText.Content = Application.Current.FindResource("licensed_buttonok").ToString();

                        if (this.btnCloseLicenseText.Content != null)
                        {
                            if (this.btnCloseLicenseText.Content.ToString().Contains("_"))
                            {
                                this.btnCloseLicenseText.Content = this.btnCloseLicenseText.Content.ToString().Replace("_", "");
                            }
                        }
                        break;

                    // INVALID shows the same warning and text as a key that failed the pattern
                    // match above.
                    case Ralbevel.Registration.RegSys.RegSys.KeyType.INVALID:
                        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/warning_16.png"));
                        this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed4_text");
                        this.dockKeyInfo.Visibility = Visibility.Visible;
                        break;

                    // ALREADYDEMO shows a warning and does not store the key.
                    case Ralbevel.Registration.RegSys.RegSys.KeyType.ALREADYDEMO:
                        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/warning_16.png"));
                        this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed_alreadydemo_text");
                        this.dockKeyInfo.Visibility = Visibility.Visible;
                        break;

                    // PLUGINKEY is shown as a success and relabels the close button, but the key
                    // is not written to the registry on this path.
                    case Ralbevel.Registration.RegSys.RegSys.KeyType.PLUGINKEY:
                        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/ok_16.png"));
                        this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed_plugin_text");
                        this.dockKeyInfo.Visibility = Visibility.Visible;

                        this.btnCloseLicenseText.Content = Application.Current.FindResource("licensed_buttonok").ToString();

                        if (this.btnCloseLicenseText.Content != null)
                        {
                            if (this.btnCloseLicenseText.Content.ToString().Contains("_"))
                            {
                                this.btnCloseLicenseText.Content = this.btnCloseLicenseText.Content.ToString().Replace("_", "");
                            }
                        }
                        break;

                    // Offline uses the same licensed7_text message as the version-4 no-connection
                    // error. Any key type not listed in this switch leaves the panel unchanged.
                    case Ralbevel.Registration.RegSys.RegSys.KeyType.UNKOWN_BECAUSE_OFFLINE:
                        this.imgKeyInfo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/warning_16.png"));
                        this.txtKeyInfo.Content = Application.Current.TryFindResource("licensed7_text");
                        this.dockKeyInfo.Visibility = Visibility.Visible;
                        break;
                }
            }

            // Both branches end here. Resetting the cursor again is harmless if it is already
            // null, and the refresh lets the dialog show the new registration state.
            Mouse.OverrideCursor = null;
            this.RefreshRegistrationDialog();
        }
    }
}
