namespace Ralbevel.ApplicationAssembly
{
    using System.Windows;
    using System.Windows.Markup;
    using Ralbevel.Localization;

    /// <summary>
    /// Standards every dialog window gets before its content is built.
    /// </summary>
    internal static class Config
    {
        /// <summary>
        /// Gives the window the program's current language.
        /// </summary>
        public static void SetWindowStandards(Window window)
        {
            if (TranslationManager.Instance.CurrentLanguage != null)
                window.Language = XmlLanguage.GetLanguage(TranslationManager.Instance.CurrentLanguage.IetfLanguageTag);
        }
    }
}
