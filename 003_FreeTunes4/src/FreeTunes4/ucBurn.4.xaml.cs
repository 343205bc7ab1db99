using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Text;
using IMAPI2;
using IMAPI2.Interop;
using DeviceMonitor;
using Ralbevel.ApplicationUtils;

using HDX4MediaConverter2;
namespace FreeTunes4
{
    public partial class ucBurn : System.Windows.Controls.UserControl
    {
        #region Private Data Members 
        private enum DiscType
        {
            Data,
            AudioCD
        }
        enum HDX4Format
        {
            MP3, WAV, WMA, MP4, M4A, M4P, M4B, AAC
        }
        private ConvertingProgress m_eventProgress;
        private ConvertingCompleted m_eventCompleted;
        #endregion

        #region Constructor
        public ucBurn()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Window_Loaded);

	    mainWindow = (MainWindow)App.Current.MainWindow;
            mainWindow.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            bgWorkerConvert.WorkerSupportsCancellation = true;
            bgWorkerConvert.DoWork += new DoWorkEventHandler(bgWorkerConvert_DoWork);
            bgWorkerConvert.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerConvert_RunWorkerCompleted);
            bgWorkerConvert.ProgressChanged += new ProgressChangedEventHandler(bgWorkerConvert_ProgressChanged);
        }
        #endregion
        private static Ralbevel.Localization.TranslationManager _currentManager = global::Ralbevel.Localization.TranslationManager.Instance;
        public static String getLString(String name)
        {
            return _currentManager.GetString(name);
        }
        #region GUI
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The monitor is tied to the main window's handle, so it cannot be created in the
            // constructor; the window has no handle until it is loaded.
            deviceMonitor = new DeviceVolumeMonitor(new WindowInteropHelper(mainWindow).Handle);
            deviceMonitor.Enabled = true;
            deviceMonitor.AsynchronousEvents = true;
            deviceMonitor.OnVolumeInserted += new DeviceVolumeAction(OnInsert);
            deviceMonitor.OnVolumeRemoved += new DeviceVolumeAction(OnRemove);
            // This data-format object must exist before GetAvailableDevices and UpdateGui run,
            // because both call IsRecorderSupported on it.
            discFormat2Data = new MsftDiscFormat2DataClass();
            discFormat2Data.ClientName = "freeTunes";
            dispatcher = this.Dispatcher;

            // Burning stays off until UpdateGui finds a recorder with writable media and at least
            // one entry in burnList.
            BtnBurn.IsEnabled = false;
            txtDiscName.IsEnabled = false;
            UpdateGui();
            GetAvailableDevices();
            // setting encoders
	    AppHelper Helper = new AppHelper();
            String tempPath = Helper.ApplicationDataPath;
            tempPath = System.IO.Path.Combine(tempPath, "audioCD");
            // The audioCD folder under the application data path is wiped and recreated on every
            // load, so files converted in an earlier session never count toward the size shown
            // below.
            if (System.IO.Directory.Exists(tempPath))
                System.IO.Directory.Delete(tempPath, true);
            System.IO.Directory.CreateDirectory(tempPath);
            // This must be set before GetAvailableDevices, which sums the size of this folder.
            deviceDir = new DirectoryInfo(tempPath);
            // OnStop is the only handler with a body; it records where the next converted track
            // goes.
            converter = new HDX4MediaConverterClass();
            converter.OnError +=new _IHDX4MediaConverterEventSink_OnErrorEventHandler(converter_OnError);
            converter.OnProgress +=new _IHDX4MediaConverterEventSink_OnProgressEventHandler(converter_OnProgress);
            converter.OnStart +=new _IHDX4MediaConverterEventSink_OnStartEventHandler(converter_OnStart);
            converter.OnStop +=new _IHDX4MediaConverterEventSink_OnStopEventHandler(converter_OnStop);
            formatComboBox.SelectedIndex = 0;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Resources are released when the main window closes, not when this control unloads.
            DisposeResources();
        }
        #endregion
        private DeviceVolumeMonitor deviceMonitor;
        private Dispatcher dispatcher;
        private IDiscMaster2 _discMaster;
        private IList<string> _uniqueRecorders = new List<string>();
        private HDX4MediaConverterClass converter = null;
        private static bool _supportedFormats = false;
        private DiscType selectedDiscType;
        private string CurrentRecorderUniqueId = null;

        private void OnInsert(string device, string label, uint serial, Exception ex)
        {
            // Volume events are raised asynchronously, so they arrive on a background thread.
            UpdateDevicesComboBox();
        }

        private void OnRemove(string device, string label, uint serial, Exception ex)
        {
            UpdateDevicesComboBox();
        }

        /// <summary>
        /// Sizes are counted in decimal megabytes (1,000,000 bytes), so 734,003,200 bytes gives
        /// 734.0032 and a bar maximum of 734.
        /// </summary>
        public void GetAvailableDevices()
        {
            double totalSize = 0;
            foreach (FileInfo file in deviceDir.GetFiles())
            {
                totalSize += new FileInfo(file.FullName).Length/1000000.0;
            }
            foreach (DirectoryInfo dir in deviceDir.GetDirectories())
            {
                totalSize += DirSize(dir)/1000000.0;
            }

            progressBarCapacity.Minimum = 0;
            // Math.Round rounds halves to even, so 2.5 MB becomes 2 and 3.5 MB becomes 4.
            progressBarCapacity.Maximum = Int32.Parse(System.Math.Round(totalSize).ToString());
            progressBarCapacity.Value = 0;
            _discMaster = new MsftDiscMaster2Class();

            // If IMAPI2 reports an unsupported environment, no drives are listed and burning stays
            // disabled.
            if (!_discMaster.IsSupportedEnvironment)
            {
                dispatcher.BeginInvoke(new UpdateControlEnabled(UpdateControl), null);
                txtDiscName.IsEnabled = BtnBurn.IsEnabled = false;
                return;
            }

            // Only the combo box is cleared here; _uniqueRecorders keeps its earlier entries.
            devicesComboBox.Items.Clear();

            IEnumerator enumDiscMasters = _discMaster.GetEnumerator();
            while (enumDiscMasters.MoveNext())
            {
                if (enumDiscMasters.Current != null)
                {
                    string uniqueRecorderId = enumDiscMasters.Current.ToString();
                    IDiscRecorder2 discRecorder = new MsftDiscRecorder2Class();
                    try
                    {
                        // A recorder that fails to initialize is skipped, so it never gets a combo
                        // box entry.
                        discRecorder.InitializeDiscRecorder(uniqueRecorderId);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    if (!discFormat2Data.IsRecorderSupported(discRecorder))
                        continue;

                    // Only the first mount point of the drive is shown.
                    string driveLetterPath = (string)discRecorder.VolumePathNames.GetValue(0);

                    // An empty ProductId ends the whole scan, so recorders listed after it are not
                    // added.
                    if (string.IsNullOrEmpty(discRecorder.ProductId))
                    {
                        return;
                    }

                    Brush ForColor = Brushes.White;
                   
                    var content = string.Format("{0} Drive={1}", driveLetterPath, discRecorder.ProductId.TrimEnd(' '));
                    ComboBoxItem item = new ComboBoxItem();
                    item.Foreground = ForColor;
                    item.Content = content;
                    // The vendor is kept in Tag so it can be read back from the selected item.
                    item.Tag = discRecorder.Vendor;
                    devicesComboBox.Items.Add(item);
                    // Each item is added together with its unique id, and SelectedIndex is used to
                    // look that id up in _uniqueRecorders.
                    _uniqueRecorders.Add(uniqueRecorderId);
                }
            }

            // UpdateGui is queued on the dispatcher, so it runs after this method returns.
            dispatcher.BeginInvoke(new UpdateControlEnabled(UpdateControl), null);
        }
        string VendorId;
        public string DriveLetterPath
        {
            get
            {
                // With nothing selected, the last remembered recorder id is used.
                if (devicesComboBox.SelectedIndex != -1)
                    CurrentRecorderUniqueId = _uniqueRecorders[devicesComboBox.SelectedIndex];

                if (CurrentRecorderUniqueId != null)
                {
                    // A fresh recorder is built on every get; as a side effect, VendorId is
                    // refreshed from that recorder.
                    IDiscRecorder2 recorder = new MsftDiscRecorder2Class();
                    recorder.InitializeDiscRecorder(CurrentRecorderUniqueId);

                    string driveLetter = (string)recorder.VolumePathNames.GetValue(0);
                    VendorId = recorder.Vendor;
                    return driveLetter;
                }
                else
                    return null;
            }
        }

        public void UpdateGui()
        {
            bool writeSupport = false;

            if (devicesComboBox.SelectedIndex != -1)
                CurrentRecorderUniqueId = _uniqueRecorders[devicesComboBox.SelectedIndex];

            // The flag is reset first, so a failed check or a missing recorder always leaves it
            // false.
            _supportedFormats = false;

            if (CurrentRecorderUniqueId != null)
            {
                IDiscRecorder2 recorder = new MsftDiscRecorder2Class();
                recorder.InitializeDiscRecorder(CurrentRecorderUniqueId);

                // Both the drive and the inserted media must be supported before anything is
                // enabled.
                _supportedFormats = discFormat2Data.IsRecorderSupported(recorder) && discFormat2Data.IsCurrentMediaSupported(recorder);

                if (_supportedFormats)
                {
                    // Data is set every time, so AudioCD is never chosen here.
                    selectedDiscType = DiscType.Data;

                    // check for writeable support
                    foreach (IMAPI_MEDIA_PHYSICAL_TYPE type in discFormat2Data.SupportedMediaTypes)
                    {
                        // Only recordable or rewritable physical types count, so pressed ROM discs
                        // never enable writing.
                        if (type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDR ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDRE ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR_DUALLAYER ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDRAM ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW ||
                            type == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR_DUALLAYER)
                            writeSupport = true;
                    }

                    // The recorder is assigned before MediaHeuristicallyBlank is read, because
                    // that property describes the media in this recorder.
                    discFormat2Data.Recorder = recorder;
                    discFormat2Data.ClientName = "freeTunes";

                    if (!discFormat2Data.MediaHeuristicallyBlank)
                    {
                        // For media that is not blank, the ProductId is used as the disc name and
                        // added to burnList.
                        txtDiscName.Text = recorder.ProductId;
                        burnList.Items.Add(recorder.ProductId);
                    }
                    txtDiscName.IsEnabled = writeSupport;
                    // Burning needs at least one entry in burnList and a writable media type.
                    BtnBurn.IsEnabled = 1 <= burnList.Items.Count && writeSupport;
                }
                else
                {
                    txtDiscName.IsEnabled = BtnBurn.IsEnabled = false;
                }

                // Focus is moved only when a recorder id is known.
                txtDiscName.Focus();
            }
        }

        public void UpdateControl()
        {
            UpdateGui();
        }

        #region AudioCD burning
        // freeTunes format enum
        HDX4Format Format;
        /// <summary>
        /// The string is rebuilt one character at a time, and the result has the same text as the
        /// input.
        /// </summary>
        public string Ralbevel(string line)
        {
            string realLine = "";
            for (var i = 0; i < line.Length; ++i)
            {
                realLine += line.Substring(i, 1);
            }
            return realLine;
        }
        /// <summary>
        /// The track argument is not read here; the source and destination come from storage.
        /// Non-MP4 formats append their extension to DestinationPath.
        /// </summary>
        private void ConvertTrack(IHDX4MediaConverter converter, AudioFilesStorage storage, ushort track, HDX4Format format)
        {
            // Both hand-off delegates are cleared on every call, so RunWorkerCompleted invokes
            // them only if they are set again after this.
            m_eventCompleted = null;
            m_eventProgress = null;
            switch (format)
            {
                case HDX4Format.MP3:
                    converter.SetDstMediaType(HDX4MediaConverter2._EHDX4MediaType._MP3);
                    converter.SetSrcFile(storage.FilePath);
                    converter.SetDstFile(storage.DestinationPath + ".mp3");
                    break;
                case HDX4Format.WAV:
                    converter.SetDstMediaType(HDX4MediaConverter2._EHDX4MediaType._WAV);
                    converter.SetSrcFile(storage.FilePath);
                    converter.SetDstFile(storage.DestinationPath + ".wav");
                    break;
                case HDX4Format.M4A:
                    converter.SetDstMediaType(HDX4MediaConverter2._EHDX4MediaType._M4A);
                    converter.SetSrcFile(storage.FilePath);
                    converter.SetDstFile(storage.DestinationPath + ".m4a");
                    break;
                case HDX4Format.AAC:
                    converter.SetDstMediaType(HDX4MediaConverter2._EHDX4MediaType._AAC);
                    converter.SetSrcFile(storage.FilePath);
                    converter.SetDstFile(storage.DestinationPath + ".aac");
                    break;
                case HDX4Format.MP4:
                    // MP4 metadata is read on a separate STA thread while the converter produces
                    // M4A output in parallel.
                    m_objThread = new Thread(delegate()
                    {
                        {
                            // The shared field is overwritten by each MP4 call; TrackInfo later
                            // reads whatever was stored last.
                            m_objThread_storage = storage;
                            try
                            {
                                mp4interface.MP4Player tempPlayer = new mp4interface.MP4Player();
                                string sTitle = tempPlayer.GetStringMetaIfno("NAME", m_objThread_storage.FilePath);
                                string sArtist = tempPlayer.GetStringMetaIfno("GENRE", m_objThread_storage.FilePath);
                                string sAlbum = tempPlayer.GetStringMetaIfno("ALBUM", m_objThread_storage.FilePath);
                                String sEntry = storage.DestinationPath + ".mp4";
                                stFileInfo temp128kFile = new stFileInfo();
                                stFileInfo tempOriginalFile = new stFileInfo();
                                stFileInfo tempTramsitentFile = new stFileInfo();
                                temp128kFile.sTitle = sTitle;
                                temp128kFile.sArtist = sArtist;
                                temp128kFile.sAlbum = sAlbum;
                                // When the .mp4 target already exists, the first entry is named
                                // after the track title in the same folder.
                                if (!System.IO.File.Exists(sEntry))
                                {
                                    tempOriginalFile.sEntry = sEntry;
                                    tempOriginalFile.sTitle = sTitle;
                                    tempOriginalFile.sArtist = sArtist;
                                    tempOriginalFile.sAlbum = sAlbum;
                                    tempPlayer.Set1st(tempOriginalFile);
                                }
                                else if (System.IO.File.Exists(sEntry))
                                {
                                    tempTramsitentFile.sEntry = System.IO.Directory.GetParent(sEntry) + "\\" + sTitle + ".mp4";
                                    tempTramsitentFile.sTitle = sTitle;
                                    tempTramsitentFile.sArtist = sArtist;
                                    tempTramsitentFile.sAlbum = sAlbum;
                                    tempPlayer.Set1st(tempTramsitentFile);
                                }
                                // The 128 entry is written as DestinationPath followed by
                                // "128.mp4".
                                temp128kFile.sEntry = m_objThread_storage.DestinationPath + "128.mp4";
                                tempPlayer.Set128(temp128kFile);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                MessageBox.Show(getLString("convert"));
                                m_objThread.Abort();
                                FormatCompleted(this, EventArgs.Empty);
                            }
                            // TrackInfo runs on the UI thread once metadata reading ends, unless
                            // the thread was aborted first.
                            this.Dispatcher.BeginInvoke(
                                    new Action(() => TrackInfo()), null);
                        }
                    });
                    m_objThread.SetApartmentState(ApartmentState.STA);
                    // As a foreground thread, it keeps the process alive until it finishes.
                    m_objThread.IsBackground = false;
                    m_objThread.Name = "Analysing Process for MP4 ";
                    m_objThread.Priority = ThreadPriority.Normal;
                    m_objThread.Start();
                    _Close = 2;
                    converter.SetDstMediaType(HDX4MediaConverter2._EHDX4MediaType._M4A);
                    converter.SetSrcFile(storage.FilePath);
                    // For MP4, no extension is appended to the destination, unlike the other
                    // formats.
                    converter.SetDstFile(storage.DestinationPath);
                    break;
                case HDX4Format.M4P:
                    converter.SetDstMediaType(HDX4MediaConverter2._EHDX4MediaType._M4P);
                    converter.SetSrcFile(storage.FilePath);
                    converter.SetDstFile(storage.DestinationPath + ".m4p");
                    break;
                case HDX4Format.M4B:
                    converter.SetDstMediaType(HDX4MediaConverter2._EHDX4MediaType._M4B);
                    converter.SetSrcFile(storage.FilePath);
                    converter.SetDstFile(storage.DestinationPath + ".m4b");
                    break;
                default: break;
            }
            // Start is called for every format; for an unlisted format, the converter keeps its
            // previous settings.
            converter.Start();
        }

        private Thread m_objThread = null;
        stFileInfo m_file128a;
        int _Close = 1;
        AudioFilesStorage m_objThread_storage = new AudioFilesStorage();
        /// <summary>
        /// A field is replaced from m_file128a only when its current value is non-empty; empty
        /// fields stay empty.
        /// </summary>
        public object TrackInfo()
        {
            if (m_objThread_storage.sArtist.Length != 0)
                m_objThread_storage.sArtist = m_file128a.sArtist;
            if (m_objThread_storage.sTitle.Length != 0)
                m_objThread_storage.sTitle = m_file128a.sTitle;
            if (m_objThread_storage.sAlbum.Length != 0)
                m_objThread_storage.sAlbum = m_file128a.sAlbum;
            return null;
        }
        private void bgWorkerConvert_DoWork(object sender, DoWorkEventArgs e)
        {
            // getting tracks info from iTunes
            List<ushort> pathways = new List<ushort>();
            pathways = MusicApp.getSelectedTrackIDs();
            // The counter starts at 1, so the last track reports 100; with 3 tracks, the steps are
            // 33, 66 and 100.
            float i = 1;
            foreach (ushort track in pathways)
            {
                // Cancellation is checked only between tracks; a conversion that has started is
                // not interrupted.
                if (!bgWorkerConvert.CancellationPending)
                {
                    int percentProgress = (int)(i / pathways.Count * 100);
                    if (MusicApp.getModeFromSelection() == OSType.SearchResultMode)
                    {
                        // Both branches make the same call; the mode matters only when OnStop
                        // fills _audioStorage.
                        ConvertTrack(converter, _audioStorage[track], track, Format);
                    }
                    else
                    {
                        ConvertTrack(converter, _audioStorage[track], track, Format);
                    }

                    bgWorkerConvert.ReportProgress(percentProgress);
                    i++;
                }
                else
                {
                    // Returning here does not set e.Cancel, so the worker completes with Cancelled
                    // false.
                    return;
                }
            }
        }
        /// <summary>
        /// This builds the same audioCD folder that Window_Loaded recreates.
        /// </summary>
        private String ApplicationDataPath
        {
            get
            {
                String PathNames = "";
		AppHelper Helper = new AppHelper();

                PathNames = Helper.ApplicationDataPath;
                PathNames += "\\audioCD";
                return PathNames;
            }
        }
        private void bgWorkerConvert_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled or failed run stops here, without updating the GUI or handing off to
            // burning.
            if ((e.Cancelled == true))
            {
                return;
            }

            if (!(e.Error == null))
            {
                return;
            }
            switch (selectedDiscType)
            {
                case DiscType.Data:
                    // IsBurning is static, so it is shared by every instance of this control.
                    IsBurning = true;
                    dispatcher.BeginInvoke(new UpdateControlEnabled(UpdateControl), null);
                    // The data path hands off by opening the burn control through the dispatcher.
                    dispatcher.BeginInvoke(new OpenSelectedControl(OpenWhichControl),
                        DispatcherPriority.Normal, this.UserControl, ConvertingDataCompletedAction.OpenUcBurn);
                    break;
                case DiscType.AudioCD:
                    IsBurning = true;
                    dispatcher.BeginInvoke(new UpdateControlEnabled(UpdateControl), null);
                    // Handlers are copied to locals so that a change between the null check and
                    // the call cannot produce a null invocation.
                    ConvertingProgress f = m_eventProgress;
                    if (f != null)
                    {
                        // Progress is pushed to 100 before the completion action, so listeners see
                        // a full bar first.
                        f(100);
                    }
                    ConvertingCompleted d = m_eventCompleted;

                    if (d != null)
                    {
                        // The audio CD path hands off by signalling BurnAudioCD rather than
                        // opening a control.
                        d(ConvertingCompletedAction.BurnAudioCD);
                    }
                    break;
                default:
                    break;
            }
        }

        private void bgWorkerConvert_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ConvertingProgress progress = m_eventProgress;
            if (progress != null)
            {
                progress(e.ProgressPercentage);
            }
        }

        private BackgroundWorker bgWorkerConvert = new BackgroundWorker();
        #endregion
        #region Converter-Events

        private void converter_OnError(HDX4MediaConverter2.HDX4Hresult HDX40Hresult)
        {
        }

        private void converter_OnProgress(double dbPercent)
        {
        }

        private void converter_OnStart(HDX4MediaConverter2.HDX4Hresult HDX4Hresult)
        {
        }

        /// <summary>
        /// Each stop advances m_eventCounter and records where the next track's output goes in
        /// _audioStorage.
        /// </summary>
        private void converter_OnStop(HDX4MediaConverter2.HDX4Hresult HDX4Hresult)
        {
            // DoRest is called before any bookkeeping for the track.
            converter.DoRest();
            if (MusicApp.getModeFromSelection() != OSType.SearchResultMode)
            {
                // The selected track id is read at the current counter, and the counter then
                // advances by one.
                Track t = MusicApp.MyApp.Sources["Library"].Playlists["Music"].Tracks[
                    MusicApp.getSelectedTrackIDs()[m_eventCounter++]];

                String pathLocation = ApplicationDataPath;
                if (!System.IO.Directory.Exists(pathLocation))
                    System.IO.Directory.CreateDirectory(pathLocation);
                if (MusicApp.getModeFromSelection() != OSType.SearchResultMode)
                {
                    String extension;
                    switch (Format)
                    {
                        case HDX4Format.MP3:
                            extension = ".mp3";
                            break;
                        case HDX4Format.WAV:
                            extension = ".wav";
                            break;
                        case HDX4Format.M4A:
                            extension = ".m4a";
                            break;
                        case HDX4Format.AAC:
                            extension = ".aac";
                            break;
                        case HDX4Format.MP4:
                            extension = ".mp4";
                            break;
                        case HDX4Format.M4P:
                            extension = ".m4p";
                            break;
                        case HDX4Format.M4B:
                            extension = ".m4b";
                            break;
                        default:
                            extension = "";
                            break;
                    }
                    if (Format == HDX4Format.MP4)
                    {
                        // The name is the counter plus the low byte of the track number padded to
                        // two digits; counter 3 and track 7 give "track307.m4a". This branch
                        // advances m_eventCounter a second time.
                        tag = pathLocation + "\\track" + ((m_eventCounter++).ToString() + string.Format("{0:00}", (int)t.TrackNumber & 0xff)) + ".m4a";
                        // Entries are created on demand, so an index seen for the first time gets
                        // a new storage record.
                        if (!_audioStorage.ContainsKey(m_eventCounter - 1))
                            _audioStorage.Add(m_eventCounter - 1, new AudioFilesStorage());
                        _audioStorage[m_eventCounter - 1 ].DestinationPath = (pathLocation + "\\track" + ((m_eventCounter - 1).ToString() + string.Format("{0:00}", (int)t.TrackNumber & 0xff)).ToString());
                        _audioStorage[m_eventCounter - 1].FilePath = System.IO.Path.Combine(
                            pathLocation, tag);
                    }
                    else
                    {
                        if (!_audioStorage.ContainsKey(m_eventCounter))
                            _audioStorage.Add(m_eventCounter, new AudioFilesStorage());
                        // Outside MP4, the destination uses only the low byte of the track number,
                        // so tracks 7 and 263 both map to "track7".
                        _audioStorage[m_eventCounter].DestinationPath = (pathLocation + "\\track" + ((int)t.TrackNumber & 0xff).ToString());
                    }
                    if (!(Format == HDX4Format.MP4))
                    {
                        // The stored FilePath adds the same extension that ConvertTrack appends,
                        // so it names the converted file.
                        _audioStorage[m_eventCounter].FilePath = _audioStorage[m_eventCounter].DestinationPath + extension;
                    }
                }
            } else
            {
                String pathLocation = ApplicationDataPath;
                if (!System.IO.Directory.Exists(pathLocation))
                    System.IO.Directory.CreateDirectory(pathLocation);
                if (MusicApp.getModeFromSelection() == OSType.SearchResultMode)
                {
                String extension;
                switch (Format)
                {
                    case HDX4Format.MP3:
                        extension = ".mp3";
                        break;
                    case HDX4Format.WAV:
                        extension = ".wav";
                        break;
                    case HDX4Format.M4A:
                        extension = ".m4a";
                        break;
                    case HDX4Format.AAC:
                        extension = ".aac";
                        break;
                    case HDX4Format.MP4:
                        extension = ".mp4";
                        break;
                    case HDX4Format.M4P:
                        extension = ".m4p";
                        break;
                    case HDX4Format.M4B:
                        extension = ".m4b";
                        break;
                    default:
                        extension = "";
                        break;
                }
                // In search-result mode, the name is built from the result at the same counter
                // index.
                tag = m_eventCounter.ToString() + " " + _searchResultStorage[m_eventCounter].sName + extension;
                // In this branch, _audioStorage must already hold an entry for m_eventCounter;
                // none is created here.
                _audioStorage[m_eventCounter].DestinationPath = (pathLocation + "\\track" + (import.eventCounter.ToString() + string.Format("{0:00}", m_eventCounter & 0xff)).ToString());
                _audioStorage[m_eventCounter].FilePath = System.IO.Path.Combine(
                    pathLocation, _searchResultStorage[m_eventCounter].sFilePath);
                }
            }
        }
        #endregion
        #region Converting-Events
        public event ConvertingProgress Converting;

        public event ConvertingCompleted ConvertingCompleted;

        #endregion
        private static bool IsBurning = false;

        #region GUI helper functions
        private void DisposeResources()
        {
            // The shared import list is cleared before the converter is stopped and the thread is
            // aborted.
            if (import.filePath.Count > 0)
                import.filePath.Clear();
            if (converter != null)
                converter.Stop();
            // Abort is called on the MP4 metadata thread, which is a foreground thread and could
            // otherwise keep the process running.
            if (m_objThread != null)
                m_objThread.Abort();
        }
        #endregion
        MainWindow mainWindow;
    }
}
