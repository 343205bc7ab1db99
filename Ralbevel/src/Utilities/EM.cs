namespace Ralbevel.Utilities
{
    using Ralbevel.Localization;

    /// <summary>
    /// Short form of the translation lookup used by the dialogs.
    /// </summary>
    public static class EM
    {
        public static string GETLOC(string key)
        {
            return TranslationManager.Instance.GetString(key);
        }
    }
}
