using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using HDX4AudioRecorder2;
using iTunesLib;
using WMPLib;

namespace AudioRecorderWrapper
{
	/// <summary>
	/// Wraps the recorder component. Each recording is prepared with AddAudioFile and then driven
	/// by the cm_ callbacks, which raise start, progress, stop and error events on the Forms timer
	/// thread.
	/// </summary>
	public class AudioRecorder
    {
        private System.Windows.Forms.Timer		oProgressTimer = null;
        private bool							bLimitRecordingTime = false;
        private System.Windows.Forms.Timer		oStopTimer = null;

		public CHDX4AudioRecorderImpl			oHDX4AudioRecorder = new CHDX4AudioRecorderImpl();
		public Int32							iNumberOfCaptureDevices;
		public Int32							iNumberOfInputLines;
		public string[]							sDeviceNames;
		public string[]							sLineNames;
		public Int32							iRecordLevel;
		public Int32							iSelectedDevice;
		public Int32							iSelectedLine;

        private iTunesApp						oITunesApp;
        private WindowsMediaPlayer				oMediaPlayer;
        private string							sInputFile;
        private string							sOutputFile;
        private string							sFileExtension;
        private MediaRevealWrapper.MediaReveal	oMediaReveal;
        private bool							bIsBusy;
        private bool							bAbortRequested;
        private bool							bErrorOccurred;
        private double							dRecordDuration;
        private int								iProgressPercent;
        private int								iBitrate;
        private int								iChannels;
        private int								iSampleRate;
        private object							oMainWindow;

        private AudioRecorderStartEventHandler		oStartEventHandler;
        private AudioRecorderStopEventHandler		oStopEventHandler;
        private AudioRecorderProgressEventHandler	oProgressEventHandler;
        private AudioRecorderErrorEventHandler		oErrorEventHandler;

        /// <summary>
        /// The values are bit flags and can be OR-ed to allow more than one server kind.
        /// </summary>
        [Flags]
        private enum ClassContext
        {
            InprocServer = 0x1,
            InprocHandler = 0x2,
            LocalServer = 0x4,
            RemoteServer = 0x10
        }

        /// <summary>
        /// PreserveSig is false, so a failing HRESULT surfaces as an exception instead of a return
        /// code.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, ClassContext dwClsContext, IntPtr pServerInfo, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// Attaches the engine's events and reads its capture devices. sLineNames gets room for the
        /// most lines any device has; DeviceSelectionChanged fills it.
        /// </summary>
        public AudioRecorder()
        {
            oHDX4AudioRecorder.OnStart += cm_OnStart;
            oHDX4AudioRecorder.OnStop += cm_OnStop;
            oHDX4AudioRecorder.OnError += cm_OnError;

            oHDX4AudioRecorder.GetNumberOfCaptureDevices(out iNumberOfCaptureDevices);
            sDeviceNames = new string[iNumberOfCaptureDevices];
            int iMaxLines = 0;
            for (int i = 0; i < iNumberOfCaptureDevices; i++)
            {
                oHDX4AudioRecorder.GetCaptureDeviceInfo(i, out sDeviceNames[i]);
                oHDX4AudioRecorder.SelectCaptureDevice(i);
                oHDX4AudioRecorder.GetNumberOfInputLines(out iNumberOfInputLines);
                iMaxLines = Math.Max(iMaxLines, iNumberOfInputLines);
            }
            sLineNames = new string[iMaxLines];
            if (iNumberOfCaptureDevices > 0)
            {
                oHDX4AudioRecorder.SelectCaptureDevice(iSelectedDevice);
            }
        }

        /// <summary>
        /// Records the file given to AddAudioFile: it is played in the media player, whose state
        /// changes start (playing) and stop (media ended) the capture into the output file. The
        /// recording time, which paces the progress, is the file's duration.
        /// </summary>
        public void Start()
        {
            bIsBusy = true;
            bErrorOccurred = false;
            if (oMediaReveal == null)
            {
                oMediaReveal = GetMediaReveal();
            }
            oMediaReveal.AnalyzeFile(sInputFile);
            dRecordDuration = oMediaReveal.lFileDuration;
            oHDX4AudioRecorder.SetOutputFile(sOutputFile);

            oMediaPlayer = new WindowsMediaPlayerClass();
            oMediaPlayer.PlayStateChange += HandleCaptureCommand;
            oMediaPlayer.URL = sInputFile;
            oMediaPlayer.controls.play();
        }

