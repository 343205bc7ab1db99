/*
 * Holds the bindable state of one purchasable list item and opens its buy or info link on request.
 * Every setter stores the value and raises PropertyChanged through the base class. InfoLink and
 * Position also notify their derived properties InfoExists and IsEven. BuyCommand and InfoCommand
 * are created lazily. Before a link is passed to Process.Start, it is checked through ToWebUri,
 * which accepts only http or https addresses.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Diagnostics;
using Ralbevel.Localization;

namespace SyreFen
{
    internal class PromoIngameItem : NotifyPropertyChangedBase
    {
        //Neue Properties
        string id;
        string price;
        string name;
        bool bought;
        string buyLink;
        string infoLink;
        bool visibilty;
        int position;
        bool isFirstItem;
        bool isLastItem;
        ICommand buyCommand;
        ICommand infoCommand;



        public string Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }

        public string Price
        {
            get { return price; }
            set { price = value; OnPropertyChanged("Price"); }
        }

        public string Name
        {
            get { return name; }
            // The field keeps what TranslationManager.Instance.GetString returns for the assigned
            // value, so reading Name may not give back exactly what was set.
            set { name = TranslationManager.Instance.GetString(value);    OnPropertyChanged("Name"); }
        }

        public bool Bought
        {
            get { return bought; }
            set { bought = value; OnPropertyChanged("Bought"); }
        }

        public string BuyLink
        {
            get { return buyLink; }
            set { buyLink = value; OnPropertyChanged("BuyLink"); }
        }

        public string InfoLink
        {
            get { return infoLink; }
            // InfoExists is computed from InfoLink, so bindings to it are told to re-read as well.
            set { infoLink = value; OnPropertyChanged("InfoLink"); OnPropertyChanged("InfoExists"); }
        }
        public bool InfoExists
        {
            get
            {
                // The text test comes first, so a link like "http.txt" passes it but is still
                // rejected when ToWebUri finds no http or https address.
                if (InfoLink != null && InfoLink != "" && (InfoLink.Contains("http") || InfoLink.Contains("www.")) && ToWebUri(InfoLink) != null)
                    return true;
                else
                    return false;
            }
            set { OnPropertyChanged("InfoExists"); }
        }
        public bool Visibilty
        {
            get { return visibilty; }
            set { visibilty = value; OnPropertyChanged("Visibilty"); }
        }
        public int Position
        {
            get { return position; }
            set { position = value; OnPropertyChanged("Position"); OnPropertyChanged("IsEven"); }
        }
        public bool IsEven
        {
            // Position 4 gives true and 3 gives false; -3 also gives false because -3 % 2 is -1.
            get { return Position % 2 == 0; }
            set { OnPropertyChanged("IsEven"); }
        }
        public bool IsFirstItem
        {
            get { return isFirstItem; }
            set { isFirstItem = value; OnPropertyChanged("IsFirstItem"); }
        }
        public bool IsLastItem
        {
            get { return isLastItem; }
            set { isLastItem = value; OnPropertyChanged("IsLastItem"); }
        }

        //neue Commands
        public virtual ICommand BuyCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding shares one command
                // instance.
                if (buyCommand == null)
                    buyCommand = new DelegateCommand(ExecuteBuyCommand, CanExecuteBuyCommand);
                return buyCommand;
            }
        }
        void ExecuteBuyCommand(object obj)
        {
            // The link is resolved again here; when it yields no web address, nothing is started.
            Uri uri = ToWebUri(BuyLink);
            if (uri != null)
                Process.Start(uri.AbsoluteUri);
        }

        bool CanExecuteBuyCommand(object obj)
        {
            if (BuyLink != null && BuyLink != "" && (BuyLink.Contains("http") || BuyLink.Contains("www.")) && ToWebUri(BuyLink) != null)
                return true;
            else
                return false;
        }

        public virtual ICommand InfoCommand
        {
            get
            {
                if (infoCommand == null)
                    infoCommand = new DelegateCommand(ExecuteInfoCommand, CanExecuteInfoCommand);
                return infoCommand;
            }
        }
        void ExecuteInfoCommand(object obj)
        {
            Uri uri = ToWebUri(InfoLink);
            if (uri != null)
                Process.Start(uri.AbsoluteUri);
        }

        bool CanExecuteInfoCommand(object obj)
        {
            if (InfoLink != null && InfoLink != "" && (InfoLink.Contains("http") || InfoLink.Contains("www.")) && ToWebUri(InfoLink) != null)
                return true;
            else
                return false;
        }

        private static Uri ToWebUri(string link)
        {
            if (string.IsNullOrEmpty(link))
                return null;
            string text = link.Trim();
            Uri uri;
            if (!Uri.TryCreate(text, UriKind.Absolute, out uri) && text.Contains("www."))
                Uri.TryCreate("http://" + text, UriKind.Absolute, out uri);
            if (uri != null && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return uri;
            return null;
        }
    }
}
