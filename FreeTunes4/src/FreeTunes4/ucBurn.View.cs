using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FreeTunes4
{
    public partial class ucBurn
    {
        /// <summary>
        /// Builds the burn panel in code over the element fields of ucBurn.Recorders.cs: disc type,
        /// recorder and disc name on top, the media type and capacity, the list, and the buttons.
        /// </summary>
        public void InitializeComponent()
        {
            UserControl = this;
            Loaded += new RoutedEventHandler(UserControl_Loaded);

            LayoutRoot = new Grid();
            LayoutRoot.Margin = new Thickness(16);
            for (int row = 0; row < 4; row++)
                LayoutRoot.RowDefinitions.Add(new RowDefinition { Height = row == 2 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });

            // Disc type, recorder and disc name
            StackPanel panelTop = new StackPanel();
            panelTop.Orientation = Orientation.Horizontal;
            panelTop.Margin = new Thickness(0, 0, 0, 8);

            formatComboBox = new ComboBox();
            formatComboBox.Width = 140;
            formatComboBox.Margin = new Thickness(0, 0, 8, 0);
            ComboBoxItem itemDataDisc = new ComboBoxItem();
            itemDataDisc.SetResourceReference(ContentControl.ContentProperty, "strBurnDataDisc");
            formatComboBox.Items.Add(itemDataDisc);
            ComboBoxItem itemAudioCD = new ComboBoxItem();
            itemAudioCD.SetResourceReference(ContentControl.ContentProperty, "strBurnAudioCD");
            formatComboBox.Items.Add(itemAudioCD);
            formatComboBox.SelectionChanged += new SelectionChangedEventHandler(formatComboBox_SelectionChanged);

            devicesComboBox = new ComboBox();
            devicesComboBox.Width = 260;
            devicesComboBox.Margin = new Thickness(0, 0, 8, 0);
            devicesComboBox.SelectionChanged += new SelectionChangedEventHandler(devicesComboBox_SelectionChanged);

            TextBlock txtDiscNameLabel = new TextBlock();
            txtDiscNameLabel.SetResourceReference(TextBlock.TextProperty, "strBurnDiscName");
            txtDiscNameLabel.VerticalAlignment = VerticalAlignment.Center;
            txtDiscNameLabel.Margin = new Thickness(0, 0, 4, 0);
            txtDiscName = new TextBox();
            txtDiscName.Width = 180;
            txtDiscName.MaxLength = 32;
            // Off until a writable disc is found (UpdateMediaInfo).
            txtDiscName.IsEnabled = false;

            panelTop.Children.Add(formatComboBox);
            panelTop.Children.Add(devicesComboBox);
            panelTop.Children.Add(txtDiscNameLabel);
            panelTop.Children.Add(txtDiscName);
            Grid.SetRow(panelTop, 0);
            LayoutRoot.Children.Add(panelTop);

            // Media type and capacity
            Grid gridCapacity = new Grid();
            gridCapacity.Margin = new Thickness(0, 0, 0, 8);
            gridCapacity.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridCapacity.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridCapacity.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            txtMediaType = new TextBlock();
            txtMediaType.VerticalAlignment = VerticalAlignment.Center;
            txtMediaType.Margin = new Thickness(0, 0, 8, 0);
            Grid.SetColumn(txtMediaType, 0);
            progressBarCapacity = new ProgressBar();
            progressBarCapacity.Minimum = 0;
            progressBarCapacity.Maximum = 100;
            progressBarCapacity.Height = 18;
            Grid.SetColumn(progressBarCapacity, 1);
            StackPanel panelSizes = new StackPanel();
            panelSizes.Orientation = Orientation.Horizontal;
            panelSizes.Margin = new Thickness(8, 0, 0, 0);
            Grid.SetColumn(panelSizes, 2);
            txtCurrentSize = new TextBlock();
            TextBlock txtSizeSeparator = new TextBlock();
            txtSizeSeparator.Text = " / ";
            txtTotalSize = new TextBlock();
            panelSizes.Children.Add(txtCurrentSize);
            panelSizes.Children.Add(txtSizeSeparator);
            panelSizes.Children.Add(txtTotalSize);
            gridCapacity.Children.Add(txtMediaType);
            gridCapacity.Children.Add(progressBarCapacity);
            gridCapacity.Children.Add(panelSizes);
            Grid.SetRow(gridCapacity, 1);
            LayoutRoot.Children.Add(gridCapacity);

            // The list, with its context menu
            burnList = new ListBox();
            burnList.AllowDrop = true;
            burnList.SelectionMode = SelectionMode.Extended;
            burnList.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            burnList.PreviewDrop += new DragEventHandler(burnList_PreviewDrop);
            burnList.PreviewKeyDown += new KeyEventHandler(burnList_PreviewKeyDown);
            burnList.LostFocus += new RoutedEventHandler(BurnList_LostFocus);
            burnList.ContextMenuOpening += new ContextMenuEventHandler(CtxMenuBurnList_Opening);
            listContextMenu = new ContextMenu();
            menuDelete = new MenuItem();
            menuDelete.SetResourceReference(HeaderedItemsControl.HeaderProperty, "strBurnMenuDelete");
            menuDelete.Click += new RoutedEventHandler(burnList_MenuDelete);
            menuDeleteAll = new MenuItem();
            menuDeleteAll.SetResourceReference(HeaderedItemsControl.HeaderProperty, "strBurnMenuDeleteAll");
            menuDeleteAll.Click += new RoutedEventHandler(burnList_MenuDeleteAll);
            listContextMenu.Items.Add(menuDelete);
            listContextMenu.Items.Add(menuDeleteAll);
            burnList.ContextMenu = listContextMenu;
            Grid.SetRow(burnList, 2);
            LayoutRoot.Children.Add(burnList);

            // Buttons: back, add files, add a folder, clear, burn
            StackPanel panelButtons = new StackPanel();
            panelButtons.Orientation = Orientation.Horizontal;
            panelButtons.Margin = new Thickness(0, 8, 0, 0);

            BtnBack = new Button();
            BtnBack.SetResourceReference(ContentControl.ContentProperty, "strBurnBack");
            BtnBack.Click += new RoutedEventHandler(BtnBack_Click);

            gridBtnOpenFile = new Grid();
            BtnOpenFile = new Button();
            StackPanel panelOpenFile = new StackPanel();
            panelOpenFile.Orientation = Orientation.Horizontal;
            // Placeholder icons (blank) for the data and the audio mode
            icoDataBtn = new Viewbox();
            icoDataBtn.Width = 16;
            icoDataBtn.Height = 16;
            icoDataBtn.Child = new Image();
            icoAudioBtn = new Viewbox();
            icoAudioBtn.Width = 16;
            icoAudioBtn.Height = 16;
            icoAudioBtn.Child = new Image();
            icoAudioBtn.Visibility = Visibility.Collapsed;
            TextBlock txtOpenFile = new TextBlock();
            txtOpenFile.SetResourceReference(TextBlock.TextProperty, "strBurnAddFiles");
            txtOpenFile.Margin = new Thickness(4, 0, 0, 0);
            panelOpenFile.Children.Add(icoDataBtn);
            panelOpenFile.Children.Add(icoAudioBtn);
            panelOpenFile.Children.Add(txtOpenFile);
            BtnOpenFile.Content = panelOpenFile;
            BtnOpenFile.Click += new RoutedEventHandler(menuBrowse_Click);
            gridBtnOpenFile.Children.Add(BtnOpenFile);

            gridBtnOpenFolder = new Grid();
            BtnOpenFolder = new Button();
            BtnOpenFolder.SetResourceReference(ContentControl.ContentProperty, "strBurnAddFolder");
            BtnOpenFolder.Click += new RoutedEventHandler(menuBrowseFolder_Click);
            gridBtnOpenFolder.Children.Add(BtnOpenFolder);

            gridBtnClearList = new Grid();
            BtnClearList = new Button();
            BtnClearList.SetResourceReference(ContentControl.ContentProperty, "strBurnClearList");
            BtnClearList.Click += new RoutedEventHandler(menuClear_Click);
            gridBtnClearList.Children.Add(BtnClearList);

            BtnBurn = new Button();
            BtnBurn.SetResourceReference(ContentControl.ContentProperty, "strBurnStart");
            BtnBurn.Click += new RoutedEventHandler(btnBurn_Click);
            // Off until the list holds something that fits on a writable disc (UpdateCapacity).
            BtnBurn.IsEnabled = false;

            foreach (FrameworkElement element in new FrameworkElement[] { BtnBack, gridBtnOpenFile, gridBtnOpenFolder, gridBtnClearList, BtnBurn })
            {
                element.Margin = new Thickness(0, 0, 8, 0);
                element.MinWidth = 90;
                panelButtons.Children.Add(element);
            }
            Grid.SetRow(panelButtons, 3);
            LayoutRoot.Children.Add(panelButtons);

            Content = LayoutRoot;
        }
    }
}