        /// <summary>
        /// The program's analyser is the input list's.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private MediaRevealWrapper.MediaReveal GetMediaReveal()
        {
            oMainWindow = System.Windows.Application.Current.MainWindow;
            return ((FreeTunes4.MainWindow)oMainWindow).ctrlInputList.cMedia;
        }

        //
        // The call ucConvert makes
        //
        /// <summary>
        /// ucConvert's order: artist before title, genre in the comment's place.
        /// </summary>
        public void AddFile(string inputfile, string filename, string outputpath, string fileextension, string sProfile, string metaartist, string metatitle, string metaalbum, string metagenre)
        {
            AddAudioFile(inputfile, filename, outputpath, fileextension, sProfile, metatitle, metaartist, metaalbum, metagenre);
        }

        //
        // Events
        //
        public event AudioRecorderStartEventHandler OnAudioRecorderStart
        {
            // The add and remove accessors use a compare-exchange loop instead of a lock. If
            // another thread changes the handler between the read and the swap, the loop retries
            // with the newer value, so no subscription is lost.
            add
            {
                AudioRecorderStartEventHandler oAudioRecorderStart;
                AudioRecorderStartEventHandler oAudioRecorderStartCurrent = oStartEventHandler;
                do
                {
                    oAudioRecorderStart = oAudioRecorderStartCurrent;
                    AudioRecorderStartEventHandler oAudioRecorderStart2 = (AudioRecorderStartEventHandler)Delegate.Combine(oAudioRecorderStart, value);
                    oAudioRecorderStartCurrent = System.Threading.Interlocked.CompareExchange(ref oStartEventHandler, oAudioRecorderStart2, oAudioRecorderStart);
                }
                while ((object)oAudioRecorderStartCurrent != oAudioRecorderStart);
            }
            remove
            {
                AudioRecorderStartEventHandler oAudioRecorderStart;
                AudioRecorderStartEventHandler oAudioRecorderStartCurrent = oStartEventHandler;
                do
                {
                    oAudioRecorderStart = oAudioRecorderStartCurrent;
                    AudioRecorderStartEventHandler oAudioRecorderStart2 = (AudioRecorderStartEventHandler)Delegate.Remove(oAudioRecorderStart, value);
                    oAudioRecorderStartCurrent = System.Threading.Interlocked.CompareExchange(ref oStartEventHandler, oAudioRecorderStart2, oAudioRecorderStart);
                }
                while ((object)oAudioRecorderStartCurrent != oAudioRecorderStart);
            }
        }


        public event AudioRecorderStopEventHandler OnAudioRecorderStop
        {
            add
            {
                AudioRecorderStopEventHandler oAudioRecorderStop;
                AudioRecorderStopEventHandler oAudioRecorderStopCurrent = oStopEventHandler;
                do
                {
                    oAudioRecorderStop = oAudioRecorderStopCurrent;
                    AudioRecorderStopEventHandler oAudioRecorderStop2 = (AudioRecorderStopEventHandler)Delegate.Combine(oAudioRecorderStop, value);
                    oAudioRecorderStopCurrent = System.Threading.Interlocked.CompareExchange(ref oStopEventHandler, oAudioRecorderStop2, oAudioRecorderStop);
                }
                while ((object)oAudioRecorderStopCurrent != oAudioRecorderStop);
            }
            remove
            {
                AudioRecorderStopEventHandler oAudioRecorderStop;
                AudioRecorderStopEventHandler oAudioRecorderStopCurrent = oStopEventHandler;
                do
                {
                    oAudioRecorderStop = oAudioRecorderStopCurrent;
                    AudioRecorderStopEventHandler oAudioRecorderStop2 = (AudioRecorderStopEventHandler)Delegate.Remove(oAudioRecorderStop, value);
                    oAudioRecorderStopCurrent = System.Threading.Interlocked.CompareExchange(ref oStopEventHandler, oAudioRecorderStop2, oAudioRecorderStop);
                }
                while ((object)oAudioRecorderStopCurrent != oAudioRecorderStop);
            }
        }


