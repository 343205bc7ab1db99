/*
 * Settings page that fills its choice lists from the main window's recorder, the translation
 * manager and a fixed list of cover sizes, and binds its options two-way to
 * Properties.Settings.Default. Soundcard, input line and level changes go to the recorder on
 * wMain.ctrlConvert; a soundcard change refills the input line list, and a line change reads the
 * recorder's level back into the slider. sRenameTags holds the file-name pattern whose translated
 * preview is rebuilt after the rename dialog and after each language change. The colour buttons
 * swap a shared brush resource, and the back button saves all settings before sliding to the input
 * list.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace FreeTunes4
{
    public partial class ucSettings : UserControl, IWeakEventListener
    {
        /// <summary>
        /// Main window, looked up once; every recorder call and colour resource goes through it.
        /// </summary>
        MainWindow wMain;

        /// <summary>
        /// File-name pattern, with its parts separated by "|"; the preview is built from it.
        /// </summary>
        public string sRenameTags;
        /// <summary>
        /// True only while the level is being read back from the recorder after a line change, so
        /// the slider handler does not send that value back.
        /// </summary>
        bool bChangingAudioInput = false;
        
        public ucSettings()
        {
            InitializeComponent();

            // The main window must be a MainWindow, because the next loop dereferences wMain
            // straight away.
            wMain = Application.Current.MainWindow as MainWindow;

            // Devices are added in the recorder's order, so a combo index is also the device index
            // passed to DeviceSelectionChanged.
            for (int i = 0; 
                i < wMain.ctrlConvert.cRecorder.iNumberOfCaptureDevices; ++i)
            {
                comboSoundcard.Items.Add(
                    wMain.ctrlConvert.cRecorder.sDeviceNames[i]);
            }

            // The soundcard is set before the audio input: a soundcard change refills the input
            // list and selects its first entry, so the saved input index has to be applied after
            // that.
            comboSoundcard.SelectedIndex =
                Properties.Settings.Default.SoundcardSelectedIndex;
            comboAudioInput.SelectedIndex =
                Properties.Settings.Default.AudioInputSelectedIndex;

            Ralbevel.Localization.LanguageChangedEventManager
                .AddListener(Ralbevel.Localization.TranslationManager.Instance
                    , this);

            // The languages that have a translation file; choosing one switches the program to it.
            comboLanguage.DisplayMemberPath = "NativeName";
            foreach (CultureInfo language in Ralbevel.Localization.TranslationManager.Instance.Languages)
                comboLanguage.Items.Add(language);
            comboLanguage.SelectedItem = Ralbevel.Localization.TranslationManager.Instance.CurrentLanguage;
            // The handler is attached only after the current language is selected, so the initial
            // selection does not set the language again.
            comboLanguage.SelectionChanged += comboLanguage_SelectionChanged;

            // The options show and change the settings of the same meaning, which are saved when
            // the page is left and when the program closes.
            BindSetting(checkAutoMaximize, ToggleButton.IsCheckedProperty, "StartMaximized");
            BindSetting(checkAutoUpdate, ToggleButton.IsCheckedProperty, "AutoUpdate");
            BindSetting(checkAllowDuplicateInputFiles, ToggleButton.IsCheckedProperty, "AllowDuplicates");
            BindSetting(checkRename, ToggleButton.IsCheckedProperty, "Rename");
            BindSetting(checkCoverAutoSearch, ToggleButton.IsCheckedProperty, "CoverAutoSearch");
            BindSetting(checkEmbedCoverIntoID3Tag, ToggleButton.IsCheckedProperty, "EmbedCover");
            BindSetting(checkBoxSaveCover, ToggleButton.IsCheckedProperty, "SaveCover");
            BindSetting(txtCoverName, TextBox.TextProperty, "CoverFileName");
            BindSetting(checkSystemSounds, ToggleButton.IsCheckedProperty, "SystemSounds");
            // SelectedItem is bound, so a stored CoverSize is shown only if it equals one of these
            // strings exactly.
            foreach (string size in new string[] { "300x300", "400x400", "500x500", "600x600", "800x800" })
                comboCoverSize.Items.Add(size);
            BindSetting(comboCoverSize, Selector.SelectedItemProperty, "CoverSize");

            // The recorder's level range; a level the user sets goes to the recorder.
            sliderRecordLevel.Maximum = 100;
            sliderRecordLevel.ValueChanged += sliderRecordLevel_ValueChanged;

            sRenameTags = Properties.Settings.Default.OutputPattern;
            
            // A missing pattern falls back to artist, space, dash, space, title; it is not written
            // to the settings here.
            if (string.IsNullOrEmpty(sRenameTags))
            {
                sRenameTags = CustomTags.Artist + "| |-| |" + CustomTags.Titel;
            }

            UpdatePreview();
        }

        void BtnRename_Click(object sender, RoutedEventArgs e)
        {
            wndRename wnd = new wndRename(sRenameTags);
            bool? result = wnd.ShowDialog();

            // A null result (dialog closed) counts as cancel; on OK the pattern is read again from
            // the OutputPattern setting rather than from the dialog.
            if (result == true)
            {
                sRenameTags = Properties.Settings.Default.OutputPattern;
                UpdatePreview();
            }  
        }

        void UpdatePreview()
        {
            // Guards a null pattern.
            if (sRenameTags == null)
            {
                return;
            }

            // The "|" between the pattern's parts is dropped first, so the preview shows one name.
            string strPreview = sRenameTags.Replace("|", "");

            Ralbevel.Localization.TranslationManager translations =
                Ralbevel.Localization.TranslationManager.Instance;

            string sArtist = translations.GetString("Artist");
            string sTitle = translations.GetString("Title");
            string sAlbum = translations.GetString("Album");
            string sTrackNr = translations.GetString("TrackNr");
            string sYear = translations.GetString("Year");

            // Each tag is swapped for its translated word; if the translations are "Artist" and
            // "Title", the default pattern previews as "Artist - Title".
            strPreview = strPreview.Replace(CustomTags.Artist, sArtist);
            strPreview = strPreview.Replace(CustomTags.Titel, sTitle);
            strPreview = strPreview.Replace(CustomTags.Album, sAlbum);
            strPreview = strPreview.Replace(CustomTags.Track, sTrackNr);
            strPreview = strPreview.Replace(CustomTags.Year, sYear);

            txtRename.Text = strPreview;                      
        }

        /// <summary>
        /// Called for the language change registered in the constructor; the preview is rebuilt in
        /// the new language and true reports the event as handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            UpdatePreview();
            return true;
        }

        private void comboSoundcard_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised while the control is not yet initialized are ignored, so
            // they do not reach the recorder.
            if (!IsInitialized)
            {
                return;
            }

            // Recorder errors are swallowed, so a failing device leaves the page usable.
            try
            {
                wMain.ctrlConvert.cRecorder.DeviceSelectionChanged(
                    comboSoundcard.SelectedIndex);
            }
            catch
            {
            }
            // Update Line Input Port
        {
            try
            {
                comboAudioInput.Items.Clear();
            }
            catch
            {
            }
            finally
            {
                // The finally block refills the line list even if Clear throws, taking names from
                // the recorder after the device change.
                for (int i = 0; 
                    i < wMain.ctrlConvert.cRecorder.iNumberOfInputLines; ++i)
                {
                    comboAudioInput.Items.Add(
                        wMain.ctrlConvert.cRecorder.sLineNames[i]);
                }

               // Selecting the first line raises the audio input handler, which passes that line
               // to the recorder.
               comboAudioInput.SelectedIndex = 0;
            }
        }

            // A negative index (nothing selected) is never saved.
            if(comboSoundcard.SelectedIndex >= 0)
            {
                Properties.Settings.Default.SoundcardSelectedIndex =
                    comboSoundcard.SelectedIndex;
            }
            else
            {
                return;
            }
        }

        private void comboAudioInput_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                wMain.ctrlConvert.cRecorder.LineSelectionChanged(
                    comboAudioInput.SelectedIndex);
            }
            catch
            {
            }

            // The flag stops the level read from the recorder from being sent back to it by the
            // slider handler.
            try
            {
                bChangingAudioInput = true;
                sliderRecordLevel.Value =
                    wMain.ctrlConvert.cRecorder.iRecordLevel;
            }
            catch
            {
            }
            // Reset outside the try, so an exception while reading the level cannot leave level
            // changes blocked.
            bChangingAudioInput = false;

            if (comboAudioInput.SelectedIndex >= 0)
            {
                Properties.Settings.Default.AudioInputSelectedIndex =
                    comboAudioInput.SelectedIndex;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// A level set by the user goes to the recorder; the level read back after a line change
        /// (bChangingAudioInput) does not.
        /// </summary>
        private void sliderRecordLevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsInitialized || bChangingAudioInput)
            {
                return;
            }

            try
            {
                // The slider runs from 0 to 100 and is truncated toward zero, so 57.8 is sent as
                // 57.
                wMain.ctrlConvert.cRecorder.RecordLevelChanged((int)sliderRecordLevel.Value);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Binds a control property to the setting of that name; PropertyChanged makes the setting
        /// change on every edit, such as each keystroke in a text box, not only when focus leaves.
        /// </summary>
        void BindSetting(FrameworkElement element, DependencyProperty property, string setting)
        {
            Binding binding = new Binding(setting);
            binding.Source = Properties.Settings.Default;
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            element.SetBinding(property, binding);
        }

        private void comboLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The manager saves the choice and raises LanguageChanged, which rebuilds the preview.
            Ralbevel.Localization.TranslationManager.Instance.CurrentLanguage =
                comboLanguage.SelectedItem as CultureInfo;
        }

        /// <summary>
        /// FindResource throws if the window has no resource by that key, and the cast requires it
        /// to be a SolidColorBrush.
        /// </summary>
        void btnB_Click(object sender, RoutedEventArgs e)
        {
            // Swapping the brush in the application resources recolours everything bound to
            // GuiMainColorBrush. The name is stored so the scheme can be restored later.
            Application.Current.Resources["GuiMainColorBrush"] =
                (System.Windows.Media.SolidColorBrush)
                    wMain.FindResource(
                    "Blue");

            Properties.Settings.Default.GuiMainColor = "Blue";
        }

        /// <summary>
        /// Same as the blue button, using the "Red" brush and name.
        /// </summary>
        void btnG_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources["GuiMainColorBrush"] =
                (System.Windows.Media.SolidColorBrush)
                    wMain.FindResource(
                    "Red");

            Properties.Settings.Default.GuiMainColor = "Red";
        }

        /// <summary>
        /// Same as the blue button, using the "Orange" brush and name.
        /// </summary>
        void btnO_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources["GuiMainColorBrush"] =
                (System.Windows.Media.SolidColorBrush)
                    wMain.FindResource(
                    "Orange");

            Properties.Settings.Default.GuiMainColor = "Orange";
        }

        /// <summary>
        /// Same as the blue button, using the "Yellow" brush and name.
        /// </summary>
        void btnY_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources["GuiMainColorBrush"] =
                (System.Windows.Media.SolidColorBrush)
                    wMain.FindResource(
                    "Yellow");

            Properties.Settings.Default.GuiMainColor = "Yellow";
        }

        private void Button_Settings_Click(object sender, RoutedEventArgs e)
        {
            // Settings are saved before leaving, so changes from the bindings and handlers persist
            // even if the program later fails to close normally.
            Properties.Settings.Default.Save();

            wMain.SlideTo(wMain.ctrlInputList); 
        }
    } 
    
}
