/*
 * Shows a product update dialog. At construction it finds the installed version from the local
 * UpdateInfo.xml, then the registry, then the entry assembly, and it checks internet reachability
 * once with a DNS lookup. On load it creates the registration object that matches the model. When
 * online, it uses that object to fetch the server's update info XML and news XML. initUpdateInfo
 * compares the server version with the installed one to decide whether the update buttons show.
 * Clicking update downloads the setup to the temp folder, reporting progress on the UI thread;
 * when the download completes, the setup is started and the application shuts down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Interaction logic for EMUpdateDialog.xaml
    /// </summary>
    public partial class EMUpdateDialog : Window
    {
        #region Private Member

        /// <summary>
        /// Used only to choose the owner of error dialogs: when it is null, the dialog's own Owner
        /// is used instead.
        /// </summary>
        private WindowInteropHelper wih;

        /// <summary>
        /// Window_Loaded creates exactly one of reg and reg4, chosen by regSysModel. Code that
        /// calls either must branch on regSysModel the same way, or it meets a null field.
        /// </summary>
        private RegSys reg;
        private RegSys4 reg4;

        private EMREGSYSMODEL regSysModel;

        private BackgroundWorker reloadInfoBackgroundWorker;

        /// <summary>
        /// initUpdateInfo fills these from the server XML. Each becomes an empty string when its
        /// element is missing, and stays null when the XML is absent or cannot be parsed.
        /// </summary>
        private string availableVersion;
        private string updateURL;
        private string changelogURL;
        private string updateinfoURL;
        /// <summary>
        /// Raw update info XML from the server. It stays null when offline or when the version 4
        /// fetch throws, which makes initUpdateInfo report no update.
        /// </summary>
        private string updateInfoXml;

        /// <summary>
        /// The setup download writes to this path in the user's temp folder, and StartSetup later
        /// runs it. It is set in Window_Loaded, so a download needs the window to have loaded
        /// first.
        /// </summary>
        private string tempFile;

        /// <summary>
        /// Created anew on each update click. Window_Closing and the cancel button cancel it only
        /// while a download is running.
        /// </summary>
        private WebClient webClient;

        /// <summary>
        /// The constructor always replaces these defaults before Window_Loaded passes them to
        /// RegSys.
        /// </summary>
        private int demoDays = 2;
        private int trialDays = 5;

        /// <summary>
        /// Computed once in the constructor and never checked again, so a connection lost
        /// afterwards goes unnoticed.
        /// </summary>
        private bool isOnline;

        #endregion

        #region Constructor

        /******************************************************************
         * Constructor
         ******************************************************************/
        /// <summary>
        /// Constructor with a Window as owner
        /// </summary>
        /// <param name="owner">Owner of this dialog</param>
        public EMUpdateDialog(Window owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel)
        {
            // Must run first, because the following lines write to controls declared in the XAML.
            InitializeComponent();

            this.regSysModel = emRegSysModel;

            this.Owner = owner;

            // init update dialog
            this.demoDays = demodays;
            this.trialDays = trialdays;

            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;

            // get application version
            string version = null;
            // The local UpdateInfo.xml beside the executable is the first source of the installed
            // version.
            var baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            var updateInfo = Path.Combine(baseFolder, "UpdateInfo.xml");

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities that the file
                // might reference.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(updateInfo);

                XmlElement root = xmlDoc.DocumentElement;

                // A missing ClickOnceVersion node makes SelectSingleNode return null. The
                // exception that follows lands in the catch, as do a missing file and bad XML, and
                // leaves version null.
                version = root.SelectSingleNode("ClickOnceVersion").InnerText;
            }
            catch
            {
                version = null;
            }

            if (String.IsNullOrEmpty(version))
            {
                // Second source: a Version registry value, looked up first in the machine hive and
                // then in the user hive, in the order listed.
                version = AppHelper.Instance.GetRegistryString("", "Version", null, new Microsoft.Win32.RegistryKey[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser });
            }

            if (String.IsNullOrEmpty(version))
            {
                // Last resort: the entry assembly's four-part version, for example 1.2.3.4.
                version = global::System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }

            // update dialog version
            txtProductVersion.Text = version;

            // The DNS lookup blocks the constructor until it answers or fails.
            this.isOnline = IsInternetAvailable();
        }

        #endregion // Constructor

        #region Utils

        /// <summary>
        /// Checks whether the internet can be reached.
        /// </summary>
        private bool IsInternetAvailable()
        {
            // Resolving a fixed host name is the whole reachability test, and no connection to
            // that host is opened. Any exception, such as a timeout or a DNS failure, counts as
            // offline.
            try
            {
                Dns.GetHostEntry("www.yahoo.de");
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The news controls start hidden; parseNews shows them only when news can be fetched.
            btnMessage.Visibility = System.Windows.Visibility.Hidden;

            gridMessages.Visibility = System.Windows.Visibility.Hidden;

            // Every model other than version 4 uses RegSys, built with the demo and trial day
            // counts.
            if (this.regSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                reg = new RegSys(this.demoDays, this.trialDays);
            }
            else
            {
                reg4 = new RegSys4();
            }

            // download target of the setup
            this.tempFile = Path.Combine(Path.GetTempPath(), AppHelper.Instance.ProductTitle + "_Setup.exe");

            reloadInfoBackgroundWorker = new BackgroundWorker();

            reloadInfoBackgroundWorker.DoWork += new DoWorkEventHandler(reloadInfoBackgroundWorker_DoWork);
            reloadInfoBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(reloadInfoBackgroundWorker_RunWorkerCompleted);

            // Both update buttons start collapsed; initUpdateInfo makes them visible when a newer
            // version is offered.
            btnUpdateNow.Visibility = System.Windows.Visibility.Collapsed;
            btnShowChangeLog.Visibility = System.Windows.Visibility.Collapsed;

            if (this.isOnline)
            {
                if (this.regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
                {
                    try
                    {
                        // Get Updateinfo.xml
                        this.updateInfoXml = reg4.GetUpdateInfoXML();
                    }
                    catch (Ralbevel.Registration.RegSys4.RegSys4Exception)
                    {
                        // The error dialog is modeless, so loading continues with updateInfoXml
                        // still null, and the dialog then reports no update.
                        EMMessageDialog message = new EMMessageDialog(this, TranslationManager.Instance.Translate("can't reload form").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        message.Show();
                    }
                }
                else
                {
                    this.updateInfoXml = reg.GetUpdateInfoXML();
                }
            }

            // Runs even when offline, where updateInfoXml is null, so the status text and version
            // labels are always set.
            initUpdateInfo();

            try
            {
                if (this.isOnline)
                {
                    // Exceptions from news parsing are only traced here, so loading still
                    // finishes. This includes the RegSys path, which has no catch of its own.
                    parseNews();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("DisplayCaption: {0}", ex.Message), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing during a download cancels the WebClient. Its completed handler then sees
            // Cancelled and does not run the setup.
            if (reloadInfoBackgroundWorker != null && reloadInfoBackgroundWorker.IsBusy)
            {
                if (reloadInfoBackgroundWorker.WorkerSupportsCancellation)
                    reloadInfoBackgroundWorker.CancelAsync();
                else
                    reloadInfoBackgroundWorker.Dispose();
            }

            if (this.webClient != null && this.webClient.IsBusy)
                this.webClient.CancelAsync();
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the header drag the window. DragMove must be called while the left button is
            // down, which this handler ensures.
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // The owner window is minimized together with the dialog.
            this.WindowState = System.Windows.WindowState.Minimized;

            if (this.Owner != null)
                this.Owner.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btnShowChangeLog_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the URL to the shell, which opens it with its default handler.
            if (!String.IsNullOrEmpty(this.changelogURL))
                Process.Start(this.changelogURL);
        }

        private void btnUpdateNow_Click(object sender, RoutedEventArgs e)
        {
            // start
            progressUpdate.Value = 0;
            // Swaps the update button for the cancel button while the download runs. Cancelling or
            // a failed download swaps them back.
            gridProgress.Visibility = System.Windows.Visibility.Visible;
            btnUpdateNow.Visibility = System.Windows.Visibility.Collapsed;
            this.btnCancelUpdate.Visibility = System.Windows.Visibility.Visible;

            Uri url = null;

            // download setup
            try
            {
                // new Uri throws on null or malformed text. The catch reports that as a connection
                // failure and returns without downloading.
                url = new Uri(this.updateURL);
                this.webClient = new WebClient();
            }
            catch
            {
                if (wih == null)
                {
                    EMMessageDialog message = new EMMessageDialog(Owner, TranslationManager.Instance.Translate("can't connect to the server").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    message.ShowDialog();
                }
                else
                {
                    EMMessageDialog message = new EMMessageDialog(wih.Owner, TranslationManager.Instance.Translate("can't connect to the server").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    message.ShowDialog();
                }
                return;
            }

            // Handlers are attached before the download starts, so no progress or completion event
            // is missed.
            this.webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            this.webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadCompleted);

            // DownloadFileAsync returns at once. Failures during the transfer arrive in
            // webClient_DownloadCompleted as e.Error; this catch only sees errors raised while
            // starting.
            try
            {
                // start download
                this.webClient.DownloadFileAsync(url, this.tempFile);
            }
            catch
            {
                if (wih == null)
                {
                    EMMessageDialog message = new EMMessageDialog(Owner, TranslationManager.Instance.Translate("can't connect to the server").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    message.ShowDialog();
                }
                else
                {
                    EMMessageDialog message = new EMMessageDialog(wih.Owner, TranslationManager.Instance.Translate("can't connect to the server").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    message.ShowDialog();
                }
            }
        }

        private void btnCancelUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.gridProgress.Visibility = System.Windows.Visibility.Collapsed;

            this.btnUpdateNow.Visibility = System.Windows.Visibility.Visible;

            this.btnCancelUpdate.Visibility = System.Windows.Visibility.Collapsed;

            // Cancelling the WebClient raises DownloadFileCompleted with Cancelled set. That
            // handler returns early, so the setup is not started.
            if (reloadInfoBackgroundWorker != null && reloadInfoBackgroundWorker.IsBusy)
            {
                if (reloadInfoBackgroundWorker.WorkerSupportsCancellation)
                    reloadInfoBackgroundWorker.CancelAsync();
                else
                    reloadInfoBackgroundWorker.Dispose();
            }

            if (this.webClient != null && this.webClient.IsBusy)
                this.webClient.CancelAsync();
        }

        private void btnCloseUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNews1_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the link that parseNews stored for this slot. An empty or missing link
            // makes the click do nothing.
            if (String.IsNullOrEmpty((string)btnNews1.Tag))
                return;

            Process.Start((string)btnNews1.Tag);
        }

        private void btnNews2_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty((string)btnNews2.Tag))
                return;

            Process.Start((string)btnNews2.Tag);
        }

        private void btnNews3_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty((string)btnNews3.Tag))
                return;

            Process.Start((string)btnNews3.Tag);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Reads the update info of the server and the installed version and updates the dialog
        /// </summary>
        private void initUpdateInfo()
        {
            // Reset first, so values from an earlier call never survive a failed parse.
            this.availableVersion = null;
            this.updateURL = null;
            this.changelogURL = null;
            this.updateinfoURL = null;

            if (this.updateInfoXml != null)
            {
                try
                {
                    // Parse errors fall into the empty catch and leave all four fields null, which
                    // counts as no update.
                    XElement updateRoot = XElement.Parse(this.updateInfoXml);

                    // The XPath is relative to the root element. The expected shape is therefore a
                    // root whose child UpdateInfo holds Version, ClickOnceURL, ChangelogURL and
                    // UpdateInfoURL.
                    XElement updateElement = updateRoot.XPathSelectElement("UpdateInfo");
                    if (updateElement != null)
                    {
                        this.availableVersion = updateElement.Element("Version") != null ? updateElement.Element("Version").Value : "";
                        this.updateURL = updateElement.Element("ClickOnceURL") != null ? updateElement.Element("ClickOnceURL").Value : "";
                        this.changelogURL = updateElement.Element("ChangelogURL") != null ? updateElement.Element("ChangelogURL").Value : "";
                        this.updateinfoURL = updateElement.Element("UpdateInfoURL") != null ? updateElement.Element("UpdateInfoURL").Value : "";
                    }
                }
                catch
                {
                }
            }

            bool update = false;
            string productversion = null;

            var baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            var updateInfo = Path.Combine(baseFolder, "UpdateInfo.xml");

            // get installed version
            try
            {
                // The installed version is read again from the local file, not from
                // txtProductVersion. The registry and assembly fallbacks therefore never take part
                // in the comparison.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(updateInfo);

                XmlElement root = xmlDoc.DocumentElement;

                productversion = root.SelectSingleNode("ClickOnceVersion").InnerText;
            }
            catch
            {
                productversion = null;
            }

            // Unless both versions are present, update stays false.
            if (!String.IsNullOrEmpty(this.availableVersion) && !String.IsNullOrEmpty(productversion))
            {
                update = IsNewerVersion(productversion, this.availableVersion);
            }

            if (!String.IsNullOrEmpty(this.updateURL)
                && this.updateURL.StartsWith("https://")
                && update)
            {
                // Message for Updates available
                txtUpdateStatus.Text = TranslationManager.Instance.GetString("info update available");

                btnUpdateNow.Visibility = System.Windows.Visibility.Visible;
                btnShowChangeLog.Visibility = System.Windows.Visibility.Visible;

                if (!String.IsNullOrEmpty(this.availableVersion))
                {
                    // set new update label
                    txtAvailableVersion.Text = this.availableVersion;
                }
            }
            else
            {
                txtUpdateStatus.Text = TranslationManager.Instance.GetString("info no update available");

                btnUpdateNow.Visibility = System.Windows.Visibility.Collapsed;
                btnShowChangeLog.Visibility = System.Windows.Visibility.Collapsed;

                // With no update, the available-version label shows the installed version.
                txtAvailableVersion.Text = txtProductVersion.Text;
            }

            // This last check overrides the changelog visibility set above. The button shows
            // whenever the URL is valid, even with no update, and is otherwise Hidden, which keeps
            // its layout space.
            if (!StringExtensionsClass.IsNullOrWhiteSpace(this.changelogURL) && StringExtensionsClass.IsValidUrl(this.changelogURL))
                btnShowChangeLog.Visibility = System.Windows.Visibility.Visible;
            else
                btnShowChangeLog.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Returns true if the available version is newer than the installed version
        /// </summary>
        private bool IsNewerVersion(string version, string newVersion)
        {
            // A null on either side counts as not newer.
            if (version == null || newVersion == null)
                return false;

            int actMajor, actMinor, actBuild, actRevision;
            int newMajor, newMinor, newBuild, newRevision;

            SplitVersion(version, out actMajor, out actMinor, out actBuild, out actRevision);
            SplitVersion(newVersion, out newMajor, out newMinor, out newBuild, out newRevision);

            // Parts are compared in the order major, minor, build, revision, and a later part
            // decides only when all earlier parts are equal. For installed 1.4.9 and new 1.5.0,
            // the majors are equal and 4 < 5, so the result is true. For installed 2.0 and new
            // 1.9, no test passes, so it is false.
            if (actMajor < newMajor)
                return true;

            if (actMajor == newMajor && actMinor < newMinor)
                return true;

            if (actMajor == newMajor && actMinor == newMinor && actBuild < newBuild)
                return true;

            if (actMajor == newMajor && actMinor == newMinor && actBuild == newBuild && actRevision < newRevision)
                return true;

            // Equal versions also return false.
            return false;
        }

        /// <summary>
        /// Splits a version string separated by '.' or ',' into its parts
        /// </summary>
        private void SplitVersion(string version, out int major, out int minor, out int build, out int revision)
        {
            // Missing parts stay 0, so "1.2" is read as 1.2.0.0.
            major = 0;
            minor = 0;
            build = 0;
            revision = 0;

            int part = 1;
            string digits = null;

            // Each character is appended and the current part is parsed again at once. For "1.23":
            // '1' sets major to 1, '.' moves to part 2, '2' sets minor to 2, and '3' makes digits
            // "23", so minor becomes 23.
            for (int i = 0; i < version.Length; i++)
            {
                if (version[i] == ',' || version[i] == '.')
                {
                    // Both '.' and ',' separate parts. A doubled separator skips a part and leaves
                    // it 0, and parts after the fourth are ignored.
                    part++;
                    digits = null;
                    continue;
                }

                // Text that Convert.ToInt32 cannot parse in base 10, or a part too large for an
                // int, makes it throw. Neither this method nor IsNewerVersion catches that.
                digits += version[i];

                if (part == 1)
                    major = Convert.ToInt32(digits, 10);
                else if (part == 2)
                    minor = Convert.ToInt32(digits, 10);
                else if (part == 3)
                    build = Convert.ToInt32(digits, 10);
                else if (part == 4)
                    revision = Convert.ToInt32(digits, 10);
            }
        }

        /// <summary>
        /// Starts the downloaded setup
        /// </summary>
        private void StartSetup()
        {
            // Runs the downloaded file at tempFile. Any failure to start is swallowed, and the
            // caller exits the application either way.
            System.Diagnostics.Process setupProcess = new System.Diagnostics.Process();
            setupProcess.StartInfo.FileName = this.tempFile;

            try
            {
                setupProcess.Start();
            }
            catch
            {
            }
        }

        #endregion

        #region Web Client

        private void reloadInfoBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        private void reloadInfoBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void webClient_DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled download, whether from the cancel button or from closing, ends here
            // without further action.
            if (e.Cancelled)
                return;

            // On error the user is told, and the controls go back to their state before the
            // download, so the update can be tried again.
            if (e.Error != null)
            {
                if (wih == null)
                {
                    EMMessageDialog message = new EMMessageDialog(Owner, TranslationManager.Instance.Translate("can't connect to the server").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    message.ShowDialog();
                }
                else
                {
                    EMMessageDialog message = new EMMessageDialog(wih.Owner, TranslationManager.Instance.Translate("can't connect to the server").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    message.ShowDialog();
                }

                this.gridProgress.Visibility = System.Windows.Visibility.Collapsed;

                this.btnUpdateNow.Visibility = System.Windows.Visibility.Visible;

                this.btnCancelUpdate.Visibility = System.Windows.Visibility.Collapsed;

                if (reloadInfoBackgroundWorker != null && reloadInfoBackgroundWorker.IsBusy)
                {
                    if (reloadInfoBackgroundWorker.WorkerSupportsCancellation)
                        reloadInfoBackgroundWorker.CancelAsync();
                    else
                        reloadInfoBackgroundWorker.Dispose();
                }

                if (this.webClient != null && this.webClient.IsBusy)
                    this.webClient.CancelAsync();

                return;
            }

            // start setup
            StartSetup();

            // close application
            if (wih == null)
            {
                // The setup is launched before the exit call. When wih is set, the Windows Forms
                // Application.Exit is used instead of the WPF Shutdown.
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                System.Windows.Forms.Application.Exit();
            }

            this.Close();
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress events can arrive off the UI thread; CheckAccess tells whether the controls
            // may be touched here.
            if (this.CheckAccess())
            {
                this.progressUpdate.Minimum = 0;

                // The bar's range is the total byte count, so Value is simply the bytes received.
                // For example, 2,500,000 of 10,000,000 bytes fills a quarter of the bar.
                this.progressUpdate.Maximum = e.TotalBytesToReceive;

                this.progressUpdate.Value = e.BytesReceived;
            }
            else
            {
                // Otherwise the same handler is queued on the dispatcher with the same sender and
                // arguments, and there CheckAccess succeeds.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DownloadProgressChangedEventHandler(client_DownloadProgressChanged), sender, new object[] { e });
            }
        }

        #endregion


        #region Services

        private void parseNews()
        {
            // The news controls are shown up front and hidden again when no news arrives.
            btnMessage.Visibility = System.Windows.Visibility.Visible;

            gridMessages.Visibility = System.Windows.Visibility.Visible;

            string newsContent = null;

            // get news
            if (this.regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                try
                {
                    newsContent = reg4.GetNewsXML();
                }
                catch (Ralbevel.Registration.RegSys4.RegSys4Exception)
                {
                    // As in Window_Loaded, a version 4 failure shows a modeless error and leaves
                    // newsContent null, which hides the news below.
                    EMMessageDialog message = new EMMessageDialog(this, TranslationManager.Instance.Translate("can't reload form").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    message.Show();
                }
            }
            else
            {
                newsContent = reg.GetNewsXML();
            }

            // no news available
            if (!StringExtensionsClass.IsNullOrWhiteSpace(newsContent) && newsContent.Contains("NoNews"))
            {
                // A feed containing NoNews hides the controls, but parsing still goes on over its
                // content.
                btnMessage.Visibility = System.Windows.Visibility.Hidden;

                gridMessages.Visibility = System.Windows.Visibility.Hidden;
            }

            // Only null ends the method here; an empty string still goes to the reader.
            if (newsContent == null)
            {
                btnMessage.Visibility = System.Windows.Visibility.Hidden;

                gridMessages.Visibility = System.Windows.Visibility.Hidden;
                return;
            }

            // readnews
            XmlTextReader reader = new XmlTextReader(new StringReader(newsContent));
            reader.XmlResolver = null;

            // countNews is the one-based number of the current item. newsText and newsLink hold
            // the most recent Text and Link values and carry over from one item to the next.
            int countNews = 0;
            string newsText = null;
            string newsLink = null;

            // After ReadElementContentAsString the reader already stands on the next node, which
            // the next pass takes without reading on.
            bool onNextNode = false;
            try
            {
                // When ReadElementContentAsString has already moved the reader, this pass reuses
                // that node. Calling Read would skip it.
                while (onNextNode || reader.Read())
                {
                    onNextNode = false;
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "item")
                    {
                        countNews++;
                    }

                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Text")
                    {
                        newsText = reader.ReadElementContentAsString();
                        onNextNode = true;
                    }

                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Link")
                    {
                        newsLink = reader.ReadElementContentAsString();
                        onNextNode = true;
                    }

                    // The current slot is rewritten on every pass, so it ends with the last Text
                    // and Link read within its item. When item 2 starts, slot 2 first receives
                    // item 1's values until its own arrive, and it keeps item 1's link if it has
                    // none. Items after the third are read but shown nowhere.
                    if (countNews == 1)
                    {
                        txtNews1.Text = newsText;
                        btnNews1.Tag = newsLink;
                    }
                    else if (countNews == 2)
                    {
                        txtNews2.Text = newsText;
                        btnNews2.Tag = newsLink;
                    }
                    else if (countNews == 3)
                    {
                        txtNews3.Text = newsText;
                        btnNews3.Tag = newsLink;
                    }
                }
            }
            catch (XmlException)
            {
                // A broken feed keeps the slots filled so far.
            }
            finally
            {
                reader.Close();
            }
        }

        #endregion
    }
}
