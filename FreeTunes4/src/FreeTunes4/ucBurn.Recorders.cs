/*
 * Finds optical disc recorders through IMAPI2, lists them in a combo box, and refreshes the media
 * information when a recorder is chosen or a volume is inserted or removed. Init has to run once
 * the main window has its native handle: it hooks a DeviceVolumeMonitor to that handle, whose
 * events are moved onto the UI dispatcher before any control is touched, and it empties and
 * recreates a temp folder under the application data path. Changing the format clears the burn
 * list and switches which buttons show. DirSize adds up the bytes of a whole directory tree.
 */
using System;
using System.Windows;
using System.Windows.Controls; 
using System.Data;
using System.Windows.Threading;
using System.Windows.Interop;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;
using DeviceMonitor;
using Ralbevel.ApplicationUtils;

namespace FreeTunes4
{
    public partial class ucBurn : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Because PreserveSig is false, a failing HRESULT is thrown as an exception, and the
        /// requested interface comes back as the return value.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, EntryPoint = "CoGetClassObject", ExactSpelling = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern Object CoGetClassObject(
        [In(), MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
        CLSCTX dwClsContext,
        IntPtr pServerInfo,
        [In(), MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        private string m_burnName;
        private string m_burnPath;
        private long m_discFreeBytes;
        private bool m_burnPending;
        public bool m_isBurning;
        public bool m_isFormatting;
        public bool m_isBurningCanceled;
        private BurnData m_burnData;
        private BurnAudio m_burnAudio;
        public BackgroundWorker backgroundBurnWorker;
        public BackgroundWorker backgroundAudioWorker;
        private HDX4MediaPlayer2Lib.HDX4MediaPlayer2[] m_mediaPlayers;
        private WMPLib.WindowsMediaPlayer[] m_wmPlayers;
        private DeviceVolumeMonitor m_deviceMonitor;
        private MediaRevealWrapper.MediaReveal m_mediaReveal;
        private HDX4MediaConverter2.CHDX4MediaConverterImpl m_mediaConverter;
        public bool bConverting;
        public bool bAbortConvert;
        public bool bErrorConvert;
        public string sCurrentInputFile;
        public int iCurrentConvertIndex;
        /// <summary>
        /// Set by Init, which deletes and recreates this folder on every call.
        /// </summary>
        private string m_tempFolder;
        private string m_tempFile;
        /// <summary>
        /// Init reads this window's native handle for the device monitor, so it must be assigned
        /// before Init runs.
        /// </summary>
        private MainWindow m_mainWindow;
        private DateTime m_startTime;
        private DateTime m_lastUpdate;

        /// <summary>
        /// References to the elements of the control's layout that the handlers below read and
        /// change.
        /// </summary>
        internal ucBurn UserControl;
        internal Grid LayoutRoot;
        internal ListBox burnList;
        internal ContextMenu listContextMenu;
        internal MenuItem menuDelete;
        internal MenuItem menuDeleteAll;
        internal ComboBox formatComboBox;
        internal ComboBox devicesComboBox;
        internal TextBox txtDiscName;
        internal TextBlock txtMediaType;
        internal TextBlock txtTotalSize;
        internal TextBlock txtCurrentSize;
        internal ProgressBar progressBarCapacity;
        internal Button BtnBack;
        internal Grid gridBtnOpenFile;
        internal Button BtnOpenFile;
        internal Viewbox icoDataBtn;
        internal Viewbox icoAudioBtn;
        internal Grid gridBtnOpenFolder;
        internal Button BtnOpenFolder;
        internal Grid gridBtnClearList;
        internal Button BtnClearList;
        internal Button BtnBurn;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Init()
        {
            // Runs before the monitor exists, so the media display is filled without waiting for a
            // volume event.
            UpdateMediaInfo();

            // WindowInteropHelper.Handle is IntPtr.Zero until the window's HWND exists, so calling
            // Init too early gives the monitor no window.
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(m_mainWindow).Handle;
            m_deviceMonitor = new DeviceVolumeMonitor(handle);
            // With asynchronous events the callbacks can arrive off the UI thread, which is why
            // both volume handlers check the dispatcher first.
            m_deviceMonitor.AsynchronousEvents = true;
            m_deviceMonitor.Enabled = true;
            m_deviceMonitor.OnVolumeInserted += new DeviceVolumeAction(DeviceVolumeInserted);
            m_deviceMonitor.OnVolumeRemoved += new DeviceVolumeAction(DeviceVolumeRemoved);

            m_tempFolder = Path.Combine(Ralbevel.ApplicationUtils.AppHelper.Instance.ApplicationDataPath, HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(2526));
            // Removes everything left from an earlier run; a failed delete, for example from a
            // locked file, is ignored.
            if (Directory.Exists(m_tempFolder))
            {
                try
                {
                    Directory.Delete(m_tempFolder, true);
                }
                catch
                {
                }
            }
            // CreateDirectory does nothing if the folder is still there, so this line also works
            // after a failed delete.
            Directory.CreateDirectory(m_tempFolder);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing the main window cancels any burn in progress.
            CancelBurn();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DeviceVolumeInserted(int inUse)
        {
            // A call from a non-UI thread runs this method again on txtMediaType's dispatcher with
            // the same argument. Invoke blocks the caller until that call ends, and the second
            // entry passes this check.
            if (!txtMediaType.Dispatcher.CheckAccess())
            {
                txtMediaType.Dispatcher.Invoke(
                    DispatcherPriority.Normal,
                    new DeviceVolumeAction(DeviceVolumeInserted),
                    inUse);
                return;
            }

            // Errors while refreshing are swallowed, so a failed refresh never reaches the
            // monitor's caller.
            try
            {
                UpdateMediaInfo();
            }
            catch
            {
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DeviceVolumeRemoved(int inUse)
        {
            // Same dispatcher re-entry as in DeviceVolumeInserted.
            if (!txtMediaType.Dispatcher.CheckAccess())
            {
                txtMediaType.Dispatcher.Invoke(
                    DispatcherPriority.Normal,
                    new DeviceVolumeAction(DeviceVolumeRemoved),
                    inUse);
                return;
            }

            try
            {
                UpdateMediaInfo();
            }
            catch
            {
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadRecorders()
        {
            IMAPI2.Interop.MsftDiscMaster2 discMaster = new IMAPI2.Interop.MsftDiscMaster2Class();
            // Returns before clearing, so any items already in the combo box stay when IMAPI2 is
            // unavailable.
            if (!discMaster.IsSupportedEnvironment)
                return;

            try
            {
                devicesComboBox.Items.Clear();
            }
            catch
            {
            }

            // Enumerating the disc master yields each recorder's unique ID string.
            foreach (String uniqueId in discMaster)
            {
                IMAPI2.Interop.MsftDiscRecorder2 discRecorder = null;
                // A recorder that fails to initialize is skipped, and the loop moves on to the
                // next ID.
                try
                {
                    discRecorder = new IMAPI2.Interop.MsftDiscRecorder2Class();
                    discRecorder.InitializeDiscRecorder(uniqueId);
                }
                catch 
                {
                    continue;
                }

                IMAPI2.Interop.IDiscFormat2Data discFormatData = new IMAPI2.Interop.MsftDiscFormat2DataClass();
                // Only recorders that the data-format object accepts are listed.
                if (discFormatData.IsRecorderSupported(discRecorder))
                {
                    string paths = String.Empty;
                    string volumeName = (string)discRecorder.VolumePathNames.GetValue(0);

                    // The separator is added only between entries, so paths "D:\" and "E:\" become
                    // "D:\", separator, "E:\", with no separator at the start or end.
                    foreach (object path in discRecorder.VolumePathNames)
                    {
                        if (!string.IsNullOrEmpty(paths))
                        {
                            paths += HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(980);
                        }
                        paths += path;
                    }

                    string name = string.Format(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(2544), paths, discRecorder.ProductId);
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    comboBoxItem.HorizontalContentAlignment = HorizontalAlignment.Left;
                    comboBoxItem.Content = name;
                    // The recorder object stays in Tag so that the selection handler can get it
                    // back.
                    comboBoxItem.Tag = discRecorder;
                    devicesComboBox.Items.Add(comboBoxItem);
                }
            }

            // Clearing the items reset the selection, so setting index 0 changes it again and
            // raises SelectionChanged for the first recorder.
            if (devicesComboBox.Items.Count > 0)
            {
                devicesComboBox.SelectedIndex = 0;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void devicesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (devicesComboBox.Items.Count == 0)
                return;
            // Returns when the selected index is beyond the last item.
            if (devicesComboBox.SelectedIndex + 1 > devicesComboBox.Items.Count)
                return;

            ComboBoxItem selectedItem = (ComboBoxItem)devicesComboBox.Items[devicesComboBox.SelectedIndex];
            // The recorder object stored by LoadRecorders.
            IMAPI2.Interop.IDiscRecorder2 dr = (IMAPI2.Interop.IDiscRecorder2)selectedItem.Tag;
            IMAPI2.Interop.IDiscFormat2Data data = new IMAPI2.Interop.MsftDiscFormat2DataClass();
            // An unsupported recorder leaves the media display as it was.
            if (!data.IsRecorderSupported(dr))
                return;

            System.Text.StringBuilder szMedia = new System.Text.StringBuilder();
            object[] mediaTypes = data.SupportedMediaTypes;
            // Builds the names of the supported media types joined by a separator; for three
            // types, two separators go between the three names.
            for (int i = 0; i < mediaTypes.Length; i++)
            {
                IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE mediaType = (IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE)mediaTypes[i];
                if (szMedia.Length > 0)
                {
                    szMedia.Append(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(2566));
                }
                szMedia.Append(GetMediaTypeString(mediaType));
            }

            UpdateMediaInfo();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void formatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change of format empties the burn list and resets the size text and capacity bar,
            // so no item carries over between formats.
            this.burnList.Items.Clear();
            this.txtCurrentSize.Text = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(2574);
            this.progressBarCapacity.Value = 0.0;

            // Index 0 shows the folder button and the data icon. Any other index hides the folder
            // button and shows the audio icon.
            if (this.formatComboBox.SelectedIndex == 0)
            {
                gridBtnOpenFolder.Visibility = Visibility.Visible;
                icoAudioBtn.Visibility = Visibility.Collapsed;
                icoDataBtn.Visibility = Visibility.Visible;
            }
            else
            {
                gridBtnOpenFolder.Visibility = Visibility.Collapsed;
                icoAudioBtn.Visibility = Visibility.Visible;
                icoDataBtn.Visibility = Visibility.Collapsed;
            }

            // Capacity is worked out again for the now empty list.
            this.UpdateCapacity();
        }

        /// <summary>
        /// Adds the length of every file in d and recurses into each subdirectory. Example: files
        /// of 100 and 200 bytes plus a subfolder holding one 50-byte file give 350. An exception
        /// from GetFiles or GetDirectories, such as denied access, reaches the caller and no
        /// partial total is returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static long DirSize(DirectoryInfo d)
        {
            long Size = 0;

            FileInfo[] fileInfoArray = d.GetFiles();
            foreach (FileInfo fileInfo in fileInfoArray)
            {
                Size += fileInfo.Length;
            }

            DirectoryInfo[] directoryInfoArray = d.GetDirectories();
            foreach (DirectoryInfo directoryInfo in directoryInfoArray)
            {
                Size += DirSize(directoryInfo);
            }

            return Size;
        }
    }
}