        public event AudioRecorderProgressEventHandler OnAudioRecorderProgress
        {
            add
            {
                AudioRecorderProgressEventHandler oAudioRecorderProgressHandler;
                AudioRecorderProgressEventHandler oAudioRecorderProgressHandlerCurrent = oProgressEventHandler;
                do
                {
                    oAudioRecorderProgressHandler = oAudioRecorderProgressHandlerCurrent;
                    AudioRecorderProgressEventHandler oAudioRecorderProgressHandler2 = (AudioRecorderProgressEventHandler)Delegate.Combine(oAudioRecorderProgressHandler, value);
                    oAudioRecorderProgressHandlerCurrent = System.Threading.Interlocked.CompareExchange(ref oProgressEventHandler, oAudioRecorderProgressHandler2, oAudioRecorderProgressHandler);
                }
                while ((object)oAudioRecorderProgressHandlerCurrent != oAudioRecorderProgressHandler);
            }
            remove
            {
                AudioRecorderProgressEventHandler oAudioRecorderProgressHandler;
                AudioRecorderProgressEventHandler oAudioRecorderProgressHandlerCurrent = oProgressEventHandler;
                do
                {
                    oAudioRecorderProgressHandler = oAudioRecorderProgressHandlerCurrent;
                    AudioRecorderProgressEventHandler oAudioRecorderProgressHandler2 = (AudioRecorderProgressEventHandler)Delegate.Remove(oAudioRecorderProgressHandler, value);
                    oAudioRecorderProgressHandlerCurrent = System.Threading.Interlocked.CompareExchange(ref oProgressEventHandler, oAudioRecorderProgressHandler2, oAudioRecorderProgressHandler);
                }
                while ((object)oAudioRecorderProgressHandlerCurrent != oAudioRecorderProgressHandler);
            }
        }


        public event AudioRecorderErrorEventHandler OnAudioRecorderError
        {
            add
            {
                AudioRecorderErrorEventHandler oAudioRecorderError;
                AudioRecorderErrorEventHandler oAudioRecorderErrorCurrent = oErrorEventHandler;
                do
                {
                    oAudioRecorderError = oAudioRecorderErrorCurrent;
                    AudioRecorderErrorEventHandler oAudioRecorderError2 = (AudioRecorderErrorEventHandler)Delegate.Combine(oAudioRecorderError, value);
                    oAudioRecorderErrorCurrent = System.Threading.Interlocked.CompareExchange(ref oErrorEventHandler, oAudioRecorderError2, oAudioRecorderError);
                }
                while ((object)oAudioRecorderErrorCurrent != oAudioRecorderError);
            }
            remove
            {
                AudioRecorderErrorEventHandler oAudioRecorderError;
                AudioRecorderErrorEventHandler oAudioRecorderErrorCurrent = oErrorEventHandler;
                do
                {
                    oAudioRecorderError = oAudioRecorderErrorCurrent;
                    AudioRecorderErrorEventHandler oAudioRecorderError2 = (AudioRecorderErrorEventHandler)Delegate.Remove(oAudioRecorderError, value);
                    oAudioRecorderErrorCurrent = System.Threading.Interlocked.CompareExchange(ref oErrorEventHandler, oAudioRecorderError2, oAudioRecorderError);
                }
                while ((object)oAudioRecorderErrorCurrent != oAudioRecorderError);
            }
        }


