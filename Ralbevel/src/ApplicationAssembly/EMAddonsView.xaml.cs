using System.Windows.Controls;
using Ralbevel.ApplicationAssembly;

namespace SyreFen.EMAssemblyDialogs
{
    /// <summary>
    /// Add-ons view of the registration dialog: the offered licences, an order and a close button
    /// (the dialog attaches both).
    /// </summary>
    public partial class EMAddonsView : UserControl
    {
        public EMAddonsView()
        {
            InitializeComponent();
            DataContext = new RegistrationDlgView();
        }
    }
}
