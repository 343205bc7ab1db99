using SyreFen.EMAssemblyDialogs;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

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
        internal StackPanel txtEmailForExistingSerial;
        internal TextBox txtEmailForExistingSerialText;
        internal Button btnCheckKey;
        internal DockPanel dockKeyInfo;
        internal Image imgKeyInfo;
        internal TextBlock txtKeyInfo;
        internal TextBlock txtLICENSETypeLabel;
        internal TextBlock txtLICENSEType;
        internal DockPanel panelDate;
        internal TextBlock txtKeyExpireDate;
        internal Button btnCloseLicense;
        internal TextBlock btnCloseLicenseText;
        internal Border borderAddons;
        internal EMAddonsView addonsView;
        internal ToggleButton btnKey;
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
            txtKeyInfo = new TextBlock();
            txtLICENSETypeLabel = new TextBlock();
            txtLICENSEType = new TextBlock();
            panelDate = new DockPanel();
            txtKeyExpireDate = new TextBlock();
            btnCloseLicense = new Button();
            btnCloseLicenseText = new TextBlock();
            borderAddons = new Border();
            addonsView = new EMAddonsView();
            btnKey = new ToggleButton();
            btnKeyAddons = new ToggleButton();
            btnMessage = new ToggleButton();

            Content = LayoutRoot;

            Window.Loaded += Window_Loaded;
            Window.Closing += OnClosing;
            gridHeader.MouseLeftButtonDown += GridHeader_MouseLeftButtonDown;
            btnMinimize.Click += Btn_Minimize;
            btnClose.Click += Btn_close;
            btnStartDemoVersion.Click += Btn_StartDemoVersion;
            btnBuyFullVersion.Click += Btn_BuyFullVersion;
            btnGetDemoLicense.Click += Btn_GetDemoLicense;
            btnGetFreeLicense.Click += Btn_GetFreeLicense;
            btnStartFullVersion.Click += Btn_StartFullVersion;
            btnEnterAddons.Click += Btn_EnterAddons;
            btnEnterLicenseKey.Click += Btn_EnterLicenseKey;
            btnNews1.Click += Btn_News1;
            btnNews2.Click += Btn_News2;
            btnNews3.Click += Btn_News3;
            borderLicense.KeyDown += Event_ButtonLicenseInfo;
            btnCopyFromClipboard.Click += Btn_CopyFromClipboard;
            txtKey1.KeyDown += TxtKey_KeyDown;
            txtKey2.KeyDown += TxtKey_KeyDown;
            txtKey3.KeyDown += TxtKey_KeyDown;
            txtKey4.KeyDown += TxtKey_KeyDown;
            txtKey5.KeyDown += TxtKey_KeyDown;
            txtEmailForExistingSerialText.KeyDown += TxtKey_KeyDown;
            btnCheckKey.Click += Btn_CheckKey;
            btnCloseLicense.Click += Btn_CloseLicense;
        }

        #endregion
    }
}
