/*
 * Shows a downloaded HTML page in a modal WPF window with an embedded WebBrowser, and reads the
 * window's own settings out of that page. ShowInternetDialog first skips the dialog when the id
 * taken from the url is already stored in a registry multi-string. Otherwise it downloads the
 * page, reads title, background and name/value settings with regular expressions, sizes and places
 * the window, and builds either a bare browser or a grid with an optional button and checkbox. The
 * id kept in dialogId is written to the registry by OnClosed or Quit when the checkbox is ticked,
 * or by Quit(true) when the page navigates to the second confirm fragment. Defining TRACE keeps
 * the Trace.WriteLine diagnostics compiled in.
 */
#define TRACE
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Xaml;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Ralbevel.ApplicationUtils;
using System.Security.AccessControl;
using System.Runtime.CompilerServices;
using SecHelper = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP;

namespace SyreFen
{
    partial class EMWpf : Window
    {
        /// <summary>
        /// Id taken from group 1 of the url match; it is both the value looked up in the registry
        /// list and the value added to it. It stays null when the url does not match.
        /// </summary>
        string dialogId;
        /// <summary>
        /// Set only from a page setting; when empty, no checkbox is created.
        /// </summary>
        string checkBoxText;
        /// <summary>
        /// Set only from a page setting; with no button and WindowStyle None, the page must contain
        /// a confirm fragment to be shown.
        /// </summary>
        string buttonText;
        /// <summary>
        /// Created on each ShowInternetDialog call; it sits in row 0 of grid when a control row
        /// exists, otherwise it is the window content itself.
        /// </summary>
        WebBrowser browser;
        Grid grid;
        /// <summary>
        /// Null unless checkBoxText was given, which is why OnClosed and Quit test for null before
        /// reading IsChecked.
        /// </summary>
        CheckBox checkBox;
        Button button;

        #region "Dialog"

        string userEmail;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EMWpf()
        {
            Initialize();
            AENHFKOMDOELCJJKFJCDPBLMPIFDPLMEIOHL(this);
        }


        /// <summary>
        /// Downloads the page at the given url and shows it as a dialog, unless the page was confirmed before.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool? ShowInternetDialog(string url)
        {

            #region "Check Source"

            // Only a matching url yields a dialog id and a registry check, so urls that do not
            // match are always downloaded and shown.
            Match match = Regex.Match(url,SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7250));

            if (match.Success)
            {

                dialogId = match.Groups[1].Value;
                // An id already in the registry list counts as confirmed earlier: the window
                // closes without being shown and false is returned.
                if (AppHelper.Instance.ExistsInRegistryMultiString(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7282), SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7302), dialogId))
                {
                    Close();
                    return false;
                }
            }

            // GetHtml returns an empty string on any download error, so this check covers both
            // failed downloads and empty pages.
            string html = GetHtml(url);

            if (string.IsNullOrEmpty(html))
            {
                Close();
                Trace.WriteLine(string.Format(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7320), url), SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7354));
                return false;
            }

            // Matches of this pattern are removed before the title, background and settings are
            // read, so they cannot feed into that parsing.
            html = Regex.Replace(html, SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7410), "");
            // Closed is hooked only after both early exits, so windows closed before showing never
            // reach the registry write in OnClosed.
            Closed += OnClosed;

            #endregion

            match = Regex.Match(html, SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7444));

            if (match.Success)
            {
                // The named group becomes the title; without a match, the main window's title is
                // reused.
                Title = match.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7536)].Value;
            }
            else
            {
                Title = Application.Current.MainWindow.Title;
            }
            // Default values
            ResizeMode = ResizeMode.CanResize;
            WindowStyle = WindowStyle.SingleBorderWindow;
            // Owner must be the main window for CenterOwner to place the dialog over it.
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // OnKeyDown swallows Alt+F4, so the window cannot be closed with that shortcut.
            KeyDown += OnKeyDown;
            string background = null;
            // Background from this match can still be replaced by a background entry among the
            // settings below.
            match = Regex.Match(html, SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7550));

            if (match.Success)
            {
                background = match.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7624)].Value;
            }

            double top = 0d, left = 0d;
            // Each match has a name group and a value group, and the name is compared against each
            // known key in turn. A later match with the same name overwrites an earlier one.
            // Numeric values go through int.Parse or double.Parse, which throw on non-numeric
            // text. Integers for WindowStyle, ResizeMode, WindowStartupLocation and WindowState
            // are cast straight to those enums.
            MatchCollection settings = Regex.Matches(html, SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7642));
            foreach (Match setting in settings)
            {
                // Each name/value pair is traced before it is applied.
                Trace.WriteLine(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7768) + setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value + SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7788) + setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
                if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7828)) Width = int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7842)) MinWidth = int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7862)) MaxWidth = int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7882)) Height = int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7898)) MinHeight = int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7920)) MaxHeight = int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7942)) WindowStyle = (WindowStyle)int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7968)) ResizeMode = (ResizeMode)int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7992)) ShowInTaskbar = bool.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8022)) checkBoxText = setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value;
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8052)) buttonText = setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value;
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8078)) WindowStartupLocation = (WindowStartupLocation)int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8124)) left = double.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8136)) top = double.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7064)) WindowState = (WindowState)int.Parse(setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value);
				else if (setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7780)].Value == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8146)) background = setting.Groups[SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7810)].Value;
                }

            // Offsets apply only with Manual placement, and a negative one counts back from the
            // bottom or right edge of the work area. Example: work area height 1040, Height 400
            // and top -20 give 1040 - 400 - 20 = 620.
            if (WindowStartupLocation.Manual == WindowStartupLocation)
            {
                if (top < 0)
                {
                    Rect workArea = SystemParameters.WorkArea;
                    top = workArea.Height - Height + top;
                }
                Top = top;
                if (left < 0)
                {
                    left = SystemParameters.WorkArea.Width - Width + left;
                }
                Left = left;
            }

            #region "Validation"

            // A borderless window without a button has no built-in way to close, so the page must
            // contain one of the two fragments that OnNavigating turns into Quit. Otherwise the
            // dialog closes and false is returned.
            bool valid = false;

            if (string.IsNullOrEmpty(buttonText) && WindowStyle == WindowStyle.None)
            {
                if (html.Contains(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8180))
                    || html.Contains(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8196)))
                {
                    valid = true;
                }

                if (!valid)
                {
                    Trace.WriteLine(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8228), SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7354));
                    Close();
                    return false; // Validation failed somewhere
                }
            }

            // Navigating is hooked before the content loads, so a link to a confirm fragment is
            // caught from the first click.
            browser = new WebBrowser();
            browser.Navigating += OnNavigating;
            browser.NavigateToString(html);
            #endregion
            // A grid is used only when a checkbox or button is needed: row 0 stretches to hold the
            // browser and row 1 sizes to the controls.
            if (!string.IsNullOrEmpty(checkBoxText) || !string.IsNullOrEmpty(buttonText))
            {
                grid = new Grid();

                // The background is applied only when it starts with the expected prefix;
                // BrushConverter throws if the text is not a valid brush.
                if (!string.IsNullOrEmpty(background) && background.StartsWith(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8346)))
                {
                    BrushConverter converter = new BrushConverter();
                    grid.Background = (Brush)converter.ConvertFrom(background);
                }

                RowDefinition contentRow = new RowDefinition();
                contentRow.Height = new GridLength(1, GridUnitType.Star);
                Grid.SetRow(browser, 0);
                grid.RowDefinitions.Add(contentRow);

                RowDefinition controlRow = new RowDefinition();
                controlRow.Height = new GridLength(1, GridUnitType.Auto);
                grid.RowDefinitions.Add(controlRow);

                if (!string.IsNullOrEmpty(buttonText))
                {
                    button = new Button();

                    button.Content = buttonText;
                    button.MinWidth = 50;
                    button.Margin = new Thickness(8, 5, 8, 5);
                    button.VerticalAlignment = VerticalAlignment.Center;
                    button.HorizontalAlignment = HorizontalAlignment.Right;
                    button.Click += OnButton;
                    // The button is aligned right and the checkbox left, so both share row 1
                    // without covering each other.
                    Grid.SetRow(button, 1);
                    grid.Children.Add(button);
                }
                if (!string.IsNullOrEmpty(checkBoxText))
                {
                    checkBox = new CheckBox();

                    checkBox.Content = checkBoxText;

                    checkBox.Margin = new Thickness(8, 5, 8, 5);
                    checkBox.VerticalAlignment = VerticalAlignment.Center;
                    checkBox.HorizontalAlignment = HorizontalAlignment.Left;
                    Grid.SetRow(checkBox, 1);
                    grid.Children.Add(checkBox);
                }

                grid.Children.Add(browser);

                Content = grid;
            }
            else
            {
                Content = browser;
            }

            // ShowDialog blocks until the window closes and returns its DialogResult.
            return ShowDialog();
        }
#endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnButton(object sender, RoutedEventArgs e)
        {
            // The button stores the id only when the checkbox is ticked, because initialized is
            // false here.
            Quit(false);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnClosed(object sender, EventArgs e)
        {
            // This runs on every close after setup, including closes made through Quit, which may
            // already have added the id just before calling Close.
            if (checkBox != null && checkBox.IsChecked == true)
            {
                AppHelper.Instance.AddRegistryMultiString(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7282), SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7302), dialogId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Quit(bool initialized = false)
        {
            // initialized set to true stores the id whatever the checkbox state.
            if (initialized || (checkBox != null && checkBox.IsChecked == true))
            {
                AppHelper.Instance.AddRegistryMultiString(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7282), SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7302), dialogId);
            }
            // Focus goes back to the main window unless this window is the main window.
            if (!this.Equals(Application.Current.MainWindow)) Application.Current.MainWindow.Activate();
            Close();
        }

        /// <summary>
        /// Closes the dialog when the page navigates to one of its confirm fragments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Navigations without a Uri, such as loading a string, are ignored.
            if (e.Uri == null) return;
            // The first fragment closes the dialog and stores the id only if the box is ticked;
            // the second always stores it through Quit(true).
            if (e.Uri.Fragment == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8180)){
			Quit();
                return;
			}

            if (e.Uri.Fragment == SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8196)){
			Quit(true);
			}
        }

        /// <summary>
        /// Download page as string
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetHtml(string sURL)
        {
            try
            {
                using (WebClient wClient = new WebClient())
                {
                    // The response is decoded with UTF-8 as the client's Encoding.
                    wClient.Encoding = Encoding.UTF8;
                    return wClient.DownloadString(sURL);
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the url and message, and the empty string returned
                // below tells the caller the download failed.
                Trace.WriteLine(string.Format(SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8352), sURL, ex.Message), SecHelper.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7354));
            }
            return string.Empty;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so F4 is
            // checked there.
            if (Keyboard.Modifiers == ModifierKeys.Alt &&
                Key.F4 == (e.SystemKey))
            { e.Handled = true; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
            // Runs from the constructor before the window is passed to the setup call.
            ACPPCMENJGPGCDHJKLNHLBELJIOBPHFGJPHM.ACOEDEPHFDOLCKBOMDBFLJMOHMAOLMDCGIFD.CFIGAIEBINAHOFFHLFLEAEINOJNCBKBDHCIG();
        }
    }
}
