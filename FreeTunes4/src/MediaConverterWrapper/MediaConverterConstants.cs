/*
 * Defines the event-argument types for converter start, stop, progress and error notifications.
 * Start carries no data, stop carries a result code, and error carries a code and a message.
 * Progress bundles thirteen values describing jobs, passes, sizes and file names. Every class
 * stores its constructor arguments in private fields, which callers read through properties.
 */
using System;

namespace MediaConverterWrapper
{
    public class MediaConverterStartEventArgs : EventArgs
    {
        public MediaConverterStartEventArgs()
        {

        }
    }

    /// <summary>
    /// Carries the integer result code handed over when the converter stops; it is set once in the
    /// constructor and is read-only afterwards.
    /// </summary>
    public class MediaConverterStopEventArgs : EventArgs
    {
        public MediaConverterStopEventArgs(int resultcode)
        {
            this.m_ResultCode = resultcode;
        }

        public int ResultCode
        {
            get
            {
                return m_ResultCode;
            }
        }

        private int m_ResultCode;
    }

    public class MediaConverterProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Each argument is copied into its matching field; the flag arguments bIsMediaFile and
        /// bIsDVD stay ints and are not converted to bool.
        /// </summary>
        public MediaConverterProgressEventArgs(int lJobsProgress, int lJobProgress, int lSegmentProgress, int lJobNumber, int lJobsCount, long llDestFileSize, long llFullDestSize, string bstrcDestFileName, string bstrSourceFileName, int bIsMediaFile, int bIsDVD, int lPassIndex, int lTotalPassNumber)
        {
            this.m_Progress			= lJobsProgress;
            this.m_JobProgress		= lJobProgress;
            this.m_SegmentProgress	= lSegmentProgress;
            this.m_JobNumber		= lJobNumber;
            this.m_JobsCount		= lJobsCount;
            this.m_DestSize			= llDestFileSize;
            this.m_FullDestSize		= llFullDestSize;
            this.m_OutputFile		= bstrcDestFileName;
            this.m_SourceFile		= bstrSourceFileName;
            this.m_IsMediaFile		= bIsMediaFile;
            this.m_IsDVD			= bIsDVD;
            this.m_PassIndex		= lPassIndex;
            this.m_TotalPassNumber	= lTotalPassNumber;
        }

        /// <summary>
        /// Returns the value passed as lJobsProgress, the figure across all jobs, rather than the
        /// per-job or per-segment progress.
        /// </summary>
        public int Progress
        {
            get
            {
                return this.m_Progress;
            }
        }

        /// <summary>
        /// Returns the destination file name passed as bstrcDestFileName, not the source file name.
        /// </summary>
        public string OutputFile
        {
            get
            {
                return this.m_OutputFile;
            }
        }

        private int		m_Progress;
        private int		m_JobProgress;
        private int		m_SegmentProgress;
        private int		m_JobNumber;
        private int		m_JobsCount;
        /// <summary>
        /// These size fields are long so destination byte counts beyond the int range still fit.
        /// </summary>
        private long	m_DestSize;
        private long	m_FullDestSize;
        private string	m_OutputFile;
        private string	m_SourceFile;
        private int		m_IsMediaFile;
        private int		m_IsDVD;
        private int		m_PassIndex;
        private int		m_TotalPassNumber;
    }

    public class MediaConverterErrorEventArgs : EventArgs
    {
        public MediaConverterErrorEventArgs(int errorcode, string errortext)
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

        /// <summary>
        /// This is the only settable member among these classes, so a handler can replace the
        /// message after construction while the error code stays fixed.
        /// </summary>
        public string ErrorText
        {
            get
            {
                return this.m_ErrorText;
            }

            set
            {
                this.m_ErrorText = value;
            }
        }

        private int m_ErrorCode;
        private string m_ErrorText;
    }
}
