/*
 * Fills an about window with the product title, version, license state, expiry date and link
 * buttons, all decided once in the constructor. The version text comes from an XML file next to
 * the executable, then from the registry, then from the entry assembly's version. The registration
 * model argument chooses the RegSys4 path or the RegSys path, and that choice drives both the
 * license label and the expiry date. The EULA and privacy buttons are hidden when their registry
 * values are null or empty, and their click handlers read the registry again on each click. The
 * remaining handlers move, minimize or close the window.
 */
using Ralbevel.ApplicationUtils;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using Ralbevel.Localization;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;
using System.Xml;
using System.Reflection;
using System.Windows.Interop;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Interaction logic for EMAboutDialog.xaml
    /// </summary>
    public partial class EMAboutDialog : Window
    {
        /// <summary>
        /// Kept as a field so the expiry-date step can choose the date panel's visibility for each
        /// registration model.
        /// </summary>
        EMREGSYSMODEL _EMRegSysModel;
        WindowInteropHelper _WindowInteropHelper;

        /// <summary>
        /// Only one of these two is created, chosen by the registration model, and the other stays
        /// null, so code that reads them must follow the same model check.
        /// </summary>
        RegSys _RegSys;
        RegSys4 _RegSys4;

        VideoSitesVersion _VideoSitesVersion;

        #region Constructor

        // this constructor has demodays and trialdays
        public EMAboutDialog(Window owner, 
            int demodays, int trialdays, 
            EMREGSYSMODEL emRegSysModel,
            HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion)
        {
            // InitializeComponent must run first so the named text blocks and panels exist before
            // the constructor assigns them.
            InitializeComponent();
            this.Owner = owner;

            _EMRegSysModel = emRegSysModel;

            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            txtAboutProduct.Text = AppHelper.Instance.ProductTitle;

            _VideoSitesVersion = new VideoSitesVersion(eHDX4VideoSitesVersion);

            string appVersion = null;

            string VideoSitesXmlFilePath = 
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, 
                "HDXSylelin.VideoSites.Instance.xml");

            // Any failure while loading the file or selecting the node is caught and leaves
            // appVersion null, so the registry fallback runs next. This covers a missing file, bad
            // XML, or a node that is not found and so has no InnerText.
            try 
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(VideoSitesXmlFilePath);
                XmlElement xElm = xDoc.DocumentElement;
                // select version under <Video_Sites> <version1> in HDXSylelin.VideoSites.Instance.xml
                XmlNode node = xElm.SelectSingleNode(@"//Video_Sites/version1");
                appVersion = node.InnerText;
            }
            catch
            {
                appVersion = null;
            }

            if (String.IsNullOrEmpty(appVersion))
                appVersion = AppHelper.Instance.GetRegistryString("", "", null, Registry.LocalMachine, Registry.CurrentUser);

            if (String.IsNullOrEmpty(appVersion))
                appVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();

            txtProductVersion.Text = appVersion;

            try
            {
                // If the version lookup throws, the exception is only traced, and the text block
                // keeps its XAML value.
                txtPortalParserVersion.Text = AppHelper.GetGACVersion(_VideoSitesVersion.Assemblyname).ToString();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("", ex.Message), "Ralbevel.ApplicationAssembly.EMAboutDialog");
            }

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
                _RegSys4 = new RegSys4();
            else
                _RegSys = new RegSys(demodays, trialdays);

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                // The states are grouped so that each group shows one localized label. A state
                // that is not listed leaves the text block unchanged.
                switch (_RegSys4.AppState)
                {
                    case RegSys4.ApplicationState.UNREGISTERED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_UNREGISTERED");
                        break;
                    case RegSys4.ApplicationState.SUBSCRIPTION:
                    case RegSys4.ApplicationState.SUBSCRIPTION_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_SUBSCRIPTION");
                        break;
                    case RegSys4.ApplicationState.FREE_DEMO_EXPIRED:
                    case RegSys4.ApplicationState.FREE_TRIAL_EXPIRED:
                    case RegSys4.ApplicationState.FREE_DEMO:
                    case RegSys4.ApplicationState.FREE_TRIAL:
                    case RegSys4.ApplicationState.REGISTERED_DEMO:
                    case RegSys4.ApplicationState.REGISTERED_DEMO_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_FREEDEMO");
                        break;
                    case RegSys4.ApplicationState.PRESS_EXPIRED:
                    case RegSys4.ApplicationState.PRESS:
                    case RegSys4.ApplicationState.FULL:
                    case RegSys4.ApplicationState.FULL_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_EXPIRED");
                        break;
                }
            }
            else
            {
                // These are independent ifs on the same state, so at most one matches and sets the
                // label.
                if (_RegSys.RegState == RegSys.RegStates.UNREGISTERED)
                    txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_UNREGISTERED");
                if (_RegSys.RegState == RegSys.RegStates.FREEDEMO)
                    txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_FREEDEMO");
                if (_RegSys.RegState == RegSys.RegStates.FREEDEMO_EXPIRED)
                    txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_FREEDEMO");
                if (_RegSys.RegState == RegSys.RegStates.REGISTEREDDEMO)
                    txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_FREEDEMO");
                if (_RegSys.RegState == RegSys.RegStates.REGISTEREDDEMO_EXPIRED)
                    txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_FREEDEMO");
                // The enum's default value gets the label that is also used for the expired group.
                if (_RegSys.RegState == default(RegSys.RegStates))
                    txtLICENSEType.Text = TranslationManager.Instance.GetString("MSG_REGISTRATION_LICENSE_EXPIRED");
            }

            txtAboutCopyright.Text = AppHelper.Instance.ProductCopyright;
            txtAboutCompany.Text = AppHelper.Instance.ProductTrademark;

            DateTime? expiredate = null;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                // A new RegSys4 is built here instead of reusing _RegSys4, and its license info is
                // loaded before the end date is read from it.
                RegSys4 regSys4 = new RegSys4();
                try
                {
                    regSys4.GetLicenseInfoXML();
                }
                catch (RegSys4Exception)
                {
                    // A failure to load license info shows a non-modal error message but does not
                    // stop the constructor, so GetLicenseEndDate is still called afterwards.
                    EMMessageDialog em = new EMMessageDialog(this, TranslationManager.Instance.Translate("").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    em.Show();
                }

                expiredate = regSys4.GetLicenseEndDate();
                if (expiredate.HasValue)
                {
                    txtKeyExpireDate.Text = expiredate.Value.ToShortDateString();
                }
                else
                {
                    // Without an end date, the whole date panel is collapsed, so the text assigned
                    // here is not shown.
                    txtKeyExpireDate.Text = TranslationManager.Instance.GetString("");
                    panelDate.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                RegSys regSys = new RegSys(demodays, trialdays);
                DateTime gdate = DateTime.Now;
                // For the enum's default state, the date shown is today plus the remaining update
                // days; for example, 30 days gives the date 30 days from now. The panel is visible
                // only under the serial-with-duration model. Any other state uses the remaining
                // demo days and keeps the panel's XAML visibility.
                if (regSys.RegState == default(RegSys.RegStates))
                {
                    // Both dates are formatted with ToShortDateString, so they follow the current
                    // culture's short date pattern.
                    gdate = gdate.AddDays(regSys.RemainingUpdateDays);
                    txtKeyExpireDate.Text = gdate.ToShortDateString();
                    if (_EMRegSysModel == EMREGSYSMODEL.EMRegSysModelSerialWithDuration)
                        panelDate.Visibility = Visibility.Visible;
                    else
                        panelDate.Visibility = Visibility.Collapsed;
                }
                else
                {
                    gdate = gdate.AddDays(regSys.RemainingDemoDays);
                    txtKeyExpireDate.Text = gdate.ToShortDateString();
                }
            }

            // A null or empty value collapses the button, so its click handler can only run when
            // the value was non-empty at construction.
            string eulalink = AppHelper.Instance.GetRegistryString("", "eulalink", null, Registry.LocalMachine, Registry.CurrentUser);
            if (String.IsNullOrEmpty(eulalink))
                btnEula.Visibility = Visibility.Collapsed;

            string privacylink = AppHelper.Instance.GetRegistryString("", "privacylink", null, Registry.LocalMachine, Registry.CurrentUser);
            if (String.IsNullOrEmpty(privacylink))
                btnPrivacyPolicy.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// The owner window is minimized along with this one whenever an owner was set.
        /// </summary>
        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
            if (Owner != null)
                Owner.WindowState = WindowState.Minimized;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, assigning DialogResult closes a window opened with ShowDialog. The check
            // avoids assigning it again once a result already exists.
            if (!DialogResult.HasValue)
                DialogResult = false;
        }

        private void GridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left mouse button is
                // pressed. The exception is swallowed, so in that case the click simply does not
                // drag.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        private void ButtonEula_Click(object sender, RoutedEventArgs e)
        {
            // The link is read again on every click rather than cached from the constructor. Only
            // null stops the handler, so any non-null value goes straight to Process.Start.
            string eulalink = AppHelper.Instance.GetRegistryString("", "eulalink", null, Registry.LocalMachine, Registry.CurrentUser);

            if (eulalink == null)
            {
                return;
            }

            Process.Start(eulalink);
        }

        private void ButtonCloseAbout_Click(object sender, RoutedEventArgs e)
        {
            // This closes the window without setting DialogResult, unlike the header close button
            // above.
            this.Close();

        }
        private void TextAboutCompany_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The trademark text itself is the target handed to Process.Start. A null or empty
            // value does nothing.
            string link = AppHelper.Instance.ProductTrademark;
            if (link != null && link.Length > 0)
            {
                Process.Start(link);
            }
        }

        private void ButtonPrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            // This follows the same pattern as the EULA handler: it reads again on each click and
            // returns only on null.
            string privacylink = AppHelper.Instance.GetRegistryString("", "privacylink", null, Registry.LocalMachine, Registry.CurrentUser);

            if (privacylink == null)
            {
                return;
            }

            Process.Start(privacylink);
        }
        #endregion
    }
}
