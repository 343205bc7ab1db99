namespace Ralbevel.ApplicationAssembly.Properties
{
    /// <summary>
    /// Texts of the registration dialog's order answer.
    /// </summary>
    internal static class Resources
    {
        internal static string strRegistrationError
        {
            get { return "The registration could not be completed."; }
        }

        internal static string strRegistrationInfo
        {
            get { return "The registration was not accepted."; }
        }
    }
}
