/*
 * Builds a name-to-string table from XML resource documents for one culture and exposes it through
 * IResourceReader enumeration. The constructor first reads a built-in pack resource named after
 * the executing assembly and culture. It then reads a language file named after the entry assembly
 * and culture, whose values overwrite or add entries. In design mode that file is found through
 * two environment variables. Close and Dispose drop the table, so enumeration works only before
 * them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Resources;
using System.IO.Packaging;
using Ralbevel.Localization;
using Ralbevel.Exceptions;

namespace Ralbevel.Localization
{
	public sealed class XmlResourceReader: IResourceReader
	{
		private const string DesignTimeResourceFileVariable = "LOCALIZATION_RESOURCE_FILE";
		private const string DesignTimeLanguageDirVariable = "LOCALIZATION_LANGUAGE_DIR";
		private const string DefaultDesignTimeLanguageDir = @"C:\Languages";
		private const string InvariantResourceFile = "Resources.xaml";
		private const string ReferenceValuePrefix = "@";
		private const string MissingResourceMessage = "Resource {0} not found";

		public XmlResourceReader(CultureInfo cultureInfo)
		{
			// Created before loading because the design-mode early return leaves it empty rather
			// than null.
			_fileToResourceName = new Hashtable();
			_cultureInfo = cultureInfo;
			LoadResources(cultureInfo);
		}

		private void LoadResources(CultureInfo cultureInfo)
		{
			string entAssembly = Assembly.GetEntryAssembly().GetName().Name;
			string assembly = Assembly.GetExecutingAssembly().GetName().Name;
			string cultureName = cultureInfo.Name;

			// For entry assembly "App" and culture "de-DE" this gives "App.de-DE.xaml" under the
			// base directory's Languages folder.
			string localizedLanguageFile = entAssembly + "." + cultureName + ".xaml";
			string languageFilePath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Languages"), localizedLanguageFile);

			// Design-mode lookup order: the file named by the first variable, then the localized
			// file, then the invariant file, both in the variable's directory or the default one.
			if (TranslationManager.Instance.IsInDesignMode)
			{
				languageFilePath = Environment.GetEnvironmentVariable(DesignTimeResourceFileVariable);

				if (!File.Exists(languageFilePath))
				{
					string languageDirPath = Environment.GetEnvironmentVariable(DesignTimeLanguageDirVariable);

					if (string.IsNullOrEmpty(languageDirPath))
					{
						languageDirPath = DefaultDesignTimeLanguageDir;
					}

					languageFilePath = Path.Combine(languageDirPath, localizedLanguageFile);

					if (!File.Exists(languageFilePath))
					{
						languageFilePath = Path.Combine(languageDirPath, InvariantResourceFile);

						if (!File.Exists(languageFilePath))
						{
							// Returning here leaves the table empty and also skips the built-in
							// resource.
							return;
						}
					}
				}
			}

			Hashtable referencedResources = new Hashtable();
			XDocument parentResourceDocument = null;

			// accessing PackUriHelper registers the pack URI scheme
			string packScheme = PackUriHelper.UriSchemePack;

			string localizedResourceFile = assembly + "." + cultureName + ".xaml";

			//	try to load the built-in resource file
			Uri resourceLocator = new Uri("pack://application:,,,/" + assembly + ";component/Resources/" + localizedResourceFile);
			try
			{
				parentResourceDocument = LoadBuiltInResource(resourceLocator);
			}
			catch (IOException)
			{
				// GetResourceStream throws IOException for a missing resource; without WPF
				// (Mono) the built-in file cannot be read either.
				Trace.WriteLine(string.Format(MissingResourceMessage, resourceLocator.AbsolutePath));
			}

			if (parentResourceDocument != null)
			{
				foreach (XElement e in parentResourceDocument.Root.Descendants())
				{
					string s = e.Name.ToString();

					// The first element with a given name wins; later duplicates in the built-in
					// document are ignored.
					if (!_fileToResourceName.ContainsKey(s) && !referencedResources.ContainsKey(s))
					{
						// Values starting with the prefix are set aside and never added to the
						// table.
						if (e.Value.StartsWith(ReferenceValuePrefix))
						{
							referencedResources.Add(s, e.Value);
						}
						else
						{
							_fileToResourceName.Add(s, e.Value);
						}
					}
				}
			}

			// In design mode every path reaching this point found an existing file, so the
			// exception is raised only outside design mode.
			if (!File.Exists(languageFilePath))
			{
				throw new MissingComponentException(languageFilePath);
			}

			XDocument languageDocument = XDocument.Load(languageFilePath);

			foreach (XElement e in languageDocument.Root.Descendants())
			{
				// The element name is always the key; when attributes exist, each one's value
				// overwrites the last, so the final attribute wins.
				if (e.HasAttributes)
				{
					foreach (XAttribute attribute in e.Attributes())
					{
						string s = e.Name.ToString();

						if (_fileToResourceName.ContainsKey(s))
						{
							_fileToResourceName[s] = attribute.Value;
						}
						else
						{
							_fileToResourceName.Add(s, attribute.Value);
						}
					}
				}
				else
				{
					string s = e.Name.ToString();

					if (_fileToResourceName.ContainsKey(s))
					{
						// A language-file value replaces any built-in value of the same name, and
						// later duplicates in this file replace earlier ones.
						_fileToResourceName[s] = e.Value;
					}
					else
					{
						_fileToResourceName.Add(s, e.Value);
					}
				}
			}
		}

		/// <summary>
		/// Keeping the WPF calls in a separate non-inlined method means a failure to load those
		/// types surfaces at the call, where the caller's IOException handler can catch it.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static XDocument LoadBuiltInResource(Uri resourceLocator)
		{
			XDocument parentResourceDocument = null;
			StreamResourceInfo sri = Application.GetResourceStream(resourceLocator);

			// A null result is returned as null, and the caller then skips the built-in pass.
			if (sri != null)
			{
				Stream s = sri.Stream;

				if (s != null)
				{
					StreamReader r = new StreamReader(s);
					string inputResourceContent = r.ReadToEnd();
					parentResourceDocument = XDocument.Parse(inputResourceContent);
				}
			}
			else
			{
				Trace.WriteLine(string.Format(MissingResourceMessage, resourceLocator.AbsolutePath));
			}

			return parentResourceDocument;
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return _fileToResourceName.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Close()
		{
			Dispose();
		}

		public void Dispose()
		{
			// After this, GetEnumerator throws because the table is null.
			_fileToResourceName = null;
			_cultureInfo = null;
			GC.SuppressFinalize(this);
		}

		private Hashtable _fileToResourceName = null;
		private CultureInfo _cultureInfo = null;
	}
}