        public void cm_OnStart()
        {
            // Any timer from an earlier start is stopped before it is replaced, so its ticks can't
            // keep raising progress next to the new one.
            if (this.oProgressTimer != null)
            {
                this.oProgressTimer.Stop();
            }
            this.oProgressTimer = null;
            // Progress starts again from zero on every start.
            this.iProgressPercent = 0;
            this.oProgressTimer = new Timer();
            this.oProgressTimer.Tick += new EventHandler(this.OnRecordProgress);
            // A tick every hundredth of the recording: 60.7 gives 607 ms per tick, and 100 ticks
            // take 60.7 s, so the counter reaches 100 at about the end of the recording. A Forms
            // Timer rejects an interval of 0, so it is at least 1 ms.
            this.oProgressTimer.Interval = Math.Max(1, (int)(this.dRecordDuration * 10));
            this.oProgressTimer.Start();
            if (this.bLimitRecordingTime)
            {
                if (this.oStopTimer != null)
                {
                    this.oStopTimer.Stop();
                }
                this.oStopTimer = null;
                this.oStopTimer = new Timer();
                this.oStopTimer.Tick += new EventHandler(this.OnTimerStop);
                // A 30000 ms stop timer ends an mp3 recording after thirty seconds through
                // OnTimerStop. It is only armed when AddAudioFile saw ".mp3" in the extension.
                this.oStopTimer.Interval = 30000;
                this.oStopTimer.Start();
            }
            this.OnRecordStart();
        }


        public void cm_OnStop()
        {
            this.OnRecordStop();
        }


        public void cm_OnError(int hrCode, string strDescription)
        {
            this.OnRecordError(hrCode, strDescription);
        }


        private void StartCaptureCallback(object state)
        {
            oHDX4AudioRecorder.StartCapture();
        }


        private void StopCaptureCallback(object state)
        {
            oHDX4AudioRecorder.StopCapture();
        }


        private void HandleCaptureCommand(int command)
        {
            if (command == 3)
            {
                oHDX4AudioRecorder.StartCapture();
            }
            else if (command == 8)
            {
                oHDX4AudioRecorder.StopCapture();
            }
        }


        public void AddAudioFile(string inputfile, string filename, string outputpath, string fileextension, string sProfile, string metatitle, string metaartist, string metaalbum, string metacomment)
        {
            oITunesApp = null;
            oMediaPlayer = null;
            bAbortRequested = false;
            sInputFile = inputfile;
            sFileExtension = fileextension;

            string sOutputPath = Path.Combine(outputpath, filename + fileextension);
            FileInfo oFileInfo = new FileInfo(sOutputPath);
            // This finds the first free name. If "take.mp3" exists, it tries "take-1.mp3", then
            // "take-2.mp3", and so on. The name is only checked, so a file created after this
            // check is not seen.
            int iFileNameCounter = 0;
            while (oFileInfo.Exists)
            {
                iFileNameCounter++;
                sOutputPath = Path.Combine(outputpath, filename + "-" + iFileNameCounter + fileextension);
                oFileInfo = new FileInfo(sOutputPath);
            }

            // This is a case-sensitive substring test, so ".MP3" does not set the time limit,
            // while any extension that contains ".mp3" does.
            if (fileextension.Contains(".mp3"))
            {
                bLimitRecordingTime = true;
            }
            else
            {
                bLimitRecordingTime = false;
            }

            sOutputFile = sOutputPath;
        }


        public void SetFormat(int bitrate, int channels, int samplerate)
        {
            // The values are kept in fields and also pushed to the recorder right away, so they
            // apply to the next capture.
            iBitrate = bitrate;
            iChannels = channels;
            iSampleRate = samplerate;
            oHDX4AudioRecorder.SetBitrate(iBitrate);
            oHDX4AudioRecorder.SetChannels(channels);
            oHDX4AudioRecorder.SetSampleRate(samplerate);
        }


        public void OnRecordStart()
        {
            if (oStartEventHandler != null)
            {
                // Start and stop listeners get null event args and must not read them.
                oStartEventHandler(this, null);
            }
        }


        public void OnRecordError(int hrCode, string strDescription)
        {
            // The flag is set before the handlers run, so a handler can already see that an error
            // occurred.
            bErrorOccurred = true;
            AudioRecorderErrorEventArgs oArgs = new AudioRecorderErrorEventArgs(hrCode, strDescription);
            if (oErrorEventHandler != null)
            {
                oErrorEventHandler(this, oArgs);
            }
        }


        public void OnRecordProgress(object sender, EventArgs e)
        {
            // Nothing caps this count, so it keeps rising past 100 if the recording runs longer
            // than dRecordDuration.
            iProgressPercent++;
            AudioRecorderProgressEventArgs oArgs = new AudioRecorderProgressEventArgs(iProgressPercent, sOutputFile);
            if (oProgressEventHandler != null)
            {
                oProgressEventHandler(this, oArgs);
            }
        }


