// Stand-in for WMPLib, the Windows Media Player host program (COM), which cannot be had here.
// Plain stand-in: it keeps the URL and plays nothing; play() raises
// PlayStateChange Playing (3) and, once the file's duration (read with ffprobe) has passed,
// MediaEnded (8). Only the members the program calls
// (AudioRecorder.cs; ucBurn.Recorders.cs names the type).
using System;
using System.Threading;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPlaying = 3,
        wmppsMediaEnded = 8
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(int NewState);

    public interface IWMPControls
    {
        void play();
    }

    public interface WindowsMediaPlayer
    {
        string URL { get; set; }
        IWMPControls controls { get; }
        void close();
        event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
    }

    public class WindowsMediaPlayerClass : WindowsMediaPlayer, IWMPControls
    {
        private string url = "";
        private Timer endTimer;

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public string URL
        {
            get { return url; }
            set
            {
                StopTimer();
                url = value ?? "";
                SetState(WMPPlayState.wmppsStopped);
            }
        }

        public IWMPControls controls
        {
            get { return this; }
        }

        public void play()
        {
            if (url.Length == 0)
                return;
            SetState(WMPPlayState.wmppsPlaying);
            double seconds = HDX4MediaPlayer2Lib.HDX4MediaPlayer2ImplClass.ProbeDuration(url);
            StopTimer();
            endTimer = new Timer(delegate { StopTimer(); SetState(WMPPlayState.wmppsMediaEnded); }, null,
                (long)(seconds * 1000.0), Timeout.Infinite);
        }

        public void close()
        {
            StopTimer();
            url = "";
        }

        private void StopTimer()
        {
            Timer timer = Interlocked.Exchange(ref endTimer, null);
            if (timer != null)
                timer.Dispose();
        }

        private void SetState(WMPPlayState newState)
        {
            _WMPOCXEvents_PlayStateChangeEventHandler handler = PlayStateChange;
            if (handler != null)
                handler((int)newState);
        }
    }
}
