namespace Ralbevel.Registration.RegSys4
{
    using System;

    /// <summary>
    /// Error of the version-4 licence server, thrown by every RegSys4 member that fails.
    /// </summary>
    [Serializable]
    public class RegSys4Exception : Exception
    {
        public enum REGSYS4_ERRORCODES
        {
            GENERAL_ERROR = 0,
            NO_INTERNET_CONNECTION = 1,
            LICENSE_ALREADY_EXISTS = 2,
            MAX_REGISTRATIONS_EXCEEDED = 3
        }

        public RegSys4Exception(string message, REGSYS4_ERRORCODES error)
            : base(message)
        {
            Error = error;
        }

        public REGSYS4_ERRORCODES Error { get; private set; }

        /// <summary>
        /// Builds the exception for a server message: the code whose name the message holds,
        /// else GENERAL_ERROR.
        /// </summary>
        public static RegSys4Exception GetRegSys4Error(string message)
        {
            REGSYS4_ERRORCODES error = REGSYS4_ERRORCODES.GENERAL_ERROR;
            if (message != null)
            {
                foreach (REGSYS4_ERRORCODES code in Enum.GetValues(typeof(REGSYS4_ERRORCODES)))
                {
                    if (message.IndexOf(code.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        error = code;
                    }
                }
            }
            return new RegSys4Exception(message, error);
        }
    }
}
