/*
 * Gathers the product's identity from attributes on the entry assembly and, when present, from the
 * XML file settings\app.setup.file.info under the base directory. From these it derives a registry
 * key path and an application-data folder name, and it builds a TraceSource whose level and
 * optional file listener come from registry values. The singleton Instance does all of this once,
 * in a fixed order: versions and upgrade code, then paths, then the writable user key, then
 * tracing. The registry helpers, folder builders, help lookup, profile copy and GAC version check
 * all read the fields that constructor filled. A nested class creates shared data folders under
 * common application data and grants the built-in Users group Modify rights on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Xml;
using System.Globalization;
using Microsoft.Win32;

using Ralbevel.Exceptions;
using Ralbevel.Localization;

namespace Ralbevel.ApplicationUtils
{

    /// <summary>
    /// Only reachable through Instance, since the constructor is private, so every caller shares
    /// one set of product fields, one user registry key and one TraceSource.
    /// </summary>
    public class AppHelper
    {
        /// <summary>
        /// Built by the static initializer on first use of the type; an exception thrown by the
        /// constructor (for example MissingComponentException) surfaces to that first caller
        /// wrapped in a TypeInitializationException.
        /// </summary>
        public static readonly AppHelper Instance = new AppHelper();

        /// <summary>
        /// Each product field stays null when the entry assembly lacks the matching attribute.
        /// </summary>
        string ProductManufacturerField;
        /// <summary>
        /// Company name with a " (Debug)" suffix removed and trimmed, so "Foo (Debug)" becomes
        /// "Foo"; used as the first segment of every registry and data path.
        /// </summary>
        string manufacturerFolder;
        string ProductTitleField;
        string ProductIDField;
        
        string copyright;
        string productTrademark;
        /// <summary>
        /// Relative key path such as Software\Foo\MyApp, resolved under HKCU or HKLM by the
        /// registry helpers.
        /// </summary>
        string registryPath;
        /// <summary>
        /// Relative folder path; ApplicationDataPath and CommonApplicationDataPath put a
        /// special-folder root in front of it.
        /// </summary>
        string applicationdatapath;
        string productVersion;
        string setupVersion;
        /// <summary>
        /// Read from the setup file only; ProductCode returns it and the product-code settings
        /// layout requires it.
        /// </summary>
        string setupUpgradeCode;

        /// <summary>
        /// Writable HKCU key at registryPath; every write helper goes through it, while reads
        /// reopen keys under the requested roots.
        /// </summary>
        RegistryKey UserPath;
        
        TraceSource tracer;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        AppHelper()
        {
            AssemblyCompanyAttribute ac = (AssemblyCompanyAttribute)
                Attribute.GetCustomAttribute(
                        Assembly.GetEntryAssembly(),
                        typeof(AssemblyCompanyAttribute));
            if (ac != null)
            {
                ProductManufacturerField = ac.Company;
                // Relies on ac.Company being non-null whenever the attribute exists.
                manufacturerFolder = ac.Company.Replace(@" (Debug)", @"").Trim();
            }
            
            AssemblyTitleAttribute at = (AssemblyTitleAttribute)
                Attribute.GetCustomAttribute(
                        Assembly.GetEntryAssembly(),
                        typeof(AssemblyTitleAttribute));
            if (at != null)
            {
                ProductTitleField = at.Title;
            }


            AssemblyDescriptionAttribute ad = (AssemblyDescriptionAttribute)
                Attribute.GetCustomAttribute(
                        Assembly.GetEntryAssembly(),
                        typeof(AssemblyDescriptionAttribute));
            if (ad != null)
            {
                ProductIDField = ad.Description;
            }


            AssemblyCopyrightAttribute ar = (AssemblyCopyrightAttribute)
                Attribute.GetCustomAttribute(
                        Assembly.GetEntryAssembly(),
                        typeof(AssemblyCopyrightAttribute));
            if (ar != null)
            {
                copyright = ar.Copyright;
            }

            AssemblyTrademarkAttribute tm = (AssemblyTrademarkAttribute)
                Attribute.GetCustomAttribute(
                        Assembly.GetEntryAssembly(),
                        typeof(AssemblyTrademarkAttribute));
            if (tm != null)
            {
                productTrademark = tm.Trademark;
            }


            String baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // Relative to the application's base directory, so the file is found beside the
            // executable and not in the working directory.
            String configFilepath = Path.Combine(baseDirectory, @"settings\app.setup.file.info");

            if(File.Exists(configFilepath))
            {
                // use version info from application setup file, because assembly version attribute is static
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the loader does not fetch external DTDs or entities the
                    // file might reference.
                    doc.XmlResolver = null;
                    doc.Load(configFilepath);
                    // Each of the three values below is read in its own try, so a missing element
                    // loses only that value.
                    var root = doc.DocumentElement;
                    
                    if (root != null)
                    {
                        try
                        {
                            // SelectSingleNode returns null when the element is missing, so
                            // reading .InnerText throws and only this field stays null; the other two
                            // are still read.
                            productVersion = Convert.ToString(root.SelectSingleNode("/setup/product-version").InnerText);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(string.Format("Error while reading product version: {0}", ex.Message), "Ralbevel.ApplicationUtils.AppHelper");
                        }

                        try
                        {
                            setupVersion = Convert.ToString(root.SelectSingleNode("/setup/file-version").InnerText);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(string.Format("Error while reading file version: {0}", ex.Message), "Ralbevel.ApplicationUtils.AppHelper");
                        }

                        try
                        {
                            setupUpgradeCode = Convert.ToString(root.SelectSingleNode("/setup/upgrade-code").InnerText);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(string.Format("Error while reading upgrade code: {0}", ex.Message), "Ralbevel.ApplicationUtils.AppHelper");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A malformed or unreadable file lands here, leaving all three setup values
                    // null.
                    Trace.WriteLine(string.Format("Error while reading setup file: {0}", ex.Message), "Ralbevel.ApplicationUtils.AppHelper");
                }
            }
            else if (!DesignMode.IsInDesignMode(false))
            {
                // Reached only when the setup file is missing and the code is not running in a
                // designer.
                AssemblyEMRegSysVersionAttribute regsysversion = (AssemblyEMRegSysVersionAttribute)
                    Attribute.GetCustomAttribute(
                            Assembly.GetEntryAssembly(),
                            typeof(AssemblyEMRegSysVersionAttribute));

                // Only entry assemblies marked with the version-4 model treat the setup file as
                // mandatory; other models continue with null setup values.
                if (regsysversion != null && regsysversion.EMRegSysVersion == EMREGSYSMODEL.EMRegSysModelVersion4)
                {
                    throw new MissingComponentException(@"settings\app.setup.file.info", ActionType.OfferRepairAndOrUpdateFromBugreport);
                }
            }

            // Feature flags decide how the registry and data paths are made unique per product.
            USE_FEATURES[] flags = null;
            AssemblyUseFeaturesAttribute featureflags = (AssemblyUseFeaturesAttribute)
                Attribute.GetCustomAttribute(
                        Assembly.GetEntryAssembly(),
                        typeof(AssemblyUseFeaturesAttribute));

            // All flags are applied in order and each one overwrites both paths, so the last flag
            // in the array decides the layout.
            if (featureflags != null && featureflags.UseFeatures != null && featureflags.UseFeatures.Length > 0)
            {
                string title = null;
                flags = featureflags.UseFeatures;

                foreach (USE_FEATURES flag in flags)
                {
                    switch (flag)
                    {
                        case USE_FEATURES.USE_PRODUCTID_FOR_SETTINGS:
                            // Spaces are removed only in the ID-based layouts, e.g. title "My App"
                            // with ID "X1" gives Software\Foo\MyApp\X1 and Foo\MyApp\X1; the title
                            // attribute must be present here.
                            title = ProductTitleField.Replace(" ", "");
                            registryPath = String.Format(@"Software\{0}\{1}\{2}", manufacturerFolder, title, ProductID);
                            applicationdatapath = Path.Combine(manufacturerFolder, String.Format(@"{0}\{1}", title, ProductID));
                            break;

                        case USE_FEATURES.USE_PRODUCTCODE_FOR_SETTINGS:
                            title = ProductTitleField.Replace(" ", "");
                            // This layout cannot work without the upgrade code, so a setup file
                            // that is absent or lacks upgrade-code stops startup here.
                            if (String.IsNullOrWhiteSpace(setupUpgradeCode))
                            {
                                throw new MissingComponentException(@"settings\app.setup.file.info", ActionType.OfferRepairAndOrUpdateFromBugreport);
                            }
                            registryPath = String.Format(@"Software\{0}\{1}\{2}", manufacturerFolder, title, setupUpgradeCode);
                            applicationdatapath = Path.Combine(manufacturerFolder, String.Format(@"{0}\{1}", title, setupUpgradeCode));
                            break;

                        default:
                            // Any other flag value keeps the title with its spaces, matching the
                            // layout used when no flags are set.
                            registryPath = String.Format(@"Software\{0}\{1}", manufacturerFolder, ProductTitleField);
                            applicationdatapath = Path.Combine(manufacturerFolder, ProductTitleField);
                            break;
                    }
                }
            }
            else
            {
                // Without flags the layout is Software\<manufacturer>\<title>, e.g.
                // Software\Foo\My App.
                registryPath = String.Format(@"Software\{0}\{1}", manufacturerFolder, ProductTitleField);
                applicationdatapath = Path.Combine(manufacturerFolder, ProductTitleField);
            }

            // Opened writable because the write helpers use this key directly; a missing key is
            // created, so later writes need no existence check.
            UserPath = Registry.CurrentUser.OpenSubKey(registryPath, true);
            if (UserPath == null)
            {
                UserPath = Registry.CurrentUser.CreateSubKey(registryPath);
            }

            // Must come after registryPath is set, because the read helper builds its key location
            // from it. HKLM is tried before HKCU, and the first root holding a DWord wins; with
            // none, the level is Error.
            var tracelevel = GetRegistryInt("trace", "traceLevel", (int)SourceLevels.Error, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            // The source is named after the product title, so listeners configured for that name
            // elsewhere can bind to it.
            tracer = new TraceSource(ProductTitle, (SourceLevels)tracelevel);

            // An optional log file path, looked up with the same HKLM-then-HKCU order.
            String cloudpath = GetRegistryString("trace", "cloudpath", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

            if (!StringExtensionsClass.IsNullOrWhiteSpace(cloudpath))
            {
                if (cloudpath.Contains("%"))
                {
                    // Allows values such as %TEMP%\app.log; strings without '%' are used
                    // unchanged.
                    cloudpath = Environment.ExpandEnvironmentVariables(cloudpath);
                }

                TextWriterTraceListener traceListener = new TextWriterTraceListener(cloudpath);

                // When no DWord is stored, each line carries date-time, timestamp, process ID and
                // thread ID.
                var traceoutputoptions = GetRegistryInt("trace", "traceOutputOptions", (int)(TraceOptions.DateTime | TraceOptions.Timestamp | TraceOptions.ProcessId | TraceOptions.ThreadId), new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

                traceListener.TraceOutputOptions = (TraceOptions)traceoutputoptions;

                // The file listener is attached only to this TraceSource; static Trace.WriteLine
                // calls do not go to the file.
                tracer.Listeners.Add(traceListener);
            }

            // set autoflush
            Trace.AutoFlush = true;

            // Written after the listener is attached, so when a file path is configured the start
            // message appears in it, subject to the trace level.
            tracer.TraceEvent(TraceEventType.Information, 0, ProductTitle + " started");
        }
        
        #region EM Tracing

        /// <remarks>
        /// TraceSource-Instanz, für die Verfolgung des Quellcodes der Anwendung.
        /// </remarks>
        public TraceSource Tracer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return tracer; }
        }

        /// <summary>
        /// Creates a new Logger on each access; all of them wrap the same shared TraceSource.
        /// </summary>
        public Logger Logger { get { return new Logger(Tracer); } }

        /// <summary>
        /// Event ID is always 0; the source's level decides whether the message is written.
        /// </summary>
        public void WriteToLog(TraceEventType eventType, string message) { Tracer.TraceEvent(eventType, 0, message); }
        #endregion EM Tracing
        
        #region Product Information

        public string ProductTitle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProductTitleField; }
        }

        /// <summary>
        /// Another name for SetupUpgradeCode, so it is null without a setup file.
        /// </summary>
        public string ProductCode { get { return SetupUpgradeCode; } }

        public string ProductID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProductIDField; }
        }

        public string ProductManufacturer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProductManufacturerField; }
        }

        public string ProductCopyright
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return copyright; }
        }

        public string ProductTrademark
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return productTrademark; }
        }

        /// <summary>
        /// Comes from the setup file only, so it is null when that file is missing or lacks
        /// product-version.
        /// </summary>
        public string ProductVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return productVersion; }
        }

        public string SetupVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return setupVersion; }
        }

        public string SetupUpgradeCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return setupUpgradeCode; }
        }

        public string RegistryPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return registryPath; }
        }

        /// <summary>
        /// Roaming per-user application data joined with the relative folder, e.g.
        /// ...\AppData\Roaming\Foo\My App.
        /// </summary>
        public string ApplicationDataPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), applicationdatapath); }
        }

        /// <summary>
        /// Same relative folder under the machine-wide application data root.
        /// </summary>
        public string CommonApplicationDataPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), applicationdatapath); }
        }

        /// <summary>
        /// Per-user variant; see BuildProgramDataFolder for how the folder path is assembled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUserProgramDataFolder(string subfolder = null, bool create = false)
        {
            return BuildProgramDataFolder(Environment.SpecialFolder.ApplicationData, subfolder, create);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCommonProgramDataFolder(string subfolder = null, bool create = false)
        {
            return BuildProgramDataFolder(Environment.SpecialFolder.CommonApplicationData, subfolder, create);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCommonVideoFolder(string subfolder = null, bool create = false)
        {
            // Fallback used when the shell folders key has no "Video" value.
            string personalpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Videos\Captures");
            RegistryKey personalKey = Registry.CurrentUser;
            // CreateSubKey opens the key with write access and creates it if it is missing, so the
            // read below always has a key to query.
            personalKey = personalKey.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders");

            using (personalKey)
            {
                // GetValue without options expands an expandable string, so values such as
                // %USERPROFILE%\Videos come back as real paths.
                return personalKey.GetValue("Video", personalpath) as string;
            }
        }

        /// <summary>
        /// Repeats the constructor's flag logic against a chosen special folder, reading the
        /// feature attribute again on every call; unlike the constructor, the product-code case
        /// does not throw when the upgrade code is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string BuildProgramDataFolder(Environment.SpecialFolder folder, string subfolder = null, bool create = false)
        {
            string appdatapath = null;

            appdatapath = Path.Combine(Environment.GetFolderPath(folder), manufacturerFolder);

            AssemblyUseFeaturesAttribute attr = (AssemblyUseFeaturesAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyUseFeaturesAttribute));
            if (attr != null && attr.UseFeatures != null && attr.UseFeatures.Length > 0)
            {
                USE_FEATURES[] flags = attr.UseFeatures;
                foreach (USE_FEATURES flag in flags)
                {
                    switch (flag)
                    {
                        case USE_FEATURES.USE_PRODUCTID_FOR_SETTINGS:
                            appdatapath = Path.Combine(appdatapath, String.Format(@"{0}\{1}", ProductTitleField.Replace(" ", ""), ProductID));
                            break;

                        case USE_FEATURES.USE_PRODUCTCODE_FOR_SETTINGS:
                            appdatapath = Path.Combine(appdatapath, String.Format(@"{0}\{1}", ProductTitleField.Replace(" ", ""), setupUpgradeCode));
                            break;

                        default:
                            appdatapath = Path.Combine(appdatapath, ProductTitleField);
                            break;
                    }
                }
            }
            else
            {
                appdatapath = Path.Combine(appdatapath, ProductTitleField);
            }

            // An empty or whitespace subfolder is ignored, so the product folder itself is
            // returned.
            if (!StringExtensionsClass.IsNullOrWhiteSpace(subfolder))
            {
                appdatapath = Path.Combine(appdatapath, subfolder);
            }

            if (create)
            {
                // CreateDirectory also creates any missing parent folders, such as the
                // manufacturer folder.
                if (!Directory.Exists(appdatapath))
                {
                    Directory.CreateDirectory(appdatapath);
                }
            }
            return appdatapath;
        }
        #endregion Product Information

        #region Registry Access

        /// <summary>
        /// Tries each root in turn under registryPath\section. A root counts only when the value
        /// exists, is non-null and has the requested kind. Otherwise the loop moves on, and res
        /// keeps the last value it read, even one of the wrong kind.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        object ReadFromRegistryAtSpecificLocation(string section, string key, RegistryValueKind kind, object defaultValue = null, RegistryKey[] registryRoots = null)
        {
            object res = null;

            if(registryRoots == null || registryRoots.Length == 0)
            {
                // Without explicit roots, only HKCU is searched.
                registryRoots = new RegistryKey[] { Registry.CurrentUser };
            }

            // Path.Combine joins with a backslash, which is also the registry path separator.
            string location = Path.Combine(registryPath, section);

            foreach (var registryRoot in registryRoots)
            {
                try
                {
                    // Opened read-only; OpenSubKey returns null when the key is missing in this
                    // root, and that root is skipped.
                    using (RegistryKey subKey = registryRoot.OpenSubKey(location))
                    {
                        // Checking the name first keeps the default out of res when the value is
                        // absent, so the next root still gets its turn.
                        if (subKey != null && Array.IndexOf<string>(subKey.GetValueNames(), key) >= 0)
                        {
                            res = subKey.GetValue(key, defaultValue);

                            if (res != null)
                            {
                                if (subKey.GetValueKind(key) == kind)
                                {
                                    // Stops at the first root whose value has the expected kind;
                                    // with HKLM before HKCU, machine settings take precedence.
                                    break;
                                }

                                Trace.WriteLine("unexpected registry value kind, using fallback.", "registry key " + Path.Combine(location, key));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one root, such as denied access, is logged and the next root is
                    // still tried.
                    Trace.WriteLine(ex.Message, "registry key " + Path.Combine(location, key));
                }
            }

            if (res == null)
            {
                // Reached when no root held the value, or every value read was null.
                res = defaultValue;
            }

            return res;
        }

        /// <summary>
        /// Always writes under HKCU through UserPath, whatever roots the read helpers searched; a
        /// null section becomes an empty subkey name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void WriteToRegistryAtSpecificLocation(string section, string key, RegistryValueKind kind, object value)
        {
            try
            {
                using (RegistryKey t = UserPath.CreateSubKey(section ?? ""))
                {
                    t.SetValue(key, value, kind);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers cannot tell whether a write
                // succeeded.
                Trace.WriteLine(String.Format("Error while accessing - Write({1}, {2}) - {0}", ex.Message, key, value), "Ralbevel.ApplicationUtils.AppHelper");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public String[] GetRegistryMultiString(string section, string key, string defaultValue = null)
        {
            // Reads HKCU only; a missing value comes back as null, because the string default does
            // not cast to String[].
            return ReadFromRegistryAtSpecificLocation(section, key, RegistryValueKind.MultiString, defaultValue) as String[];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExistsInRegistryMultiString(string section, string key, string value)
        {
            String [] ret = GetRegistryMultiString(section, key);
            if (ret == null) return false;
            // Sorts the returned copy in place, because BinarySearch needs sorted input; both use
            // the default string comparer, so they agree.
            Array.Sort(ret);
            int idx = Array.BinarySearch(ret, value);
            return (idx >= 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddRegistryMultiString(string section, string key, string value)
        {
            // Only adds the value when it is absent, so the stored list never gains a duplicate
            // through this method.
            String[] arr = GetRegistryMultiString(section, key);
            if (arr == null)
            {
                arr = new String[1];
                arr[0] = value;
            }
            else
            {
                // The written array is the sorted old list plus the new value at the end, e.g.
                // {"b","a"} plus "0" is stored as {"a","b","0"}.
                Array.Sort(arr);
                if (Array.BinarySearch(arr, value) >= 0)
                {
                    return;
                }
                Array.Resize(ref arr, arr.Length + 1);
                arr[arr.Length - 1] = value;
            }
            WriteToRegistryAtSpecificLocation(section, key, RegistryValueKind.MultiString, arr);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetRegistryString(string section, string key, string defaultValue = null, params RegistryKey[] registryRoots)
        {
            // Unlike the multi-string and int setters, callers may pass roots here to read
            // machine-wide values first.
            return ReadFromRegistryAtSpecificLocation(section, key, RegistryValueKind.String, defaultValue, registryRoots) as String;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRegistryString(string section, string key, string value)
        {
            WriteToRegistryAtSpecificLocation(section, key, RegistryValueKind.String, value);
        }

        /// <summary>
        /// Same as SetRegistryString: writes a String value under HKCU.
        /// </summary>
        public void WriteRegistryValue(string section, string key, string value) { SetRegistryString(section, key, value); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetRegistryInt(string section, string key, int defaultValue = 0, RegistryKey[] registryRoots = null)
        {
            // A value of another kind in every root (the last one read comes back) gives the
            // default, as the trace's "using fallback" says.
            object value = ReadFromRegistryAtSpecificLocation(section, key, RegistryValueKind.DWord, defaultValue, registryRoots);
            // A DWord reads back as a boxed int; any other result falls back to the default.
            return value is int ? (int)value : defaultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRegistryInt(string section, string key, int value)
        {
            // Writes a DWord under HKCU, which GetRegistryInt reads back as an int.
            WriteToRegistryAtSpecificLocation(section, key, RegistryValueKind.DWord, value);
        }
        #endregion Registry Access

        #region Misc
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string RemoveInvalidFileNameChars(string fileName)
        {
            // The invalid characters are removed, not replaced, e.g. "a:b?.txt" becomes "ab.txt".
            char[] invalidchars = Path.GetInvalidFileNameChars();
            foreach (char invalidchar in invalidchars)
            {
                fileName = fileName.Replace(invalidchar.ToString(), "");
            }
            return fileName;
        }

        /// <summary>
        /// Chooses the help file with extension file in path under the base directory, falling back
        /// to the base directory itself when that folder is missing. Returns an empty string when
        /// nothing fits.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string CompareCultures(CultureInfo cultureinfo, string path, string file)
        {
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            DirectoryInfo directoryinfo = new DirectoryInfo(path);

            if (!directoryinfo.Exists)
            {
                path = AppDomain.CurrentDomain.BaseDirectory;
                directoryinfo = new DirectoryInfo(path);
            }

            string language = null;
            bool culturegiven = false;

            // A translated "strHelpLanguage" entry other than blank or "auto" overrides the
            // culture passed in.
            string helplanguage = TranslationManager.Instance.GetString("strHelpLanguage");
            if (!StringExtensionsClass.IsNullOrWhiteSpace(helplanguage) && String.Compare(helplanguage, "auto") != 0)
            {
                try
                {
                    cultureinfo = new CultureInfo(helplanguage);
                }
                catch (Exception ex)
                {
                    // An unknown culture name is logged and the culture passed in is kept.
                    Trace.WriteLine(String.Format("Unexpected Exception {0}", ex.Message), "Ralbevel.ApplicationUtils.AppHelper");
                }
            }

            // Once any culture is set, the result must name it; only a null culture lets the
            // current UI culture pick the file loosely.
            if (cultureinfo != null)
            {
                culturegiven = true;
                language = cultureinfo.Name;
            }
            else
            {
                language = CultureInfo.CurrentUICulture.Name;
            }

            // e.g. help.de-DE.chm
            String destfile = Path.Combine(path, Assembly.GetEntryAssembly().GetName().Name + "." + language + "." + file);

            // When the exact name is missing, the directory is scanned. The first match is the
            // fallback, a name with "default" replaces it, and a name containing the language wins
            // and ends the scan. With A.default.chm and A.fr-FR.chm and language de-DE,
            // A.default.chm is chosen.
            if (!File.Exists(destfile))
            {
                destfile = null;
                FileInfo[] fileinfo = directoryinfo.GetFiles("*." + file);

                if (fileinfo.Length <= 0)
                {
                    return string.Empty;
                }

                destfile = fileinfo[0].FullName;
                foreach (FileInfo file1 in fileinfo)
                {
                    if (file1.Name.Contains("default"))
                    {
                        destfile = file1.FullName;
                    }

                    if (file1.Name.Contains(language))
                    {
                        destfile = file1.FullName;
                        break;
                    }
                }
            }

            // With a given culture de-DE and only A.default.chm found, this returns empty, so
            // CallHelp moves on to a PDF.
            if (culturegiven && !destfile.Contains(cultureinfo.Name))
            {
                return string.Empty;
            }

            return destfile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallHelp(CultureInfo cultureinfo, string helpDirectory = "Help")
        {
            // Compiled help is preferred, and a PDF is tried only when no fitting .chm exists.
            string destfile = CompareCultures(cultureinfo, helpDirectory, "chm");

            if (StringExtensionsClass.IsNullOrWhiteSpace(destfile))
            {
                destfile = CompareCultures(cultureinfo, helpDirectory, "pdf");
            }

            try
            {
                if (StringExtensionsClass.IsNullOrWhiteSpace(destfile))
                {
                    throw new MissingComponentException(String.Format(TranslationManager.Instance.GetString("strExceptionMissingComponentHint"), Assembly.GetEntryAssembly().GetName().Name + ".chm"));
                }
                else if (File.Exists(destfile))
                {
                    // Hands the file path to Process.Start, so the viewer registered for the
                    // extension opens it.
                    Process process = new Process();
                    process.StartInfo.FileName = destfile;
                    process.Start();
                }
                else
                {
                    throw new MissingComponentException(String.Format(TranslationManager.Instance.GetString("strExceptionMissingComponentHint"), destfile));
                }
            }

            catch (Exception ex)
            {
                // Every failure, including missing help, ends in a message box owned by the main
                // window and titled with the executing assembly's name.
                MessageBox.Show(Application.Current.MainWindow, ex.Message, Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region Update User Profiles
        /// <summary>
        /// Creates the target folder, copies each file only when the source is newer, then recurses
        /// into subfolders. A missing target file reports the earliest possible file time, so it is
        /// copied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void CopyDirectoryRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                if (!Directory.Exists(target.FullName))
                {
                    Directory.CreateDirectory(target.FullName);
                }

                // copy file with LastWriteTimeUTC check
                foreach (FileInfo sourcefile in source.GetFiles())
                {
                    FileInfo targetfile = new FileInfo(Path.Combine(target.ToString(), sourcefile.Name));
                    if (sourcefile.LastWriteTimeUtc > targetfile.LastWriteTimeUtc)
                    {
                        sourcefile.CopyTo(targetfile.FullName, true);
                    }
                }

                foreach (DirectoryInfo sourcesubdir in source.GetDirectories())
                {
                    // CreateSubdirectory returns an existing folder as well, so repeated runs do
                    // not fail here.
                    DirectoryInfo targetsubdir = target.CreateSubdirectory(sourcesubdir.Name);
                    CopyDirectoryRecursively(sourcesubdir, targetsubdir);
                }
            }
            catch (IOException ex)
            {
                // Only IO errors are logged before being rethrown; other exceptions pass up
                // unlogged.
                Trace.WriteLine(String.Format("Error while copying directory {0}", ex.Message), "Ralbevel.ApplicationUtils.AppHelper");
                throw;
            }
        }

        /// <remarks>
        /// copies the shared profile data from the common program data folder
        /// into the user's program data folder.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int UpdateUserProfilesFolder(string sProfileDir)
        {
            DirectoryInfo sourcedir;
            DirectoryInfo destdir;

            // Copies from the machine-wide data folder into the roaming user folder, both ending
            // in sProfileDir.
            sourcedir = new DirectoryInfo(Path.Combine(Instance.CommonApplicationDataPath, sProfileDir));
            destdir = new DirectoryInfo(Path.Combine(Instance.ApplicationDataPath, sProfileDir));

            try
            {
                CopyDirectoryRecursively(sourcedir, destdir);
                // Returns 0 on success; -1 on any IOException, including a missing source folder,
                // which throws DirectoryNotFoundException; -2 on any other exception, for example
                // access denied.
                return (0);
            }
            catch (IOException)
            {
                return (-1);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Unexpected Exception {0}", ex.Message), "Ralbevel.ApplicationUtils.AppHelper");
                return (-2);
            }
        }
        #endregion

        #region GAC Version
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Version GetGACVersion(string assemblyname)
        {
            var version = new Version(0, 0, 0, 0);
            AppDomain appdomain = null;
            
            try
            { 
                try
                {
                    AppDomainSetup setup = new AppDomainSetup();
                    // The temporary domain uses the current working directory as its base and
                    // reuses this process's configuration file, so binding redirects still apply.
                    setup.ApplicationBase = Environment.CurrentDirectory;
                    setup.DisallowBindingRedirects = false;
                    setup.DisallowCodeDownload = true;
                    setup.SandboxInterop = true;
                    // copy calling machine's configuration file.
                    setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

                    appdomain = AppDomain.CreateDomain("EvalAssemblyDomain", null, setup);
                    Assembly assembly = appdomain.Load(assemblyname);

                    var fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
                    Trace.WriteLine(fvi.FileVersion.ToString() + " / " + fvi.FileDescription + " / ");

                    version = new Version(fvi.FileVersion);
                }
                catch(Exception ex)
                {
                    AppHelper.Instance.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0x22B4, ex.Message);
                }
            }
            finally
            {
                if(appdomain != null)
                {
                    // Unloaded in finally, so the temporary domain is released whether or not
                    // loading succeeded.
                    AppDomain.Unload(appdomain);
                }
            }
            return version;
        }
        #endregion
        
        /// <summary>
        /// Building an instance creates the company and application folders at once, with access
        /// rights set only when a folder is newly created.
        /// </summary>
        public class CommonApplicationData
        {
            string applicationfolder;
            string companyfolder;
            /// <summary>
            /// Computed once per process and shared by all instances.
            /// </summary>
            static readonly string commonapplicationdatafolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            /// <summary>
            /// Same as the three-argument form with allUsers false: no inheritable rights on the
            /// application folder.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public CommonApplicationData(string companyFolder, string applicationFolder)
                : this(companyFolder, applicationFolder, false)
            {
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            public CommonApplicationData(string companyFolder, string applicationFolder, bool allUsers)
            {
                applicationfolder = applicationFolder;
                companyfolder = companyFolder;
                
                // Create company and product folders, allow users to create sub folders & files with modify access
                SetupCommonApplicationDataFolder(allUsers);
            }

            public string ApplicationFolderPath
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return Path.Combine(CompanyFolderPath, applicationfolder); }
            }

            public string CompanyFolderPath
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return Path.Combine(commonapplicationdatafolder, companyfolder); }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void SetupCommonApplicationDataFolder(bool allUsers)
            {
                // Built from the well-known SID, so the built-in Users group is found whatever the
                // system's display language.
                SecurityIdentifier usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

                // Create Company Folder (if doesn't exist)
                if (!Directory.Exists(CompanyFolderPath))
                {
                    DirectoryInfo dirInfo = Directory.CreateDirectory(CompanyFolderPath);
                    DirectorySecurity securityRules = dirInfo.GetAccessControl();
                    // With no inheritance flags, Users get Modify on the company folder itself
                    // only, not on anything created inside it.
                    AccessRule accessRule = new FileSystemAccessRule(
                        usersSid,
                        FileSystemRights.Modify,
                        AccessControlType.Allow);
                    bool modified;
                    securityRules.ModifyAccessRule(AccessControlModification.Add, accessRule, out modified);
                    dirInfo.SetAccessControl(securityRules);
                }

                // Create Application Folder alongside Company folder (if doesn't exist)
                if (!Directory.Exists(ApplicationFolderPath))
                {
                    DirectoryInfo dirInfo = Directory.CreateDirectory(ApplicationFolderPath);

                    if (allUsers)
                    {
                        DirectorySecurity securityRules = dirInfo.GetAccessControl();

                        // With ContainerInherit, ObjectInherit and InheritOnly, the Modify right
                        // reaches only the files and subfolders created later, not the application
                        // folder itself.
                        AccessRule accessRule = new FileSystemAccessRule(
                            usersSid,
                            FileSystemRights.Modify,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.InheritOnly,
                            AccessControlType.Allow);

                        bool modified;
                        securityRules.ModifyAccessRule(AccessControlModification.Add, accessRule, out modified);
                        dirInfo.SetAccessControl(securityRules);
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                // Returns the full application folder path, e.g.
                // <CommonApplicationData>\<company>\<application>.
                return ApplicationFolderPath;
            }
        }
    }
}
