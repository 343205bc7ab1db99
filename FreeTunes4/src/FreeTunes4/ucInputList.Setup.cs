/*
 * Builds the input-list control by wiring its list, button and context-menu events to handler
 * methods of the same class, then loads the output path. A double-click on a list entry opens that
 * entry's file link. A small helper tells whether a drive is an optical drive.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FreeTunes4
{
    /// <summary>
    /// Displays a <see cref="ListBox"/> holding <see cref="InputItem"/>s and allows to add new input items,
    /// execute the conversion, search for online and/or album covers, and more.
    /// </summary>
    public partial class ucInputList : UserControl
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ucInputList"/> class
        /// </summary>
        public ucInputList()
        {
            // Subscribed before InitializeComponent so the handler is already attached if loading
            // the XAML raises Initialized.
            this.Initialized += new EventHandler(UserControl_Initialized);

            this.InitializeComponent();

            // These handlers are attached after InitializeComponent because the named elements
            // such as inputList and the buttons only exist once the XAML is loaded; before that
            // they are null.
            this.inputList.Drop += new System.Windows.DragEventHandler(inputList_Drop);
            this.inputList.SelectionChanged += new SelectionChangedEventHandler(inputList_SelectionChanged);
            this.inputList.ContextMenuOpening += new ContextMenuEventHandler(inputList_ContextMenuOpening);
            this.inputList.PreviewKeyDown += new KeyEventHandler(inputList_PreviewKeyDown);
            this.BtnOpenFile.Click += new RoutedEventHandler(BtnOpenFile_Click);
            this.BtnOpenFolder.Click += new RoutedEventHandler(BtnOpenFolder_Click);
            this.BtnOpenCD.Click += new RoutedEventHandler(BtnOpenCD_Click);
            this.BtnOpenDVD.Click += new RoutedEventHandler(BtnOpenDVD_Click);
            this.BtnOutputPath.Click += new RoutedEventHandler(BtnOutputPath_Click);
            this.BtnClearList.Click += new RoutedEventHandler(BtnClearList_Click);
            this.BtnStartConvert.Click += new RoutedEventHandler(BtnStartConvert_Click);
            this.BtnOutputFormat.Click += new RoutedEventHandler(BtnOutputFormat_Click);
            this.menuInformation.Click += new RoutedEventHandler(menuInformation_Click);
            this.menuSearchCover.Click += new RoutedEventHandler(menuSearchCover_Click);
            this.menuRemoveCover.Click += new RoutedEventHandler(menuRemoveCover_Click);
            this.menuActivate.Click += new RoutedEventHandler(menuActivate_Click);
            this.menuDeactivate.Click += new RoutedEventHandler(menuDeactivate_Click);
            this.menuActivateAll.Click += new RoutedEventHandler(menuActivateAll_Click);
            this.menuDeactivateAll.Click += new RoutedEventHandler(menuDeactivateAll_Click);
            // Delete is routed straight to RemoveSelected, so that method must keep the
            // RoutedEventHandler signature.
            this.menuDelete.Click += new RoutedEventHandler(RemoveSelected);
            this.menuDeleteAll.Click += new RoutedEventHandler(menuDeleteAll_Click);

            // Runs last, after every named control has been created and wired.
            LoadOutputPath();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Uses the list's SelectedItem rather than the sender. Any failure, such as no selection,
        /// an item that is not a ucInputItem, or a file link that cannot be opened, is caught and
        /// ignored, so the double-click just does nothing.
        /// </summary>
        private void ListboxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ucInputItem i = (ucInputItem)inputList.SelectedItem;
                System.Diagnostics.Process.Start(i.FileLink);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// True only for DriveType.CDRom, which the framework uses for optical drives in general,
        /// DVD drives included.
        /// </summary>
        private static bool IsCdRomDrive(DriveInfo drive)
        {
            return drive.DriveType == DriveType.CDRom;
        }
    }
}
