/*
 * Collects a first name, last name and email address, checks the address against a pattern, and
 * sends the three values to a registration URL taken from the registry. The request is an HTTP GET
 * with a query string. The constructor reads the URL and a mode value that picks the header and
 * prompt texts. Window_Loaded pre-fills the fields from values stored in the registry.
 * SendRegistration writes those values back after an "EXISTS" reply or a successful reply. On
 * success the reply body is stored in SERIAL and the dialog closes with true, so a caller should
 * read SERIAL only after ShowDialog returns true.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Ralbevel.ApplicationAssembly
{
	/// <summary>
	/// Interaktionslogik für EMRegistrationEmailDialog.xaml
	/// </summary>
	public partial class EMRegistrationEmailDialog : Window
	{
		/// <summary>
		/// When set, CreateMessageDialog parents its message boxes to this window handle; when
		/// null, it uses Owner instead.
		/// </summary>
		private System.Windows.Interop.WindowInteropHelper interopHelper;
        private EMREGSYSMODEL			regSysModel;		// reference to the registration model
        
        /// <summary>
        /// Holds the raw response body after a successful registration; it stays unassigned on
        /// every other outcome.
        /// </summary>
        public string SERIAL;
		/// <summary>
		/// Base address that SendRegistration appends its query string to; a null or empty value
		/// switches the constructor to message-only mode.
		/// </summary>
		private string					registrationUrl;
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public EMRegistrationEmailDialog(Window owner, EMREGSYSMODEL emRegSysModel, string message)
		{
			Config.SetWindowStandards(this);

			// initialize the window
			InitializeComponent();
			// set the owner
			this.Owner = owner;
			regSysModel = emRegSysModel;

			// get the Company+Product+Info
			txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;

			// message box
			MessageBoxImage.Visibility = Visibility.Visible;
			MessageBoxImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Ralbevel;component/src/ApplicationAssembly/Images/question.png"));

			// Both the LocalMachine and CurrentUser hives are passed for the lookup; the URL and
			// the mode come from the same pair of hives.
			this.registrationUrl = AppHelper.Instance.GetRegistryString("", "RegistrationURL", null, new Microsoft.Win32.RegistryKey[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser });
			string registrationMode = AppHelper.Instance.GetRegistryString("", "RegistrationMode", null, new Microsoft.Win32.RegistryKey[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser });

			// handle message
			if (this.registrationUrl == null || this.registrationUrl.Length <= 0)
			{
				// Without a registration URL, the caller's message replaces the prompt and the
				// early return leaves the XAML header untouched.
				txtContent.Text = message;
				return;
			}

			// Mode "1" asks for names and email, and mode "2" only states that registration is
			// required; any other value keeps the XAML texts. The German strings are lookup keys
			// for TranslationManager.
			if (registrationMode == "1")
			{
				txtHeaderInformation.Text = TranslationManager.Instance.GetString("Landesregistrierung");
				txtContent.Text = TranslationManager.Instance.GetString("Geben Sie bitte Ihren Vor- und Nachnamen sowie Ihre E-Mail-Adresse ein.");
			}
			else if (registrationMode == "2")
			{
				txtHeaderInformation.Text = TranslationManager.Instance.GetString("Landesregistrierung");
				txtContent.Text = TranslationManager.Instance.GetString("Landesregistrierung erforderlich.");
			}
		}

        /// <summary>
        /// Lets the user drag the window by any area that does not handle the left mouse button
        /// itself.
        /// </summary>
        private void Window_MouseLeftButtonDown(object c, MouseButtonEventArgs e) {
            this.DragMove();
        }

        private void Window_Loaded(object c, RoutedEventArgs e) {
            // copy property content/value
            string email = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "ReportEMail", null, null);
            // The stored email acts as a gate: if it is missing, the stored names are not loaded
            // either.
            if (email == null || email.Length <= 0) { return; }
            txtEmail.Text = email;

            string lastname = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "ReportLName", null, null);
            // A blank stored value keeps whatever text the XAML put into the field.
            txtLastname.Text = lastname != null && lastname.Length > 0 ? lastname : txtLastname.Text;

            string firstname = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "ReportFName", null, null);
            txtFirstname.Text = firstname != null && firstname.Length > 0 ? firstname : txtFirstname.Text;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // close the dialog
            this.DialogResult = false;
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Minimized; 
            // Minimizes the owner too, so the dialog does not sit alone above a visible main
            // window.
            if (this.Owner != null) { this.Owner.WindowState = WindowState.Minimized; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }

        /// <summary>
        /// Uses a DNS lookup of a fixed host as a connectivity probe. Any exception counts as
        /// offline, and a successful lookup says nothing about whether the registration server is
        /// reachable.
        /// </summary>
        internal static bool IsInternetAvailable() {
            try {
                System.Net.Dns.GetHostEntry("smtp.gmail.com");
                return true;
            } catch {
                // no internet connection
                return false;
            }
        }

        /// <summary>
        /// Pressing Enter moves focus from first name to last name to email, with the caret at the
        /// start of each field; Enter in the email field submits.
        /// </summary>
        private void txtFirstname_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                txtLastname.Focus();
                txtLastname.Select(0, 0);
            }
        }

        private void txtLastname_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                txtEmail.Focus();
                txtEmail.Select(0, 0);
            }
        }

        private void txtEmail_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) { SendRegistration(); }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e) {
            SendRegistration();
        }

        private EMMessageDialog CreateMessageDialog(string text, EMMessageBoxImage image) {
            // The German text is a translation key, and the result is converted with ToString
            // before it is shown.
            string translated = TranslationManager.Instance.Translate(text).ToString();
            if (this.interopHelper != null) {
                return new EMMessageDialog(this.interopHelper.Handle, translated, EMMessageDialogButtons.ButtonOk, image);
            }
            return new EMMessageDialog(this.Owner, translated, EMMessageDialogButtons.ButtonOk, image);
        }

        private void SendRegistration() {
			// wait cursor
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			// check name
            bool online = IsInternetAvailable();
            // The wait cursor is cleared before every message box; otherwise it would stay over
            // the modal dialog.
            if (!online) {
				// restore cursor
                Mouse.OverrideCursor = null;
                EMMessageDialog a = CreateMessageDialog("Keine Internetverbindung verfügbar.", EMMessageBoxImage.Error);
                a.ShowDialog();
                return;
            }

			string url = this.registrationUrl;

			// An empty address, or one the pattern rejects (letters are matched
			// case-insensitively), shows an error and returns without closing, so the user can
			// correct it.
			if (txtEmail.Text == null || txtEmail.Text.Length == 0 ||
				!System.Text.RegularExpressions.Regex.IsMatch(txtEmail.Text, @"^((([a-z]|\d|[!#\$%&'\*\+\-\/=\?\^_`{\|}~]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])+(\.([a-z]|\d|[!#\$%&'\*\+\-\/=\?\^_`{\|}~]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])+)*)|((\x22)((((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(([\x01-\x08\x0b\x0c\x0e-\x1f\x7f]|\x21|[\x23-\x5b]|[\x5d-\x7e]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])|(\\([\x01-\x09\x0b\x0c\x0d-\x7f]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF]))))*(((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(\x22)))@(((([a-z]|\d|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])|(([a-z]|\d|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])([a-z]|\d|-|\.|_|~|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])*([a-z]|\d|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])))\.)+(([a-z]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])|(([a-z]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])([a-z]|\d|-|\.|_|~|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])*([a-z]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])))\.?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
				// restore cursor
				Mouse.OverrideCursor = null;
				EMMessageDialog d = CreateMessageDialog("Bitte geben Sie eine gültige E-Mail-Adresse an.", EMMessageBoxImage.Error);
				d.ShowDialog();
				return;
			}

			string lastname = txtLastname.Text;
			string firstname = txtFirstname.Text;
			string mail = txtEmail.Text;

			// Each value is percent-encoded as UTF-8, for example "Müller" becomes "M%C3%BCller".
			// A null value becomes an empty parameter. The leading "?" means the string is
			// appended as is to the base URL.
			string query = string.Concat(new string[] {
				"?lname=", Uri.EscapeDataString(lastname ?? ""),
				"&fname=", Uri.EscapeDataString(firstname ?? ""),
				"&email=", Uri.EscapeDataString(mail ?? "")
			});

			if (TranslationManager.Instance.CurrentLanguage != null) {
				string currentLanguage = TranslationManager.Instance.CurrentLanguage.Name;
				// A culture name such as "de-DE" is sent as lang=de_DE.
				currentLanguage = currentLanguage.Replace("-", "_");
				query = query + "&lang=" + currentLanguage;
			}
			url = url + query;

			string response = "";
			try {
                using (System.Net.WebClient client = new System.Net.WebClient()) {
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    // The stream is disposed through the StreamReader that wraps it.
                    System.IO.Stream stream2 = client.OpenRead(url);
                    using (StreamReader reader = new StreamReader(stream2))
                        response = reader.ReadToEnd();
                }
            } catch (Exception exception) {
				// A failure is logged at Critical level and then handled the same way as an empty
				// reply.
				AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, exception.Message);
				response = "";
			}
			
			// restore cursor
			Mouse.OverrideCursor = null;

			// An empty reply, from a failed request or an empty body, shows an error and closes
			// the dialog with false.
			if (response == "") {
				EMMessageDialog g = CreateMessageDialog("Senden des Berichts zur vorzeitigen Abfrage fehlgeschlagen.", EMMessageBoxImage.Error);
				g.ShowDialog();
				DialogResult = false;
				return;
			}

			// "EXISTS" stores the entered values so the next opening pre-fills them. It then shows
			// a notice and closes with false, leaving SERIAL unset.
			if (response == "EXISTS") {
				// memorize
				AppHelper.Instance.SetRegistryString("", "ReportEMail", mail);
				AppHelper.Instance.SetRegistryString("", "ReportLName", lastname);
				AppHelper.Instance.SetRegistryString("", "ReportFName", firstname);

				EMMessageDialog info = CreateMessageDialog("Hinweis zur Registrierung.", EMMessageBoxImage.Information);
				info.ShowDialog();
				DialogResult = false;
				return;
			}

			// Any other reply of one to five characters closes with false, shows no message and
			// stores nothing.
			if (response.Length <= 5) {
				DialogResult = false;
				return;
			}

			// memorize
			AppHelper.Instance.SetRegistryString("", "ReportEMail", mail);
			AppHelper.Instance.SetRegistryString("", "ReportLName", lastname);
			AppHelper.Instance.SetRegistryString("", "ReportFName", firstname);

			// The body is kept exactly as received, without trimming; setting DialogResult to true
			// ends ShowDialog.
			this.SERIAL = response;
			DialogResult = true;
		}
	}
}
