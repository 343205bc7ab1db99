/*
 * Holds one culture's resources, read through an XmlResourceReader built for that culture;
 * GetDefaultReader reports that same reader type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using Ralbevel.Localization.Properties;

namespace Ralbevel.Localization
{
  public class XmlResourceSet : ResourceSet
  {
    public XmlResourceSet(System.Globalization.CultureInfo c)
      : base(new XmlResourceReader(c))
    {
    }

    // Methods

    public override Type GetDefaultReader()
    {
      return typeof (XmlResourceReader);
    }
  }
}
