/*
 * Fills the five key boxes from a key found in clipboard text, and sends an order id and key to a
 * download address, then tells the user about an error or a rejection. The clipboard handler
 * writes nothing unless the text holds a match of KeyPattern that is 34 characters long and splits
 * into five dash-separated groups. Successful reads the whole reply as text and compares it to two
 * fixed reply strings. A failed request is turned into the error reply so that it takes the same
 * path. Each path through Successful ends with DialogResult set to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Diagnostics;
using System.Security;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Ralbevel.ApplicationUtils;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Pasting a key from the clipboard, and the answer to an ordered key.
    /// </summary>
    public partial class EMRegistrationDialog : Window
    {
        private const string KeyPattern = "KEY_PATTERN";
        private const string OrderIdParameter = "ORDER_ID_PARAMETER";
        private const string KeyParameter = "KEY_PARAMETER";
        private const string RequestHeaderName = "REQUEST_HEADER_NAME";
        private const string RequestHeaderValue = "REQUEST_HEADER_VALUE";
        private const string ResponseError = "RESPONSE_ERROR";
        private const string ResponseRejected = "RESPONSE_REJECTED";

        private void btnCopyFromClipboard_Click(object sender,RoutedEventArgs e)
        {
           
            if(Clipboard.ContainsData(DataFormats.Text)==false)
            {
                return;
            }
            string clipboardText= Clipboard.GetText(TextDataFormat.Text);
            // When nothing matches, Regex.Match gives an empty Value, so keyText is empty and the
            // next check returns. The match ignores case, and the result is upper-cased before it
            // is used.
            string keyText = Regex.Match(clipboardText, KeyPattern, RegexOptions.IgnoreCase).Value.ToUpper();
            if(string.IsNullOrEmpty(keyText))
            {
                return;
            }
            // Split must give five parts, which means exactly four dashes, so 30 of the 34
            // characters are left for the groups.
            if(keyText.Length!=34)
            {
                return;
            }
            string[] keys = keyText.Split('-');
            if(keys.Length!=5)
            {
                return;
            }
            // The boxes are written only after every check passes, so text that fails any check
            // leaves the current entries as they are.
            txtKey1.Text=keys[0];
            txtKey2.Text=keys[1];
            txtKey3.Text=keys[2];
            txtKey4.Text=keys[3];
            txtKey5.Text=keys[4];
            
        }

        void Successful(string key,string orderid)
        {
            string url = DownloadUrl;
            // The order id and key are inserted as given, each after its parameter constant, and
            // the query is added to the end of DownloadUrl.
            string query = OrderIdParameter + orderid + KeyParameter + key;
            url = url + query;
            string response = "";
            try
            {
                WebClient client = new WebClient();
                client.Headers.Add(RequestHeaderName, RequestHeaderValue);
                Stream responseStream = client.OpenRead(url);
                StreamReader reader = new StreamReader(responseStream);
                response = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Any exception from opening or reading the response is logged as critical. The
                // response becomes ResponseError, so the error dialog below handles it just as if
                // the server had sent that text.
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, ex.Message);
                response = ResponseError;
            }
            // Clears any cursor override before the dialogs below are shown.
            Mouse.OverrideCursor = null;

            if (response == ResponseError)
            {
                //error
                if (_windowInterop != null)
                {
                    // The dialog's owner comes from _windowInterop when it is set, otherwise from
                    // this window's Owner.
                    EMMessageDialog err = new EMMessageDialog(_windowInterop.Owner, Properties.Resources.strRegistrationError.ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    err.ShowDialog();
                }
                else
                {
                    EMMessageDialog err = new EMMessageDialog(Owner, Properties.Resources.strRegistrationError.ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    err.ShowDialog();
                }
                DialogResult = false;
                return;
            }

            // A rejected order gets an information dialog rather than an error.
            if (response == ResponseRejected)
            {
                if (_windowInterop != null)
                {
                    EMMessageDialog info = new EMMessageDialog(_windowInterop.Owner, Properties.Resources.strRegistrationInfo.ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Information);
                    info.ShowDialog();
                }
                else
                {
                    EMMessageDialog info = new EMMessageDialog(Owner, Properties.Resources.strRegistrationInfo.ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Information);
                    info.ShowDialog();
                }
                DialogResult = false;
                return;
            }

            // Any other response also ends here with false.
            DialogResult = false;
        }
    }
}
