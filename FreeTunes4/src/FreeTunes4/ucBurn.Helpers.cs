/*
 * Sets up the burn page and supplies a large set of static one-line helpers. The constructor hooks
 * the main window's close, creates two cancellable background workers and the burn state objects,
 * wires the audio converter's stop and error events, then fills the recorder list and picks the
 * first mode. Each helper takes its operands as object, casts them to a concrete type (an IMAPI2
 * interface, a burn list item, a file-system info, a Windows Forms dialog, a WPF control or event
 * argument) and performs a single property access, subscription or call. Because the casts are
 * explicit, an argument of the wrong type raises InvalidCastException, and COM failures from the
 * IMAPI2 calls reach the caller unchanged. Only ToBitmapSource chains several steps, and it
 * releases the GDI handle it creates.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Input;
using System.Runtime.InteropServices.ComTypes;

using System.Runtime.InteropServices;
using BurnAudio;

using System.ComponentModel;

using EMTagLib = SyreFen;

using WinForm = System.Windows.Forms;

using System.Collections;
using MediaRevealWrapper;

using System.Windows.Threading;
using IMAPI2.Interop;

namespace FreeTunes4
{
    public partial class ucBurn : UserControl
    {
        /// <summary>
        /// Created with default settings, so WorkerSupportsCancellation stays false and calling
        /// CancelAsync on this worker would throw InvalidOperationException.
        /// </summary>
        BackgroundWorker oBackgroundWorker = new BackgroundWorker();

        /// <summary>
        /// Frees a GDI object such as the HBITMAP from Bitmap.GetHbitmap; that handle is not owned
        /// by the managed Bitmap, so each conversion must delete it or the process keeps a GDI
        /// handle per icon.
        /// </summary>
        [DllImport("gdi32")]
        static extern int DeleteObject(IntPtr o);

        public ucBurn()
        {
            // Must run first: it creates the XAML-named elements, such as formatComboBox, that the
            // rest of the constructor reads.
            this.InitializeComponent();

            // The main window is under construction and already the application's main window;
            // a burn still running when it closes is cancelled.
            m_mainWindow = Application.Current.MainWindow as MainWindow;
            // If the main window is not a MainWindow, the as-cast yields null and this
            // subscription throws NullReferenceException, so the control can only be built inside
            // that window.
            m_mainWindow.Closing += new CancelEventHandler(MainWindow_Closing);

            // Cancellation is enabled so CancelWorker may be called on this worker; without it
            // CancelAsync throws InvalidOperationException.
            backgroundBurnWorker = new BackgroundWorker();
            backgroundBurnWorker.WorkerSupportsCancellation = true;
            backgroundBurnWorker.DoWork += new DoWorkEventHandler(backgroundBurnWorker_DoWork);
            backgroundBurnWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundBurnWorker_RunWorkerCompleted);
            // Wired the same way as the burn worker but with its own DoWork and completion
            // handlers, so audio and data runs finish through separate paths.
            backgroundAudioWorker = new BackgroundWorker();
            backgroundAudioWorker.WorkerSupportsCancellation = true;
            backgroundAudioWorker.DoWork += new DoWorkEventHandler(backgroundAudioWorker_DoWork);
            backgroundAudioWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundAudioWorker_RunWorkerCompleted);

            m_burnData = new BurnData();
            m_burnAudio = new BurnAudio();
            // The input list's analyser (created behind the licence check) reads the audio rows.
            m_mediaReveal = m_mainWindow.ctrlInputList.cMedia;
            // Tracks that are not CD-format WAV are converted before an audio CD is burned; the
            // converter's stop starts the burn.
            m_mediaConverter = new HDX4MediaConverter2.CHDX4MediaConverterImplClass();
            // Both handlers are attached once here, before any conversion can be started from the
            // page.
            m_mediaConverter.OnStop += MediaConverter_OnStop;
            m_mediaConverter.OnError += MediaConverter_OnError;

            // The recorders are listed before MainWindow decides on the Burn button and Init reads
            // the media; data disc is the first mode.
            LoadRecorders();
            // Set after LoadRecorders, so the recorder list is already filled when the first mode
            // is applied.
            formatComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// A typed array such as IMultisession[] passes the object[] cast through array covariance.
        /// </summary>
        internal static void SetMultisessionInterfaces(object image, object interfaces)
        {
            ((IFileSystemImage)image).MultisessionInterfaces = (object[])interfaces;
        }

        /// <summary>
        /// Returns the FsiFileSystems flags of the session read back from the disc; IMAPI2 needs
        /// MultisessionInterfaces set before this call.
        /// </summary>
        internal static FsiFileSystems ImportFileSystem(object image)
        {
            return ((IFileSystemImage)image).ImportFileSystem();
        }

        /// <summary>
        /// Counts 2048-byte sectors, so free bytes are this value times 2048; for example 100000
        /// blocks is 204800000 bytes, about 195 MB.
        /// </summary>
        internal static int GetFreeMediaBlocks(object image)
        {
            return ((IFileSystemImage)image).FreeMediaBlocks;
        }

        /// <summary>
        /// With format "{0} MB" and arg 12 the result is "12 MB"; a non-string format fails the
        /// cast.
        /// </summary>
        internal static object FormatString(object format, object arg)
        {
            return string.Format((string)format, arg);
        }

        internal static long GetItemSize(object item)
        {
            return ((ucBurnItem)item).lSize;
        }

        internal static object GetItemFileLink(object item)
        {
            return ((ucBurnItem)item).FileLink;
        }

        internal static long GetItemDuration(object item)
        {
            return ((ucBurnItem)item).lDuration;
        }

        internal static object GetRedBrush()
        {
            return Brushes.Red;
        }

        /// <summary>
        /// The target must be a Control, since Background is declared there; a Panel or TextBlock
        /// fails the cast.
        /// </summary>
        internal static void SetBackground(object control, object brush)
        {
            ((Control)control).Background = (Brush)brush;
        }

        /// <summary>
        /// Lets IMAPI2 choose file systems and limits from the media in the recorder, so media must
        /// be present; a later SetFileSystemsToCreate overrides the chosen set.
        /// </summary>
        internal static void ChooseImageDefaults(object image, object recorder)
        {
            ((IFileSystemImage)image).ChooseImageDefaults((IDiscRecorder2)recorder);
        }

        /// <summary>
        /// value is a flag set, for example FsiFileSystemISO9660 | FsiFileSystemJoliet.
        /// </summary>
        internal static void SetFileSystemsToCreate(object image, FsiFileSystems value)
        {
            ((IFileSystemImage)image).FileSystemsToCreate = value;
        }

        internal static void SetVolumeName(object image, object name)
        {
            ((IFileSystemImage)image).VolumeName = (string)name;
        }

        /// <summary>
        /// The image is cast to its event interface; the same delegate must later go to
        /// RemoveImageUpdateHandler, because removal matches by target and method.
        /// </summary>
        internal static void AddImageUpdateHandler(object image, object handler)
        {
            ((DFileSystemImage_Event)image).Update += (DFileSystemImage_EventHandler)handler;
        }

        internal static object GetImageRoot(object image)
        {
            return ((IFileSystemImage)image).Root;
        }

        internal static bool IsCancellationPending(object worker)
        {
            return ((BackgroundWorker)worker).CancellationPending;
        }

        internal static bool AddItemToFileSystem(object item, object root)
        {
            return ((BurnMedia.IMediaItem)item).AddToFileSystem((IFsiDirectoryItem)root);
        }

        internal static void RemoveImageUpdateHandler(object image, object handler)
        {
            ((DFileSystemImage_Event)image).Update -= (DFileSystemImage_EventHandler)handler;
        }

        /// <summary>
        /// The result's ImageStream, read by GetImageStream, is an IStream of the kind WriteData
        /// accepts.
        /// </summary>
        internal static object CreateResultImage(object image)
        {
            return ((IFileSystemImage)image).CreateResultImage();
        }

        internal static object GetImageStream(object result)
        {
            return ((IFileSystemImageResult)result).ImageStream;
        }

        /// <summary>
        /// For files Name includes the extension; Extension keeps the leading dot, e.g. ".mp3".
        /// </summary>
        internal static object GetInfoName(object info)
        {
            return ((FileSystemInfo)info).Name;
        }

        /// <summary>
        /// string.Concat treats null parts as empty strings.
        /// </summary>
        internal static object Concat3(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }

        internal static void SetItemFileLink(object item, object value)
        {
            ((ucBurnItem)item).FileLink = (string)value;
        }

        /// <summary>
        /// Exists reflects the state cached when the info object was created or last refreshed, not
        /// a fresh disk check.
        /// </summary>
        internal static bool InfoExists(object info)
        {
            return ((FileSystemInfo)info).Exists;
        }

        internal static void SetItemIsFolder(object item, bool value)
        {
            ((ucBurnItem)item).IsFolder = value;
        }

        internal static void SetItemFileName(object item, object value)
        {
            ((ucBurnItem)item).FileName = (string)value;
        }

        internal static object GetInfoExtension(object info)
        {
            return ((FileSystemInfo)info).Extension;
        }

        /// <summary>
        /// Uses the current culture, so under Turkish culture "i" becomes a dotted capital and
        /// differs from an ordinal upper-casing.
        /// </summary>
        internal static object ToUpperText(object text)
        {
            return ((string)text).ToUpper();
        }

        internal static object ReplaceText(object text, object oldValue, object newValue)
        {
            // Replaces every occurrence, case-sensitively; an empty oldValue throws
            // ArgumentException.
            return ((string)text).Replace((string)oldValue, (string)newValue);
        }

        internal static void SetItemFileFormat(object item, object value)
        {
            ((ucBurnItem)item).FileFormat = (string)value;
        }

        /// <summary>
        /// Needs a FileInfo, not a DirectoryInfo, and gives the full parent path of the file.
        /// </summary>
        internal static object GetDirectoryName(object info)
        {
            return ((FileInfo)info).DirectoryName;
        }

        internal static void SetItemFilePath(object item, object value)
        {
            ((ucBurnItem)item).FilePath = (string)value;
        }

        internal static void SetItemSize(object item, long value)
        {
            ((ucBurnItem)item).lSize = value;
        }

        internal static void SetItemFileSize(object item, object value)
        {
            ((ucBurnItem)item).FileSize = (string)value;
        }

        internal static object GetMediaFileIcon(object file)
        {
            return ((BurnMedia.FileItem)file).FileIcon;
        }

        internal static object IconToBitmap(object icon)
        {
            // ToBitmap creates a new Bitmap owned by the caller; ToBitmapSource disposes it after
            // conversion.
            return ((System.Drawing.Icon)icon).ToBitmap();
        }

        internal static IntPtr GetHbitmap(object bitmap)
        {
            // Allocates a GDI bitmap that lives until DeleteObject, which ToBitmapSource calls in
            // its finally block.
            return ((System.Drawing.Bitmap)bitmap).GetHbitmap();
        }

        /// <summary>
        /// An empty rectangle with empty size options converts the whole bitmap at its own size.
        /// </summary>
        internal static Int32Rect GetEmptyRect()
        {
            return Int32Rect.Empty;
        }

        internal static object GetEmptySizeOptions()
        {
            return BitmapSizeOptions.FromEmptyOptions();
        }

        internal static object CreateBitmapSource(IntPtr bitmap, IntPtr palette, Int32Rect sourceRect, object sizeOptions)
        {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bitmap, palette, sourceRect, (BitmapSizeOptions)sizeOptions);
        }

        /// <summary>
        /// The whole bitmap as a BitmapSource; its GDI handle is deleted and the bitmap disposed.
        /// </summary>
        internal static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            IntPtr hBitmap = GetHbitmap(bitmap);
            // The finally block runs on success and on exception, so the handle and bitmap are
            // released even when conversion throws.
            try
            {
                return (BitmapSource)CreateBitmapSource(hBitmap, IntPtr.Zero, GetEmptyRect(), GetEmptySizeOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
                // Callers must not touch the bitmap after this call; passing the result of
                // IconToBitmap straight in fits that rule.
                bitmap.Dispose();
            }
        }

        internal static void SetItemFileIcon(object item, object icon)
        {
            ((ucBurnItem)item).FileIcon = (BitmapSource)icon;
        }

        /// <summary>
        /// Returns -1 when value is absent; for "song.mp3" and "." it returns 4, and RemoveFrom at
        /// 4 then gives "song", while RemoveFrom at -1 would throw ArgumentOutOfRangeException.
        /// </summary>
        internal static int LastIndexOfText(object text, object value)
        {
            return ((string)text).LastIndexOf((string)value);
        }

        internal static object RemoveRange(object text, int startIndex, int count)
        {
            // "abcdef" with startIndex 1 and count 2 gives "adef"; a range past the end throws
            // ArgumentOutOfRangeException.
            return ((string)text).Remove(startIndex, count);
        }

        internal static object RemoveFrom(object text, int startIndex)
        {
            return ((string)text).Remove(startIndex);
        }

        internal static void AnalyzeFile(object reveal, object path)
        {
            ((MediaReveal)reveal).AnalyzeFile((string)path);
        }

        internal static void SetItemFileDuration(object item, object value)
        {
            ((ucBurnItem)item).FileDuration = (string)value;
        }

        internal static void SetItemDuration(object item, long value)
        {
            ((ucBurnItem)item).lDuration = value;
        }

        /// <summary>
        /// The path is handed on as object without a cast, so checking its type is left to
        /// WaveTrack.
        /// </summary>
        internal static bool IsWaveFile(object path)
        {
            return WaveTrack.IsWaveFile(path);
        }

        internal static void SetItemIsWave(object item, bool value)
        {
            ((ucBurnItem)item).IsWave = value;
        }

        internal static object GetWaveFileIcon(object track)
        {
            return ((WaveTrack)track).FileIcon;
        }

        internal static object GetDragData(object args)
        {
            return ((DragEventArgs)args).Data;
        }

        internal static bool IsDataPresent(object data, object format)
        {
            // format is a data-format name such as DataFormats.FileDrop; checking it first matters
            // because GetData returns null when the format is absent.
            return ((System.Windows.IDataObject)data).GetDataPresent((string)format);
        }

        internal static object GetData(object data, object format)
        {
            return ((System.Windows.IDataObject)data).GetData((string)format);
        }

        internal static object ToLowerText(object text)
        {
            return ((string)text).ToLower();
        }

        /// <summary>
        /// Ordinal and case-sensitive; pair with ToLowerText for a case-insensitive test. A null
        /// value throws ArgumentNullException.
        /// </summary>
        internal static bool ContainsText(object text, object value)
        {
            return ((string)text).Contains((string)value);
        }

        /// <summary>
        /// For Alt combinations WPF reports Key.System here and places the real key in SystemKey.
        /// </summary>
        internal static Key GetKey(object args)
        {
            return ((KeyEventArgs)args).Key;
        }

        internal static void SlideTo(object window, object control)
        {
            ((MainWindow)window).SlideTo((UserControl)control);
        }

        internal static void SetMultiselect(object dialog, bool value)
        {
            ((WinForm.OpenFileDialog)dialog).Multiselect = value;
        }

        /// <summary>
        /// ShowDialog is declared on CommonDialog, so both file and folder dialogs pass this cast;
        /// it blocks until the dialog closes.
        /// </summary>
        internal static WinForm.DialogResult ShowDialog(object dialog)
        {
            return ((WinForm.CommonDialog)dialog).ShowDialog();
        }

        internal static object GetFileNames(object dialog)
        {
            // Holds every chosen file when Multiselect is set, otherwise at most one.
            return ((WinForm.FileDialog)dialog).FileNames;
        }

        /// <summary>
        /// Display text and patterns alternate around '|', e.g. "Audio|*.wav;*.mp3"; an odd number
        /// of parts throws ArgumentException.
        /// </summary>
        internal static void SetFilter(object dialog, object filter)
        {
            ((WinForm.FileDialog)dialog).Filter = (string)filter;
        }

        internal static object GetSelectedPath(object dialog)
        {
            return ((WinForm.FolderBrowserDialog)dialog).SelectedPath;
        }

        internal static long GetDirectorySize(object directory)
        {
            return ((BurnMedia.DirectoryItem)directory).GetSizeOnDisc();
        }

        internal static object GetDirectoryIcon(object directory)
        {
            return ((BurnMedia.DirectoryItem)directory).FileIcon;
        }

        internal static object GetSelectedItem(object selector)
        {
            return ((System.Windows.Controls.Primitives.Selector)selector).SelectedItem;
        }

        internal static void SetEnabled(object element, bool value)
        {
            ((UIElement)element).IsEnabled = value;
        }

        internal static object GetSelectedItems(object listBox)
        {
            return ((ListBox)listBox).SelectedItems;
        }

        internal static int GetCount(object collection)
        {
            return ((ICollection)collection).Count;
        }

        /// <summary>
        /// The array needs room for Count elements from index, e.g. three selected items need a
        /// length of at least index + 3; the copy is a snapshot that stays valid if list items are
        /// removed afterwards.
        /// </summary>
        internal static void CopyItems(object collection, object array, int index)
        {
            ((ICollection)collection).CopyTo((Array)array, index);
        }

        internal static object GetArrayEnumerator(object array)
        {
            return ((Array)array).GetEnumerator();
        }

        /// <summary>
        /// Exact runtime-type identity: a subclass does not equal its base type.
        /// </summary>
        internal static bool TypesEqual(Type left, Type right)
        {
            return left == right;
        }

        /// <summary>
        /// ItemCollection.Remove throws InvalidOperationException when the list is filled through
        /// ItemsSource.
        /// </summary>
        internal static void RemoveListItem(object items, object item)
        {
            ((ItemCollection)items).Remove(item);
        }

        internal static object GetTextBlockText(object textBlock)
        {
            return ((TextBlock)textBlock).Text;
        }

        internal static object GetTextBoxText(object textBox)
        {
            return ((TextBox)textBox).Text;
        }

        internal static DateTime GetNow()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// The argument must really be a string[]; an object[] holding strings fails the cast.
        /// </summary>
        internal static object ConcatAll(object values)
        {
            return string.Concat((string[])values);
        }

        /// <summary>
        /// Gives the recorder's unique ID string, the value InitializeDiscRecorder takes to reopen
        /// the same drive.
        /// </summary>
        internal static object GetActiveDiscRecorder(object recorder)
        {
            return ((IDiscRecorder2)recorder).ActiveDiscRecorder;
        }

        internal static bool IsItemFolder(object item)
        {
            return ((ucBurnItem)item).IsFolder;
        }

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException while the worker is still busy, so a
        /// second run cannot start until the first completes.
        /// </summary>
        internal static void RunWorker(object worker, object argument)
        {
            ((BackgroundWorker)worker).RunWorkerAsync(argument);
        }

        internal static void CancelWorker(object worker)
        {
            ((BackgroundWorker)worker).CancelAsync();
        }

        /// <summary>
        /// The argument passed to RunWorker arrives here on the worker thread.
        /// </summary>
        internal static object GetWorkArgument(object args)
        {
            return ((DoWorkEventArgs)args).Argument;
        }

        /// <summary>
        /// Locks the drive against other clients during a write; with force false the call fails if
        /// another client already holds it. Pair each success with ReleaseExclusiveAccess.
        /// </summary>
        internal static void AcquireExclusiveAccess(object recorder, bool force, object clientName)
        {
            ((IDiscRecorder2)recorder).AcquireExclusiveAccess(force, (string)clientName);
        }

        internal static void SetDataClientName(object format, object clientName)
        {
            ((IDiscFormat2Data)format).ClientName = (string)clientName;
        }

        /// <summary>
        /// true closes the disc after writing so no later session can be appended; false leaves it
        /// open for multisession.
        /// </summary>
        internal static void SetForceMediaToBeClosed(object format, bool value)
        {
            ((IDiscFormat2Data)format).ForceMediaToBeClosed = value;
        }

        /// <summary>
        /// The value set here is what GetWorkerResult reads in the completion handler.
        /// </summary>
        internal static void SetWorkResult(object args, object result)
        {
            ((DoWorkEventArgs)args).Result = result;
        }

        internal static void AddDataWriteUpdateHandler(object format, object handler)
        {
            ((DiscFormat2Data_Event)format).Update += (DiscFormat2Data_EventHandler)handler;
        }

        /// <summary>
        /// Synchronous: returns only when the write ends or is cancelled, so it should run on a
        /// worker thread to keep the UI responsive.
        /// </summary>
        internal static void WriteData(object format, object stream)
        {
            ((IDiscFormat2Data)format).Write((System.Runtime.InteropServices.ComTypes.IStream)stream);
        }

        /// <summary>
        /// ErrorCode is the HRESULT of a COMException or other ExternalException, so IMAPI2
        /// failures can be told apart by code.
        /// </summary>
        internal static int GetErrorCode(object exception)
        {
            return ((ExternalException)exception).ErrorCode;
        }

        internal static void RemoveDataWriteUpdateHandler(object format, object handler)
        {
            ((DiscFormat2Data_Event)format).Update -= (DiscFormat2Data_EventHandler)handler;
        }

        internal static void EjectMedia(object recorder)
        {
            ((IDiscRecorder2)recorder).EjectMedia();
        }

        internal static void ReleaseExclusiveAccess(object recorder)
        {
            ((IDiscRecorder2)recorder).ReleaseExclusiveAccess();
        }

        internal static object GetWorkerResult(object args)
        {
            return ((RunWorkerCompletedEventArgs)args).Result;
        }

        /// <summary>
        /// Meant to be called from inside an Update handler; it makes the running Write return
        /// early.
        /// </summary>
        internal static void CancelDataWrite(object format)
        {
            ((IDiscFormat2Data)format).CancelWrite();
        }

        internal static int GetElapsedTime(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).ElapsedTime;
        }

        internal static int GetRemainingTime(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).RemainingTime;
        }

        internal static int GetTotalTime(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).TotalTime;
        }

        /// <summary>
        /// Says which phase, such as validating media, writing data or finalization, the other
        /// progress figures describe.
        /// </summary>
        internal static IMAPI_FORMAT2_DATA_WRITE_ACTION GetCurrentAction(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).CurrentAction;
        }

        /// <summary>
        /// Progress is (LastWrittenLba - StartLba) * 100 / SectorCount; for example StartLba 0,
        /// SectorCount 200000 and LastWrittenLba 50000 give 25%.
        /// </summary>
        internal static int GetStartLba(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).StartLba;
        }

        internal static int GetSectorCount(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).SectorCount;
        }

        internal static int GetLastReadLba(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).LastReadLba;
        }

        internal static int GetLastWrittenLba(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).LastWrittenLba;
        }

        internal static int GetTotalSystemBuffer(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).TotalSystemBuffer;
        }

        internal static int GetUsedSystemBuffer(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).UsedSystemBuffer;
        }

        internal static int GetFreeSystemBuffer(object args)
        {
            return ((IDiscFormat2DataEventArgs)args).FreeSystemBuffer;
        }

        /// <summary>
        /// Negative when end is earlier than start.
        /// </summary>
        internal static TimeSpan Subtract(DateTime end, DateTime start)
        {
            return end - start;
        }

        /// <summary>
        /// Queues method on the dispatcher's thread and returns a DispatcherOperation at once; arg
        /// becomes the delegate's first parameter and args the remaining ones.
        /// </summary>
        internal static object BeginInvoke(object dispatcher, DispatcherPriority priority, object method, object arg, object args)
        {
            return ((Dispatcher)dispatcher).BeginInvoke(priority, (Delegate)method, arg, (object[])args);
        }

        internal static void SetTrackClientName(object format, object clientName)
        {
            ((IDiscFormat2TrackAtOnce)format).ClientName = (string)clientName;
        }

        /// <summary>
        /// Must be set before PrepareMedia, since it binds the track-at-once format to the drive.
        /// </summary>
        internal static void SetTrackRecorder(object format, object recorder)
        {
            ((IDiscFormat2TrackAtOnce)format).Recorder = (IDiscRecorder2)recorder;
        }

        internal static void OpenWaveTrack(object track)
        {
            ((WaveTrack)track).Open();
        }

        internal static void AddTrackUpdateHandler(object format, object handler)
        {
            ((DiscFormat2TrackAtOnce_Event)format).Update += (DiscFormat2TrackAtOnce_EventHandler)handler;
        }

        /// <summary>
        /// Reserves the media for a track-at-once session; each PrepareMedia needs a matching
        /// ReleaseMedia to close the session.
        /// </summary>
        internal static void PrepareMedia(object format)
        {
            ((IDiscFormat2TrackAtOnce)format).PrepareMedia();
        }

        internal static object GetWaveStream(object track)
        {
            return ((WaveTrack)track).GetStream();
        }

        /// <summary>
        /// The stream must hold 16-bit stereo 44.1 kHz samples in whole 2352-byte sectors; one
        /// second is 176400 bytes, i.e. 75 sectors. The call blocks until the track is written.
        /// </summary>
        internal static void AddAudioTrack(object format, object stream)
        {
            ((IDiscFormat2TrackAtOnce)format).AddAudioTrack((System.Runtime.InteropServices.ComTypes.IStream)stream);
        }

        internal static void RemoveTrackUpdateHandler(object format, object handler)
        {
            ((DiscFormat2TrackAtOnce_Event)format).Update -= (DiscFormat2TrackAtOnce_EventHandler)handler;
        }

        internal static void ReleaseMedia(object format)
        {
            ((IDiscFormat2TrackAtOnce)format).ReleaseMedia();
        }

        /// <summary>
        /// Like CancelDataWrite, called from an Update handler to end a running AddAudioTrack.
        /// </summary>
        internal static void CancelAddTrack(object format)
        {
            ((IDiscFormat2TrackAtOnce)format).CancelAddTrack();
        }

        internal static int GetCurrentTrackNumber(object args)
        {
            return ((IDiscFormat2TrackAtOnceEventArgs)args).CurrentTrackNumber;
        }
    }
}
