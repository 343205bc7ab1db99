/*
 * Works out which license-related buttons the registration dialog shows, from strings read out of
 * the LocalMachine and CurrentUser registry hives. UpdateLicenseButtons resets every button,
 * gathers the registry strings into fields and derives an EditionType from them, so later reads
 * overwrite earlier ones. It then turns that edition into a button set. When one key string is
 * missing, ReadLicenseKeyFromUninstallEntry supplies it from the product's uninstall entry. The
 * enter-key click handler swaps the dialog over to the license entry panel.
 */
namespace Ralbevel.ApplicationAssembly
{
    using Ralbevel.ApplicationUtils;
    using Ralbevel.Registration.RegSys4;
    using Microsoft.Win32;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Markup;

    public partial class EMRegistrationDialog : Window
    {
        private void UpdateLicenseButtons()
        {
            // Start from a known state on each call so buttons left visible by an earlier call
            // don't stay shown; only the enter-key button remains visible whatever edition is
            // found.
            this.btnEnterLicenseKey.Visibility = Visibility.Visible;
            this.btnStartDemoVersion.Visibility = Visibility.Collapsed;
            this.btnGetDemoLicense.Visibility = Visibility.Collapsed;
            this.btnBuyFullVersion.Visibility = Visibility.Collapsed;
            this.btnGetFreeLicense.Visibility = Visibility.Collapsed;
            this.btnStartFullVersion.Visibility = Visibility.Collapsed;

            this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL = AppHelper.Instance.GetRegistryString(string.Empty, "[unreadable 10952]", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            this.BLFJGNCHNBJEGCBHNIFFOLJLHGCOCIALFHPN = AppHelper.Instance.GetRegistryString(string.Empty, "[unreadable 10970]", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            this.HJFEFNJMAJOKNGJMAIBCHEBODKDIADCMDOHB = AppHelper.Instance.GetRegistryString(string.Empty, "[unreadable 10990]", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

            // These extra reads happen only under the RegSys4 model with a non-null RegSys4
            // object; otherwise the fields they set keep whatever they already held.
            if ((this.LFFAOGGLMPFOPOKDGCLNECHFCDFDCLPNJLCD == EMREGSYSMODEL.EMRegSysModelVersion4) && (this.OHPCDNKJHJFDECOOOKIGGCPIBKLKCBNMNMDP != null))
            {
                RegSys4.ApplicationState state = this.OHPCDNKJHJFDECOOOKIGGCPIBKLKCBNMNMDP.State;
                // The extra value is read only while the state is still the enum's default or
                // PREACTIVATED.
                if ((state == default(RegSys4.ApplicationState)) || (state == RegSys4.ApplicationState.PREACTIVATED))
                {
                    this.OEBGLPDOINMEJLJFIJAEJIEBOGPIDDAAFMAK = AppHelper.Instance.GetRegistryString(string.Empty, "[unreadable 11052]", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
                }
                this.CNIIDODMMFCDHMKCAINJNKBKKHOOKDONIAPO = AppHelper.Instance.GetRegistryString(string.Empty, "[unreadable 11122]", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
                this.LOOKPKCDHOCHNEJBINNAKLCFNEJOMJLIPEIF = AppHelper.Instance.GetRegistryString(string.Empty, "[unreadable 11186]", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
                // When the registry lookup gives null, fall back to the uninstall entry. A null
                // result there leaves the field null.
                if (this.LOOKPKCDHOCHNEJBINNAKLCFNEJOMJLIPEIF == null)
                {
                    string licenseKey = this.ReadLicenseKeyFromUninstallEntry();
                    if (licenseKey != null)
                    {
                        this.LOOKPKCDHOCHNEJBINNAKLCFNEJOMJLIPEIF = licenseKey;
                    }
                }
            }

            // Later checks override earlier ones, so precedence runs Free < Full < Demo. For
            // example, if the first and second strings are both non-null, Full wins. If the third
            // string is also set, the result is Demo. When no check matches, the edition field
            // keeps its previous value.
            if (this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL != null)
            {
                this.NKNIBGBONOMNBJNBKGLPMCNPDOMBEAONHIIG = EditionType.Free;
            }
            if (this.LOOKPKCDHOCHNEJBINNAKLCFNEJOMJLIPEIF != null)
            {
                this.NKNIBGBONOMNBJNBKGLPMCNPDOMBEAONHIIG = EditionType.Full;
            }
            if (this.BLFJGNCHNBJEGCBHNIFFOLJLHGCOCIALFHPN != null)
            {
                this.NKNIBGBONOMNBJNBKGLPMCNPDOMBEAONHIIG = EditionType.Demo;
            }
            // A non-empty value here lets an exact match on the string read under RegSys4 override
            // all the above. A value that matches none of the three literals changes nothing.
            if ((this.HJFEFNJMAJOKNGJMAIBCHEBODKDIADCMDOHB != null) && (this.HJFEFNJMAJOKNGJMAIBCHEBODKDIADCMDOHB.Length > 0))
            {
                if (this.CNIIDODMMFCDHMKCAINJNKBKKHOOKDONIAPO == "[unreadable 11202]")
                {
                    this.NKNIBGBONOMNBJNBKGLPMCNPDOMBEAONHIIG = EditionType.Demo;
                }
                else if (this.CNIIDODMMFCDHMKCAINJNKBKKHOOKDONIAPO == "[unreadable 11236]")
                {
                    this.NKNIBGBONOMNBJNBKGLPMCNPDOMBEAONHIIG = EditionType.Free;
                }
                else if (this.CNIIDODMMFCDHMKCAINJNKBKKHOOKDONIAPO == "[unreadable 11258]")
                {
                    this.NKNIBGBONOMNBJNBKGLPMCNPDOMBEAONHIIG = EditionType.Full;
                }
            }

            // Demo shows two buttons, the demo-license one and the buy one. The start-demo and
            // start-full buttons are never made visible by this method.
            if (this.NKNIBGBONOMNBJNBKGLPMCNPDOMBEAONHIIG == EditionType.Free)
            {
                this.btnGetFreeLicense.Visibility = Visibility.Visible;
            }
            else if (this.NKNIBGBONOMNBJNBKGLPMCNPDOMBEAONHIIG == EditionType.Full)
            {
                this.btnBuyFullVersion.Visibility = Visibility.Visible;
            }
            else if (this.NKNIBGBONOMNBJNBKGLPMCNPDOMBEAONHIIG == EditionType.Demo)
            {
                this.btnGetDemoLicense.Visibility = Visibility.Visible;
                this.btnBuyFullVersion.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the first string value found under the product's uninstall subkey, trying
        /// LocalMachine before CurrentUser, or null if neither hive has it.
        /// </summary>
        private string ReadLicenseKeyFromUninstallEntry()
        {
            string str = null;
            string subKeyPath = string.Concat("[unreadable 11270]", "[unreadable 11290]", "[unreadable 11320]", "[unreadable 11356]");
            // The path is built from the product code, so each product reads its own uninstall
            // entry.
            subKeyPath = string.Concat(subKeyPath, AppHelper.Instance.ProductCode, "[unreadable 6242]");
            foreach (RegistryKey key in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                try
                {
                    using (RegistryKey key2 = key.OpenSubKey(subKeyPath))
                    {
                        // GetValueKind throws when the value is absent. The catch below then logs
                        // the failure and moves on to the next hive instead of aborting.
                        if ((key2 != null) && (key2.GetValueKind("[unreadable 11186]") == RegistryValueKind.String))
                        {
                            str = (string) key2.GetValue("[unreadable 11186]");
                            return str;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The trace category joins a literal, the subkey path and the value name, so
                    // the log shows exactly which lookup failed.
                    Trace.WriteLine(exception.Message, string.Concat("[unreadable 11400]", string.Concat(subKeyPath, "[unreadable 11186]")));
                }
            }
            return str;
        }

        private void btnEnterLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            // Show the license entry panel and disable the start panel so the user can't start a
            // version while entering a key.
            this.borderLicense.Visibility = Visibility.Visible;
            this.borderStart.IsEnabled = false;
            this.btnMessage.Visibility = Visibility.Collapsed;
        }
    }
}
