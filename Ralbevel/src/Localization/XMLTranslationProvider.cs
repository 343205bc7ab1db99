/*
 * Discovers the application's available UI languages from XML files in a Localization folder next
 * to the executable, and serves translated strings through an XML-backed resource manager. The
 * constructor creates the resource manager and then scans the folder for files named after the
 * entry assembly followed by an underscore suffix. Each file's language attribute must be a known
 * culture and must match the five characters after the last underscore in the file name; files
 * that fail either check are traced and skipped. A missing folder or a folder with no matching
 * files throws MissingComponentException. In design mode no files are scanned and a single culture
 * taken from resources is used instead.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml;
using Ralbevel.Exceptions;

namespace Ralbevel.Localization
{
    #region XMLTranslationProvider

    public class XMLTranslationProvider : ITranslationProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XMLTranslationProvider(string baseName, Assembly assembly)
        {
            resourceManager = new XmlResourceManager(baseName, assembly, typeof(XmlResourceSet));
            ParseLanguages();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseLanguages()
        {
            // The lock is static, so a parse in any instance waits for parses in all other
            // instances, even though each instance keeps its own list.
            lock (mLockRoot)
            {
                // The list is cleared first so that a repeated parse does not add duplicate
                // cultures.
                languages.Clear();
                // In the designer no files are read, and the list holds one culture built from a
                // resource string.
                if (Ralbevel.ApplicationUtils.DesignMode.IsInDesignMode(true))
                {
                    languages.Add(new System.Globalization.CultureInfo(global::Ralbevel.Localization.Properties.Resources.XMLPrefix));
                    return;
                }
                var sLocalizationDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization");
                var di = new DirectoryInfo(sLocalizationDir);
                if (!di.Exists)
                {
                    var sMsg = string.Format(Properties.Resources.DirectoryNotFoundEx, AppDomain.CurrentDomain.BaseDirectory);
                    Trace.WriteLine(sMsg);
                    throw new MissingComponentException(di.FullName, ActionType.OfferRepairAndOrUpdateFromBugreport);

                }
                // The pattern matches names such as App_de-DE.xml when the entry assembly is named
                // App.
                var files = di.GetFiles(Assembly.GetEntryAssembly().GetName().Name + "_*xml");
                if (files.Length == 0)
                {
                    Trace.WriteLine("No localization files found.", AppDomain.CurrentDomain.BaseDirectory);
                    throw new MissingComponentException("No localization files found.", ActionType.OfferRepairAndOrUpdateFromBugreport);
                }

                foreach (var fi in files)
                {
                    var xmlDoc = new XmlDocument();
                    // With no resolver set, external DTDs or entities that the file references are
                    // not fetched.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(fi.FullName);

                    var xmlAttr = xmlDoc.DocumentElement.Attributes[global::Ralbevel.Localization.Properties.Resources.LANG_attribute];
                    var sXMLLanguage = xmlAttr.Value;
                    var sFileName = fi.Name;
                    // This takes exactly five characters after the last underscore, so
                    // App_de-DE.xml gives de-DE.
                    var sFileLanguage = sFileName.Substring(sFileName.LastIndexOf("_") + 1, 5);
                    if (!System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures).Any(c => c.Name.Equals(sXMLLanguage)))
                    {
                        Trace.WriteLine("Language " + sXMLLanguage + " is not a valid culture: " + fi.FullName);
                        continue;
                    }

                    // The comparison ignores case, so App_DE-de.xml with a language attribute of
                    // de-DE is accepted.
                    if (string.Compare(sFileLanguage, sXMLLanguage, true) != 0)
                    {
                        Trace.WriteLine("Language " + sXMLLanguage + " does not match the file name: " + fi.FullName);
                        continue;
                    }

                    languages.Add(new System.Globalization.CultureInfo(sXMLLanguage));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Translate(string key)
        {
            return resourceManager.GetString(key);
        }

        /// <summary>
        /// This returns the live list rather than a copy, so callers see the provider's own
        /// collection.
        /// </summary>
        public System.Collections.Generic.IList<System.Globalization.CultureInfo> Languages
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return languages; }
        }

        private readonly XmlResourceManager resourceManager;
        private static readonly object mLockRoot = new object();
        
        private System.Collections.Generic.List<System.Globalization.CultureInfo> languages = new System.Collections.Generic.List<System.Globalization.CultureInfo>();
    }

    #endregion

}
