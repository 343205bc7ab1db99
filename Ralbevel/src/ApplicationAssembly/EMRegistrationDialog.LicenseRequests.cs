/*
 * Handles the license buttons of the registration dialog. The request and order handlers run the
 * same steps: check the version 4 model and two fields, and fall back to xy or zf if the check
 * fails. Next they show an EMRegistrationEmailDialog, take the SERIAL it returns, cut a five-part
 * key from it and load that key into txtKey1 to txtKey5. btnMoreInfo_Click uses only the fallback
 * chain, and btnOk_Click ends the dialog. Child dialogs are owned through
 * ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH when that field is set, and by this window otherwise.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using Ralbevel.Registration.RegSys4;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.ApplicationAssembly 
{
    public partial class EMRegistrationDialog : Window
    {
        #region Methods (5)

        // Private Methods (5) 

        private void btnRequestLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            // Any one failing test sends the click down the fallback chain below, and the method
            // returns without reaching the email dialog. The chain only runs when the model is not
            // version 4, either field is null or xv rejects HJFEFNJMAJOKNGJMAIBCHEBODKDIADCMDOHB.
            if ((this.LFFAOGGLMPFOPOKDGCLNECHFCDFDCLPNJLCD != EMREGSYSMODEL.EMRegSysModelVersion4) ||
                (this.OHPCDNKJHJFDECOOOKIGGCPIBKLKCBNMNMDP == null) ||
                (this.HJFEFNJMAJOKNGJMAIBCHEBODKDIADCMDOHB == null) ||
                (!xv(this.HJFEFNJMAJOKNGJMAIBCHEBODKDIADCMDOHB)))
            {
                // Two tries are made on the same field, LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL. The
                // second needs both xz and ya to be true, and each try that succeeds ends in xy.
                if (xv(this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL))
                {
                    xy(this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL);
                }
                else if (xz(this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL) && ya(this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL))
                {
                    xy(this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL);
                }
                else
                {
                    // When neither test on the field passes, zf is called with the class name and
                    // a value built by ze from a stored string and that field.
                    zf(ze(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11762), this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
                }
                // This return is reached whichever branch ran, so no fallback path ever goes on to
                // the email dialog.
                return;
            }

            // The error needs both conditions: PKICDMIMGNDKAOOOHPEPIANEGCGFMGJBOFPA must return
            // false and xt must give 0. If xt gives any other value, the request still goes ahead.
            if (!PKICDMIMGNDKAOOOHPEPIANEGCGFMGJBOFPA() && ((int)xt(this.OHPCDNKJHJFDECOOOKIGGCPIBKLKCBNMNMDP) == 0))
            {
                EMMessageDialog o;
                // When ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH is set, the message is owned through
                // xw of that field, and otherwise by this window. The text is the same either way.
                if (this.ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH != null)
                {
                    o = new EMMessageDialog(xw(this.ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH), zc(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11506)).ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                }
                else
                {
                    o = new EMMessageDialog(this, zc(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11506)).ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                }
                o.ShowDialog();
                return;
            }

            String sTemp = (String)zm(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11582));
            // The guard at the top has already returned for every model other than version 4. So
            // here only the xt result picks the second stored string over the first.
            if ((this.LFFAOGGLMPFOPOKDGCLNECHFCDFDCLPNJLCD == EMREGSYSMODEL.EMRegSysModelVersion4) && ((int)xt(this.OHPCDNKJHJFDECOOOKIGGCPIBKLKCBNMNMDP) == 0))
            {
                sTemp = (String)zm(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11654));
            }
            // The chosen text goes through zn with xd before it is handed to the email dialog.
            sTemp = zn(xd(), sTemp).ToString();

            EMRegistrationEmailDialog mlDlg;
            if (this.ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH != null)
            {
                mlDlg = new EMRegistrationEmailDialog(xx(this.ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH), this.LFFAOGGLMPFOPOKDGCLNECHFCDFDCLPNJLCD, sTemp);
            }
            else
            {
                mlDlg = new EMRegistrationEmailDialog(this, this.LFFAOGGLMPFOPOKDGCLNECHFCDFDCLPNJLCD, sTemp);
            }
            Nullable<Boolean> dlgResult = mlDlg.ShowDialog();
            // ShowDialog returns null or false when the dialog closes without being accepted. Both
            // cases end the request and leave the key boxes unchanged.
            if (!dlgResult.HasValue || !dlgResult.Value)
            {
                return;
            }

            String sSerialNumber = mlDlg.SERIAL;
            // An accepted dialog can still hand back a null or empty SERIAL. Either one is treated
            // like a cancel.
            if ((sSerialNumber == null) || (sSerialNumber.Length <= 0))
            {
                return;
            }

            // The serial is passed with a stored pattern string and RegexOptions.IgnoreCase, and
            // then through xj and xk to get the key text.
            String sKey = (String)xk(xj(AENHFKOMDOELCJJKFJCDPBLMPIFDPLMEIOHL(sSerialNumber, HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(10630), RegexOptions.IgnoreCase)));
            // The key must be exactly 34 characters long. For example, five six-character groups
            // joined by four hyphens give 5×6+4 = 34.
            if (xl(sKey) || (sKey.Length != 34))
            {
                return;
            }

            // A 34-character key with some other number of hyphens fails this check, so only four
            // hyphens, which make five parts, reach the text boxes.
            String[] sArr = sKey.Split('-');
            if (sArr.Length != 5)
            {
                return;
            }
            this.txtKey1.Text = sArr[0];
            this.txtKey2.Text = sArr[1];
            this.txtKey3.Text = sArr[2];
            this.txtKey4.Text = sArr[3];
            this.txtKey5.Text = sArr[4];
            // The handler is called directly, with btnEnterLicenseKey as the sender and null event
            // arguments. The boxes are filled first so that they hold the key when the handler
            // runs.
            BGAFILANKCLMBONMCBNELBKIECHDCGPCAIHG(this.btnEnterLicenseKey, null);
            this.RegisterHeaderText.Text = zc(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(10752)).ToString();
            // Clipboard pasting is turned off after a key has been loaded. Then aad is called with
            // true on each of the five boxes.
            this.btnCopyFromClipboard.IsEnabled = false;
            aad(this.txtKey1, true);
            aad(this.txtKey2, true);
            aad(this.txtKey3, true);
            aad(this.txtKey4, true);
            aad(this.txtKey5, true);
        }

        private void btnOrderLicense_Click(object sender, RoutedEventArgs e)
        {
            // This guard matches the request handler's guard, but the fallback tries
            // BLFJGNCHNBJEGCBHNIFFOLJLHGCOCIALFHPN first.
            if ((this.LFFAOGGLMPFOPOKDGCLNECHFCDFDCLPNJLCD != EMREGSYSMODEL.EMRegSysModelVersion4) ||
                (this.OHPCDNKJHJFDECOOOKIGGCPIBKLKCBNMNMDP == null) ||
                (this.HJFEFNJMAJOKNGJMAIBCHEBODKDIADCMDOHB == null) ||
                (!xv(this.HJFEFNJMAJOKNGJMAIBCHEBODKDIADCMDOHB)))
            {
                if (xv(this.BLFJGNCHNBJEGCBHNIFFOLJLHGCOCIALFHPN))
                {
                    xy(this.BLFJGNCHNBJEGCBHNIFFOLJLHGCOCIALFHPN);
                }
                else if (xz(this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL))
                {
                    xy(this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL);
                }
                else
                {
                    zf(ze(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11840), this.BLFJGNCHNBJEGCBHNIFFOLJLHGCOCIALFHPN), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
                }
                return;
            }

            // Unlike the request handler, this handler does not look at xt. A false result from
            // PKICDMIMGNDKAOOOHPEPIANEGCGFMGJBOFPA always shows the error and stops the order.
            if (!PKICDMIMGNDKAOOOHPEPIANEGCGFMGJBOFPA())
            {
                EMMessageDialog o;
                if (this.ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH != null)
                {
                    o = new EMMessageDialog(xw(this.ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH), zc(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11506)).ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                }
                else
                {
                    o = new EMMessageDialog(this, zc(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11506)).ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                }
                o.ShowDialog();
                return;
            }

            String sTemp = (String)zm(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11582));
            // From here to the end, the steps repeat the request handler's steps: pick the stored
            // text, show the email dialog, check SERIAL, parse a 34-character key with five parts,
            // fill the boxes and call the handler.
            if ((this.LFFAOGGLMPFOPOKDGCLNECHFCDFDCLPNJLCD == EMREGSYSMODEL.EMRegSysModelVersion4) && ((int)xt(this.OHPCDNKJHJFDECOOOKIGGCPIBKLKCBNMNMDP) == 0))
            {
                sTemp = (String)zm(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11654));
            }
            sTemp = zn(xd(), sTemp).ToString();

            EMRegistrationEmailDialog oMlDlg;
            if (this.ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH != null)
            {
                oMlDlg = new EMRegistrationEmailDialog(xx(this.ODEHNOBEJHJPMNEEMODNKOKLFGHKICDBCCPH), this.LFFAOGGLMPFOPOKDGCLNECHFCDFDCLPNJLCD, sTemp);
            }
            else
            {
                oMlDlg = new EMRegistrationEmailDialog(this, this.LFFAOGGLMPFOPOKDGCLNECHFCDFDCLPNJLCD, sTemp);
            }
            Nullable<Boolean> bResult = oMlDlg.ShowDialog();
            if (!bResult.HasValue || !bResult.Value)
            {
                return;
            }

            String sSerialNumber = oMlDlg.SERIAL;
            if ((sSerialNumber == null) || (sSerialNumber.Length <= 0))
            {
                return;
            }

            String sKey = (String)xk(xj(AENHFKOMDOELCJJKFJCDPBLMPIFDPLMEIOHL(sSerialNumber, HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(10630), RegexOptions.IgnoreCase)));
            if (xl(sKey) || (sKey.Length != 34))
            {
                return;
            }

            String[] sArr = sKey.Split('-');
            if (sArr.Length != 5)
            {
                return;
            }
            this.txtKey1.Text = sArr[0];
            this.txtKey2.Text = sArr[1];
            this.txtKey3.Text = sArr[2];
            this.txtKey4.Text = sArr[3];
            this.txtKey5.Text = sArr[4];
            BGAFILANKCLMBONMCBNELBKIECHDCGPCAIHG(this.btnEnterLicenseKey, null);
            this.RegisterHeaderText.Text = zc(xc(), HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(10752)).ToString();
            this.btnCopyFromClipboard.IsEnabled = false;
            aad(this.txtKey1, true);
            aad(this.txtKey2, true);
            aad(this.txtKey3, true);
            aad(this.txtKey4, true);
            aad(this.txtKey5, true);
        }

        private void btnMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            // This handler has no model or field guard, so each click goes straight into the
            // fallback chain. It starts with LOOKPKCDHOCHNEJBINNAKLCFNEJOMJLIPEIF and then falls
            // back to LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL, as the order handler does.
            if (xv(this.LOOKPKCDHOCHNEJBINNAKLCFNEJOMJLIPEIF))
            {
                xy(this.LOOKPKCDHOCHNEJBINNAKLCFNEJOMJLIPEIF);
            }
            else if (xz(this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL))
            {
                xy(this.LKBJJFKCCKNHDNONJFGKFJJKFGJLJMCAHGHL);
            }
            else
            {
                zf(ze(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(11914), this.LOOKPKCDHOCHNEJBINNAKLCFNEJOMJLIPEIF), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
            }
        }

        /// <summary>
        /// In WPF, setting DialogResult on a window opened with ShowDialog closes that window and
        /// returns true to the caller.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The start buttons, shown only while a demo runs or the copy is registered, let the
            // program go on.
            this.DialogResult = true;
        }

        #endregion Methods
    }


}
