using System;
using System.Windows;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;

namespace Ralbevel.ApplicationAssembly
{
    public partial class EMMessageDialog : Window
    {
        /// <summary>
        /// Same dialog owned by a native window handle.
        /// </summary>
        public EMMessageDialog(IntPtr owner, string message, EMMessageDialogButtons buttonflags, EMMessageBoxImage messageBoxImage)
            : this((Window)null, message, buttonflags, messageBoxImage)
        {
            wInteropHelper.Owner = owner;
        }
    }
}
