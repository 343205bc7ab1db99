namespace FreeTunes4
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml.Linq;

    using SyreFen;

    using Ralbevel.ApplicationUtils;

    using MediaConverterWrapper;

    using Microsoft.VisualBasic.FileIO;

    using OutputWindowWrapper;

    using TagLib;

    using AudioRecorderWrapper;

    using System.IO.Compression;
    using System.Windows.Threading;

    using System.Text.RegularExpressions;

    /// <summary>
    /// Interaktionslogik für ucConvert.xaml
    /// </summary>
    public partial class ucConvert : UserControl
    {
        public ucConvert()
        {
            this.InitializeComponent();

            this.progressBar.Minimum = 0;
            this.progressBar.Maximum = 100;

            // Every start, finish and cancel event of the recorder and the converter goes through
            // Timer_Tick. That makes ProcessInformation the single place that reacts to state
            // changes.
            this.AudioRecorder.RecordingStarted +=
                Timer_Tick;
            this.AudioRecorder.Finished +=
                Timer_Tick;
            this.AudioRecorder.Cancelled +=
                Timer_Tick;
            this.MediaConverter.CalculationStarted +=
                Timer_Tick;
            this.MediaConverter.Finished +=
                Timer_Tick;
            this.MediaConverter.Cancelled +=
                Timer_Tick;

            // Keeps the title and creator in Cd.Data in step with the text boxes whenever these
            // events are raised.
            this.TitleChanged += () => this.Cd.Data.Title = this.textBoxTitle.Text;
            this.ArtistChanged += () => this.Cd.Data.Creator = this.textBoxArtist.Text;
        }

        #region common methods

        public void SetTheme(AppTheme aTheme)
        {
            // The background is a resource reference and follows later resource changes. The
            // border brush is read once and is null if that resource is not a LinearGradientBrush.
            this.stackPanelDrive.SetResourceReference(StackPanel.BackgroundProperty, "GradientBrushBackground");
            this.borderMain.BorderBrush = aTheme.ResourceElement("GradientBrushSelectBorder") as LinearGradientBrush;
        }

        /// <summary>
        /// Returns the control to its no-disc state. The text-block states are the reverse of what
        /// STATE_WAITFORDISC sets.
        /// </summary>
        public void ClearGui()
        {
            this.Cd = null;
            this.textBoxArtist.Text = string.Empty;
            this.textBoxTitle.Text = string.Empty;
            this.Disc.Source = null;
            this.BtnSaveTitle.IsEnabled = false;
            this.textBlock32.IsEnabled = true;
            this.textBlock33.IsEnabled = true;
            this.textBlock34.IsEnabled = false;
            this.textBlock34.IsEnabled = false;
            this.ItunesInfo.Visibility = Visibility.Collapsed;
            this.MenuItemRefresh.IsEnabled = true;
            this.SetroubleshootControlsDefault();
        }

        public MediaConverter MediaConverter { get; set; }

        public AudioRecorder AudioRecorder { get; set; }

        protected Cd Cd { get; set; }

        protected FreedbWrapper.FreedbSearch FreedbSearch { get; set; }

        protected OutputWindow OutputWindow { get; set; }

        #endregion

        #region Recorder events

        public event System.Action TitleChanged;

        public event System.Action ArtistChanged;

        private void Timer_Tick(object sender)
        {
            this.ProcessInformation();
        }

        /// <summary>
        /// Runs on every recorder or converter event and maps each state to log entries and control
        /// updates, converter first, then recorder.
        /// </summary>
        private void ProcessInformation()
        {
            if (this.MediaConverter != null && this.AudioRecorder != null)
            {
                // The reset runs only when the converter and the recorder are both idle (ready or
                // cancelled) and MenuItemCancel is still enabled. Disabling that item below makes
                // the reset run once per job instead of on every later event.
                if ((this.MediaConverter.State == MediaConverterState.STATE_CANCELLED ||
                     this.MediaConverter.State == MediaConverterState.STATE_READY) && (this.AudioRecorder.State == AudioRecorderState.STATE_CANCELLED || this.AudioRecorder.State == AudioRecorderState.STATE_READY) && this.MenuItemCancel.IsEnabled)
                {
                    this.ClearGui();
                    this.ResetProgressBarDrive();
                    this.stopDiscCheck = false;
                    this.checkingfordisc = false;
                    this.stopDiscRead = false;

                    this.ToneDiscRead.Stop();
                    this.ToneDiscRead.IsPatternEnabled = false;
                    this.MenuItemCancel.IsEnabled = false;
                }
            }

            if (this.MediaConverter != null)
            {
                switch (this.MediaConverter.State)
                {
                    case MediaConverterState.STATE_READY:
                        this.RecordingLog(this.GetTraceMsg("READY", 1043), new object[] { });
                        this.progressBarEncode.Value = 0;
                        break;
                    case MediaConverterState.STATE_BUFFERING:
                        this.RecordingLog(this.GetTraceMsg("Working", 1044), new object[] { });
                        this.ConvertAll();
                        break;
                    case MediaConverterState.STATE_ERROR:
                        this.RecordingLog(this.GetTraceMsg("Error", 1045), new object[] { });
                        break;
                    case MediaConverterState.STATE_FINISHED:
                        this.RecordingLog(this.GetTraceMsg("Ready", 1046), new object[] { });
                        MediaConverterProgressEventArgs e = this.MediaConverter.GetCurrentInformation() as MediaConverterProgressEventArgs;
                        if (e == null)
                        {
                            break;
                        }
                        else
                        {
                            string strAACFile = e.OutputFile;
                            this.progressBarEncode.Value = e.Progress;
                            string outputFile = Path.ChangeExtension(strAACFile, ".m4a");
                            // The converter's output is the AAC file's path with an .m4a
                            // extension. Nothing below runs unless that file exists, so the AAC
                            // file is deleted only once the .m4a is there.
                            if (System.IO.File.Exists(outputFile))
                            {
                                // Permanent deletion takes precedence over the recycle bin when
                                // both options are set; with neither, the AAC file stays.
                                // AllDialogs lets the shell show its progress and confirmation
                                // dialogs.
                                if (this.OptionDeleteAac)
                                {
                                    FileSystem.DeleteFile(strAACFile, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently);
                                }
                                else if (this.OptionSendAacToWastebasked)
                                {
                                    FileSystem.DeleteFile(strAACFile, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                                }
                                //bei fertigstelung von AAC info in ItuesImportQueue const
                                var directory = new DirectoryInfo(Path.Combine(AppHelper.ApplicationDataPath, "AAC", "UserDefined", Regex.Replace(this.textBoxArtist.Text, "[" + Regex.Escape(new System.String(Path.GetInvalidFileNameChars())) + "]", "-") + ", " + Regex.Replace(this.textBoxTitle.Text, "[" + Regex.Escape(new System.String(Path.GetInvalidFileNameChars())) + "]", "-")));
                                // The folder name is the artist and the title joined by ", ", with
                                // each invalid file-name character replaced by "-". Artist
                                // "Foo/Bar" and title "Live: One" give "Foo-Bar, Live- One". A
                                // failure here is logged, not rethrown, so tagging still runs.
                                try
                                {
                                    Win32Api.RemoveDirectory(directory.FullName);
                                }
                                catch (Exception ex)
                                {
                                    this.RecordingLog(this.GetTraceMsg(Regex.Replace(ex.Message, @"\r\n?|\n", string.Empty), 21), new object[] { });
                                }
                                this.Cd.Data.AacFile = outputFile;
                                this.Cd.Data.AacSize = new System.IO.FileInfo(outputFile).Length;
                                // Only a Cd whose CreationDate is still DateTime.MinValue goes
                                // into the import queue. The relative path is calculated before
                                // queueing because the queue receives Cd.Data. Refresh is then
                                // disabled for this disc.
                                if (this.Cd.Data.CreationDate == DateTime.MinValue)
                                {
                                    this.RecordingLog(this.GetTraceMsg("Add " + this.textBoxArtist.Text + " - " + this.textBoxTitle.Text + " to library.", 1047), new object[] { });
                                    this.Cd.Data.CalcRelativeAacFilePath();
                                    AACPostProduction.AddToItunesImportQueue(this.Cd.Data);
                                    this.MenuItemRefresh.IsEnabled = false;
                                }

                                TagLib.File file = TagLib.File.Create(outputFile);
                                file.Tag.Artists = new string[] { this.textBoxArtist.Text };
                                file.Tag.Title = this.textBoxTitle.Text;
                                // The album reads like "Title (CD 1 of 2)", built from Cd.Id and
                                // Cd.AllCds.
                                file.Tag.Album = this.Cd.GetAttribute("title", null, null).ToString() + " (CD " + this.Cd.Id.ToString() + " of " + this.Cd.AllCds.ToString() + ")";
                                // The stored number is zero-based here: number 0 becomes track 1.
                                file.Tag.Track = this.Cd.GetAttribute("number", null, null).ToUint() + 1;
                                file.Tag.Year = this.Cd.GetAttribute("year", null, null).ToUint();
                                file.Tag.Comment = "Recorded with " + AppHelper.ProductName + " " + AppHelper.GetProductVersion();
                                TagLib.Picture pictureFront;

                                // Without a cover art file, the bundled disc_cover.jpg under the
                                // application data path is embedded instead.
                                if (!string.IsNullOrEmpty(this.Cd.Data.AlbumArt.CoverArtFile))
                                {
                                    pictureFront = TagLib.Picture.CreateFromPath(this.Cd.Data.AlbumArt.CoverArtFile);
                                }
                                else
                                {
                                    pictureFront = TagLib.Picture.CreateFromPath(AppHelper.ApplicationDataPath + @"\App\Images\disc_cover.jpg");
                                }
                                // This replaces any existing pictures with the single front image.
                                // Nothing reaches the file until Save.
                                file.Tag.Pictures = new IPicture[] { pictureFront };
                                file.Save();
                            }
                        }
                        break;
                    case MediaConverterState.STATE_CONVERTING:
                        this.RecordingLog(this.GetTraceMsg("Converting", 1048), new object[] { });

                        if (this.MediaConverter == null)
                        {
                            break;
                        }

                        if (this.MediaConverter.GetCurrentInformation() != null)
                        {
                            this.progressBarEncode.Value = (this.MediaConverter.GetCurrentInformation() as MediaConverterProgressEventArgs).Progress;
                        }

                        this.ProgressValueTitle();

                        break;
                    case MediaConverterState.STATE_PICKUP:
                        this.RecordingLog(this.GetTraceMsg("Pickup", 1049), new object[] { });
                        break;
                    case MediaConverterState.STATE_PROCESSING:
                        break;
                }
            }

            if (this.AudioRecorder != null)
            {
                switch (this.AudioRecorder.State)
                {
                    case AudioRecorderState.STATE_READY:
                        this.RecordingLog(this.GetTraceMsg("Ready", 1046), new object[] { });
                        this.progressBar.Value = 0;
                        break;
                    case AudioRecorderState.STATE_BUFFERING:
                        this.RecordingLog(this.GetTraceMsg("Working", 1044), new object[] { });
                        this.ConvertAll();
                        break;
                    case AudioRecorderState.STATE_ERROR:
                        this.RecordingLog(this.GetTraceMsg("Error", 1045), new object[] { });
                        break;
                    case AudioRecorderState.STATE_FINISHED:
                        this.RecordingLog(this.GetTraceMsg("Ready", 1046), new object[] { });
                        this.Cleanup();
                        this.AudioRecorder.Cancel();
                        break;
                    case AudioRecorderState.STATE_NOMEDIUM:
                        this.RecordingLog(this.GetTraceMsg("No Medium.", 1042), new object[] { });
                        // Clears the disc fields like ClearGui does, but leaves the text blocks,
                        // the refresh item and the troubleshooting controls as they were.
                        this.Cd = null;
                        this.textBoxArtist.Text = string.Empty;
                        this.textBoxTitle.Text = string.Empty;
                        this.Disc.Source = null;
                        this.BtnSaveTitle.IsEnabled = false;
                        this.ItunesInfo.Visibility = Visibility.Collapsed;
                        break;
                    case AudioRecorderState.STATE_NOTINITIALIZED:
                        this.progressBar.Value = 0;
                        this.RecordingLog(this.GetTraceMsg("Drive not initialized.", 1051), new object[] { });
                        break;
                    case AudioRecorderState.STATE_PLAYING:
                        this.RecordingLog(this.GetTraceMsg("Play", 1052), new object[] { });
                        break;
                    case AudioRecorderState.STATE_RECORDING:
                        // The disc read counts as stopped while recording is under way. The idle
                        // reset above sets this back to false.
                        this.stopDiscRead = true;
                        this.RecordingLog(this.GetTraceMsg("Recording", 1053), new object[] { });

                        if (this.AudioRecorder == null)
                        {
                            break;
                        }

                        // The constructor sets Maximum to 100, and this resizes the bar to the
                        // current track's play length. If that length is 0, later updates leave
                        // the bar at 0.
                        if (this.progressBar.Maximum > 0)
                        {
                            this.progressBar.Maximum = this.CurrentAudioTrackPlayLength();
                        }

                        if (this.AudioRecorder.GetCurrentInformation() != null && this.AudioRecorder.GetCurrentInformation() is AudioRecorderWrapper.AudioRecorderProgressEventArgs)
                        {
                            this.progressBar.Value = (this.AudioRecorder.GetCurrentInformation() as AudioRecorderProgressEventArgs).Progress;
                        }

                        this.ProgressValueTitle();
                        this.ProgressValueGlobal();

                        break;
                    case AudioRecorderState.STATE_STOPPED:
                        this.RecordingLog(this.GetTraceMsg("Ready", 1046), new object[] { });
                        this.progressBar.Value = this.progressBar.Maximum;
                        break;
                    // Waiting for a disc sets textBlock32 to textBlock34 to the reverse of the
                    // states that ClearGui sets.
                    case AudioRecorderState.STATE_WAITFORDISC:
                        this.ProcessDiscCheck();
                        this.LoadCdCover();
                        this.BtnSaveTitle.IsEnabled = true;
                        this.textBlock32.IsEnabled = false;
                        this.textBlock33.IsEnabled = false;
                        this.textBlock34.IsEnabled = true;
                        this.textBlock34.IsEnabled = true;
                        break;
                    default:
                        this.RecordingLog(this.GetTraceMsg("Unknown...", 1054), new object[] { });
                        break;
                }
            }
        }

        #endregion

        private void Freedb_SearchCompleted(object sender, EventArgs e)
        {
            // Only a FreedbSearch sender is processed; anything else is logged and ignored.
            var freedbWrapper = sender as FreedbWrapper.FreedbSearch;
            if (freedbWrapper == null)
            {
                this.RecordingLog(this.GetTraceMsg("FreedbSearchObject is null", 65), new object[] { });
                return;
            }

            this.btbFreedbSearch.IsEnabled = true;
            // Undoes the Deactivated subscription made when the search was started.
            this.Deactivated -= this.CallingWindow_LostFocus;

            if (freedbWrapper.State == FreedbWrapper.FreedbSearchState.STATE_FINISHED)
            {
                string resultFilePath = freedbWrapper.ResultFileFileInfo.FilePath;

                this.RecordingLog(this.GetTraceMsg("Processing " + resultFilePath + "...", 1055), new object[] { });
                var doc = XDocument.Load(resultFilePath);
                // Counts the disc elements under results/data. More than one opens a modal
                // selection dialog, closing any earlier one first. One or none loads the result
                // straight into this control.
                bool moreThanOne = doc.Element("results").Element("data").Elements("disc").Count() > 1;
                if (moreThanOne)
                {
                    if (this.WindowCdSelection != null)
                    {
                        this.WindowCdSelection.Close();
                        this.WindowCdSelection = null;
                    }

                    this.WindowCdSelection = new WindowCdSelection();
                    this.WindowCdSelection.ResetGui();
                    this.WindowCdSelection.LoadResultsData(doc);
                    this.WindowCdSelection.Owner = this.SearchParent;
                    this.WindowCdSelection.ShowDialog();
                }
                else if (!moreThanOne)
                {
                    this.ClearGui();
                    this.Disc.Source = null;

                    this.Cd = new Cd(doc);

                    this.textBoxArtist.Text = this.Cd.Data.Creator;
                    this.textBoxTitle.Text = this.Cd.Data.Title;

                    // The check is on LargeUrl, but the image is read from the local CoverArtFile.
                    // A missing or unreadable file is logged and leaves Disc empty.
                    if (!string.IsNullOrEmpty(this.Cd.Data.AlbumArt.LargeUrl))
                    {
                        // local
                        lock (this.@lock)
                        {
                            try
                            {
                                var localImageFileInfo = new FileInfo(this.Cd.Data.AlbumArt.CoverArtFile);
                                this.Disc.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(localImageFileInfo.FullName, UriKind.Absolute));
                                this.Disc.ToolTip = this.Disc.Source.ToString();
                            }
                            catch (Exception ex)
                            {
                                this.RecordingLog(this.GetTraceMsg(ex.Message, (int)TraceEventType.Error), new object[] { });
                            }
                        }
                    }
                    if (this.Cd.Itunes == 1)
                    {
                        this.ItunesInfo.Visibility = Visibility.Visible;
                    }
                }
            }

            if (this.FreedbSearch.State == FreedbWrapper.FreedbSearchState.STATE_FINISHED)
            {
                this.textBoxTitle.Focus();
                this.textBlock34.IsEnabled = false;
                this.ApplyAlbumArtistTagToItunesAlbumArtistTag();
            }
        }

        private void btbFreedbSearch_Click(object sender, RoutedEventArgs e)
        {
            this.ClearGui();
            this.stopDiscCheck = false;
            this.checkingfordisc = false;

            // The sender is cast to Image, so this handler must be attached to an Image element.
            this.btbFreedbSearch.IsEnabled = false;
            ((System.Windows.Controls.Image)sender).Source = null;
            ((System.Windows.Controls.Image)sender).ToolTip = null;
            this.RecordingLog(this.GetTraceMsg("Search CD info...", 1056), new object[] { });

            this.Deactivated += this.CallingWindow_LostFocus;

            // An earlier search gets up to 3000 ms to finish before it is disposed and replaced.
            if (this.FreedbSearch != null)
            {
                this.FreedbSearch.Wait(3000);
                this.FreedbSearch.Dispose();
                this.FreedbSearch = null;
            }
            if (this.FreedbSearch == null && this.AudioRecorder != null)
            {
                // The new search is built from the current disc's TOC and freedb id, so it needs a
                // recorder. Without one, no search starts.
                this.FreedbSearch = new FreedbWrapper.FreedbSearch(Win32Api.UpdateUrl, 21, this.AudioRecorder.GetTocSize(), this.AudioRecorder.GetFreedbId(), this.AudioRecorder.GetTocString(), AppHelper.ApplicationDataPath);
                this.FreedbSearch.SearchCompleted += this.Freedb_SearchCompleted;
            }

            if (this.FreedbSearch != null)
            {
                this.FreedbSearch.Wait(3000);
                this.FreedbSearch.Search(10);
                this.RecordingLog(this.GetTraceMsg("Automatic CD search finished.", 34), new object[] { });
            }
        }

        /// <summary>
        /// A recorder without current information shows 0. Otherwise the drive bar shows its
        /// progress and the global bar restarts.
        /// </summary>
        private void ConvertAll()
        {
            this.ProgressValueTitle();

            if (this.AudioRecorder == null)
            {
                this.progressBar.Value = 0;
                return;
            }

            if (this.AudioRecorder.GetCurrentInformation() == null)
            {
                this.progressBar.Value = 0;
            }
            else
            {
                this.progressBar.Value = (this.AudioRecorder.GetCurrentInformation() as AudioRecorderProgressEventArgs).Progress;
                this.ResetProgressBarGlobal();
            }
        }

        private void ResetProgressBarGlobal()
        {
            this.lbGlobalProgress.Value = 0;
        }

        private void ProgressValueGlobal()
        {
            if (this.AudioRecorder != null && this.MediaConverter != null)
            {
                // The int casts truncate each percentage before the sum. The two are then averaged
                // in integer arithmetic: 60% recorded and 45% converted give 105 / 2 = 52.
                adGlobalProgressCount = (int)(this.AudioRecorder.GetCurrentInformation() as AudioRecorderProgressEventArgs).Progress;
                adGlobalProgressCount += (int)(this.MediaConverter.GetCurrentInformation() as MediaConverterProgressEventArgs).Progress;
                this.lbGlobalProgress.Value = adGlobalProgressCount / 2;
            }
        }

        private int adGlobalProgressCount = 0;

        private void ProgressValueTitle()
        {
            this.NotifyIconRecord.Icon = Properties.Resources.ec_icon_3_blinky;

            // The tray text and the main window title show both percentages, for example "42%
            // Audio / 17% AAC".
            if (this.AudioRecorder != null && this.MediaConverter != null)
            {
                var args = this.AudioRecorder.GetCurrentInformation() as AudioRecorderProgressEventArgs;
                this.NotifyIconRecord.Text = "freeTunes Record & Convert Tool \n" + "Drv" + args.Drive.ToString() + " " + args.Progress.ToString() + "% Audio / " + (this.MediaConverter.GetCurrentInformation() as MediaConverterProgressEventArgs).Progress.ToString() + "% AAC";
                ((MainWindow)this.ParentWindow).Title = args.Progress.ToString() + "% Audio / " + (this.MediaConverter.GetCurrentInformation() as MediaConverterProgressEventArgs).Progress.ToString() + "% AAC";
            }
        }

        public void ResetProgressBarDrive()
        {
            this.progressBar.Value = 0;
            this.progressBarEncode.Value = 0;
            // The global bar and the window title are reset only when
            // OptionResetProgressGlobalEachConvert is set; otherwise they carry across jobs.
            if (this.OptionResetProgressGlobalEachConvert)
            {
                this.ResetProgressBarGlobal();
                ((MainWindow)this.ParentWindow).Title = string.Empty;
            }

            this.NotifyIconRecord.Icon = Properties.Resources.ec_icon_3_blinky;
            this.NotifyIconRecord.Text = "freeTunes Record & Convert";
        }

        private bool WeHaveEnoughDiskSpace(DriveInfo driveInfo, string artistPath)
        {
            string aacOutputFolder = Path.Combine(AppHelper.ApplicationDataPath, "AAC", "UserDefined");
            var driveLetterAacFolder = aacOutputFolder.Substring(0, 1);
            var driveLetterArtistPath = artistPath.Substring(0, 1);

            // Returns true when free space is under 300 MB or under a tenth of the drive's total
            // size. On a 500 GB drive anything below 50 GB counts.
            return driveInfo.AvailableFreeSpace < 300 * MEGABYTE || driveInfo.AvailableFreeSpace < driveInfo.TotalSize * 0.1 || driveInfo.AvailableFreeSpace < 200 * MEGABYTE;
        }

        private void Cleanup()
        {
        }

        #region properties

        /// <summary>
        /// Forwards to the tray icon of MainWindow. ParentWindow must be a MainWindow, or the cast
        /// throws.
        /// </summary>
        public System.Windows.Forms.NotifyIcon NotifyIconRecord
        {
            get { return ((MainWindow)this.ParentWindow).NotifyIconRecord; }
            set { ((MainWindow)this.ParentWindow).NotifyIconRecord = value; }
        }

        #endregion
    }
}
