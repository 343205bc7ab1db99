namespace Ralbevel.ApplicationAssembly
{
    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Linq;
    using Ralbevel.Registration.RegSys4;

    /// <summary>
    /// Data of the add-ons view of the registration dialog: the licences the licence server
    /// offers (version 4 model only; empty otherwise).
    /// </summary>
    public class RegistrationDlgView
    {
        public RegistrationDlgView()
        {
            Licenses = new ObservableCollection<string>();
        }

        public ObservableCollection<string> Licenses { get; private set; }

        /// <summary>
        /// Fills the list with one entry per element below the root of the available licence
        /// info; an answer that is no XML (the no-data text) leaves it empty.
        /// </summary>
        public void Load(RegSys4 regSys4)
        {
            Licenses.Clear();
            XElement root;
            try
            {
                root = XElement.Parse(regSys4.GetAvailableLicenseInfoXML());
            }
            catch (Exception)
            {
                return;
            }
            foreach (XElement license in root.Elements())
            {
                Licenses.Add(license.Value.Trim());
            }
        }
    }
}
