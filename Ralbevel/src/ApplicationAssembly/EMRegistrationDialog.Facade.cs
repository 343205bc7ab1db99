#pragma warning disable 1591

namespace Ralbevel.ApplicationAssembly
{
    using System.Windows;
    using System.Windows.Controls;
    using Ralbevel.ApplicationUtils;
    using Ralbevel.Registration.RegSys;
    using Ralbevel.Registration.RegSys4;


    public partial class EMRegistrationDialog : Window
    {

        #region VARIABLES
        /// <summary>
        /// Read once at construction, so a later change to SyreFenAssembly.Instance is not seen
        /// here.
        /// </summary>
        private SyreFenAssembly Utils = SyreFenAssembly.Instance;

        #endregion
    }
}
#pragma warning restore 1591