        public void OnRecordStop()
        {
            // Both timers are stopped before the stop event is raised, so no progress tick or
            // auto-stop fires after listeners have been told the recording ended.
            if (oProgressTimer != null)
            {
                oProgressTimer.Stop();
            }
            oProgressTimer = null;
            if (oStopTimer != null)
            {
                oStopTimer.Stop();
            }
            oStopTimer = null;
            // oITunesApp is null unless something assigned it after AddAudioFile cleared it. Any
            // exception from Quit, including a null reference, is caught and the field is cleared
            // either way.
            try
            {
                // The collect and the wait for pending finalizers let finalizers run while iTunes
                // is told to quit. The 500 ms sleep then gives it time before the reference is
                // dropped.
                GC.Collect();
                oITunesApp.Quit();
                GC.WaitForPendingFinalizers();
                System.Threading.Thread.Sleep(500);
                oITunesApp = null;
            }
            catch
            {
                oITunesApp = null;
            }
            // oMediaPlayer may also be null here. Any failure from close is caught so the stop
            // event is still raised.
            try
            {
                oMediaPlayer.close();
                oMediaPlayer = null;
            }
            catch
            {
                oMediaPlayer = null;
            }
            // The busy flag and the progress count are reset before listeners run, so a handler
            // that starts a new recording sees a clean state.
            bIsBusy = false;
            iProgressPercent = 0;
            if (oStopEventHandler != null)
            {
                oStopEventHandler(this, null);
            }
        }


        public void Abort()
        {
            // The flag is set before StopCapture is called, and any exception from StopCapture is
            // swallowed, so Abort never throws.
            bAbortRequested = true;
            try
            {
                oHDX4AudioRecorder.StopCapture();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Runs from the thirty-second timer. It quits iTunes if a reference is held, then asks the
        /// recorder to stop. Both steps swallow their errors, so the second still runs when the
        /// first fails.
        /// </summary>
        public void OnTimerStop(object sender, EventArgs e)
        {
            try
            {
                oITunesApp.Quit();
                System.Threading.Thread.Sleep(500);
                oITunesApp = null;
            }
            catch
            {
                oITunesApp = null;
            }
            try
            {
                oHDX4AudioRecorder.StopCapture();
            }
            catch
            {
            }
        }


        public void AddToItunesLib(string[] files)
        {
            try
            {
                // A new iTunes instance is created for each call and quit afterwards. If one file
                // fails, the exception ends the loop silently, and files already added stay in the
                // library.
                oITunesApp = new iTunesAppClass();
                foreach (string f in files)
                {
                    oITunesApp.LibraryPlaylist.AddFile(f);
                }
                oITunesApp.Quit();
                oITunesApp = null;
            }
            catch
            {
            }
        }


        /// <summary>
        /// sLineNames must already hold at least as many elements as the device reports lines.
        /// Otherwise the indexing below throws. With zero lines, the line names and the record
        /// level are left as they were.
        /// </summary>
        public void DeviceSelectionChanged(int selindex)
        {
            oHDX4AudioRecorder.SelectCaptureDevice(selindex);
            oHDX4AudioRecorder.GetNumberOfInputLines(out iNumberOfInputLines);
            if (iNumberOfInputLines > 0)
            {
                for (int i = 0; i < iNumberOfInputLines; i++)
                {
                    oHDX4AudioRecorder.GetInputLineInfo(i, out sLineNames[i]);
                }
                // Line 0 is selected by default when the device changes. A failure here is ignored
                // so that the record level is still read.
                try
                {
                    oHDX4AudioRecorder.SelectInputLine(0);
                }
                catch
                {
                }
                oHDX4AudioRecorder.GetRecordLevel(out iRecordLevel);
            }
        }


        public void LineSelectionChanged(int selindex)
        {
            // The record level is read back after each line change because the level comes from
            // the newly selected line.
            oHDX4AudioRecorder.SelectInputLine(selindex);
            oHDX4AudioRecorder.GetRecordLevel(out iRecordLevel);
        }


        public void RecordLevelChanged(int reclevel)
        {
            oHDX4AudioRecorder.SetRecordLevel(reclevel);
        }


        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }
    }
}
