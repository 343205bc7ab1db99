/*
 * Hosts the application's main borderless window and switches its panels by sliding them
 * horizontally. The constructor sets up the colour resource, title, registration helper, cover
 * folder, scroll timer and panel controls, then shows a splash and checks the command line. Two
 * border slots inside one scroll viewer hold the current panel and the incoming one. SlideTo fills
 * the empty slot and starts the timer, and each tick moves the view one step until the panel that
 * slid out is removed. Window size, position and maximized state are saved to the settings on
 * closing and restored by SplashDone, but only on a monitor of the same size.
 */
namespace FreeTunes4
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.IO;
    using System.Diagnostics;
    using FreeTunes4.Properties;
    using System.Reflection;
    using Ralbevel.ApplicationAssembly;
    using Ralbevel.ApplicationUtils;
    using Ralbevel.Registration;
    using MediaConverterWrapper;
    using AudioRecorderWrapper;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Slide animation state, shared by SlideTo and timScroll_Tick: the tick adds
        /// scrollTotalDifference to scrollCurrentX, and scrollCount counts the ticks.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timScroll;
        private double scrollMaxX;
        private double scrollTotalDifference;
        private double scrollCurrentX;
        private double scrollHorizontalOffset;
        private int scrollCount;

        /// <summary>
        /// The panel controls are created once in the constructor and reused, so each panel keeps
        /// its state when it slides out and back in.
        /// </summary>
        public ucInputList ctrlInputList;
        public ucOutputFormat ctrlOutputFormat;
        public ucConvert ctrlConvert;
        public ucSettings ctrlSettings;
        public ucBurn ctrlBurn;
        public ucBurnProgress ctrlBurnProgress;

        /// <summary>
        /// Registration, trial, update and dialog helper, built from the demo and trial day limits
        /// set just before it.
        /// </summary>
        public SyreFenAssembly appAssembly;
        public int g_iMaxDemoDays;
        public int g_iMaxTrialDays;
        public string g_sAppTitle;
        public string g_sAppCompany;
        public string g_sAppPid;
        public string g_sCoverPath;
        public string g_sSoundPath;

        public MainWindow()
        {
            g_iMaxDemoDays = 2;
            g_iMaxTrialDays = 5;

            // This resource is assigned before InitializeComponent, so the brush is already in the
            // application resources when the window markup loads. The setting holds a resource
            // key, not a colour.
            Application.Current.Resources["GuiMainColorBrush"] = (SolidColorBrush)this.FindResource(Settings.Default.GuiMainColor);

            InitializeComponent();

            DataContext = new MainViewModel();

            var asmTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            g_sAppTitle = asmTitle.Title;
            Window.Title = g_sAppTitle;
            var asmCompany = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
            g_sAppCompany = asmCompany.Company;
            var asmPid = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
            // g_sAppPid is read from the assembly description attribute.
            g_sAppPid = asmPid.Description;

            appAssembly = new SyreFenAssembly(this, this.g_iMaxDemoDays, this.g_iMaxTrialDays);

            AppHelper.UpdateUserProfilesFolder("Profiles");

            g_sCoverPath = Path.Combine(AppHelper.Instance.ApplicationDataPath, "Covers");

            try
            {
                // If the folder can't be created, g_sCoverPath becomes null.
                // Directory.Exists(null) returns false, so Window_Closing then skips deleting it.
                if (Directory.Exists(g_sCoverPath) == false)
                    Directory.CreateDirectory(g_sCoverPath);
            }
            catch
            {
                g_sCoverPath = null;
            }

            g_sSoundPath = Path.Combine(AppHelper.Instance.ApplicationDataPath, "Sounds");

            timScroll = new DispatcherTimer();
            // A 0.04 s interval gives 25 ticks per second, so the 11 ticks of a slide take about
            // 0.44 s.
            timScroll.Interval = TimeSpan.FromSeconds(0.04);
            timScroll.Tick += new EventHandler(timScroll_Tick);

            ctrlInputList = new ucInputList();
            ctrlOutputFormat = new ucOutputFormat();
            ctrlConvert = new ucConvert();
            ctrlSettings = new ucSettings();
            ctrlBurn = new ucBurn();

            ctrlBurnProgress = new ucBurnProgress();

            // The first panel starts in the left slot with the view at offset 0. The empty right
            // slot tells SlideTo to bring the next panel in from the right.
            borderSlideLeft.Child = ctrlInputList;
            borderSlideRight.Child = null;
            scrollMainMetro.ScrollToHorizontalOffset(0);

            // The splash blocks this thread for two seconds before the command line is checked, so
            // a help request opens after the splash closes.
            LoadSplash();
            CheckCommandLine();
        }

        private void CheckCommandLine()
        {
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so the first user argument is args[1].
            if (args.Length <= 1)
                return;
            try
            {
                string arg = args[1];
                // The test ignores case and checks only the start, so "/HELP" and "/helpme" both
                // open help.
                if (arg.ToLower().StartsWith("/help"))
                    CallHelp();
            }
            catch
            { }
        }

        private void CallHelp()
        {
            AppHelper.Instance.CallHelp(null, "Overview");
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // The maximize and normalize buttons are toggled as a pair so that only the one
            // matching the next action is visible.
            btnMaximize.Visibility = Visibility.Collapsed;
            btnNormalize.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Maximized;
        }

        private void btnNormalize_Click(object sender, RoutedEventArgs e)
        {
            btnNormalize.Visibility = Visibility.Collapsed;
            btnMaximize.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Normal;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TopGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximized and normal state and keeps the two caption buttons
            // in step. Any other press drags the window.
            if (e.ClickCount == 2)
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = WindowState.Normal;
                    btnMaximize.Visibility = Visibility.Visible;
                    btnNormalize.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.WindowState = WindowState.Maximized;
                    btnMaximize.Visibility = Visibility.Collapsed;
                    btnNormalize.Visibility = Visibility.Visible;
                }
            }
            else
            {
                try
                {
                    // DragMove throws if the left button is no longer down, so its exception is
                    // swallowed.
                    this.DragMove();
                }
                catch (Exception)
                { }
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            SplashDone();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An unregistered copy whose registration check fails closes the window at once.
            // Window_Closing still runs, but burn setup, update checks and auto-maximize are
            // skipped.
            if (appAssembly.GetRegistrationState() == Ralbevel.Registration.RegSys.RegSys.RegStates.REGISTERED)
                btnRegister.Visibility = Visibility.Collapsed;
            else if (appAssembly.CheckRegistration() == false)
            {
                this.Close();
                return;
            }

            this.ctrlBurn.Init();

            // The burn button is hidden when Init finds no drives, so the burn panel can't be
            // opened.
            if (ctrlBurn.devicesComboBox.HasItems == false)
                btnBurn.Visibility = Visibility.Collapsed;

            appAssembly.CheckUpgradeNotifier();

            // The click handler ignores its arguments, so passing nulls just reuses its button and
            // state switching.
            if (this.WindowState != WindowState.Maximized && ctrlSettings.checkAutoMaximize.IsChecked == true)
                btnMaximize_Click(null, null);

            if (ctrlSettings.checkAutoUpdate.IsChecked == true)
                appAssembly.CheckUpdateAsync();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (Directory.Exists(g_sCoverPath))
                    Directory.Delete(g_sCoverPath, true);
            }
            catch (Exception ex) { AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message); }
            // Running encoder and recorder jobs are aborted before the settings are saved.
            ctrlConvert.cEncoder.Abort();
            ctrlConvert.cRecorder.Abort();

            // The system sound is loaded from g_sSoundPath only when that path exists as a file
            // and the settings checkbox is ticked. Failures are traced and don't stop the close.
            if (ctrlSettings.checkSystemSounds.IsChecked == true && File.Exists(this.g_sSoundPath))
            {
                try
                {
                    ctrlConvert.soundRegWrapper.LoadSystemSound(this.g_sSoundPath);
                    ctrlConvert.soundRegWrapper.SetSystemSound();
                }
                catch (Exception ex) { AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message); }
            }

            // SaveWindowSettings only fills the settings values; Save then writes them to disk.
            SaveWindowSettings();
            Settings.Default.Save();
        }

        private void SaveWindowSettings()
        {
            // A window with no measured size has nothing useful to store, so the previous values
            // are kept.
            if (!(this.ActualWidth > 0) || !(this.ActualHeight > 0))
                return;

            var screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            try
            {
                // A minimized window keeps the previous settings, so it doesn't reopen minimized.
                if (this.WindowState == WindowState.Minimized)
                    return;

                if (this.WindowState == WindowState.Maximized)
                {
                    // The maximized flag is saved, and then the state is set back to normal before
                    // the size and position are read.
                    Settings.Default.IsMaximized = true;
                    this.WindowState = WindowState.Normal;
                }
                else
                    Settings.Default.IsMaximized = false;

                // The monitor size is stored so that SplashDone restores the geometry only on a
                // screen of the same size.
                Settings.Default.LastMonitorWidth = screen.Bounds.Width;
                Settings.Default.LastMonitorHeight = screen.Bounds.Height;
                Settings.Default.LastWidth = this.ActualWidth;
                Settings.Default.LastHeight = this.ActualHeight;

                // The window has no caption or frame, so its position is saved as it is and
                // later assigned to Left and Top.
                Settings.Default.LastX = this.Left;
                Settings.Default.LastY = this.Top;
            }
            catch
            { }
        }

        private void ToolBar_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                CallHelp();
        }

        private void SplashDone()
        {
            var screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);

            // The maximized state is restored first and doesn't depend on the monitor check below.
            if (Settings.Default.IsMaximized)
                btnMaximize_Click(null, null);

            bool sameMonitor = false;
            try
            {
                double lastMonitorWidth = Settings.Default.LastMonitorWidth;
                double lastMonitorHeight = Settings.Default.LastMonitorHeight;

                if (lastMonitorWidth == screen.Bounds.Width && lastMonitorHeight == screen.Bounds.Height)
                    sameMonitor = true;

                // Zero dimensions mean no geometry was ever saved, so the window keeps its default
                // size and startup location.
                if (lastMonitorHeight == 0 || lastMonitorWidth == 0)
                    return;
            }
            catch
            {
                return;
            }

            // On a screen of a different size the saved geometry is ignored and the default
            // placement stands.
            if (!sameMonitor)
                return;

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            try
            {
                this.Width = Settings.Default.LastWidth;
                this.Height = Settings.Default.LastHeight;
            }
            catch
            { }
            try
            {
                double leftOffset = Settings.Default.LastX;
                double topOffset = Settings.Default.LastY;

                this.Left = leftOffset;
                this.Top = topOffset;

                // A saved position at or beyond the saved monitor size resets the window to the
                // top-left corner. For example, with a saved 1920x1080 monitor and LastX 2000,
                // Left and Top become 0.
                if (leftOffset >= Settings.Default.LastMonitorWidth || topOffset >= Settings.Default.LastMonitorHeight)
                {
                    this.Left = 0;
                    this.Top = 0;
                }
            }
            catch
            { }
        }

        private void LoadSplash()
        {
            wndSplash spl = new wndSplash();
            spl.Show();
            // The splash is drawn before the wait, which holds this thread.
            spl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => { }));
            // Thread.Sleep blocks the UI thread, so the window stays unresponsive until the splash
            // closes.
            System.Threading.Thread.Sleep(2000);
            spl.Close();
        }


        /// <summary>
        /// Closes the open context menu of the given panel, e.g. when the burn list loses the focus.
        /// </summary>
        public void checkOutsideContextMenu(UserControl uc)
        {
            // Only the input list panel is handled; any other control, or null, gives a null cast
            // and is ignored.
            ucInputList list = uc as ucInputList;
            if (list != null && list.inputList.ContextMenu != null)
                list.inputList.ContextMenu.IsOpen = false;
        }

        public void SlideTo(UserControl uc)
        {
            // A control that already has a parent is either on screen or still sliding, so the
            // call does nothing. The call also does nothing while both slots are filled mid-slide.
            if (uc.Parent != null)
                return;

            if (borderSlideLeft.Child == null)
            {
                try
                {
                    // With the left slot empty the view rests at its right end, so the slide runs
                    // from ScrollableWidth to 0. The step is one tenth of that distance and
                    // negative. For example, ScrollableWidth 800 gives a step of -80.
                    borderSlideLeft.Child = uc;
                    scrollHorizontalOffset = scrollMainMetro.ScrollableWidth;
                    scrollMaxX = 0;
                    scrollCurrentX = scrollMainMetro.HorizontalOffset;
                    scrollTotalDifference = (scrollMaxX - scrollHorizontalOffset) / 10;
                    scrollCount = 0;
                    timScroll.Start();
                }
                catch
                { }
            }
            else if (borderSlideRight.Child == null)
            {
                try
                {
                    // With the right slot empty the view rests at offset 0, so the slide runs from
                    // 0 to ScrollableWidth. For example, ScrollableWidth 800 gives a step of +80
                    // per tick.
                    borderSlideRight.Child = uc;
                    scrollHorizontalOffset = 0;
                    scrollMaxX = scrollMainMetro.ScrollableWidth;
                    scrollCurrentX = scrollMainMetro.HorizontalOffset;
                    scrollTotalDifference = (scrollMaxX - scrollHorizontalOffset) / 10;
                    scrollCount = 0;
                    timScroll.Start();
                }
                catch
                { }
            }
        }

        private void timScroll_Tick(object sender, EventArgs e)
        {
            scrollCurrentX += scrollTotalDifference;
            scrollMainMetro.ScrollToHorizontalOffset(scrollCurrentX);
            scrollCount++;
            // Ticks 1 to 10 only move the view. On the tick that brings the count to 11, the slot
            // that scrolled out of view is cleared.
            if (scrollCount <= 10)
                return;

            // The 1-pixel tolerance decides which end the view reached. Near 0 the right slot is
            // emptied, and near ScrollableWidth the left slot is emptied, ready for the next
            // SlideTo.
            if (scrollMainMetro.HorizontalOffset <= 1)
                borderSlideRight.Child = null;
            else if (scrollMainMetro.HorizontalOffset >= scrollMainMetro.ScrollableWidth - 1)
                borderSlideLeft.Child = null;

            timScroll.Stop();
        }
        
        void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // After a resize the view is moved back onto the filled slot. An empty left slot means
            // the panel sits in the right slot, so the view scrolls right. An empty right slot
            // means the view scrolls back to 0.
            if (borderSlideLeft.Child == null)
                scrollMainMetro.ScrollToHorizontalOffset(MainGrid.ActualWidth);
            else if (borderSlideRight.Child == null)
                scrollMainMetro.ScrollToHorizontalOffset(0);
        }

        private void btnBurn_Click(object sender, RoutedEventArgs e)
        {
            // The input list selection is cleared before its panel slides away.
            ctrlInputList.inputList.SelectedIndex = -1;
            SlideTo(ctrlBurn);
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            ctrlInputList.inputList.SelectedIndex = -1;
            SlideTo(ctrlSettings);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            CallHelp();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            this.appAssembly.ShowRegistrationDialog();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.appAssembly.ShowUpdateDialog();
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            // The three flags are passed straight to the helper's about dialog.
            this.appAssembly.ShowAboutDialogEx(false, true, false);
        }
    }
}
