using System;
using System.Windows.Media.Imaging;

namespace FreeTunes4
{
    /// <summary>
    /// The names the burn panel (ucBurn, UpBurn) uses for the properties of a row.
    /// </summary>
    public partial class ucBurnItem
    {
        // date of the linked file
        DateTime _FileDate;

        public void SetPath(string path) { FilePath = path; }
        public void SetIsFolder(bool isFolder) { IsFolder = isFolder; }
        public void SetTitle(string title) { FileName = title; }
        public void SetFormat(string format) { FileFormat = format; }
        public void SetDate(DateTime date) { _FileDate = date; }
        public void SetSize(long size) { lSize = size; }
        public void SetLength(string length) { FileSize = length; }
        public void SetIcon(BitmapSource icon) { FileIcon = icon; }
        public void SetDurationString(string duration) { FileDuration = duration; }
        public void SetDurationString(long seconds) { lDuration = seconds; }

        /// <summary>The tag title replaces the file name when the file has one.</summary>
        public void SetMp3Title(string title)
        {
            if (!string.IsNullOrEmpty(title))
                FileName = title;
        }

        public long size { get { return lSize; } }
        public string fileName { get { return FilePath; } }
        public long duration { get { return lDuration; } }
        public bool IsDirectory { get { return IsFolder; } }
        public string filename { get { return FileName; } }

        /// <summary>The file the track is burned from: the converted copy once there is one.</summary>
        public string songPath { get { return IsConverted ? TempPath : FilePath; } }
        /// <summary>The CD-format WAV of the track (its own file or the converted copy).</summary>
        public string audiosourceFormat { get { return TempPath; } set { TempPath = value; } }
        /// <summary>A CD-format WAV, or a row converted to one, is burned without converting.</summary>
        public bool canBurnDirectly { get { return IsWave || IsConverted; } }
    }
}
