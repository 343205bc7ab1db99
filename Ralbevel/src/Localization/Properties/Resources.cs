namespace Ralbevel.Localization.Properties
{
    /// <summary>
    /// Fixed texts of the localization classes.
    /// </summary>
    internal static class Resources
    {
        /// <summary>Culture listed in the designer, where no Localization files are read.</summary>
        internal static string XMLPrefix
        {
            get { return "en-US"; }
        }

        /// <summary>{0} = the program folder that has no Localization folder.</summary>
        internal static string DirectoryNotFoundEx
        {
            get { return "The Localization folder was not found in {0}."; }
        }

        /// <summary>Attribute of a Localization file's root element that holds its culture name.</summary>
        internal static string LANG_attribute
        {
            get { return "language"; }
        }

        /// <summary>Parameter name reported when no culture is given.</summary>
        internal static string ExceptionCultureInfoNull
        {
            get { return "culture"; }
        }
    }
}
