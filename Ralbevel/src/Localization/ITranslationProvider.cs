using System.Collections.Generic;
using System.Globalization;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Source of the translated texts and of the list of languages the program ships.
    /// </summary>
    public interface ITranslationProvider
    {
        object Translate(string key);

        IList<CultureInfo> Languages { get; }
    }
}
