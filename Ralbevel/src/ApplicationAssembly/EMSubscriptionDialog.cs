/*
 * Two-page WPF dialog that shows a subscription's quantities and changes them through one RegSys4
 * client. On load it fetches the subscription id and two comma-separated strings of quantity
 * numbers and features, then adds one list item per number, with buttons chosen from that
 * quantity's removed or removable state. The remove, buy and reactivate handlers record the
 * intended change, ask the service for the XML price of the current and the new quantity, parse
 * the fixed and VAT amounts and show both on the confirmation page. The confirm handler then sends
 * the recorded change and closes the dialog through DialogResult. The id lists and m_quantityToAdd
 * are the state shared between the preview handlers and the confirm handler, so confirm only sends
 * something after a preview has recorded a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Ralbevel.Registration.RegSys4;
using Ralbevel.Localization;
using Ralbevel.ApplicationUtils;
using System.Globalization;
using System.Xml;
using System.Windows.Media.Imaging;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Interaktionslogik für EMSubscriptionDialog.xaml
    /// </summary>
    public partial class EMSubscriptionDialog : Window
    {
        // ************************************************
        // Internal fields
        // ************************************************
        private WindowInteropHelper m_owner;

        /// <summary>
        /// Created in the constructor; every service call in this dialog (ids, features, prices,
        /// currency, remove, reactivate and add) goes through this one instance.
        /// </summary>
        private RegSys4 m_regSys4;

        /// <summary>
        /// Optional, since the constructor defaults it to null; the open and create handlers skip
        /// the project call when it is null but still close the dialog.
        /// </summary>
        private SyreFenAssembly m_app;

        private EMREGSYSMODEL m_regSysModel;

        /// <summary>
        /// Filled in Window_Loaded from the comma-separated numbers string and matched by index
        /// with m_subscriptionFeaturesList; stays null when the service returns no numbers, which
        /// leaves the list box empty.
        /// </summary>
        private IList<string> m_subscriptionNumbersList;
        private IList<string> m_subscriptionFeaturesList;
        /// <summary>
        /// Ids chosen for removal; the confirm handler checks this list first, so any entry here
        /// makes confirm remove rather than reactivate or add.
        /// </summary>
        private IList<string> m_removeIdsList;
        private IList<string> m_orderItemPriceList;
        private IList<string> m_itemDescriptionsList;
        /// <summary>
        /// Ids chosen for reactivation; confirm uses it only when m_removeIdsList is empty, and
        /// then sends just its first entry.
        /// </summary>
        private IList<string> m_reactivateIdsList;

        /// <summary>
        /// Total quantity the last price preview was computed from, stored only after both price
        /// strings came back non-empty.
        /// </summary>
        private int m_quantityTotal;
        /// <summary>
        /// Number of quantities the buy preview asked for; confirm adds this many only when neither
        /// id list has entries and the value is above zero.
        /// </summary>
        private int m_quantityToAdd;

        // ************************************************
        // Constructor(s)
        // ************************************************
        #region Constructor(s)

        /// <summary>
        /// Constructor of this class
        /// </summary>
        /// <param name="owner">Window that owns this dialog</param>
        /// <param name="demodays">Days of DemoMode</param>
        /// <param name="trialdays">Days of TrialMode</param>
        /// <param name="emRegSysModel">Param to set Legacy or RegSys3 or RegSys4</param>
        /// <param name="appAssembly">Application that opens or creates the projects of a subscription</param>
        public EMSubscriptionDialog(Window owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, SyreFenAssembly appAssembly = null)
        {
            // Must run first, because the named grids, text blocks and image used below are
            // created by the XAML loading.
            this.InitializeComponent();

            // Setting Owner keeps the dialog above that window; it is also the parent for message
            // dialogs while m_owner is null.
            this.Owner = owner;

            this.m_regSysModel = emRegSysModel;

            this.m_app = appAssembly;

            // The client is created before any handler runs, so Window_Loaded can query it as soon
            // as the window appears.
            this.m_regSys4 = new RegSys4();

            // The dialog has two pages in one window: the overview with the feature list, and the
            // price confirmation that every preview handler switches to.
            this.gridSubscriptionOverview.Visibility = Visibility.Visible;
            this.gridSubscriptionConfirmation.Visibility = Visibility.Collapsed;
            // Neutral colours for the confirmation check box; the confirm handler turns them red
            // when the box is left unchecked.
            this.chkBoxConfirmation.BorderBrush = Brushes.Black;
            this.txtConfirmation.Foreground = Brushes.Black;

            this.txtHeaderProduct.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle;

            this.MessageBoxImage.Visibility = Visibility.Visible;
            // Relative pack URI into this assembly's resources, so the logo loads without any file
            // on disk.
            this.MessageBoxImage.Source = new BitmapImage(new Uri("/Ralbevel;component/src/ApplicationAssembly/Images/ProductLogo.png", UriKind.Relative));

            // These lists are created here because the handlers call Add and Clear on them without
            // null checks; the numbers and features lists are created only on load.
            m_removeIdsList = new List<string>();
            m_itemDescriptionsList = new List<string>();
            m_reactivateIdsList = new List<string>();

            // TRANSLATION SUPPORT ........................................................................
            TranslationManager.Instance.LanguageChanged += new EventHandler(OnTranslate);
            // Called once by hand so the current language is applied at once and not only on the
            // next LanguageChanged event.
            OnTranslate(this, null);
            // ........................................................................ TRANSLATION SUPPORT
        }
        #endregion

        // ************************************************
        // Called methods
        // ************************************************
        #region Called methods

        /// <summary>
        /// Executed, when the language is changed.
        /// </summary>
        /// <param name="sender">object, that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void OnTranslate(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Event handler for global event called, when the left mouse button is clicked over the
        /// header of the window
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method containing position (x,y-coordinates) of the
        /// mouse at the time the event is called</param>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Folgender Methodenaufruf ermöglicht verschieben des Fensters
            this.DragMove();
        }

        /// <summary>
        /// Minimizes this dialog and its owner window
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes this dialog and, when there is one, its owner as well, so the whole window
            // group goes to the taskbar.
            this.WindowState = WindowState.Minimized;

            if (this.Owner != null)
            {
                this.Owner.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Closes the dialog without changes
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog; WPF throws
            // InvalidOperationException when it wasn't opened that way, which the empty catch
            // absorbs.
            try
            {
                this.DialogResult = false;
            }
            catch { }
        }

        /// <summary>
        /// Closes the dialog without changes
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Same closing path as the close button: false tells the caller that nothing was
            // confirmed.
            try
            {
                this.DialogResult = false;
            }
            catch { }
        }

        /// <summary>
        /// Shows the current and the new price for removing the selected features from the subscription
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void BtnRemoveSelectedFeatures_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected there is no removal to price, so the confirmation page is not
            // shown.
            if (this.listBoxFeatures.SelectedItems.Count == 0)
            {
                return;
            }

            // Adds the string form of each selected item to the shared removal list, which confirm
            // later sends to the service.
            for (int i = 0; i < this.listBoxFeatures.SelectedItems.Count; i++)
            {
                this.m_removeIdsList.Add(this.listBoxFeatures.SelectedItems[i].ToString());
            }

            // OverrideCursor applies to the whole application, so every exit below resets it to
            // null before showing a message or returning.
            Mouse.OverrideCursor = Cursors.Wait;

            int quantityTotal = 0;
            string currentPrice = "";
            string newPrice = "";
            try
            {
                // Current price is asked for the current total and the new price for the total
                // minus the number of selected items, e.g. total 5 with 2 selected prices 5 and 3.
                quantityTotal = this.m_regSys4.GetSubscriptionQuantityTotal();
                this.m_regSys4.GetSubscriptionQuantityAvailable();
                currentPrice = (string)this.m_regSys4.GetSubscriptionQuantityPrice(this.m_regSys4.GetSubscriptionQuantityTotal());
                newPrice = (string)this.m_regSys4.GetSubscriptionQuantityPrice(quantityTotal - this.listBoxFeatures.SelectedItems.Count);
            }
            catch (Ralbevel.Registration.RegSys4.RegSys4Exception ex)
            {
                // Only a missing connection ends here with its own message; other RegSys4 error
                // codes fall through with empty price strings and get the connectionFail message
                // below.
                if (ex.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
                {
                    Mouse.OverrideCursor = null;
                    // Message dialogs are parented to the dialog's owner while m_owner is null,
                    // otherwise to m_owner's owner.
                    if (this.m_owner == null)
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    return;
                }
            }
            Mouse.OverrideCursor = null;

            // An empty or null price string means the service gave no usable price, so the preview
            // stops before any XML parsing.
            if (currentPrice == null || currentPrice.Length == 0 || newPrice == null || newPrice.Length == 0)
            {
                if (this.m_owner == null)
                {
                    EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    messageBox.ShowDialog();
                }
                else
                {
                    EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    messageBox.ShowDialog();
                }
                return;
            }

            // Stored only now, after both prices are known to be present.
            this.m_quantityTotal = quantityTotal;

            // CREATE SubscriptionOrder-XML of the current quantity
            XmlDocument subscriptionOrder = new XmlDocument();
            // The price string is parsed as an XML document; the amounts are read from direct
            // children of its root element.
            subscriptionOrder.LoadXml(currentPrice);
            subscriptionOrder.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

            string orderFixedText = null;
            string orderVatPriceText = null;
            // Matches by LocalName, so a namespace prefix on the child elements does not matter;
            // if a name appears twice the later one wins, and a missing one leaves the text null.
            for (int i = 0; i < subscriptionOrder.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode node = subscriptionOrder.DocumentElement.ChildNodes.Item(i);
                if (node.LocalName == "OrderFixedPrice")
                {
                    orderFixedText = node.InnerText;
                }
                else if (node.LocalName == "OrderVatPrice")
                {
                    orderVatPriceText = node.InnerText;
                }
            }

            // CREATE SubscriptionOrder-XML of the new quantity
            subscriptionOrder = new XmlDocument();
            // Second document, for the price at the new quantity, read with the same loop as the
            // current one.
            subscriptionOrder.LoadXml(newPrice);
            subscriptionOrder.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

            string newFixedText = null;
            string newVatPriceText = null;
            for (int i = 0; i < subscriptionOrder.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode node = subscriptionOrder.DocumentElement.ChildNodes.Item(i);
                if (node.LocalName == "OrderFixedPrice")
                {
                    newFixedText = node.InnerText;
                }
                else if (node.LocalName == "OrderVatPrice")
                {
                    newVatPriceText = node.InnerText;
                }
            }

            // Old and new quantity shown next to each other, e.g. 5 and 3 when two of five are
            // selected.
            this.textFieldLastAmount.Text = quantityTotal.ToString();
            this.textFieldNewAmount.Text = (quantityTotal - this.listBoxFeatures.SelectedItems.Count).ToString();

            // CONSTRUCT CURRENCY NUMBERFORMAT ....................................................
            CultureInfo numberCulture = new CultureInfo("de-DE");
            // Hole die aktuelle Sprache (zb. de in de-AT für Deutsch Österreich)
            CultureInfo newCulture = (CultureInfo)TranslationManager.Instance.CurrentLanguage;
            // When the subscription has a currency code, prices are shown in a culture that uses
            // it; otherwise in the current UI language.
            string currency = (string)this.m_regSys4.GetSubscriptionCurrency();
            if (currency != null && currency.Length > 0)
            {
                newCulture = this.GetCultureForCurrency(currency);
            }
            // ...................................................... CONSTRUCT CURRENCY NUMBERFORMAT

            decimal orderVatVal = Convert.ToDecimal(orderVatPriceText, numberCulture.NumberFormat);
            // Amounts are parsed with German number rules, comma as decimal separator, so
            // "1.234,50" becomes 1234.50; a null text from a missing node becomes 0.
            decimal orderFixedVal = Convert.ToDecimal(orderFixedText, numberCulture.NumberFormat);
            decimal newVatVal = Convert.ToDecimal(newVatPriceText, numberCulture.NumberFormat);
            decimal newFixedVal = Convert.ToDecimal(newFixedText, numberCulture.NumberFormat);
            // Total is fixed price plus VAT, e.g. 100,00 and 19,00 give 119.00.
            decimal orderSumVal = orderFixedVal + orderVatVal;
            decimal newSumVal = newFixedVal + newVatVal;

            // "C" formats as currency with the chosen culture's symbol, separators and decimal
            // places.
            this.textFieldLastVat.Text = orderVatVal.ToString("C", newCulture.NumberFormat);
            this.textFieldLastPrice.Text = orderFixedVal.ToString("C", newCulture.NumberFormat);
            this.textFieldNewVat.Text = newVatVal.ToString("C", newCulture.NumberFormat);
            this.textFieldNewPrice.Text = newFixedVal.ToString("C", newCulture.NumberFormat);
            this.textFieldLastSum.Text = orderSumVal.ToString("C", newCulture.NumberFormat);
            this.textFieldNewSum.Text = newSumVal.ToString("C", newCulture.NumberFormat);

            // Switches to the confirmation page, where the check box and confirm button act on the
            // recorded change.
            this.gridSubscriptionOverview.Visibility = Visibility.Collapsed;
            this.gridSubscriptionConfirmation.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the current and the new price for adding the entered number of features to the subscription
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void BtnBuySubscription_Click(object sender, RoutedEventArgs e)
        {
            // An empty box means no quantity was entered, so nothing is priced.
            if (this.textBoxCountFeatures.Text == null || this.textBoxCountFeatures.Text.Length == 0)
            {
                return;
            }

            // Int32.Parse throws for text that is not an integer or lies outside the Int32 range;
            // typing is limited to digits by NumTextBox_TextInput.
            int countFeatures = Int32.Parse(this.textBoxCountFeatures.Text);
            this.m_quantityToAdd = countFeatures;

            int quantityTotal = 0;
            string currentPrice = "";
            string newPrice = "";

            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                quantityTotal = this.m_regSys4.GetSubscriptionQuantityTotal();
                this.m_regSys4.GetSubscriptionQuantityAvailable();
                currentPrice = (string)this.m_regSys4.GetSubscriptionQuantityPrice(this.m_regSys4.GetSubscriptionQuantityTotal());
                // New price is for the total plus the entered count, e.g. total 3 and entry 2
                // prices 3 and 5.
                newPrice = (string)this.m_regSys4.GetSubscriptionQuantityPrice(quantityTotal + countFeatures);
            }
            catch (Ralbevel.Registration.RegSys4.RegSys4Exception ex)
            {
                if (ex.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
                {
                    Mouse.OverrideCursor = null;
                    if (this.m_owner == null)
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    return;
                }
            }
            // In this handler the total is stored before the empty-price check, unlike in the
            // removal previews.
            this.m_quantityTotal = quantityTotal;
            Mouse.OverrideCursor = null;

            // Same empty-price rule as in the removal preview: no usable price string, no
            // confirmation page.
            if (currentPrice == null || currentPrice.Length == 0 || newPrice == null || newPrice.Length == 0)
            {
                if (this.m_owner == null)
                {
                    EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    messageBox.ShowDialog();
                }
                else
                {
                    EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    messageBox.ShowDialog();
                }
                return;
            }

            // CREATE SubscriptionOrder-XML of the current quantity
            XmlDocument subscriptionOrder = new XmlDocument();
            subscriptionOrder.LoadXml(currentPrice);
            subscriptionOrder.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

            string orderFixedText = null;
            string orderVatPriceText = null;
            for (int i = 0; i < subscriptionOrder.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode node = subscriptionOrder.DocumentElement.ChildNodes.Item(i);
                if (node.LocalName == "OrderFixedPrice")
                {
                    orderFixedText = node.InnerText;
                }
                else if (node.LocalName == "OrderVatPrice")
                {
                    orderVatPriceText = node.InnerText;
                }
            }

            // CREATE SubscriptionOrder-XML of the new quantity
            subscriptionOrder = new XmlDocument();
            subscriptionOrder.LoadXml(newPrice);
            subscriptionOrder.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

            string newFixedText = null;
            string newVatPriceText = null;
            for (int i = 0; i < subscriptionOrder.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode node = subscriptionOrder.DocumentElement.ChildNodes.Item(i);
                if (node.LocalName == "OrderFixedPrice")
                {
                    newFixedText = node.InnerText;
                }
                else if (node.LocalName == "OrderVatPrice")
                {
                    newVatPriceText = node.InnerText;
                }
            }

            this.textFieldLastAmount.Text = quantityTotal.ToString();
            // New amount is the current total plus the requested count.
            this.textFieldNewAmount.Text = (quantityTotal + countFeatures).ToString();

            // CONSTRUCT CURRENCY NUMBERFORMAT ....................................................
            CultureInfo numberCulture = new CultureInfo("de-DE");
            // Hole die aktuelle Sprache (zb. de in de-AT für Deutsch Österreich)
            CultureInfo newCulture = (CultureInfo)TranslationManager.Instance.CurrentLanguage;
            string currency = (string)this.m_regSys4.GetSubscriptionCurrency();
            if (currency != null && currency.Length > 0)
            {
                newCulture = this.GetCultureForCurrency(currency);
            }
            // ...................................................... CONSTRUCT CURRENCY NUMBERFORMAT

            decimal orderVatVal = Convert.ToDecimal(orderVatPriceText, numberCulture.NumberFormat);
            decimal orderFixedVal = Convert.ToDecimal(orderFixedText, numberCulture.NumberFormat);
            decimal newVatVal = Convert.ToDecimal(newVatPriceText, numberCulture.NumberFormat);
            decimal newFixedVal = Convert.ToDecimal(newFixedText, numberCulture.NumberFormat);
            decimal orderSumVal = orderFixedVal + orderVatVal;
            decimal newSumVal = newFixedVal + newVatVal;

            this.textFieldLastVat.Text = orderVatVal.ToString("C", newCulture.NumberFormat);
            this.textFieldLastPrice.Text = orderFixedVal.ToString("C", newCulture.NumberFormat);
            this.textFieldNewVat.Text = newVatVal.ToString("C", newCulture.NumberFormat);
            this.textFieldNewPrice.Text = newFixedVal.ToString("C", newCulture.NumberFormat);
            this.textFieldLastSum.Text = orderSumVal.ToString("C", newCulture.NumberFormat);
            this.textFieldNewSum.Text = newSumVal.ToString("C", newCulture.NumberFormat);

            this.gridSubscriptionOverview.Visibility = Visibility.Collapsed;
            this.gridSubscriptionConfirmation.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Allows only numeric text input
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method that contains the entered text</param>
        private void NumTextBox_TextInput(object sender, TextCompositionEventArgs e)
        {
            int zuser;
            // Rejects any typed text that is not an integer, e.g. "a" or "-", by marking it
            // handled so the text box never receives it; digits pass through.
            if (!Int32.TryParse(e.Text, out zuser) || e.Text == "")
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the confirmed change (remove, reactivate or add quantities) to the subscription
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void BtnConfirmBuySubscription_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so both null and false count as not confirmed; the box
            // and its text turn red and nothing is sent.
            if (!this.chkBoxConfirmation.IsChecked.HasValue || !this.chkBoxConfirmation.IsChecked.Value)
            {
                this.chkBoxConfirmation.BorderBrush = Brushes.Red;
                this.txtConfirmation.Foreground = Brushes.Red;
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            // Only one kind of change is sent per confirm, in this order: removal, reactivation,
            // then addition.
            if (this.m_removeIdsList.Count > 0)
            {
                string[] removeIds = this.m_removeIdsList.ToArray();
                bool removed = false;
                try
                {
                    // A single id uses the one-item service call, several ids the call that takes
                    // an array.
                    if (removeIds.Length == 1)
                    {
                        removed = this.m_regSys4.RemoveSusbscriptionQuantity(removeIds[0]);
                    }
                    else
                    {
                        removed = this.m_regSys4.RemoveSusbscriptionQuantities(removeIds);
                    }
                }
                catch (RegSys4Exception e1)
                {
                    Mouse.OverrideCursor = null;
                    // A missing connection shows connectionError; since removed then stays false,
                    // the connectionFail message below follows as well.
                    if (e1.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
                    {
                        if (this.m_owner == null)
                        {
                            EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                            messageBox.ShowDialog();
                        }
                        else
                        {
                            EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                            messageBox.ShowDialog();
                        }
                    }
                }
                Mouse.OverrideCursor = null;

                // A failed or refused removal reports the failure and closes the dialog with
                // false.
                if (!removed)
                {
                    if (this.m_owner == null)
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    try
                    {
                        // Closes with false so the caller sees that the change did not go through.
                        this.DialogResult = false;
                    }
                    catch { }
                }
            }
            else if (this.m_reactivateIdsList.Count > 0)
            {
                string[] reactivateIds = this.m_reactivateIdsList.ToArray();
                bool reactivated = false;
                try
                {
                    // Only the first recorded id is reactivated, even if the list holds more.
                    reactivated = this.m_regSys4.ReactivateSubscriptionQuantity(reactivateIds[0]);
                }
                catch (RegSys4Exception e2)
                {
                    Mouse.OverrideCursor = null;
                    if (e2.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
                    {
                        if (this.m_owner == null)
                        {
                            EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                            messageBox.ShowDialog();
                        }
                        else
                        {
                            EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                            messageBox.ShowDialog();
                        }
                    }
                }
                Mouse.OverrideCursor = null;

                if (!reactivated)
                {
                    if (this.m_owner == null)
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    try
                    {
                        this.DialogResult = false;
                    }
                    catch { }
                }
            }
            else if (this.m_quantityToAdd > 0)
            {
                // Adds the quantity remembered by the buy preview; a false result reports the
                // failure and closes with false.
                bool added = this.m_regSys4.AddSubscriptionQuantity(this.m_quantityToAdd);
                if (!added)
                {
                    Mouse.OverrideCursor = null;
                    if (this.m_owner == null)
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    try
                    {
                        this.DialogResult = false;
                    }
                    catch { }
                }
            }

            Mouse.OverrideCursor = null;
            try
            {
                // Reached after every branch; the try absorbs the InvalidOperationException WPF
                // throws if DialogResult can no longer be set.
                this.DialogResult = true;
            }
            catch { }
        }

        /// <summary>
        /// Loads the subscription id and the subscription features and fills the feature list
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Shows the subscription id before the feature calls, outside their try block.
            this.txtBlockSubscriptionID.Text = (string)this.m_regSys4.GetSubscriptionId();

            string RegSys4Features = "";
            string RegSys4Numbers = "";
            try
            {
                // Both values come back as comma-separated strings, numbers and features in
                // matching order.
                RegSys4Features = (string)this.m_regSys4.GetSubscriptionQuantityFeatures();
                RegSys4Numbers = (string)this.m_regSys4.GetSubscriptionQuantityNumbers();
            }
            catch (RegSys4Exception ex)
            {
                if (ex.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
                {
                    Mouse.OverrideCursor = null;
                    if (this.m_owner == null)
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                }
            }
            Mouse.OverrideCursor = null;

            if (RegSys4Features != null && RegSys4Features.Length > 0)
            {
                // Splitting with RemoveEmptyEntries drops empty parts, so "A,,B" yields two
                // entries, A and B.
                this.m_subscriptionFeaturesList = new List<string>(RegSys4Features.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
            }
            if (RegSys4Numbers != null && RegSys4Numbers.Length > 0)
            {
                this.m_subscriptionNumbersList = new List<string>(RegSys4Numbers.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
            }

            // Without numbers there is nothing to list, so the list box stays empty.
            if (this.m_subscriptionNumbersList == null)
            {
                return;
            }

            for (int i = 0; i < this.m_subscriptionNumbersList.Count; i++)
            {
                ListBoxSubscriptionItem listboxAdd = new ListBoxSubscriptionItem();
                listboxAdd.IsButtonReactivateVisible = true;
                listboxAdd.IsButtonCancelVisible = true;
                // Each number becomes the item's ID, later passed to the project and removal calls
                // as text; a part that is not an integer makes Parse throw.
                listboxAdd.ID = Int32.Parse(this.m_subscriptionNumbersList[i]);

                // Feature and number are matched by position, e.g. features "A,B" with numbers
                // "11,12" give item 11 with text A and item 12 with text B.
                string feature = this.m_subscriptionFeaturesList[i];
                // A quantity without a feature gets a create button and grey placeholder text; one
                // with a feature gets an open button and shows its name.
                if (feature != null && feature == "")
                {
                    listboxAdd.IsButtonOpenVisible = false;
                    listboxAdd.IsButtonCreateVisible = true;
                    listboxAdd.Text = TranslationManager.Instance.Translate("App:Subscription:noSubscriptionFeatures").ToString();
                    listboxAdd.TextColor = Brushes.Gray;
                }
                else
                {
                    listboxAdd.IsButtonOpenVisible = true;
                    listboxAdd.IsButtonCreateVisible = false;
                    listboxAdd.Text = feature;
                    listboxAdd.TextColor = Brushes.Black;
                }

                // The button flags set above are overridden here: removed quantities show only
                // reactivate, removable ones only cancel, all others neither.
                if (this.m_regSys4.IsSubscriptionQuantityRemoved(listboxAdd.ID.ToString()))
                {
                    DateTime? subscriptionEndDate = this.m_regSys4.GetSubscriptionQuantityEndDate(listboxAdd.ID.ToString());
                    listboxAdd.IsButtonCancelVisible = false;
                    listboxAdd.IsButtonReactivateVisible = true;
                    // Appends the end date in the current language's short date pattern, inserted
                    // into the translated "Until" text.
                    listboxAdd.Text = listboxAdd.Text + " - " + String.Format(TranslationManager.Instance.Translate("App:Subscription:Until").ToString(), subscriptionEndDate.Value.ToString("d", ((CultureInfo)TranslationManager.Instance.CurrentLanguage).DateTimeFormat));
                }
                else if (this.m_regSys4.IsSubscriptionQuantityRemovable(listboxAdd.ID.ToString()))
                {
                    listboxAdd.IsButtonCancelVisible = true;
                    listboxAdd.IsButtonReactivateVisible = false;
                }
                else
                {
                    listboxAdd.IsButtonCancelVisible = false;
                    listboxAdd.IsButtonReactivateVisible = false;
                }

                // Items are added in the order of the numbers string.
                this.listBoxFeatures.Items.Add(listboxAdd);
            }
        }

        /// <summary>
        /// Executed when the selection of the feature list changes
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void ListFeatures_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void BtnSubscriptionIDCopy_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Event method for minus button in user Interface linked to textbox to count down the 
        /// numeric value
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void BtnCountFeaturesNumericDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.textBoxCountFeatures.Text == null || this.textBoxCountFeatures.Text.Length == 0)
            {
                // An empty box gets the translated start value instead of being counted down.
                this.textBoxCountFeatures.Text = TranslationManager.Instance.Translate("App:Subscription:countFeaturesStart").ToString();
            }
            else
            {
                int zuser = Int32.Parse(this.textBoxCountFeatures.Text);
                // Decrements only from 2 upward, so the value never drops below 1, e.g. 2 becomes
                // 1 and 1 stays 1.
                if (zuser >= 2)
                {
                    zuser = zuser - 1;
                    this.textBoxCountFeatures.Text = zuser.ToString();
                    return;
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Event method for plus button in user Interface linked to textbox to count up the 
        /// numeric value
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void BtnCountFeaturesNumericUp_Click(object sender, RoutedEventArgs e)
        {
            if (this.textBoxCountFeatures.Text == null || this.textBoxCountFeatures.Text.Length == 0)
            {
                // Same start value as the minus button; the first click only fills the box.
                this.textBoxCountFeatures.Text = TranslationManager.Instance.Translate("App:Subscription:countFeaturesStart").ToString();
                return;
            }
            else
            {
                int zuser = Int32.Parse(this.textBoxCountFeatures.Text);
                // No upper limit is applied here, e.g. 7 becomes 8.
                zuser = zuser + 1;
                this.textBoxCountFeatures.Text = zuser.ToString();
            }
        }

        /// <summary>
        /// Creates a project for the feature whose element id matches the Uid of the clicked button
        /// </summary>
        /// <param name="sender">clicked button</param>
        /// <param name="e">argument of called method</param>
        private void ButtonCreateFeatureFromList_Click(object sender, RoutedEventArgs e)
        {
            // The button's Uid holds the ElementId of the list item it belongs to, as the loop
            // below relies on.
            Button btn = (Button)sender;

            for (int i = 0; i < this.listBoxFeatures.Items.Count; i++)
            {
                ListBoxSubscriptionItem item = (ListBoxSubscriptionItem)this.listBoxFeatures.Items[i];
                // The first item whose ElementId text equals the Uid is the one to act on; the
                // loop stops there.
                if (item != null && item.ElementId.ToString() == btn.Uid)
                {
                    if (this.m_app != null)
                    {
                        this.m_app.ExecuteSubscriptionCreateProject(item.ID.ToString());
                    }
                    break;
                }
            }

            // The dialog closes with true even when no item matched or m_app is null.
            this.DialogResult = true;
        }

        /// <summary>
        /// Opens the project of the feature whose element id matches the Uid of the clicked button
        /// </summary>
        /// <param name="sender">clicked button</param>
        /// <param name="e">argument of called method</param>
        private void ButtonOpenFeatureFromList_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            Mouse.OverrideCursor = Cursors.Wait;

            for (int i = 0; i < this.listBoxFeatures.Items.Count; i++)
            {
                ListBoxSubscriptionItem item = (ListBoxSubscriptionItem)this.listBoxFeatures.Items[i];
                // m_app is part of the match condition, so with no application the loop finds
                // nothing and only the dialog closes.
                if (item != null && item.ElementId.ToString() == btn.Uid && this.m_app != null)
                {
                    this.m_app.ExecuteSubscriptionOpenProject(item.ID.ToString());
                    break;
                }
            }

            Mouse.OverrideCursor = null;
            // Closes with true so the caller knows a project was requested.
            this.DialogResult = true;
        }

        /// <summary>
        /// Shows the current and the new price for removing the feature whose element id matches
        /// the Uid of the clicked button
        /// </summary>
        /// <param name="sender">clicked button</param>
        /// <param name="e">argument of called method</param>
        private void ButtonRemoveFeatureFromList_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            // Cleared first, so this preview covers exactly one quantity even after earlier
            // previews.
            this.m_removeIdsList.Clear();

            for (int i = 0; i < this.listBoxFeatures.Items.Count; i++)
            {
                ListBoxSubscriptionItem item = (ListBoxSubscriptionItem)this.listBoxFeatures.Items[i];
                // Skips items that don't belong to the clicked button.
                if (item == null || item.ElementId.ToString() != btn.Uid)
                {
                    continue;
                }

                // Recorded now, so confirm removes this id if the user goes on.
                this.m_removeIdsList.Add(item.ID.ToString());

                Mouse.OverrideCursor = Cursors.Wait;

                int quantityTotal = 0;
                string currentPrice = "";
                string newPrice = "";
                try
                {
                    quantityTotal = this.m_regSys4.GetSubscriptionQuantityTotal();
                    this.m_regSys4.GetSubscriptionQuantityAvailable();
                    currentPrice = (string)this.m_regSys4.GetSubscriptionQuantityPrice(this.m_regSys4.GetSubscriptionQuantityTotal());
                    // One item is removed, so the new price is for the total minus one, e.g. 5
                    // becomes 4.
                    newPrice = (string)this.m_regSys4.GetSubscriptionQuantityPrice(quantityTotal - this.m_removeIdsList.Count);
                }
                catch (RegSys4Exception ex)
                {
                    if (ex.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
                    {
                        Mouse.OverrideCursor = null;
                        if (this.m_owner == null)
                        {
                            EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                            messageBox.ShowDialog();
                        }
                        else
                        {
                            EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                            messageBox.ShowDialog();
                        }
                        // A missing connection ends the preview; the recorded id stays in the
                        // removal list.
                        return;
                    }
                }
                Mouse.OverrideCursor = null;

                if (currentPrice == null || currentPrice.Length == 0 || newPrice == null || newPrice.Length == 0)
                {
                    if (this.m_owner == null)
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    return;
                }

                this.m_quantityTotal = quantityTotal;

                // CREATE SubscriptionOrder-XML of the current quantity
                XmlDocument subscriptionOrder = new XmlDocument();
                subscriptionOrder.LoadXml(currentPrice);
                subscriptionOrder.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

                string orderFixedText = null;
                string orderVatPriceText = null;
                for (int j = 0; j < subscriptionOrder.DocumentElement.ChildNodes.Count; j++)
                {
                    XmlNode node = subscriptionOrder.DocumentElement.ChildNodes.Item(j);
                    if (node.LocalName == "OrderFixedPrice")
                    {
                        orderFixedText = node.InnerText;
                    }
                    else if (node.LocalName == "OrderVatPrice")
                    {
                        orderVatPriceText = node.InnerText;
                    }
                }

                // CREATE SubscriptionOrder-XML of the new quantity
                subscriptionOrder = new XmlDocument();
                subscriptionOrder.LoadXml(newPrice);
                subscriptionOrder.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

                string newFixedText = null;
                string newVatPriceText = null;
                for (int j = 0; j < subscriptionOrder.DocumentElement.ChildNodes.Count; j++)
                {
                    XmlNode node = subscriptionOrder.DocumentElement.ChildNodes.Item(j);
                    if (node.LocalName == "OrderFixedPrice")
                    {
                        newFixedText = node.InnerText;
                    }
                    else if (node.LocalName == "OrderVatPrice")
                    {
                        newVatPriceText = node.InnerText;
                    }
                }

                this.textFieldLastAmount.Text = quantityTotal.ToString();
                this.textFieldNewAmount.Text = (quantityTotal - this.m_removeIdsList.Count).ToString();

                // CONSTRUCT CURRENCY NUMBERFORMAT ....................................................
                CultureInfo numberCulture = new CultureInfo("de-DE");
                // Hole die aktuelle Sprache (zb. de in de-AT für Deutsch Österreich)
                CultureInfo newCulture = (CultureInfo)TranslationManager.Instance.CurrentLanguage;
                string currency = (string)this.m_regSys4.GetSubscriptionCurrency();
                if (currency != null && currency.Length > 0)
                {
                    newCulture = this.GetCultureForCurrency(currency);
                }
                // ...................................................... CONSTRUCT CURRENCY NUMBERFORMAT

                decimal orderVatVal = Convert.ToDecimal(orderVatPriceText, numberCulture.NumberFormat);
                decimal orderFixedVal = Convert.ToDecimal(orderFixedText, numberCulture.NumberFormat);
                decimal newVatVal = Convert.ToDecimal(newVatPriceText, numberCulture.NumberFormat);
                decimal newFixedVal = Convert.ToDecimal(newFixedText, numberCulture.NumberFormat);
                decimal orderSumVal = orderFixedVal + orderVatVal;
                decimal newSumVal = newFixedVal + newVatVal;

                this.textFieldLastVat.Text = orderVatVal.ToString("C", newCulture.NumberFormat);
                this.textFieldLastPrice.Text = orderFixedVal.ToString("C", newCulture.NumberFormat);
                this.textFieldNewVat.Text = newVatVal.ToString("C", newCulture.NumberFormat);
                this.textFieldNewPrice.Text = newFixedVal.ToString("C", newCulture.NumberFormat);
                this.textFieldLastSum.Text = orderSumVal.ToString("C", newCulture.NumberFormat);
                this.textFieldNewSum.Text = newSumVal.ToString("C", newCulture.NumberFormat);

                this.gridSubscriptionOverview.Visibility = Visibility.Collapsed;
                this.gridSubscriptionConfirmation.Visibility = Visibility.Visible;
                // Returns after the first matching item, so at most one quantity is previewed per
                // click.
                return;
            }
        }

        /// <summary>
        /// Returns the first specific culture whose region uses the given ISO currency symbol,
        /// otherwise the current language
        /// </summary>
        /// <param name="currency">ISO currency symbol</param>
        /// <returns>culture used to format prices</returns>
        private CultureInfo GetCultureForCurrency(string currency)
        {
            // Only specific cultures are searched, as these are the ones with a region and so a
            // currency.
            IList<CultureInfo> allCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();

            foreach (CultureInfo ci in allCultures)
            {
                try
                {
                    // RegionInfo can throw for some cultures; the empty catch skips those and the
                    // search goes on.
                    RegionInfo region = new RegionInfo(ci.LCID);
                    // Only the region's code is upper-cased, so the given currency must already be
                    // upper case, e.g. "EUR"; the first matching culture in enumeration order is
                    // returned.
                    if (region.ISOCurrencySymbol.ToUpper() == currency)
                    {
                        return ci;
                    }
                }
                catch { }
            }

            // Hole die aktuelle Sprache (zb. de in de-AT für Deutsch Österreich)
            return (CultureInfo)TranslationManager.Instance.CurrentLanguage;
        }

        /// <summary>
        /// Shows the current and the new price for reactivating the feature whose element id
        /// matches the Uid of the clicked button
        /// </summary>
        /// <param name="sender">clicked button</param>
        /// <param name="e">argument of called method</param>
        private void ButtonReactivateFeatureFromList_Click(object sender, RoutedEventArgs e)
        {
            // Same Uid-to-ElementId lookup as the open, create and remove buttons.
            Button btn = (Button)sender;

            for (int i = 0; i < this.listBoxFeatures.Items.Count; i++)
            {
                ListBoxSubscriptionItem item = (ListBoxSubscriptionItem)this.listBoxFeatures.Items[i];
                if (item == null || item.ElementId.ToString() != btn.Uid)
                {
                    continue;
                }

                // Added without clearing first, so the list grows with each reactivation preview.
                this.m_reactivateIdsList.Add(item.ID.ToString());

                Mouse.OverrideCursor = Cursors.Wait;

                int quantityTotal = 0;
                string currentPrice = "";
                string newPrice = "";
                try
                {
                    quantityTotal = this.m_regSys4.GetSubscriptionQuantityTotal();
                    this.m_regSys4.GetSubscriptionQuantityAvailable();
                    // Prices for the current total and for the total plus all recorded
                    // reactivations, e.g. total 3 with one id gives 3 and 4.
                    currentPrice = (string)this.m_regSys4.GetSubscriptionQuantityPrice(quantityTotal);
                    newPrice = (string)this.m_regSys4.GetSubscriptionQuantityPrice(quantityTotal + this.m_reactivateIdsList.Count);
                }
                catch (RegSys4Exception ex)
                {
                    // Here every RegSys4Exception ends the preview, not only a missing connection;
                    // the connectionError message is shown only for that code.
                    Mouse.OverrideCursor = null;
                    if (ex.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
                    {
                        if (this.m_owner == null)
                        {
                            EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                            messageBox.ShowDialog();
                        }
                        else
                        {
                            EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionError").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                            messageBox.ShowDialog();
                        }
                    }
                    return;
                }
                Mouse.OverrideCursor = null;

                if (currentPrice == null || currentPrice.Length == 0 || newPrice == null || newPrice.Length == 0)
                {
                    if (this.m_owner == null)
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        EMMessageDialog messageBox = new EMMessageDialog(this.m_owner.Owner, TranslationManager.Instance.Translate("App:Subscription:connectionFail").ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        messageBox.ShowDialog();
                    }
                    return;
                }

                this.m_quantityTotal = quantityTotal;

                // CREATE SubscriptionOrder-XML of the current quantity
                XmlDocument subscriptionOrder = new XmlDocument();
                subscriptionOrder.LoadXml(currentPrice);
                subscriptionOrder.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

                string orderFixedText = null;
                string orderVatPriceText = null;
                for (int j = 0; j < subscriptionOrder.DocumentElement.ChildNodes.Count; j++)
                {
                    XmlNode node = subscriptionOrder.DocumentElement.ChildNodes.Item(j);
                    if (node.LocalName == "OrderFixedPrice")
                    {
                        orderFixedText = node.InnerText;
                    }
                    else if (node.LocalName == "OrderVatPrice")
                    {
                        orderVatPriceText = node.InnerText;
                    }
                }

                // CREATE SubscriptionOrder-XML of the new quantity
                subscriptionOrder = new XmlDocument();
                subscriptionOrder.LoadXml(newPrice);
                subscriptionOrder.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

                string newFixedText = null;
                string newVatPriceText = null;
                for (int j = 0; j < subscriptionOrder.DocumentElement.ChildNodes.Count; j++)
                {
                    XmlNode node = subscriptionOrder.DocumentElement.ChildNodes.Item(j);
                    if (node.LocalName == "OrderFixedPrice")
                    {
                        newFixedText = node.InnerText;
                    }
                    else if (node.LocalName == "OrderVatPrice")
                    {
                        newVatPriceText = node.InnerText;
                    }
                }

                this.textFieldLastAmount.Text = quantityTotal.ToString();
                // New amount counts every recorded reactivation, matching the new price requested
                // above.
                this.textFieldNewAmount.Text = (quantityTotal + this.m_reactivateIdsList.Count).ToString();

                // CONSTRUCT CURRENCY NUMBERFORMAT ....................................................
                CultureInfo numberCulture = new CultureInfo("de-DE");
                // Hole die aktuelle Sprache (zb. de in de-AT für Deutsch Österreich)
                CultureInfo newCulture = (CultureInfo)TranslationManager.Instance.CurrentLanguage;
                string currency = (string)this.m_regSys4.GetSubscriptionCurrency();
                if (currency != null && currency.Length > 0)
                {
                    newCulture = this.GetCultureForCurrency(currency);
                }
                // ...................................................... CONSTRUCT CURRENCY NUMBERFORMAT

                decimal orderVatVal = Convert.ToDecimal(orderVatPriceText, numberCulture.NumberFormat);
                decimal orderFixedVal = Convert.ToDecimal(orderFixedText, numberCulture.NumberFormat);
                decimal newVatVal = Convert.ToDecimal(newVatPriceText, numberCulture.NumberFormat);
                decimal newFixedVal = Convert.ToDecimal(newFixedText, numberCulture.NumberFormat);
                decimal orderSumVal = orderFixedVal + orderVatVal;
                decimal newSumVal = newFixedVal + newVatVal;

                this.textFieldLastVat.Text = orderVatVal.ToString("C", newCulture.NumberFormat);
                this.textFieldLastPrice.Text = orderFixedVal.ToString("C", newCulture.NumberFormat);
                this.textFieldNewVat.Text = newVatVal.ToString("C", newCulture.NumberFormat);
                this.textFieldNewPrice.Text = newFixedVal.ToString("C", newCulture.NumberFormat);
                this.textFieldLastSum.Text = orderSumVal.ToString("C", newCulture.NumberFormat);
                this.textFieldNewSum.Text = newSumVal.ToString("C", newCulture.NumberFormat);

                this.gridSubscriptionOverview.Visibility = Visibility.Collapsed;
                this.gridSubscriptionConfirmation.Visibility = Visibility.Visible;
                // Like the remove button, only the first matching item is previewed.
                return;
            }
        }

        /// <summary>
        /// Opens the project of the double clicked feature
        /// </summary>
        /// <param name="sender">object that calls the Method is the sender of this event</param>
        /// <param name="e">argument of called method</param>
        private void ListBoxSubscriptions_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Button btn = null;

            if (this.listBoxFeatures.SelectedItem != null)
            {
                ListBoxSubscriptionItem item = (ListBoxSubscriptionItem)this.listBoxFeatures.SelectedItem;
                // Items without an open button, i.e. quantities without a feature, are ignored on
                // double click.
                if (!item.IsButtonOpenVisible)
                {
                    return;
                }

                // Its Uid is set to the selected item's ElementId, which the open handler matches
                // against the list.
                btn = new Button();
                btn.Uid = item.ElementId.ToString();
                this.ButtonOpenFeatureFromList_Click(btn, e);
            }
        }
        #endregion
    }
}
