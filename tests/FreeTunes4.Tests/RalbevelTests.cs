/*
 * Gives Ralbevel a program to read from inside the test host, then tests Ralbevel's parts against
 * it: AppHelper's program facts and registry, TranslationManager, the RegSys and RegSys4 licence
 * checks, UpdateInfo, EMRegSysWrapper's notifiers and the string extensions. Ensure must run
 * before the first use of AppHelper or TranslationManager; every test class that touches them
 * calls it in its constructor. With no licence server reachable, RegSys and RegSys4 are checked in
 * their refused state. Scripted answers come from ScriptedServer, put into a RegSys by reflection.
 * The notifier test runs its calls on UiThreadContext, so that BackgroundWorker's completion
 * events come back to one thread the test pumps.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Threading;
using EMRegSysLib;
using Microsoft.Win32;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Ralbevel.Registration;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;
using Xunit;

/// <summary>
/// Ralbevel reads the program's facts from the entry assembly, which the test host lacks. Ensure
/// gives this app domain one (an empty program named RalbevelTestHost with the attributes the
/// program carries), the language files Ralbevel ships under that name, and the setup file at
/// the name Ralbevel asks for. Call it before Ralbevel's AppHelper or TranslationManager is used.
/// </summary>
public static class RalbevelTestHost
{
    /// <summary>
    /// The title names the built assembly and the copied language files, and the asserts check
    /// AppHelper's title, ID and registry path against these constants.
    /// </summary>
    public const string Title = "RalbevelTestHost";
    public const string Company = "Ralbevel Tests";
    public const string ProductId = "RALBEVELTESTS";
    /// <summary>
    /// Serialises Ensure calls from test classes that run in parallel.
    /// </summary>
    static readonly object gate = new object();

    public static void Ensure()
    {
        lock (gate)
        {
            // Once a program runs, or after the first Ensure, the entry assembly is set and
            // nothing more is done, so repeated calls are cheap.
            if (Assembly.GetEntryAssembly() != null)
                return;
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Ralbevel looks up language files by program title, so the shipped English files are
            // copied under RalbevelTestHost's name.
            Copy(Path.Combine(dir, "Localization", "FreeTunes4_en-US.xml"), Path.Combine(dir, "Localization", Title + "_en-US.xml"));
            Copy(Path.Combine(dir, "Languages", "FreeTunes4.en-US.xaml"), Path.Combine(dir, "Languages", Title + ".en-US.xaml"));
            // AppHelper asks for settings\app.setup.file.info; off Windows that is one file name.
            Copy(Path.Combine(dir, "settings", "app.setup.file.info"), Path.Combine(dir, @"settings\app.setup.file.info"));

            // Save access is needed because ExecuteAssembly runs the program from a file on disk
            // in dir.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(Title), AssemblyBuilderAccess.Save, dir);
            Attribute(builder, typeof(AssemblyCompanyAttribute), Company);
            Attribute(builder, typeof(AssemblyTitleAttribute), Title);
            // The description holds the product ID; the AppHelper test expects ProductID to equal
            // ProductId.
            Attribute(builder, typeof(AssemblyDescriptionAttribute), ProductId);
            Attribute(builder, typeof(NeutralResourcesLanguageAttribute), "en-US");
            // The module's file name must match the name given to Save.
            var module = builder.DefineDynamicModule(Title + ".exe", Title + ".exe");
            // Abstract and sealed make a static class whose Main only returns, so executing the
            // program has no effect beyond setting the entry assembly.
            var type = module.DefineType("Program", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            // Without an entry point ExecuteAssembly could not run the saved file.
            builder.SetEntryPoint(main);
            string exe = Path.Combine(dir, Title + ".exe");
            // An exe left behind by an earlier run is deleted before Save writes the new one.
            if (File.Exists(exe))
                File.Delete(exe);
            builder.Save(Title + ".exe");
            // Running a program makes it this domain's entry assembly.
            AppDomain.CurrentDomain.ExecuteAssembly(exe);
        }
    }

    static void Copy(string from, string to)
    {
        // On Windows the backslashed name resolves to the same file, so from equals to and the
        // copy is skipped, because File.Copy onto itself throws.
        if (from != to)
            File.Copy(from, to, true);
    }

    static void Attribute(AssemblyBuilder builder, Type attribute, string value)
    {
        // Each attribute is built from its single-string constructor with the given value.
        builder.SetCustomAttribute(new CustomAttributeBuilder(attribute.GetConstructor(new[] { typeof(string) }), new object[] { value }));
    }
}

public class RalbevelTests
{
    public RalbevelTests()
    {
        RalbevelTestHost.Ensure();
    }

    /// <summary>A licence server that refuses, with the update info and the key answer the test sets.</summary>
    class ScriptedServer : IEMRegSys7
    {
        /// <summary>
        /// RegisterProduct returns Key for every serial, so each test decides the answer that
        /// CheckKey sees.
        /// </summary>
        public double Key;
        public string UpdateXml = "<Update />";
        /// <summary>
        /// Every state, day count and flag answers 0 or an empty string, so the server grants
        /// nothing.
        /// </summary>
        public double GetProductStateEx(ref string pid, int demoFree, int demoReg) { return 0; }
        public double GetRemainingUpdateDays(ref string pid) { return 0; }
        public int GetMaxDemoDays(ref string pid, int demoFree) { return demoFree; }
        public int GetProductRemainigDemoDays(ref string pid, int demoFree, int demoReg) { return 0; }
        public double RegisterProduct(ref string serial, ref string pid) { return Key; }
        public string GetUpdateURL(ref string pid) { return ""; }
        public string RequestService(ref string pid, ERequestType type) { return ""; }
        public double GetFeatureFlags(ref string pid) { return 0; }
        /// <summary>
        /// The only non-empty answer the server gives; UpdateXml defaults to an empty Update
        /// element, meaning no update is offered.
        /// </summary>
        public string GetUpdateInfoXML(ref string name, ref string version) { return UpdateXml; }
        public string GetNewsXML(ref string pid, ref string lcid, int n) { return ""; }
    }

    static RegSys WithServer(int demoFree, int demoReg, IEMRegSys7 server)
    {
        var regSys = new RegSys(demoFree, demoReg);
        // The private _regSys field is replaced after construction, so RegSys talks to the
        // scripted server instead of the one it set up itself.
        typeof(RegSys).GetField("_regSys", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(regSys, server);
        return regSys;
    }

    static string ShippedText(string key)
    {
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", "FreeTunes4.en-US.xaml");
        // Reads the text of the root element's child named by the key, straight from the shipped
        // English XAML, so the asserts compare against the file's own text.
        return System.Xml.Linq.XDocument.Load(file).Root.Element(key).Value;
    }

    /// <summary>
    /// A serial of 34 characters in 5-character groups.
    /// </summary>
    const string Serial34 = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-ZABC";

    [Fact]
    public void AppHelper_ReadsProgramFactsAndSetupFile()
    {
        var app = AppHelper.Instance;
        Assert.Equal(RalbevelTestHost.Title, app.ProductTitle);
        Assert.Equal(RalbevelTestHost.ProductId, app.ProductID);
        // The registry path is Software\<company>\<title>, both from the assembly attributes that
        // Ensure set.
        Assert.Equal(@"Software\" + RalbevelTestHost.Company + @"\" + RalbevelTestHost.Title, app.RegistryPath);
        // the setup file's element texts, not their (null) node values
        Assert.Equal("4.0.0.0", app.ProductVersion);
        Assert.Equal("4.0.0.0", app.SetupVersion);
        // ResolveParameter replaces _PROGRAM_VERSION_ with the setup version and _PROGRAM_NAME_
        // with the title.
        Assert.Equal("http://x/4.0.0.0/" + RalbevelTestHost.Title, "http://x/_PROGRAM_VERSION_/_PROGRAM_NAME_".ResolveParameter());
    }

    [Fact]
    public void AppHelper_RegistryRoundTrip_AndWritesAfterTopLevelWrite()
    {
        var app = AppHelper.Instance;
        app.SetRegistryString("test", "value", "one");
        Assert.Equal("one", app.GetRegistryString("test", "value"));
        // With a list of hives the value is still found, since it was written to the current
        // user's hive.
        Assert.Equal("one", app.GetRegistryString("test", "value", null, Registry.CurrentUser, Registry.LocalMachine));
        Assert.Equal("fallback", app.GetRegistryString("test", "absent", "fallback"));

        // a write without a section must leave the program key usable for later writes
        app.WriteRegistryValue(null, "testTop", "top");
        // Writing into a section right after a top-level write must still succeed and replace the
        // earlier value.
        app.SetRegistryString("test", "value", "two");
        Assert.Equal("two", app.GetRegistryString("test", "value"));
        // The empty section reads the value written at the program key itself.
        Assert.Equal("top", app.GetRegistryString("", "testTop"));

        // a number stored as text is not a number: the default comes back
        app.SetRegistryString("test", "level", "3");
        // The value is stored as text "3", so GetRegistryInt finds no number and returns the
        // default 7.
        Assert.Equal(7, app.GetRegistryInt("test", "level", 7));
    }

    [Fact]
    public void Translation_ShippedFile_MissingKey_LanguageList()
    {
        var tm = TranslationManager.Instance;
        Assert.Contains(new CultureInfo("en-US"), tm.Languages);
        Assert.Equal(ShippedText("TrackNr"), tm.GetString("TrackNr"));
        // An unknown key comes back wrapped in angle brackets rather than as null or an exception.
        Assert.Equal("<NoSuchKey>", tm.GetString("NoSuchKey"));
    }

    [Fact]
    public void Translation_OtherThreadsUseTheChosenLanguage()
    {
        var tm = TranslationManager.Instance;
        int changed = 0;
        EventHandler onChange = (s, e) => changed++;
        tm.LanguageChanged += onChange;
        // The current thread is set to the invariant culture and new threads default to de-DE. A
        // thread's own culture then differs from the chosen language, so only TranslationManager's
        // choice can give the English text.
        Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        // the machine's language, which the program does not ship
        CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("de-DE");
        tm.CurrentLanguage = new CultureInfo("en-US");
        tm.LanguageChanged -= onChange;

        // Setting the language raises LanguageChanged exactly once.
        Assert.Equal(1, changed);
        string other = null;
        var thread = new Thread(() =>
        {
            // The thread stores any exception's type name instead of letting it escape, since an
            // unhandled exception on a thread ends the test process; a failure then shows up in
            // the assert below.
            try { other = TranslationManager.Instance.GetString("TrackNr"); }
            catch (Exception ex) { other = ex.GetType().Name; }
        });
        // a thread that does not take this thread's culture along, e.g. one started by the engine
        using (ExecutionContext.SuppressFlow())
            thread.Start();
        thread.Join();
        // The new thread, whose culture defaults to de-DE, must still get the shipped English
        // text.
        Assert.Equal(ShippedText("TrackNr"), other);
    }

    [Theory]
    [InlineData(0, 0, RegSys.RegStates.UNREGISTERED)]
    [InlineData(14, 30, RegSys.RegStates.FREEDEMO_EXPIRED)]
    public void RegSys_RefusingServer_NotRegisteredNoDemoDays(int demoFree, int demoReg, RegSys.RegStates expected)
    {
        // Without a reachable server, zero demo days give UNREGISTERED and 14/30 demo days give
        // FREEDEMO_EXPIRED. Either way the program is locked, with no demo days left.
        using (var regSys = new RegSys(demoFree, demoReg))
        {
            Assert.Equal(expected, regSys.RegState);
            Assert.True(regSys.IsLocked);
            Assert.Equal(0, regSys.RemainingDemoDays);
            // -1 marks update days the server never answered.
            Assert.Equal(-1, regSys.RemainingUpdateDays);
            Assert.Equal(RegSys.KeyType.INVALID, regSys.CheckKey(Serial34));
            // A well-formed serial and a short one are both INVALID when the server refuses.
            Assert.Equal(RegSys.KeyType.INVALID, regSys.CheckKey("SHORT"));
            Assert.Equal("", regSys.UpgradeNotifierUrl);
            Assert.False(regSys.GetUpdateInfo.IsUpdateAvailable);
        }
    }

    [Fact]
    public void RegSys_ServerOffline_KeyUnknown()
    {
        // With a scripted key answer the serial is reported as unknown because offline, not as
        // invalid.
        var regSys = WithServer(14, 30, new ScriptedServer { Key = 45657.798365 });
        Assert.Equal(RegSys.KeyType.UNKOWN_BECAUSE_OFFLINE, regSys.CheckKey(Serial34));
    }

    [Fact]
    public void RegSys4_RefusingServer_DemoExpiredNothingGranted()
    {
        using (var regSys4 = new RegSys4())
        {
            Assert.Equal(RegSys4.ApplicationState.FREE_DEMO_EXPIRED, regSys4.State);
            Assert.Equal(0, regSys4.GetRemainingRuntimeDays());
            Assert.Null(regSys4.GetLicenseEndDate());
            Assert.False(regSys4.IsFeatureAvailable("any"));
            Assert.False(regSys4.IsSubscriptionActive());
            Assert.Equal(0, regSys4.GetFeatureCountAvailable("any"));
            // Activation answers a text holding ERROR, with or without an e-mail address.
            Assert.Contains("ERROR", regSys4.ActivateLicense(Serial34));
            Assert.Contains("ERROR", regSys4.ActivateLicense(Serial34, "user@example.com"));
            Assert.False(regSys4.EvaluateCondition("&(FEATURE_any=TRUE)"));
            Assert.Contains("NoNews", regSys4.GetNewsXML());
        }
    }

    [Fact]
    public void UpdateInfo_FromServerAnswer_FieldsInPlace()
    {
        var server = new ScriptedServer { UpdateXml = "<Update><UpdateInfo><Version>4.0.0.1</Version><ClickOnceURL>http://www.example.com/setup.exe</ClickOnceURL><ChangelogURL>http://www.example.com/changes</ChangelogURL></UpdateInfo></Update>" };
        // The update XML's Version, ClickOnceURL and ChangelogURL land in Version, Url and
        // ChangeLogUrl, and the newer version with a valid URL makes an update available.
        UpdateInfo info = WithServer(14, 30, server).GetUpdateInfo;
        Assert.Equal("4.0.0.1", info.Version);
        Assert.Equal("http://www.example.com/setup.exe", info.Url);
        Assert.Equal("http://www.example.com/changes", info.ChangeLogUrl);
        Assert.True(info.IsUpdateAvailable);
    }

    [Theory]
    [InlineData("4.0.0.1", "http://www.example.com/setup.exe", true)]
    [InlineData("4.10", "http://www.example.com/setup.exe", true)]
    [InlineData("4.0.0.0", "http://www.example.com/setup.exe", false)]
    [InlineData("4.0", "http://www.example.com/setup.exe", false)]
    [InlineData("3.9.9.9", "http://www.example.com/setup.exe", false)]
    [InlineData("", "http://www.example.com/setup.exe", false)]
    [InlineData("4.0.0.1", "", false)]
    [InlineData("4.0.0.1", "not a url", false)]
    public void UpdateInfo_NewerVersionWithValidUrlOnly(string offered, string url, bool expected)
    {
        // installed version 4.0.0.0 comes from the shipped setup file
        Assert.Equal(expected, new UpdateInfo(offered, url, "", "").IsUpdateAvailable);
    }

    /// <summary>One thread that runs what is posted to it, as the program's UI thread does.</summary>
    sealed class UiThreadContext : SynchronizationContext
    {
        /// <summary>
        /// Queue between the threads that post and the one pump thread in Run.
        /// </summary>
        readonly System.Collections.Concurrent.BlockingCollection<Action> posted = new System.Collections.Concurrent.BlockingCollection<Action>();

        /// <summary>
        /// Post only queues the callback; it runs later on the thread in Run, in posting order.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) { posted.Add(() => d(state)); }

        /// <summary>
        /// start runs after the context is installed on the pump thread, so anything it starts that
        /// captures the current context posts back to this queue.
        /// </summary>
        public void Run(Action start, Func<bool> done)
        {
            var thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                start();
                var watch = Stopwatch.StartNew();
                Action next;
                // done is checked between callbacks, and the 20 ms wait lets it be checked again
                // while nothing is posted. After 10 s the pump stops and the test's own asserts
                // report what is missing.
                while (!done() && watch.ElapsedMilliseconds < 10000)
                    if (posted.TryTake(out next, 20))
                        next();
            });
            thread.Start();
            thread.Join();
        }
    }

    [Theory]
    [InlineData(EMREGSYSMODEL.EMRegSysModelVersion4)]
    [InlineData(EMREGSYSMODEL.EMRegSysModelSerial)]
    public void EMRegSysWrapper_NotifierAnswersNothing_QueueRunsOut(EMREGSYSMODEL model)
    {
        // EMRegSysWrapper is not public, so its singleton, worker and notifier queue are reached
        // by reflection.
        Type type = typeof(AppHelper).Assembly.GetType("Ralbevel.ApplicationUtils.EMRegSysWrapper");
        object wrapper = type.GetField("Instance").GetValue(null);
        var worker = (BackgroundWorker)type.GetField("bg", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(wrapper);
        var queue = (Queue)type.GetField("notifierTypes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(wrapper);
        int completed = 0;
        RunWorkerCompletedEventHandler count = (s, e) => completed++;
        // The lock is taken on the wrapper's Type object, so other code that locks it cannot run
        // while the handler is attached.
        lock (type)
        {
            worker.RunWorkerCompleted += count;
            // BackgroundWorker captures the current context when it starts, so RunWorkerCompleted
            // arrives through Post on the pump thread. There completed is counted and read by
            // done, all on one thread.
            new UiThreadContext().Run(() =>
            {
                // SetApplicationParamter(0, 0, model) must come first; each of the three notifiers
                // then queues one background run, and the loop waits for three completions.
                type.GetMethod("SetApplicationParamter").Invoke(wrapper, new object[] { 0, 0, model });
                type.GetMethod("DoUpgradeNotify").Invoke(wrapper, null);
                type.GetMethod("DoServiceNotify").Invoke(wrapper, null);
                type.GetMethod("DoPluginNotify").Invoke(wrapper, null);
            }, () => completed == 3);
            worker.RunWorkerCompleted -= count;
        }
        Assert.Equal(3, completed);
        Assert.False(worker.IsBusy);
        // The worker must be idle and the notifier queue drained once all three runs have
        // completed.
        Assert.Empty(queue);
    }

    [Theory]
    [InlineData("a1b2", "12")]
    [InlineData("123", "123")]
    [InlineData("abc", "")]
    [InlineData(null, null)]
    public void StringExtensions_RemoveNonNumeric(string text, string expected)
    {
        // Only the digits are kept; text without digits gives "" and null passes through as null.
        Assert.Equal(expected, text.RemoveNonNumeric());
    }

    [Theory]
    [InlineData("http://www.example.com/a/b.exe", true)]
    [InlineData("www.example.com", true)]
    [InlineData("ftp://www.example.com", false)]
    [InlineData("", false)]
    [InlineData(@"C:\dir\file", false)]
    public void StringExtensions_IsValidUrl(string url, bool expected)
    {
        // http URLs and bare www hosts are accepted; ftp, empty text and file paths are not.
        Assert.Equal(expected, url.IsValidUrl());
    }

    [Theory]
    [InlineData(@"C:\dir\sub", true)]
    [InlineData(@"\\server\share\dir", true)]
    [InlineData(@"dir\sub", false)]
    [InlineData(@"C:\dir?\x", false)]
    [InlineData(@"C:\dir\aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa?", false)]
    [InlineData("", false)]
    public void StringExtensions_IsValidPath(string path, bool expected)
    {
        // Only rooted drive or UNC paths are valid; a relative path, a '?' anywhere or empty text
        // is refused.
        Assert.Equal(expected, path.IsValidPath());
    }

    [Theory]
    [InlineData("[Key]", true)]
    [InlineData("  ", true)]
    [InlineData(null, true)]
    [InlineData("Text", false)]
    public void StringExtensions_IsNotTranslated(string value, bool expected)
    {
        // A value in brackets, blank text or null counts as not translated.
        Assert.Equal(expected, value.IsNotTranslated());
    }
}
