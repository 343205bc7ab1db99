/*
 * Registration window that shows the licence state, accepts a five-part key and closes with a
 * result telling the caller whether the product is registered. The constructor stores the caller's
 * options and, when a serial is passed in, fills the key boxes, submits the key at once and locks
 * the boxes. Window_Loaded then creates one of two registration engines, chosen by the model
 * value, and refreshes the view from it. btnClose_Click later reads the state of whichever engine
 * was created, so that engine must exist before the close button is used.
 */
#pragma warning disable 1591

namespace Ralbevel.ApplicationAssembly
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using Ralbevel.ApplicationUtils;
    using Ralbevel.Registration.RegSys;
    using Ralbevel.Registration.RegSys4;
    using System.Windows.Input;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Registration dialog: shows the licence state and takes a key. This piece holds the
    /// fields, the constructor and the window's own handlers; the view is built in
    /// EMRegistrationDialog.View.cs.
    /// </summary>
    public partial class EMRegistrationDialog : Window
    {
        #region Fields

        private WindowInteropHelper _windowInterop;
        /// <summary>
        /// Set in the constructor from IsRegSysComponentAvailable; when false, Window_Loaded skips
        /// CheckMessage.
        /// </summary>
        private bool m_showWarnings;
        private RegSys m_regSys = null;
        private RegSys4 m_regSys4 = null;
        private int m_trialDays;
        private int m_demoDays;
        private bool m_canClose;
        private bool m_showInitialLicenseOverview;

        private string NewsMessage1;
        private string NewsMessage2;
        private string NewsMessage3;
        private string PrimaryUrl;
        private string DownloadUrl;
        private string InstallKey;
        private string AddonsURL;

        private ENUM_ADDONSMODE m_addonsMode;
        private EMREGSYSMODEL m_regSysModel;

        #endregion Fields

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EMRegistrationDialog(Window owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, string serial = null, bool closeAble = true, bool showInitialLicenseOverview = false)
        {
            EnforceUIFormat_Handler();

            // These defaults are overwritten by the constructor arguments a few lines below.
            m_demoDays = 2;
            m_trialDays = 5;
            m_addonsMode = ENUM_ADDONSMODE.ADDONSMODE_NONE;

            Config.SetWindowStandards(this);
            InitializeComponent();

            m_showInitialLicenseOverview = showInitialLicenseOverview;
            m_canClose = closeAble;
            Owner = owner;
            m_demoDays = demodays;
            m_trialDays = trialdays;
            m_regSysModel = emRegSysModel;

            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            dockKeyInfo.Visibility = Visibility.Collapsed;
            m_showWarnings = IsRegSysComponentAvailable();

            // The serial must yield a match of exactly 34 characters that splits on '-' into
            // exactly 5 parts, for example five groups of six characters plus four dashes (30 + 4
            // = 34); any failed check ends the constructor with the boxes left empty and editable.
            if (serial != null && serial.Length > 0)
            {
                string serialStr = Regex.Match(serial, "SERIAL_PATTERN", RegexOptions.IgnoreCase).Value.ToUpper();
                if (string.IsNullOrEmpty(serialStr))
                    return;
                if (serialStr.Length != 34)
                    return;

                string[] serialArray = serialStr.Split(new char[] { '-' });
                if (serialArray.Length != 5)
                    return;

                txtKey1.Text = serialArray[0];
                txtKey2.Text = serialArray[1];
                txtKey3.Text = serialArray[2];
                txtKey4.Text = serialArray[3];
                txtKey5.Text = serialArray[4];

                // Calls the click handler directly with null event args so the passed-in key is
                // submitted as if the user had pressed the button.
                btnEnterLicenseKey_Click(btnEnterLicenseKey, null);
                RegisterHeaderText.Text = Application.Current.FindResource("REGISTER_HEADER_TEXT").ToString();
                btnCopyFromClipboard.IsEnabled = false;

                // The boxes are locked and clipboard paste is disabled so the key that was just
                // submitted cannot be edited.
                txtKey1.IsReadOnly = true;
                txtKey2.IsReadOnly = true;
                txtKey3.IsReadOnly = true;
                txtKey4.IsReadOnly = true;
                txtKey5.IsReadOnly = true;
            }

            addonsView.btnApply.Click += new RoutedEventHandler(btnApplyAddonsOrder_Click);
            addonsView.btnCloseLicense.Click += new RoutedEventHandler(btnMessage_Click);
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Runs after the constructor, so m_regSys and m_regSys4 are both null until this handler
        /// creates exactly one of them, chosen by m_regSysModel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            btnMessage.Visibility = Visibility.Hidden;
            gridMessages.Visibility = Visibility.Hidden;

            if (!m_canClose)
                stackButtons.Visibility = Visibility.Hidden;

            if (m_regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
                m_regSys4 = new RegSys4();
            else
                m_regSys = new RegSys(m_demoDays, m_trialDays);

            InitializeRegSys();
            RefreshRegistrationDialog();

            // Any exception from CheckMessage is only traced, so the rest of the load steps still
            // run.
            try
            {
                if (m_showWarnings)
                {
                    CheckMessage();
                }
            }
            catch (Exception ex)
            {
                Trace.Write("Registration dialog error: " + ex, "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
            }

            // When no key is stored in the registry and the free-licence button is visible, the
            // free-licence flow starts automatically.
            string savedserial = AppHelper.Instance.GetRegistryString("", @"RegistrationKey", null, null);
            if (string.IsNullOrEmpty(savedserial) && btnGetFreeLicense.IsVisible)
            {
                btnGetFreeLicense_Click(sender, e);
            }

            if (m_showInitialLicenseOverview)
            {
                // The flag is cleared before the overview is shown, so a later Loaded event does
                // not show it again.
                m_showInitialLicenseOverview = false;
                ShowLicenseOverview();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GridHeader_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            try
            {
                // DragMove throws InvalidOperationException when the left mouse button is not
                // down, so the call is wrapped to keep header clicks from raising errors.
                DragMove();
            }
            catch(Exception exc )
            {
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            // The owner window is minimized together with this dialog.
            if (this.Owner != null)
                this.Owner.WindowState = WindowState.Minimized;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // When the dialog was created as not closable, this click sets no result and the
            // window stays open.
            if (!m_canClose)
                return;

            // With the version 4 engine, the result is true only in the FULL state; otherwise the
            // older engine counts as registered only when its State is 0.
            if (m_regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && m_regSys4 != null)
            {
                if (m_regSys4.State == RegSys4.ApplicationState.FULL)
                    this.DialogResult = true;
                else
                    this.DialogResult = false;
                return;
            }

            if (m_regSys.State == 0)
                this.DialogResult = true;
            else
                this.DialogResult = false;
        }
        /// <summary>
        /// Tries to load the named assembly; any load failure returns false instead of propagating
        /// the exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsRegSysComponentAvailable()
        {
            try
            {
                Assembly.Load("REGSYS_COMPONENT");
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion Methods
    }
}
