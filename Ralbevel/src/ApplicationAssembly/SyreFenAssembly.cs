namespace Ralbevel.ApplicationAssembly
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows;
    using Ralbevel.ApplicationUtils;
    using Ralbevel.Registration.RegSys;

    /// <summary>
    /// The one entry point of the dialogs for the host program: registration state and gate,
    /// notifiers, update check, and the registration, update, about and message dialogs, all
    /// owned by the window given to the constructor.
    /// </summary>
    public class SyreFenAssembly
    {
        #region Enums

        /// <summary>
        /// Buttons of EMMessageDialog; each set flag shows its button.
        /// </summary>
        [Flags]
        public enum EMMessageDialogButtons
        {
            ButtonOk = 1,
            ButtonCancel = 2,
            ButtonApply = 4,
            ButtonYes = 8,
            ButtonNo = 16
        }

        /// <summary>
        /// Icon and header line of EMMessageDialog.
        /// </summary>
        public enum EMMessageBoxImage
        {
            None,
            Information,
            Question,
            Exclamation,
            Error
        }

        #endregion Enums

        #region Fields

        private int m_demoDays;
        private int m_trialDays;
        private EMREGSYSMODEL m_regSysModel;

        #endregion Fields

        #region Constructors

        public SyreFenAssembly(Window owner, int maxDemoDays, int maxTrialDays)
        {
            MainWindow = owner;
            m_demoDays = maxDemoDays;
            m_trialDays = maxTrialDays;

            // The registration model is the one the host program declares, as AppHelper reads it;
            // a program that declares none uses the older model.
            AssemblyEMRegSysVersionAttribute regsysversion = null;
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
                regsysversion = (AssemblyEMRegSysVersionAttribute)Attribute.GetCustomAttribute(entryAssembly, typeof(AssemblyEMRegSysVersionAttribute));
            m_regSysModel = regsysversion != null ? regsysversion.EMRegSysVersion : default(EMREGSYSMODEL);

            Instance = this;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The facade made last.
        /// </summary>
        public static SyreFenAssembly Instance { get; private set; }

        /// <summary>
        /// The owner of every dialog opened here.
        /// </summary>
        public Window MainWindow { get; private set; }

        #endregion Properties

        #region Events

        /// <summary>
        /// Raised with the slot id when the subscription dialog asks for a new project.
        /// </summary>
        public event Action<string> SubscriptionCreateProject;

        /// <summary>
        /// Raised with the slot id when the subscription dialog asks to open a project.
        /// </summary>
        public event Action<string> SubscriptionOpenProject;

        #endregion Events

        #region Methods

        public RegSys.RegStates GetRegistrationState()
        {
            using (RegSys regSys = new RegSys(m_demoDays, m_trialDays))
            {
                return regSys.RegState;
            }
        }

        /// <summary>
        /// True when the program may go on: a registered copy goes on at once; otherwise the
        /// registration dialog decides (its start and close buttons set the result from the
        /// licence state).
        /// </summary>
        public bool CheckRegistration()
        {
            if (GetRegistrationState() == RegSys.RegStates.REGISTERED)
                return true;

            EMRegistrationDialog dialog = new EMRegistrationDialog(MainWindow, m_demoDays, m_trialDays, m_regSysModel);
            return dialog.ShowDialog() == true;
        }

        /// <summary>
        /// Asks the licence server for an upgrade notice in the background; an answer is shown by
        /// the notifier handler.
        /// </summary>
        public void CheckUpgradeNotifier()
        {
            EMRegSysWrapper.Instance.SetApplicationParamter(m_demoDays, m_trialDays, m_regSysModel);
            EMRegSysWrapper.Instance.DoUpgradeNotify();
        }

        /// <summary>
        /// Reads the update info off the UI thread and opens the update dialog when a newer
        /// version is offered; failures are traced.
        /// </summary>
        public void CheckUpdateAsync()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                using (RegSys regSys = new RegSys(m_demoDays, m_trialDays))
                {
                    e.Result = regSys.GetUpdateInfo.IsUpdateAvailable;
                }
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    Trace.WriteLine(string.Format("Update check failed: {0}", e.Error.Message), "Ralbevel.ApplicationAssembly.SyreFenAssembly");
                    return;
                }
                if ((bool)e.Result)
                    ShowUpdateDialog();
            };
            worker.RunWorkerAsync();
        }

        public void ShowRegistrationDialog()
        {
            new EMRegistrationDialog(MainWindow, m_demoDays, m_trialDays, m_regSysModel).ShowDialog();
        }

        public void ShowUpdateDialog()
        {
            new EMUpdateDialog(MainWindow, m_demoDays, m_trialDays, m_regSysModel).ShowDialog();
        }

        /// <summary>
        /// Opens the about dialog. The dialog takes no options, so the three flags change nothing.
        /// </summary>
        public void ShowAboutDialogEx(bool option1, bool option2, bool option3)
        {
            new EMAboutDialog(MainWindow, m_demoDays, m_trialDays, m_regSysModel, HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion1).ShowDialog();
        }

        public bool? ShowMessageDialog(string message, EMMessageDialogButtons buttons, EMMessageBoxImage image)
        {
            return new EMMessageDialog(MainWindow, message, buttons, image).ShowDialog();
        }

        public void ExecuteSubscriptionCreateProject(string id)
        {
            Action<string> handler = SubscriptionCreateProject;
            if (handler != null)
                handler(id);
        }

        public void ExecuteSubscriptionOpenProject(string id)
        {
            Action<string> handler = SubscriptionOpenProject;
            if (handler != null)
                handler(id);
        }

        #endregion Methods
    }
}
