using System;
using System.Globalization;

namespace FreeTunes4
{
    /// <summary>
    /// Texts of the burn progress page. Each text is a string resource of the application (the
    /// data burn shows "1019", "1021" and "1022" for completed, cancelled and failed); the progress
    /// format and the reset texts are the ones the data burn shows.
    /// </summary>
    public static class ResourceCommon
    {
        public static string BURN_FORMMATING_MEDIA { get { return Text("BurnFormattingMedia"); } }
        public static string BURN_INITIALIZING_HARDWARE { get { return Text("BurnInitializingHardware"); } }
        public static string BURN_VALIDATING_MEDIA { get { return Text("BurnValidatingMedia"); } }
        public static string BURN_CALIBRATING_POWER { get { return Text("BurnCalibratingPower"); } }
        public static string BURN_FINISHING { get { return Text("BurnFinishing"); } }
        public static string BURN_RUNNING { get { return Text("BurnRunning"); } }
        public static string BURN_ERASE_COMPLETED { get { return Text("BurnWritingData"); } }
        public static string BURN_COMPLETED { get { return Text("1019"); } }
        public static string BURN_CANCELED { get { return Text("1021"); } }
        public static string BURN_FAILED { get { return Text("1022"); } }

        /// <summary>{0} is the percentage written.</summary>
        public static string BURN_PROGRESS_FORMAT { get { return "{0}%"; } }
        public static string BURN_PROGRESS_DONE { get { return "0%"; } }
        public static string BURN_TIME_REMAINING { get { return "00:00:00"; } }

        private static string Text(string key)
        {
            return System.Windows.Application.Current.TryFindResource(key) as string;
        }

        /// <summary>
        /// A size as the burn panel shows it: below 1,000,000,000 bytes whole decimal megabytes,
        /// truncated ("204 MB"); from there decimal gigabytes ("4.7 GB").
        /// </summary>
        public static string FilesizeString(long size)
        {
            if (size < 1000000000)
                return string.Format("{0} MB", size / 1000000);
            return string.Format("{0} GB", (float)(size / 1e9));
        }
    }

    /// <summary>
    /// Status lines of the burn progress page: the time of day before the text.
    /// </summary>
    public static class timeFormat
    {
        public static string Format(DateTime time, string text)
        {
            return time.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + text;
        }
    }
}
