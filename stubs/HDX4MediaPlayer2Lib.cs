// Stand-in for HDX4MediaPlayer2Lib, the maker's video/audio renderer (COM), which cannot be had
// here. Plain stand-in: it keeps the opened item, the play state and the position; it shows and
// plays nothing. The duration of an opened file is read with ffprobe (Debian package ffmpeg).
// Only the members the program calls (ucMediaPlayer_.cs; ucBurn.xaml.cs names the type).
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

namespace HDX4MediaPlayer2Lib
{
    public enum HDX4PlayState
    {
        Closed = 0,
        Stopped = 1,
        Paused = 2,
        Playing = 3
    }

    [Guid("6A1E0C52-3B8D-4E0F-9B64-2D7C4F1A8E01")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHDX4MediaPlayer2
    {
        void Open(string filename);
        void OpenDVD(string dvdpath, int title);
        void GetPlayDuration(out double duration);
        void SelectAudioStream(int index);
        void SelectSubpictureStream(int index);
        void SetPlayPosition(double position);
        void Play();
        void Pause();
        void Stop();
        void Close();
    }

    /// <summary>The coclass interface of the renderer.</summary>
    public interface HDX4MediaPlayer2Impl : IHDX4MediaPlayer2
    {
    }

    /// <summary>The renderer as ucBurn.xaml.cs names it (a field type only).</summary>
    public interface HDX4MediaPlayer2 : IHDX4MediaPlayer2
    {
    }

    [Guid("6A1E0C52-3B8D-4E0F-9B64-2D7C4F1A8E02")]
    public class HDX4MediaPlayer2ImplClass : HDX4MediaPlayer2Impl, HDX4MediaPlayer2
    {
        private string OpenedItem { get; set; }
        private int OpenedTitle { get; set; }
        private HDX4PlayState State { get; set; }
        private double Position { get; set; }
        private int AudioStream { get; set; }
        private int SubpictureStream { get; set; }
        private double duration;

        public void Open(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !System.IO.File.Exists(filename))
                throw new COMException("File not found: " + filename, unchecked((int)0x80070002));
            Reset(filename, -1);
            duration = ProbeDuration(filename);
        }

        public void OpenDVD(string dvdpath, int title)
        {
            if (string.IsNullOrEmpty(dvdpath) || !System.IO.Directory.Exists(dvdpath))
                throw new COMException("Folder not found: " + dvdpath, unchecked((int)0x80070003));
            Reset(dvdpath, title);
            duration = 0.0;
        }

        public void GetPlayDuration(out double duration)
        {
            RequireOpen();
            duration = this.duration;
        }

        public void SelectAudioStream(int index)
        {
            RequireOpen();
            AudioStream = index;
        }

        public void SelectSubpictureStream(int index)
        {
            RequireOpen();
            SubpictureStream = index;
        }

        public void SetPlayPosition(double position)
        {
            RequireOpen();
            if (position < 0.0)
                position = 0.0;
            if (duration > 0.0 && position > duration)
                position = duration;
            Position = position;
        }

        public void Play()
        {
            RequireOpen();
            State = HDX4PlayState.Playing;
        }

        public void Pause()
        {
            RequireOpen();
            State = HDX4PlayState.Paused;
        }

        public void Stop()
        {
            if (OpenedItem == null)
                return;
            State = HDX4PlayState.Stopped;
            Position = 0.0;
        }

        public void Close()
        {
            OpenedItem = null;
            OpenedTitle = -1;
            State = HDX4PlayState.Closed;
            Position = 0.0;
            duration = 0.0;
        }

        private void Reset(string item, int title)
        {
            OpenedItem = item;
            OpenedTitle = title;
            State = HDX4PlayState.Stopped;
            Position = 0.0;
            AudioStream = 0;
            SubpictureStream = -1;
        }

        private void RequireOpen()
        {
            if (OpenedItem == null)
                throw new COMException("Nothing is open.", unchecked((int)0x8000FFFF));
        }

        /// <summary>Seconds of the file as ffprobe reads them; 0 when ffprobe cannot tell.</summary>
        internal static double ProbeDuration(string filename)
        {
            try
            {
                var info = new ProcessStartInfo("ffprobe",
                    "-v error -show_entries format=duration -of default=noprint_wrappers=1:nokey=1 \"" + filename + "\"");
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                info.CreateNoWindow = true;
                using (Process process = Process.Start(info))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    double seconds;
                    if (double.TryParse(output.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                        return seconds;
                }
            }
            catch (Exception)
            {
            }
            return 0.0;
        }
    }
}
