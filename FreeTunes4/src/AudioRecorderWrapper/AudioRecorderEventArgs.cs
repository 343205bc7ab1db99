using System;

namespace AudioRecorderWrapper
{
    public delegate void AudioRecorderStartEventHandler(object sender, AudioRecorderStartEventArgs e);
    public delegate void AudioRecorderStopEventHandler(object sender, AudioRecorderStopEventArgs e);
    public delegate void AudioRecorderProgressEventHandler(object sender, AudioRecorderProgressEventArgs e);
    public delegate void AudioRecorderErrorEventHandler(object sender, AudioRecorderErrorEventArgs e);

    /// <summary>
    /// Raised when a recording starts; it carries no data (the recorder raises it with null).
    /// </summary>
    public class AudioRecorderStartEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised when a recording stops; it carries no data (the recorder raises it with null).
    /// </summary>
    public class AudioRecorderStopEventArgs : EventArgs
    {
    }

    public class AudioRecorderProgressEventArgs : EventArgs
    {
        public AudioRecorderProgressEventArgs(int progress, string outputfile)
        {
            this.m_Progress = progress;
            this.m_OutputFile = outputfile;
        }

        /// <summary>
        /// The percentage of the recording time gone by.
        /// </summary>
        public int Progress
        {
            get
            {
                return this.m_Progress;
            }
        }

        /// <summary>
        /// The output file, which ucConvert tags when the recording stops.
        /// </summary>
        public string OutputFile
        {
            get
            {
                return this.m_OutputFile;
            }
        }

        private int m_Progress;
        private string m_OutputFile;
    }

    public class AudioRecorderErrorEventArgs : EventArgs
    {
        public AudioRecorderErrorEventArgs(int errorcode, string errortext)
        {
            this.m_ErrorCode = errorcode;
            this.m_ErrorText = errortext;
        }

        public int ErrorCode
        {
            get
            {
                return this.m_ErrorCode;
            }
        }

        public string ErrorText
        {
            get
            {
                return this.m_ErrorText;
            }
        }

        private int m_ErrorCode;
        private string m_ErrorText;
    }
}
