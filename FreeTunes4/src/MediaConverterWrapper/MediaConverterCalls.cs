using System;

namespace MediaConverterWrapper
{
    public delegate void MediaConverterStartEventHandler(object sender, MediaConverterStartEventArgs e);
    public delegate void MediaConverterStopEventHandler(object sender, MediaConverterStopEventArgs e);
    public delegate void MediaConverterProgressEventHandler(object sender, MediaConverterProgressEventArgs e);
    public delegate void MediaConverterErrorEventHandler(object sender, MediaConverterErrorEventArgs e);

    /// <summary>
    /// The calls ucConvert makes, in its argument order, handed on to AddAudioFile and AddAudioDVD.
    /// </summary>
    public partial class MediaConverter
    {
        /// <summary>
        /// ucConvert's order: artist before title, then genre, year and track where AddAudioFile
        /// takes the comment and the cut. Year and track are written later as tags; the whole file
        /// is converted.
        /// </summary>
        public void AddFile(string inputfile, string filename, string outputpath, string fileextension, string profilestring, string artist, string title, string album, string genre, string year, string tracknumber)
        {
            AddAudioFile(inputfile, filename, outputpath, fileextension, profilestring, title, artist, album, genre, 0, -1);
        }

        /// <summary>
        /// ucConvert's call for one media item: the preset is the output extension, the script the
        /// profile. The stream choices and properties have no slot in an audio job.
        /// </summary>
        public void encode(string inputfile, string filename, string outputpath, string preset, string script, double cutstart, double cutstop, long audiostream, long subpicturestream, string propertiesaudio, string propertiesvideo)
        {
            AddAudioFile(inputfile, filename, outputpath, preset, script, null, null, null, null, cutstart, cutstop);
        }

        /// <summary>
        /// ucConvert's call for a DVD title or chapter: the first ten arguments are AddAudioDVD's; the
        /// audio and video properties have no slot, so no cut is added.
        /// </summary>
        public void encodeDVD(string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex, string filename, string fileextension, string profilestring, string propertiesaudio, string propertiesvideo)
        {
            AddAudioDVD(inputpath, title, outputpath, start, stop, langIndex, subpicIndex, filename, fileextension, profilestring, 0, -1);
        }
    }
}
