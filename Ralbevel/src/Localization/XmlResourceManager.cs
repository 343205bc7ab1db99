/*
 * Serves per-culture XmlResourceSet objects, creating each on first request and caching it by
 * culture name in the inherited ResourceSets table; Dispose releases every cached set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Threading;
using Ralbevel.Localization.Properties;

namespace Ralbevel.Localization
{
  public sealed class XmlResourceManager : ResourceManager, IDisposable
  {
    public XmlResourceManager(string baseName, System.Reflection.Assembly assembly, Type usingResourceSet)
      : base(baseName, assembly, usingResourceSet)
    {
    }

    // Methods
    protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
    {
      if (culture == null)
        throw new ArgumentNullException(Resources.ExceptionCultureInfoNull);
      // An empty name, as the invariant culture has, is replaced by the current thread's UI
      // culture before lookup.
      if (string.IsNullOrEmpty(culture.Name))
        culture = Thread.CurrentThread.CurrentUICulture;
      // Only five-character names such as "en-US" get a new set; for any other uncached name the
      // lookup below returns null.
      if (culture.Name.Length == 5 && !ResourceSets.Contains(culture.Name))
      {
        if (createIfNotExists)
          ResourceSets.Add(culture.Name, new XmlResourceSet(culture));
      }

      return (XmlResourceSet) ResourceSets[culture.Name];
    }

    #region IDisposable Members

    public void Dispose()
    {
      ReleaseAllResources();
      GC.SuppressFinalize(this);
    }

    #endregion
  }
}
