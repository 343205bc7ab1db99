/*
 * Builds the borderless, fixed-size registration window in code. InitializeComponent first creates
 * every control field, then lays them out, and only at the end attaches events to the class's
 * handlers. Under the header, gridHolder holds the start panel and the news; the key panel and the
 * add-ons panel start collapsed and span both of its rows, covering them when shown. Some handlers
 * are shared: both start buttons call btnOk_Click, and btnEnterAddons and btnKeyAddons both call
 * btnKeyAddons_Click.
 */
using SyreFen.EMAssemblyDialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralbevel.ApplicationAssembly
{
    public partial class EMRegistrationDialog : System.Windows.Window
    {
        #region Fields

        /// <summary>
        /// Refers to this same instance, so handlers attached through Window are attached to the
        /// dialog itself.
        /// </summary>
        internal EMRegistrationDialog Window;
        internal Grid LayoutRoot;
        /// <summary>
        /// Added to LayoutRoot first, so this white, header-coloured frame lies beneath everything
        /// else.
        /// </summary>
        internal Border shadow;
        internal Grid gridHeader;
        internal Image imgHeaderLogo;
        internal Grid gridHeaderText;
        internal TextBlock txtHeaderCompany;
        internal TextBlock txtHeaderProduct;
        internal TextBlock txtHeaderInformation;
        internal StackPanel stackButtons;
        internal Button btnMinimize;
        internal Button btnClose;
        /// <summary>
        /// Its top margin of 76 clears the 64-high header plus a 12 gap.
        /// </summary>
        internal Grid gridMain;
        internal Grid gridHolder;
        internal Border borderStart;
        internal TextBlock txtRegisterStatus;
        internal Button btnStartDemoVersion;
        internal Button btnBuyFullVersion;
        internal Button btnGetDemoLicense;
        internal Button btnGetFreeLicense;
        internal Button btnStartFullVersion;
        internal Button btnEnterAddons;
        internal Button btnEnterLicenseKey;
        /// <summary>
        /// Placed in the second row of gridHolder, below the start panel.
        /// </summary>
        internal Grid gridMessages;
        internal TextBlock txtNewsCount;
        internal StackPanel stackNewsButtons;
        internal Button btnNews1;
        internal TextBlock txtNews1;
        internal Button btnNews2;
        internal TextBlock txtNews2;
        internal Button btnNews3;
        internal TextBlock txtNews3;
        /// <summary>
        /// A Border takes no focus, so its KeyDown only gets keys bubbling up from a focused child.
        /// </summary>
        internal Border borderLicense;
        internal TextBlock RegisterHeaderText;
        internal Button btnCopyFromClipboard;
        /// <summary>
        /// The five key boxes and the email box below share one KeyDown handler, which has to use
        /// the sender to tell them apart.
        /// </summary>
        internal TextBox txtKey1;
        internal TextBox txtKey2;
        internal TextBox txtKey3;
        internal TextBox txtKey4;
        internal TextBox txtKey5;
        /// <summary>
        /// A StackPanel, despite its name, holding a label and txtEmailForExistingSerialText; it
        /// starts collapsed.
        /// </summary>
        internal StackPanel txtEmailForExistingSerial;
        internal TextBox txtEmailForExistingSerialText;
        internal Button btnCheckKey;
        internal DockPanel dockKeyInfo;
        internal Image imgKeyInfo;
        internal Label txtKeyInfo;
        internal TextBlock txtLICENSETypeLabel;
        internal TextBlock txtLICENSEType;
        internal DockPanel panelDate;
        internal TextBlock txtKeyExpireDate;
        /// <summary>
        /// Its content is the Label btnCloseLicenseText, with zero padding.
        /// </summary>
        internal Button btnCloseLicense;
        internal Label btnCloseLicenseText;
        /// <summary>
        /// Starts collapsed and hosts addonsView over the start panel and the news.
        /// </summary>
        internal Border borderAddons;
        internal EMAddonsView addonsView;
        internal ToggleButton btnKey;
        /// <summary>
        /// Starts collapsed, like btnEnterAddons.
        /// </summary>
        internal ToggleButton btnKeyAddons;
        internal ToggleButton btnMessage;

        #endregion


        #region Layout

        /// <summary>
        /// Every field is created before any handler is attached, so no handler can see a null
        /// control. Calling this a second time would replace all controls and subscribe every
        /// handler again.
        /// </summary>
        private void InitializeComponent()
        {
            Window = this;
            LayoutRoot = new Grid();
            shadow = new Border();
            gridHeader = new Grid();
            imgHeaderLogo = new Image();
            gridHeaderText = new Grid();
            txtHeaderCompany = new TextBlock();
            txtHeaderProduct = new TextBlock();
            txtHeaderInformation = new TextBlock();
            stackButtons = new StackPanel();
            btnMinimize = new Button();
            btnClose = new Button();
            gridMain = new Grid();
            gridHolder = new Grid();
            borderStart = new Border();
            txtRegisterStatus = new TextBlock();
            btnStartDemoVersion = new Button();
            btnBuyFullVersion = new Button();
            btnGetDemoLicense = new Button();
            btnGetFreeLicense = new Button();
            btnStartFullVersion = new Button();
            btnEnterAddons = new Button();
            btnEnterLicenseKey = new Button();
            gridMessages = new Grid();
            txtNewsCount = new TextBlock();
            stackNewsButtons = new StackPanel();
            btnNews1 = new Button();
            txtNews1 = new TextBlock();
            btnNews2 = new Button();
            txtNews2 = new TextBlock();
            btnNews3 = new Button();
            txtNews3 = new TextBlock();
            borderLicense = new Border();
            RegisterHeaderText = new TextBlock();
            btnCopyFromClipboard = new Button();
            txtKey1 = new TextBox();
            txtKey2 = new TextBox();
            txtKey3 = new TextBox();
            txtKey4 = new TextBox();
            txtKey5 = new TextBox();
            txtEmailForExistingSerial = new StackPanel();
            txtEmailForExistingSerialText = new TextBox();
            btnCheckKey = new Button();
            dockKeyInfo = new DockPanel();
            imgKeyInfo = new Image();
            txtKeyInfo = new Label();
            txtLICENSETypeLabel = new TextBlock();
            txtLICENSEType = new TextBlock();
            panelDate = new DockPanel();
            txtKeyExpireDate = new TextBlock();
            btnCloseLicense = new Button();
            btnCloseLicenseText = new Label();
            borderAddons = new Border();
            addonsView = new EMAddonsView();
            btnKey = new ToggleButton();
            btnKeyAddons = new ToggleButton();
            btnMessage = new ToggleButton();

            // Layout, as in the sibling dialogs: header with logo, texts and title buttons; below
            // it the start panel with the news, the key panel and the add-ons panel over it, and
            // the toggle buttons at the bottom.
            Title = "Registration";
            Width = 520;
            Height = 460;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Brush headerBrush = new SolidColorBrush(Color.FromRgb(0x25, 0x6A, 0xB8));
            shadow.BorderBrush = headerBrush;
            shadow.BorderThickness = new Thickness(1);
            shadow.Background = Brushes.White;
            LayoutRoot.Children.Add(shadow);

            gridHeader.Height = 64;
            gridHeader.VerticalAlignment = VerticalAlignment.Top;
            gridHeader.Background = headerBrush;
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            imgHeaderLogo.Width = 48;
            imgHeaderLogo.Height = 48;
            imgHeaderLogo.Margin = new Thickness(8);
            Grid.SetColumn(imgHeaderLogo, 0);
            gridHeader.Children.Add(imgHeaderLogo);
            gridHeaderText.Margin = new Thickness(4, 6, 4, 6);
            gridHeaderText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHeaderText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHeaderText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            txtHeaderCompany.Foreground = Brushes.White;
            txtHeaderCompany.FontSize = 10;
            txtHeaderProduct.Foreground = Brushes.White;
            txtHeaderProduct.FontSize = 16;
            txtHeaderProduct.FontWeight = FontWeights.Bold;
            txtHeaderInformation.Foreground = Brushes.White;
            Grid.SetRow(txtHeaderCompany, 0);
            Grid.SetRow(txtHeaderProduct, 1);
            Grid.SetRow(txtHeaderInformation, 2);
            gridHeaderText.Children.Add(txtHeaderCompany);
            gridHeaderText.Children.Add(txtHeaderProduct);
            gridHeaderText.Children.Add(txtHeaderInformation);
            Grid.SetColumn(gridHeaderText, 1);
            gridHeader.Children.Add(gridHeaderText);
            stackButtons.Orientation = Orientation.Horizontal;
            stackButtons.VerticalAlignment = VerticalAlignment.Top;
            stackButtons.Margin = new Thickness(4);
            btnMinimize.Content = "_";
            btnMinimize.Width = 24;
            btnMinimize.Height = 22;
            btnClose.Content = "X";
            btnClose.Width = 24;
            btnClose.Height = 22;
            stackButtons.Children.Add(btnMinimize);
            stackButtons.Children.Add(btnClose);
            Grid.SetColumn(stackButtons, 2);
            gridHeader.Children.Add(stackButtons);
            LayoutRoot.Children.Add(gridHeader);

            gridMain.Margin = new Thickness(12, 76, 12, 12);
            gridMain.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHolder.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(gridHolder, 0);
            gridMain.Children.Add(gridHolder);

            // start panel: status and the start, licence and key buttons
            StackPanel stackStart = new StackPanel();
            txtRegisterStatus.TextWrapping = TextWrapping.Wrap;
            txtRegisterStatus.Margin = new Thickness(0, 0, 0, 8);
            stackStart.Children.Add(txtRegisterStatus);
            WrapPanel wrapStartButtons = new WrapPanel();
            btnStartDemoVersion.Content = "Start demo version";
            btnStartFullVersion.Content = "Start full version";
            btnGetFreeLicense.Content = "Get free licence";
            btnGetDemoLicense.Content = "Get demo licence";
            btnBuyFullVersion.Content = "Buy full version";
            btnEnterAddons.Content = "Add-ons";
            btnEnterAddons.Visibility = Visibility.Collapsed;
            btnEnterLicenseKey.Content = "Enter licence key";
            foreach (Button button in new Button[] { btnStartDemoVersion, btnStartFullVersion, btnGetFreeLicense, btnGetDemoLicense, btnBuyFullVersion, btnEnterAddons, btnEnterLicenseKey })
            {
                button.MinWidth = 90;
                button.Margin = new Thickness(0, 0, 6, 6);
                wrapStartButtons.Children.Add(button);
            }
            stackStart.Children.Add(wrapStartButtons);
            borderStart.BorderBrush = Brushes.LightGray;
            borderStart.BorderThickness = new Thickness(0, 0, 0, 1);
            borderStart.Padding = new Thickness(0, 0, 0, 8);
            borderStart.Child = stackStart;
            Grid.SetRow(borderStart, 0);
            gridHolder.Children.Add(borderStart);

            // news
            gridMessages.Margin = new Thickness(0, 8, 0, 0);
            gridMessages.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridMessages.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            txtNewsCount.Text = "News";
            txtNewsCount.Margin = new Thickness(0, 0, 0, 4);
            Grid.SetRow(txtNewsCount, 0);
            gridMessages.Children.Add(txtNewsCount);
            txtNews1.TextWrapping = TextWrapping.Wrap;
            txtNews2.TextWrapping = TextWrapping.Wrap;
            txtNews3.TextWrapping = TextWrapping.Wrap;
            btnNews1.Content = txtNews1;
            btnNews2.Content = txtNews2;
            btnNews3.Content = txtNews3;
            foreach (Button button in new Button[] { btnNews1, btnNews2, btnNews3 })
            {
                button.HorizontalContentAlignment = HorizontalAlignment.Left;
                button.Margin = new Thickness(0, 0, 0, 4);
                stackNewsButtons.Children.Add(button);
            }
            Grid.SetRow(stackNewsButtons, 1);
            gridMessages.Children.Add(stackNewsButtons);
            Grid.SetRow(gridMessages, 1);
            gridHolder.Children.Add(gridMessages);

            // key panel, over the start panel and the news
            StackPanel stackLicense = new StackPanel();
            RegisterHeaderText.TextWrapping = TextWrapping.Wrap;
            RegisterHeaderText.Margin = new Thickness(0, 0, 0, 8);
            stackLicense.Children.Add(RegisterHeaderText);
            StackPanel stackKeys = new StackPanel();
            stackKeys.Orientation = Orientation.Horizontal;
            foreach (TextBox textBox in new TextBox[] { txtKey1, txtKey2, txtKey3, txtKey4, txtKey5 })
            {
                textBox.Width = 64;
                textBox.MaxLength = 6;
                textBox.Margin = new Thickness(0, 0, 4, 0);
                stackKeys.Children.Add(textBox);
            }
            btnCopyFromClipboard.Content = "Paste";
            btnCopyFromClipboard.MinWidth = 60;
            stackKeys.Children.Add(btnCopyFromClipboard);
            stackLicense.Children.Add(stackKeys);
            txtEmailForExistingSerial.Margin = new Thickness(0, 8, 0, 0);
            txtEmailForExistingSerial.Visibility = Visibility.Collapsed;
            txtEmailForExistingSerial.Children.Add(new TextBlock { Text = "E-mail:" });
            txtEmailForExistingSerial.Children.Add(txtEmailForExistingSerialText);
            stackLicense.Children.Add(txtEmailForExistingSerial);
            btnCheckKey.Content = "Check key";
            btnCheckKey.MinWidth = 90;
            btnCheckKey.Margin = new Thickness(0, 8, 0, 0);
            btnCheckKey.HorizontalAlignment = HorizontalAlignment.Left;
            stackLicense.Children.Add(btnCheckKey);
            dockKeyInfo.Margin = new Thickness(0, 8, 0, 0);
            imgKeyInfo.Width = 16;
            imgKeyInfo.Height = 16;
            DockPanel.SetDock(imgKeyInfo, Dock.Left);
            dockKeyInfo.Children.Add(imgKeyInfo);
            dockKeyInfo.Children.Add(txtKeyInfo);
            stackLicense.Children.Add(dockKeyInfo);
            StackPanel stackLicenseType = new StackPanel();
            stackLicenseType.Orientation = Orientation.Horizontal;
            stackLicenseType.Margin = new Thickness(0, 8, 0, 0);
            txtLICENSETypeLabel.Text = "Licence: ";
            stackLicenseType.Children.Add(txtLICENSETypeLabel);
            stackLicenseType.Children.Add(txtLICENSEType);
            stackLicense.Children.Add(stackLicenseType);
            TextBlock txtKeyExpireDateLabel = new TextBlock { Text = "Expires: " };
            DockPanel.SetDock(txtKeyExpireDateLabel, Dock.Left);
            panelDate.Children.Add(txtKeyExpireDateLabel);
            panelDate.Children.Add(txtKeyExpireDate);
            stackLicense.Children.Add(panelDate);
            btnCloseLicenseText.Content = "Close";
            btnCloseLicenseText.Padding = new Thickness(0);
            btnCloseLicense.Content = btnCloseLicenseText;
            btnCloseLicense.MinWidth = 90;
            btnCloseLicense.Margin = new Thickness(0, 8, 0, 0);
            btnCloseLicense.HorizontalAlignment = HorizontalAlignment.Right;
            stackLicense.Children.Add(btnCloseLicense);
            borderLicense.Background = Brushes.White;
            borderLicense.Child = stackLicense;
            borderLicense.Visibility = Visibility.Collapsed;
            Grid.SetRowSpan(borderLicense, 2);
            gridHolder.Children.Add(borderLicense);

            // add-ons panel, over the start panel and the news
            borderAddons.Background = Brushes.White;
            borderAddons.Child = addonsView;
            borderAddons.Visibility = Visibility.Collapsed;
            Grid.SetRowSpan(borderAddons, 2);
            gridHolder.Children.Add(borderAddons);

            // toggle buttons
            StackPanel stackToggles = new StackPanel();
            stackToggles.Orientation = Orientation.Horizontal;
            stackToggles.Margin = new Thickness(0, 8, 0, 0);
            btnKey.Content = "Key";
            btnKeyAddons.Content = "Add-ons";
            btnKeyAddons.Visibility = Visibility.Collapsed;
            btnMessage.Content = "News";
            foreach (ToggleButton toggleButton in new ToggleButton[] { btnKey, btnKeyAddons, btnMessage })
            {
                toggleButton.MinWidth = 60;
                toggleButton.Margin = new Thickness(0, 0, 6, 0);
                stackToggles.Children.Add(toggleButton);
            }
            Grid.SetRow(stackToggles, 1);
            gridMain.Children.Add(stackToggles);
            LayoutRoot.Children.Add(gridMain);

            Content = LayoutRoot;

            Window.Loaded += Window_Loaded;
            Window.Closing += Window_Closing;
            gridHeader.MouseLeftButtonDown += GridHeader_MouseLeftButtonDown;
            btnMinimize.Click += btnMinimize_Click;
            btnClose.Click += btnClose_Click;
            btnStartDemoVersion.Click += btnOk_Click;
            btnBuyFullVersion.Click += btnMoreInfo_Click;
            btnGetDemoLicense.Click += btnOrderLicense_Click;
            btnGetFreeLicense.Click += btnRequestLicenseKey_Click;
            btnStartFullVersion.Click += btnOk_Click;
            btnEnterAddons.Click += btnKeyAddons_Click;
            btnEnterLicenseKey.Click += btnEnterLicenseKey_Click;
            btnNews1.Click += btnNews1_Click;
            btnNews2.Click += btnNews2_Click;
            btnNews3.Click += btnNews3_Click;
            borderLicense.KeyDown += Window_KeyDown;
            btnCopyFromClipboard.Click += btnCopyFromClipboard_Click;
            txtKey1.PreviewKeyDown += txtKeys_KeyDown;
            txtKey2.PreviewKeyDown += txtKeys_KeyDown;
            txtKey3.PreviewKeyDown += txtKeys_KeyDown;
            txtKey4.PreviewKeyDown += txtKeys_KeyDown;
            txtKey5.PreviewKeyDown += txtKeys_KeyDown;
            txtEmailForExistingSerialText.KeyDown += txtKeys_KeyDown;
            btnCheckKey.Click += btnRegister_Click;
            btnCloseLicense.Click += btnCloseLicense_Click;
            btnKey.Click += btnKey_Click;
            btnKeyAddons.Click += btnKeyAddons_Click;
            btnMessage.Click += btnMessage_Click;
        }

        #endregion
    }
}
