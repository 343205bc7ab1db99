/*
 * Keeps the application's user-interface language and looks up translated strings for it. The
 * Instance getter builds one shared manager under a lock and attaches an XML translation provider
 * read from the entry assembly. It then picks a starting language from the registry, the
 * assembly's neutral-resources attribute or English. Setting CurrentLanguage checks the culture
 * against the provider's languages, applies and stores it, and raises LanguageChanged. GetString
 * and FormatTranslation go through Translate, which asks the provider and shows a missing key as
 * the key in angle brackets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Win32;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.Localization
{

    public class TranslationManager {
        
        // use singleton as there is only one translation in whole application
        private static volatile TranslationManager _instance;
        /// <summary>
        /// Lock object for the Instance getter; the volatile _instance is read outside the lock and
        /// checked again inside it.
        /// </summary>
        private static object _syncRoot = new Object();
        
        /// <summary>
        /// Flag read by Translate: when set and no provider is attached yet, Translate creates one
        /// on demand.
        /// </summary>
        private bool _isInDesignMode;
        public bool IsInDesignMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get{return _isInDesignMode;}
            [MethodImpl(MethodImplOptions.NoInlining)]set{_isInDesignMode = value;}
        }
        
        /// <summary>
        /// Backing delegate for LanguageChanged, changed only through the compare-and-swap loops
        /// below.
        /// </summary>
        private EventHandler _languageChanged;
                
        public event EventHandler LanguageChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]add
            {
                EventHandler current;
                EventHandler previous;
                // Combines against a snapshot and swaps it in only if the field still holds that
                // snapshot; if another thread changed it meanwhile, CompareExchange returns the
                // newer value and the loop retries, so no concurrent subscription is lost.
                do
                {
                    previous = _languageChanged;
                    EventHandler next = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _languageChanged, next, previous);
                }
                while (current != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]remove
            {
                EventHandler current;
                EventHandler previous;
                // Same retry loop as add; removing a handler that was never added leaves the
                // delegate unchanged and the swap still succeeds.
                do
                {
                    previous = _languageChanged;
                    EventHandler next = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _languageChanged, next, previous);
                }
                while (current != previous);
            }
        }
        
        private void OnLanguageChanged()
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler languageChanged = _languageChanged;
            if (languageChanged != null)
                languageChanged(this, EventArgs.Empty);
        }

        public CultureInfo CurrentLanguage
        {
            get { return Thread.CurrentThread.CurrentUICulture; }

            set
            {
                // A null culture is ignored, which also ends the fallback chain below when the
                // provider has no languages and FirstOrDefault yields null.
                if (value == null)
                    return;

                // Comparing by name means re-selecting the active culture does nothing: no
                // registry write and no LanguageChanged event.
                if (value.Name == Thread.CurrentThread.CurrentUICulture.Name)
                    return;

                // Uses the shared _instance rather than this object, so the Instance getter
                // assigns _instance before it first sets a language.
                IList<CultureInfo> availableLanguages 
                    = _instance.TranslationProvider.Languages;
                
                if (!availableLanguages.Contains(value))
                {
                    Trace.TraceWarning(string.Format("Language '{0}' is not supported.", value.NativeName));

                    // An unsupported culture is replaced by English, then the invariant culture,
                    // then the provider's first language, by calling this setter again; a
                    // replacement equal to the current culture stops at the name check.
                    if (availableLanguages.Contains(new CultureInfo("en")))
                    {
                        _instance.CurrentLanguage = new CultureInfo("en");
                    }
                    else if (availableLanguages.Contains(new CultureInfo("")))
                    {
                        _instance.CurrentLanguage = new CultureInfo("");
                    }
                    else
                    {
                        _instance.CurrentLanguage = _instance.Languages.FirstOrDefault();
                    }
                    return;
                }

                // The UI culture is set on the calling thread and as the default of new threads,
                // then saved under "UserLanguage" so the next start can restore it.
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                AppHelper.Instance.SetRegistryString("" //inner path
                    , "UserLanguage", value.Name);

                // Raised last, after the culture is applied and saved, so handlers see the new
                // culture.
                OnLanguageChanged();
            }
        }

        public IList<CultureInfo> Languages
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Without a provider a new empty list is returned, so callers can enumerate
                // without a null check.
                if (TranslationProvider != null)
                    return TranslationProvider.Languages;
                return new List<CultureInfo>();
            }
        }

        public static TranslationManager Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Builds anew not only when no instance exists but also when the existing one has
                // no provider, since TranslationProvider has a public setter.
                if (_instance == null || _instance.TranslationProvider == null)
                {
                    lock (_syncRoot)
                    {
                        // Another thread may have built the instance while this one waited.
                        if (_instance != null && _instance.TranslationProvider != null)
                            return _instance;
                        // A fresh manager replaces any earlier one, so handlers subscribed on an
                        // old object are not carried over; it is assigned before CurrentLanguage
                        // is set below because that setter reads _instance.
                        _instance = new TranslationManager();
                        _instance.TranslationProvider = 
                            new XMLTranslationProvider("Localization.Strings.xml"
                                                       , Assembly.GetEntryAssembly());
                        
                        if (_instance.TranslationProvider == null)
                        {
                            throw new Exception("Localization section could not be loaded");
                        }

                        // read last user selected language from registry
                        string savedCulture = AppHelper.Instance.GetRegistryString("" //inner path
                            , "UserLanguage",
                            null, // if nothing is stored, use null
                            Registry.CurrentUser, Registry.LocalMachine);

                        if (string.IsNullOrEmpty(savedCulture))
                        {
                            // check if default Language (NeutralResourceLanguage) is supported,
                            // if not, select one from supported ones
                            var attr = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(),
                                typeof(NeutralResourcesLanguageAttribute))
                                as NeutralResourcesLanguageAttribute;

                            if (attr != null)
                            {
                                savedCulture = attr.CultureName;
                            } 
                            else
                            {
                                savedCulture = "en"; // fallback english
                            }
                        } 

                        // Reached only when the attribute exists but its CultureName is empty,
                        // since the other paths leave a non-empty name.
                        if (string.IsNullOrEmpty(savedCulture))
                            throw new Exception("No localization settings set");

                        IList<CultureInfo> languages 
                            = _instance.TranslationProvider.Languages;
                        
                        //Check if preferred language is supported
                        bool cultureFound = false;
                        foreach (CultureInfo current in languages)
                        {
                            // Matches case-insensitively on the culture name, so a stored "de-de"
                            // selects a provided "de-DE"; the setter then receives a new
                            // CultureInfo built from the stored text.
                            if (string.Compare(current.ToString(), savedCulture, true) == 0)
                            {
                                _instance.CurrentLanguage = new CultureInfo(savedCulture);
                                cultureFound = true;
                                break;
                            }
                        }

                        // if not use default language
                        if (!cultureFound)
                        {
                            // The thread's current UI culture is preferred before English and then
                            // the first provided language.
                            if (languages.Contains(Thread.CurrentThread.CurrentUICulture))
                            {
                                _instance.CurrentLanguage = Thread.CurrentThread.CurrentUICulture;
                            }
                            else if ( languages.Contains(new CultureInfo("en")) )
                            {
                                _instance.CurrentLanguage = new CultureInfo("en");
                            }
                            else
                            {
                                _instance.CurrentLanguage = languages.FirstOrDefault();
                            }
                        }
                    }
                }

                return _instance;
            }
        }

        private ITranslationProvider _translationProvider;
        
        public ITranslationProvider TranslationProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get{return _translationProvider;}
        
            [MethodImpl(MethodImplOptions.NoInlining)]set{_translationProvider = value;}
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetString(string key)
        {
            // Non-string translations become null here, while missing keys come back from
            // Translate as the bracketed key, so GetString returns null only for a non-string
            // entry.
            var value = Translate(key) as string;

            // Each "_||_" collapses to a single underscore, so "Save_||_As" becomes "Save_As".
            if (value != null && value.Length > 0)
            {
                //replace trigger keys _||_
                value = value.Replace("_||_" /*toReplace */, "_" /*with*/);
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]public string FormatTranslation(string value, params object[] args)
        {
            // The key is translated first and the result used as the format string, so a
            // translation "{0} of {1}" with args 3 and 10 gives "3 of 10"; a null mask or a
            // placeholder beyond args makes string.Format throw.
            string mask = GetString(value);
            return string.Format(mask, args);
        }
        

        [MethodImpl(MethodImplOptions.NoInlining)]public object Translate(string key)
        {
            // Outside design mode a missing provider is not created here, and the call falls
            // through to the bracketed key.
            if (TranslationProvider == null)
            {
                // In design mode a provider loaded from the same resource as the Instance getter
                // is attached to the shared Instance.
                if ( Instance.IsInDesignMode )
                {
                    Instance.TranslationProvider = 
                        new XMLTranslationProvider("Localization.Strings.xml"
                                                   , Assembly.GetEntryAssembly());
                }
            }


            if (TranslationProvider != null)
            {
                object translation = TranslationProvider.Translate(key);
                if (translation != null)
                    return translation;

                // Missing keys are written to the trace output before the placeholder is returned.
                Trace.WriteLine("Translating key : " + key);
            }
            // A key "Title" with no translation becomes "<Title>", which keeps untranslated text
            // recognizable where it is shown.
            return string.Format("<{0}>", key);
        }

    }
}
