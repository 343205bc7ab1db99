/*
 * Builds one toggle button for each audio profile XML file in the application data folder and lets
 * the user pick one and edit its channel, bit rate and sample rate settings. Clicking a button
 * loads its file into the channel combo, bit-rate slider and sample-rate combo through
 * UpdateAudioAttributes. Save or Back writes the controls back into the same file through
 * UpdateAudioProfileFromSelections and stores the checked button's 1-based position in settings,
 * which CheckSavedProfile reads at start and on Cancel. Each button's Tag holds the full file
 * path, which is what links the panel to the files. When a profile lists six bit rates and the
 * channel combo is visible, the slider keeps only three of them, chosen by the channel selection.
 */
using System;
using Ralbevel.ApplicationUtils;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml;

namespace FreeTunes4
{
    public partial class ucOutputFormat : UserControl
    {
        /// <summary>
        /// Host window, used only to slide back to the input list.
        /// </summary>
        private MainWindow mainWindow;

        /// <summary>
        /// Path of the last profile loaded into the controls; set only when UpdateAudioAttributes
        /// receives a non-null path.
        /// </summary>
        public string currentProfile;
        public string currentFormat;
        public ucOutputFormat()
        {
            this.InitializeComponent();
            this.mainWindow = Application.Current.MainWindow as MainWindow;
            // Buttons must exist before CheckSavedProfile runs, because it finds the saved profile
            // by walking the panel's children.
            this.LoadAudioProfiles();
            this.CheckSavedProfile();
        }
        /// <summary>
        /// Checks and shows the saved profile.
        /// </summary>
        private void CheckSavedProfile()
        {
            // cp is 1-based, matching BtnSave_Click, which counts a button before testing it. A
            // value of 0 or above the button count matches nothing, so no button is checked.
            int cp = Properties.Settings.Default.CurrentAudioProfileIndex;
            try
            {
                int i = 0;
                foreach (UIElement rb in this.panelAudioProfiles.Children)
                {
                    // The exact type test counts only ToggleButton children; other children are
                    // skipped and do not shift the count.
                    if (rb.GetType() == typeof(ToggleButton))
                    {
                        i++;
                        if (i == cp)
                        {
                            // The controls are filled before the button is checked; if reading the
                            // file throws, the catch below traces it and the button stays
                            // unchecked.
                            this.UpdateAudioAttributes((string)((ToggleButton)rb).Tag);
                            ((ToggleButton)rb).IsChecked = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, this.GetType().ToString());
            }
        }
        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }
        private void LoadAudioProfiles()
        {
            XmlElement sampleType;
            XmlNode linNode;
            ToggleButton rb;
            TextBlock tb;
            try
            {
                // Profiles come from ApplicationDataPath\Profiles\Audio, *.xml only. A missing
                // folder makes GetFiles throw, the outer catch traces it and the panel stays
                // empty.
                string profileFolder = System.IO.Path.Combine(AppHelper.Instance.ApplicationDataPath, "Profiles", "Audio");
                DirectoryInfo dir = new DirectoryInfo(profileFolder);

                FileInfo[] profiles = dir.GetFiles("*.xml");

                int i = 0;
                foreach (FileInfo fi in profiles)
                {
                    // The full path is rebuilt here and kept in the button's Tag, which every
                    // other handler uses to reach the file.
                    string profileName = System.IO.Path.Combine(profileFolder, fi.Name);
                    try
                    {
                        XmlDocument profileXml = new XmlDocument();
                        profileXml.Load(profileName);

                        sampleType = (XmlElement)profileXml.DocumentElement;

                        // A file without a FreeTunesPro4AudioProfile/Name text node gives null
                        // here, and the next line throws into the inner catch. The button is
                        // created only after that line, so the bad file gets no button and the
                        // loop goes on.
                        linNode = sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/Name/text()");
                        string prName = (string)linNode.Value;
                        rb = new ToggleButton();
                        rb.Click += new RoutedEventHandler(rb_Click);
                        rb.Width = 160;
                        rb.Height = 32;
                        rb.HorizontalContentAlignment = HorizontalAlignment.Left;
                        rb.Margin = new Thickness(4, 0, 4, 0);
                        tb = new TextBlock();
                        tb.Text = prName;
                        tb.Margin = new Thickness(4, 0, 0, 0);
                        tb.TextTrimming = TextTrimming.CharacterEllipsis;
                        rb.Content = tb;
                        rb.Tag = profileName;
                        // FindResource throws if the style is absent, which also skips this file
                        // before the button is added.
                        rb.Style = (Style)this.FindResource("RadioButtonsAudioFormat");
                        this.panelAudioProfiles.Children.Add(rb);
                        i++;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("Error Reading Profile | {0}", ex.Message), this.GetType().ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error Reading Profiles | {0}", ex.Message), this.GetType().ToString());
            }
        }
        private void rb_Click(object sender, RoutedEventArgs e)
        {
            string currentSelection = null;
            ToggleButton crb;
            // Every button is unchecked, then the sender is checked again, so the buttons act as a
            // single-choice group. Clicking the already checked button still leaves it checked.
            foreach (UIElement rb in this.panelAudioProfiles.Children)
            {
                if (rb.GetType() == typeof(ToggleButton))
                {
                    ((ToggleButton)rb).IsChecked = false;
                }
            }
            // A sender of any other type leaves currentSelection null, and UpdateAudioAttributes
            // returns at once.
            if (sender.GetType() == typeof(ToggleButton))
            {
                crb = (ToggleButton)sender;
                crb.IsChecked = true;
                currentSelection = (string)crb.Tag;
            }
            UpdateAudioAttributes(currentSelection);
        }
        private void UpdateAudioAttributes(string profile)
        {
            XmlDocument profileXml = null;
            XmlElement rootElement = null;
            XmlNode sampleType;
            string linVal;
            string currentRates = null;
            MatchCollection matchArray;
            int numFiles;
            int comboIdx;
            string currentValue;
            int currentRate;

            // Load is not wrapped here, so a file that cannot be read throws to the caller;
            // CheckSavedProfile traces such errors.
            if (profile == null)
                return;
            currentProfile = profile;
            profileXml = new XmlDocument();
            profileXml.Load(profile);
            rootElement = (XmlElement)profileXml.DocumentElement;

            sampleType = rootElement.SelectSingleNode("/FreeTunesPro4AudioProfile");
            sampleType = sampleType.FirstChild;
            try
            {
                linVal = (string)sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/Channels/Value/text()").Value;
                // Channels Value "1" selects index 0; any other text selects index 1. A missing
                // node throws into the empty catch and the combo keeps its selection.
                if (linVal == "1")
                    this.comboChannelsAudio.SelectedIndex = 0;
                else
                    this.comboChannelsAudio.SelectedIndex = 1;
            }
            catch { }

            sampleType = rootElement.SelectSingleNode("/FreeTunesPro4AudioProfile");
            sampleType = sampleType.FirstChild;
            // currentRates stays null when the profile has no BitRate/Rates text.
            try { currentRates = (string)sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/BitRate/Rates/text()").Value; }
            catch (Exception) { }
            try { this.sliderBitrateAudio.Ticks.Clear(); }
            catch { }

            if (currentRates == null)
            {
                // With no rates the slider is pinned at 1411 and has no ticks.
                this.sliderBitrateAudio.Minimum = 1411;
                this.sliderBitrateAudio.Maximum = 1411;
                this.sliderBitrateAudio.Value = 1411;
            }
            else
            {
                // Each run of digits becomes a tick. For "64,128,256" the ticks are 64, 128, 256,
                // Minimum is 64 and Maximum 256. Minimum and Maximum are taken by position, not
                // size, so rates must be listed low to high for the range to cover them all.
                matchArray = Regex.Matches(currentRates, "[0-9]+");
                for (comboIdx = 0; comboIdx < matchArray.Count; comboIdx++)
                {
                    numFiles = Convert.ToInt32(matchArray[comboIdx].Value, 10);
                    this.sliderBitrateAudio.Ticks.Add(numFiles);
                    if (comboIdx == 0)
                        this.sliderBitrateAudio.Minimum = numFiles;
                    if (comboIdx == matchArray.Count - 1)
                        this.sliderBitrateAudio.Maximum = numFiles;
                    // The value ends on the last rate parsed; the block below may then move it.
                    this.sliderBitrateAudio.Value = numFiles;
                }
            }

            try
            {
                // BitRate Value is a tick index, not a rate, clamped to the last tick. With six
                // ticks, a Value of 9 selects index 5. With no ticks the index becomes -1, the
                // lookup throws, and the catch leaves 1411.
                currentValue = sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/BitRate/Value/text()").Value;
                currentRate = Convert.ToInt32(currentValue, 10);
                if (currentRate >= this.sliderBitrateAudio.Ticks.Count)
                    currentRate = this.sliderBitrateAudio.Ticks.Count - 1;
                this.sliderBitrateAudio.Value = this.sliderBitrateAudio.Ticks[currentRate];
            }
            catch { }

            // For six ticks such as 32, 64, 96, 128, 192, 256, channel index 1 keeps 128, 192, 256
            // and index 0 keeps 32, 64, 96. The slider coerces its value into the new range, so 64
            // becomes 128 under index 1.
            if (this.sliderBitrateAudio.Ticks.Count == 6 && this.comboChannelsAudio.Visibility == Visibility.Visible)
            {
                if (this.comboChannelsAudio.SelectedIndex == 1)
                {
                    this.sliderBitrateAudio.Ticks.RemoveAt(0);
                    this.sliderBitrateAudio.Ticks.RemoveAt(0);
                    this.sliderBitrateAudio.Ticks.RemoveAt(0);
                }
                else
                {
                    this.sliderBitrateAudio.Ticks.RemoveAt(3);
                    this.sliderBitrateAudio.Ticks.RemoveAt(3);
                    this.sliderBitrateAudio.Ticks.RemoveAt(3);
                }
                this.sliderBitrateAudio.Minimum = this.sliderBitrateAudio.Ticks[0];
                this.sliderBitrateAudio.Maximum = this.sliderBitrateAudio.Ticks[2];
            }

            sampleType = rootElement.SelectSingleNode("/FreeTunesPro4AudioProfile");
            sampleType = sampleType.FirstChild;
            // Without SampleRate/Rates the combo gets the single item 44100.
            linVal = "44100";
            try { linVal = (string)sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/SampleRate/Rates/text()").Value; }
            catch { }

            matchArray = Regex.Matches(linVal, "[0-9]+");

            try { this.comboSamplerateAudio.Items.Clear(); }
            catch { }
            for (comboIdx = 0; comboIdx < matchArray.Count; comboIdx++)
            {
                this.comboSamplerateAudio.Items.Add(matchArray[comboIdx].Value);
                // The selection ends on the last item unless the stored Value below replaces it.
                this.comboSamplerateAudio.SelectedIndex = comboIdx;
            }
            try
            {
                currentValue = sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/SampleRate/Value/text()").Value;
                // SampleRate Value is an index into the combo items, not a rate in hertz; when it
                // is missing, the catch keeps the last item selected.
                this.comboSamplerateAudio.SelectedIndex = Convert.ToInt32(currentValue, 10);
            }
            catch { }
        }
        /// <summary>
        /// Rewrites only the existing Channels, SampleRate and BitRate Value text nodes of the
        /// profile and saves the file in place; no nodes are created. Load and Save errors reach
        /// BtnSave_Click unhandled.
        /// </summary>
        private void UpdateAudioProfileFromSelections(string profile)
        {
            int i;
            XmlDocument profileXml = null;
            XmlElement rootElement = null;
            XmlNode sampleType;
            XmlNode valueNode;
            int currentBitrateIdx;

            if (profile == null)
                return;
            profileXml = new XmlDocument();
            profileXml.Load(profile);
            rootElement = (XmlElement)profileXml.DocumentElement;

            sampleType = rootElement.SelectSingleNode("/FreeTunesPro4AudioProfile");
            sampleType = sampleType.FirstChild;

            valueNode = sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/Channels/Value/text()");
            try
            {
                // This is the reverse of the mapping in UpdateAudioAttributes: index 0 is stored
                // as "1" and index 1 as "0". A missing node makes valueNode null and the catch
                // skips the write.
                if (this.comboChannelsAudio.SelectedIndex == 0)
                    valueNode.Value = "1";
                else
                    valueNode.Value = "0";
            }
            catch { }

            valueNode = sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/SampleRate/Value/text()");
            if (valueNode != null)
                valueNode.Value = this.comboSamplerateAudio.SelectedIndex.ToString();

            // Finds the tick equal to the slider value. With ticks 128, 192, 256 and value 192 the
            // index is 1. With no match the loop leaves the last index; with no ticks it stays 0.
            currentBitrateIdx = 0;
            for (i = 0; i < this.sliderBitrateAudio.Ticks.Count; i++)
            {
                currentBitrateIdx = i;
                if (this.sliderBitrateAudio.Ticks[i] == this.sliderBitrateAudio.Value)
                    break;
            }

            valueNode = sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/BitRate/Value/text()");
            if (valueNode != null)
                valueNode.Value = currentBitrateIdx.ToString();
            // When mono is shown for a profile of six rates, the slider holds only the last three.
            // Adding 3 turns the slider position back into a position in the full six-item Rates
            // list. For example, slider position 1 is written as 4. Other profiles keep every rate
            // on the slider, so the position is written as it is.
            XmlNode ratesNode = sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/BitRate/Rates/text()");
            if (this.comboChannelsAudio.SelectedIndex == 1 && this.comboChannelsAudio.Visibility == Visibility.Visible && valueNode != null
                && ratesNode != null && Regex.Matches(ratesNode.Value, "[0-9]+").Count == 6)
                valueNode.Value = (currentBitrateIdx + 3).ToString();

            // The whole document is written back over the profile file.
            profileXml.Save(profile);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // i counts buttons up to and including the checked one, giving the 1-based position
            // that CheckSavedProfile reads. With none checked, i ends at the button count, and
            // currentSelection below stays null, so no file is written.
            int i = 0;
            string currentSelection;
            foreach (UIElement rb in this.panelAudioProfiles.Children)
            {
                if (rb.GetType() == typeof(ToggleButton))
                {
                    i++;
                    if (((ToggleButton)rb).IsChecked == true)
                        break;
                }
            }
            Properties.Settings.Default.CurrentAudioProfileIndex = i;

            currentSelection = null;
            // A second pass finds the checked button's file path.
            foreach (UIElement rb in this.panelAudioProfiles.Children)
            {
                if (rb.GetType() == typeof(ToggleButton) && ((ToggleButton)rb).IsChecked == true)
                {
                    currentSelection = (string)((ToggleButton)rb).Tag;
                    break;
                }
            }
            this.UpdateAudioProfileFromSelections(currentSelection);
            // The panel is left only after the file has been written.
            this.mainWindow.SlideTo(this.mainWindow.ctrlInputList);
        }
        /// <summary>
        /// Back and "&lt;" save through BtnSave_Click. Leaving this panel always writes
        /// the current choices to the file.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // The null arguments are fine because BtnSave_Click reads neither of them.
            this.BtnSave_Click(null, null);
        }
        /// <summary>
        /// Cancel writes nothing: the saved profile is checked and shown again, as at the start,
        /// and the panel is left.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // CheckSavedProfile only ever checks a button, so all must be cleared first. Reloading
            // the file into the controls also discards unsaved slider and combo changes.
            foreach (UIElement rb in this.panelAudioProfiles.Children)
            {
                if (rb.GetType() == typeof(ToggleButton))
                    ((ToggleButton)rb).IsChecked = false;
            }
            this.CheckSavedProfile();
            this.mainWindow.SlideTo(this.mainWindow.ctrlInputList);
        }
        /// <summary>
        /// Rebuilds the bit-rate slider from the checked profile file when the channel choice
        /// changes, using the same parsing and six-rate trimming as UpdateAudioAttributes. The
        /// stored BitRate Value is not applied here, so the slider stays at the last parsed rate,
        /// coerced into the kept range. For example, 256 falls to 96 when index 0 keeps 32, 64, 96.
        /// </summary>
        private void comboChannelsAudio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string currentSelection = null;
            XmlDocument profileXml = null;
            XmlElement rootElement = null;
            XmlNode sampleType = null;
            string currentRates = null;
            MatchCollection matchArray;
            int numFiles;
            int comboIdx;

            foreach (UIElement rb in this.panelAudioProfiles.Children)
            {
                // Without a break, the last checked button wins; the click handler normally leaves
                // only one.
                if (rb.GetType() == typeof(ToggleButton) && ((ToggleButton)rb).IsChecked == true)
                {
                    currentSelection = (string)((ToggleButton)rb).Tag;
                }
            }
            if (currentSelection == null)
                return;
            try
            {
                profileXml = new XmlDocument();
                // An unreadable file ends the handler quietly, leaving the slider as it was.
                profileXml.Load(currentSelection);
                rootElement = (XmlElement)profileXml.DocumentElement;
            }
            catch (Exception) { return; }

            sampleType = rootElement.SelectSingleNode("/FreeTunesPro4AudioProfile");
            sampleType = sampleType.FirstChild;
            try { currentRates = (string)sampleType.SelectSingleNode("/FreeTunesPro4AudioProfile/BitRate/Rates/text()").Value; }
            catch (Exception) { }
            try { this.sliderBitrateAudio.Ticks.Clear(); }
            catch { }

            if (currentRates == null)
            {
                this.sliderBitrateAudio.Minimum = 1411;
                this.sliderBitrateAudio.Maximum = 1411;
                this.sliderBitrateAudio.Value = 1411;
            }
            else
            {
                matchArray = Regex.Matches(currentRates, "[0-9]+");
                for (comboIdx = 0; comboIdx < matchArray.Count; comboIdx++)
                {
                    numFiles = Convert.ToInt32(matchArray[comboIdx].Value, 10);
                    this.sliderBitrateAudio.Ticks.Add(numFiles);
                    if (comboIdx == 0)
                        this.sliderBitrateAudio.Minimum = numFiles;
                    if (comboIdx == matchArray.Count - 1)
                        this.sliderBitrateAudio.Maximum = numFiles;
                    this.sliderBitrateAudio.Value = numFiles;
                }
            }

            // Profiles with any other number of rates keep the full list. Unlike
            // UpdateAudioAttributes, this check ignores whether the channel combo is visible.
            if (this.sliderBitrateAudio.Ticks.Count != 6)
                return;
            if (this.comboChannelsAudio.SelectedIndex == 1)
            {
                this.sliderBitrateAudio.Ticks.RemoveAt(0);
                this.sliderBitrateAudio.Ticks.RemoveAt(0);
                this.sliderBitrateAudio.Ticks.RemoveAt(0);
            }
            else
            {
                this.sliderBitrateAudio.Ticks.RemoveAt(3);
                this.sliderBitrateAudio.Ticks.RemoveAt(3);
                this.sliderBitrateAudio.Ticks.RemoveAt(3);
            }
            this.sliderBitrateAudio.Minimum = this.sliderBitrateAudio.Ticks[0];
            this.sliderBitrateAudio.Maximum = this.sliderBitrateAudio.Ticks[2];
        }
    }
}
