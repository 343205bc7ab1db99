using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Reads WPF's design-mode flag in a method of its own, so that a caller does not name a WPF
    /// type. Where WPF cannot be loaded (Mono) there is no designer.
    /// </summary>
    internal static class DesignMode
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsInDesignMode(bool ofFrameworkElement)
        {
            try
            {
                return ReadDesignModeFlag(ofFrameworkElement);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool ReadDesignModeFlag(bool ofFrameworkElement)
        {
            Type owner = ofFrameworkElement ? typeof(FrameworkElement) : typeof(DependencyObject);
            return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(owner).DefaultValue;
        }
    }
}
