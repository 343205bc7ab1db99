// Stand-in for HDX4MediaPlayer2Lib, the maker's video/audio renderer (COM), which cannot be had
// here. Plain stand-in: it keeps the opened item; it shows and plays nothing. The duration of an
// opened file is read with ffprobe (Debian package ffmpeg).
// Only the members the program calls (ucMediaPlayer.xaml.cs; ucBurn.Recorders.cs names the type).
using System.Runtime.InteropServices;

namespace HDX4MediaPlayer2Lib
{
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

    /// <summary>The renderer as ucBurn.Recorders.cs names it (a field type only).</summary>
    public interface HDX4MediaPlayer2 : IHDX4MediaPlayer2
    {
    }

    [Guid("6A1E0C52-3B8D-4E0F-9B64-2D7C4F1A8E02")]
    public class HDX4MediaPlayer2ImplClass : HDX4MediaPlayer2Impl, HDX4MediaPlayer2
    {
        private string OpenedItem { get; set; }
        private double duration;

        public void Open(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !System.IO.File.Exists(filename))
                throw new COMException("File not found: " + filename, unchecked((int)0x80070002));
            OpenedItem = filename;
            duration = ProbeDuration(filename);
        }

        public void OpenDVD(string dvdpath, int title)
        {
            if (string.IsNullOrEmpty(dvdpath) || !System.IO.Directory.Exists(dvdpath))
                throw new COMException("Folder not found: " + dvdpath, unchecked((int)0x80070003));
            OpenedItem = dvdpath;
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
        }

        public void SelectSubpictureStream(int index)
        {
            RequireOpen();
        }

        public void SetPlayPosition(double position)
        {
            RequireOpen();
        }

        public void Play()
        {
            RequireOpen();
        }

        public void Pause()
        {
            RequireOpen();
        }

        public void Stop()
        {
        }

        public void Close()
        {
            OpenedItem = null;
            duration = 0.0;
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
                return HDX4MediaRevealLib.MediaTools.Probe(null, filename).Duration;
            }
            catch (System.Exception)
            {
                return 0.0;
            }
        }
    }
}
