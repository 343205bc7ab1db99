/*
 * Turns a XAML key into a live binding to translated text. TranslateExtension builds a Binding
 * whose source is a new TranslationData for the key. The bound property calls
 * TranslationManager.Instance.Translate on every read. Each TranslationData subscribes to the
 * singleton's LanguageChanged event through LanguageChangedEventManager, a WeakEventManager, so
 * the singleton does not hold strong references to listeners. When the language changes, the
 * manager forwards the event to every registered TranslationData, which raises PropertyChanged so
 * WPF re-reads the translation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using VelbeLio;
using System.Windows.Markup;
using System.Windows;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Binding source for one key; it keeps no cached text and only signals when its translation
    /// may have changed.
    /// </summary>
    public class TranslationData : System.Windows.IWeakEventListener, System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        #region public

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TranslationData(string key)
        {
            this.m_key = key;
            // Registration happens as soon as the object exists, so a TranslationData created for
            // a binding starts reacting to language changes with no further call.
            LanguageChangedEventManager.AddListener(TranslationManager.Instance, this);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual void Dispose(bool disposing)
        {
            // Only the Dispose() path unsubscribes; Dispose(false) does nothing, and no finalizer
            // is declared here.
            if (disposing)
            {
                LanguageChangedEventManager.RemoveListener(TranslationManager.Instance, this);
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime that no finalization is needed after an explicit Dispose,
            // including for derived types that might add a finalizer.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region public - accessor

        public object Value
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // The key is looked up again on each read, so after a language change the same
                // object returns text in the new language.
                return TranslationManager.Instance.Translate(this.m_key);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        #endregion

        #region IWeakEventListener Members

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // The WeakEventManager contract expects true only for events this listener handles, so
            // events from any other manager type are reported as unhandled.
            if (managerType == typeof(LanguageChangedEventManager))
            {
                this.OnLanguageChanged(sender, e);
                return true;
            }

            return false;
        }

        #endregion

        #region INotifyPropertyChanged Members

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // Copying the field first means a handler removed on another thread between the null
            // check and the call cannot cause a call on null.
            PropertyChangedEventHandler handler = this.m_propertyChanged;
            if (handler != null)
            {
                // The property name comes from the same Strings call that ProvideValue uses as the
                // binding path, so the bound target refreshes.
                handler(this, new PropertyChangedEventArgs(Strings.AEHFPKOMDOELCJJKFJCDPBLMPIFDPLMEIOHL(4614)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free add: it reads the current delegate, combines it with the new handler,
                // and publishes the result only if the field is still unchanged.
                PropertyChangedEventHandler previous;
                PropertyChangedEventHandler current = this.m_propertyChanged;
                do
                {
                    previous = current;
                    PropertyChangedEventHandler next = (PropertyChangedEventHandler) System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, next, previous);
                } while ((object) current != (object) previous);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                PropertyChangedEventHandler previous;
                PropertyChangedEventHandler current = this.m_propertyChanged;
                do
                {
                    previous = current;
                    // Delegate.Remove returns the list unchanged when the handler is absent, so
                    // removing a handler that was never added still exits after one pass.
                    PropertyChangedEventHandler next = (PropertyChangedEventHandler) System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, next, previous);
                } while ((object) current != (object) previous);
            }
        }

        #endregion

        #region Variable

        private string m_key = null;
        private System.ComponentModel.PropertyChangedEventHandler m_propertyChanged = null;

        #endregion
    }

    /// <summary>
    /// Weak event manager tying TranslationManager.LanguageChanged to IWeakEventListener objects.
    /// </summary>
    public class LanguageChangedEventManager : System.Windows.WeakEventManager
    {
        #region public

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AddListener (TranslationManager source, System.Windows.IWeakEventListener listener)
        {
            // Goes through CurrentManager, so the first registration creates the shared manager
            // instance.
            CurrentManager.ProtectedAddListener(source, listener);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RemoveListener (TranslationManager source, System.Windows.IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnLanguageChanged(object sender, System.EventArgs e)
        {
            // Hands the event to the base class, which calls ReceiveWeakEvent on each listener
            // still alive for this sender.
            DeliverEvent(sender, e);
        }

        #endregion

        #region virtual

        /// <summary>
        /// The base class calls this when a source gets its first listener; the cast holds because
        /// AddListener accepts only TranslationManager.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void StartListening(object source)
        {
            TranslationManager typedSource = (TranslationManager)source;
            typedSource.LanguageChanged += new System.EventHandler(this.OnLanguageChanged);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void StopListening(object source)
        {
            TranslationManager typedSource = (TranslationManager)source;
            // A fresh delegate still unsubscribes because delegate equality compares target and
            // method, both of which are this manager's OnLanguageChanged.
            typedSource.LanguageChanged -= new System.EventHandler(this.OnLanguageChanged);
        }

        #endregion

        #region private

        private static LanguageChangedEventManager CurrentManager
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                LanguageChangedEventManager t;
                // Reuses the manager registered for this type; on first use it creates one and
                // registers it, so later calls share it.
                t = (LanguageChangedEventManager)GetCurrentManager(typeof(LanguageChangedEventManager));
                if (t == null)
                {
                    t = new LanguageChangedEventManager();
                    SetCurrentManager(typeof(LanguageChangedEventManager), t);
                }
                return t;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LanguageChangedEventManager()
        {
        }

        #endregion
    }

    /// <summary>
    /// XAML markup extension: a key becomes a Binding to that key's translation.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class TranslateExtension : MarkupExtension
    {
        #region public

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TranslateExtension(string key)
        {
            this.m_key = key;
        }

        #endregion

        #region public - accessor

        /// <summary>
        /// Lets XAML tooling map the Key property back to the constructor's key parameter.
        /// </summary>
        [ConstructorArgument("key")]
        public string Key
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.m_key;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                m_key = value;
            }

        }
        #endregion

        #region virtual

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Binding t = null;
            // Reads the default of IsInDesignMode from DependencyObject's metadata and copies the
            // result onto the shared TranslationManager before each binding is built.
            if ((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                TranslationManager.Instance.IsInDesignMode = true;
            }
            else
            {
                TranslationManager.Instance.IsInDesignMode = false;
            }
            t = new Binding(Strings.AEHFPKOMDOELCJJKFJCDPBLMPIFDPLMEIOHL(4614));
            // Every use of the extension gets its own TranslationData and so its own weak
            // listener.
            t.Source = new TranslationData(m_key);
            // The returned object is whatever Binding.ProvideValue yields for the target described
            // by serviceProvider.
            return t.ProvideValue(serviceProvider);
        }

        #endregion

        #region private - variable

        private string m_key = null;

        #endregion
    }
}
