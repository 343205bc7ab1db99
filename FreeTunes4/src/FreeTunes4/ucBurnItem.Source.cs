using System;

namespace FreeTunes4
{
    /// <summary>
    /// The linked file's date, a row's tag title, and the file an audio-CD track is burned from.
    /// </summary>
    public partial class ucBurnItem
    {
        // date of the linked file
        DateTime _FileDate;

        public void SetDate(DateTime date) { _FileDate = date; }

        /// <summary>The tag title replaces the file name when the file has one.</summary>
        public void SetMp3Title(string title)
        {
            if (!string.IsNullOrEmpty(title))
                FileName = title;
        }

        /// <summary>The file the track is burned from: the converted copy once there is one.</summary>
        public string songPath { get { return IsConverted ? TempPath : FilePath; } }
        /// <summary>A CD-format WAV, or a row converted to one, is burned without converting.</summary>
        public bool canBurnDirectly { get { return IsWave || IsConverted; } }
    }
}
