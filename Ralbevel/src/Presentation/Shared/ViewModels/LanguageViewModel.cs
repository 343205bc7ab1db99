/*
 * Wraps the translation manager's language list in a bindable collection view, selects the current
 * language at construction, and writes every later selection change back to the manager as the new
 * current language.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using Ralbevel.Localization;

namespace Ralbevel.Presentation.Shared.ViewModels
{
    public class LanguageViewModel
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LanguageViewModel()
        {
            Languages = CollectionViewSource.GetDefaultView(TranslationManager.Instance.Languages);
            Languages.MoveCurrentTo(TranslationManager.Instance.CurrentLanguage);
            // The handler is attached after MoveCurrentTo, so setting the initial selection does
            // not write the language back to the manager.
            Languages.CurrentChanged += (s, e) =>
                TranslationManager.Instance.CurrentLanguage = (System.Globalization.CultureInfo)Languages.CurrentItem;
        }
        public ICollectionView Languages
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
    }
}
