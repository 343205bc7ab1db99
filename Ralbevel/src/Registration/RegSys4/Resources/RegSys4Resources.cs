namespace Ralbevel.Registration.RegSys4.Resources
{
    /// <summary>
    /// Fixed texts of RegSys4.
    /// </summary>
    internal static class RegSys4Resources
    {
        /// <summary>{0} = TODAY_DATE_TEXT; a second argument (the error) is not shown.</summary>
        internal static string EM_NO_DATA_AT_THIS_TIME
        {
            get { return "No data is available at this time ({0})."; }
        }

        /// <summary>{0} = the current date and time.</summary>
        internal static string TODAY_DATE_TEXT
        {
            get { return "{0:g}"; }
        }
    }
}
