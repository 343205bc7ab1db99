using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace FreeTunes4
{
    /// <summary>
    /// class ucBurnItem : ucBurnItem item class, manages the filename, path, icon, duration etc
    /// </summary>
    public partial class ucBurnItem : UserControl, INotifyPropertyChanged
    {
        /////////
        //FIELDS

        // instance of the main window
        MainWindow winMainWindow;

        // name of the file
        string _FileName;

        // filelink to the linked music file
        string _FileLink;

        // path to the linked music file
        string _FilePath;

        // format of the linked music file
        string _FileFormat;

        // icon of the linked music file
        BitmapSource _FileIcon;

        // duration of the linked music file (string)
        string _FileDuration;

        // duration of the linked music file (long)
        long lSeconds;

        // check if an item is selected
        bool _isItemSelected;

        // check if the item is a wave file
        bool _isWav;

        // check if item has been converted to CD
        bool _isConverted;

        // check for Temp path (for converted tracks)
        string _TempPath;

        // check if item is a folder
        bool _isFolder;

        // size of the linked music file (string)
        string _FileSize;

        // size of the linked music file
        long lByteSize;

        ////////
        //EVENTS
        public event PropertyChangedEventHandler PropertyChanged;


        /////////////
        //CONSTRUCTOR
        /// <summary>
        /// Constructor of ucBurnItem Control. Instantiate the MainWindow for reference
        /// </summary>
        public ucBurnItem()
        {
            // The XAML binds to this control by ElementName, so the view follows these properties
            // without setting a DataContext.
            this.InitializeComponent();
            // This is null when the application's main window is not a MainWindow, and the delete
            // handler relies on it to refresh the capacity.
            winMainWindow = App.Current.MainWindow as MainWindow;
        }
        
        //////////
        //METHODS
        public override string ToString() 
        {
            // This throws if FileName was never set, since _FileName is still null.
            return (_FileName.ToString());
        }
        
        #region Properties
        
        /// <summary>
        /// public property return name of the file
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; OnPropertyChanged("FileName"); }
        }

        /// <summary>
        /// public property linking to the linked music file
        /// </summary>
        public string FileLink
        {
            get { return _FileLink; }
            set { _FileLink = value; OnPropertyChanged("FileLink"); }
        }

        /// <summary>
        /// public property return the path of the file
        /// </summary>
        public string FilePath
        {
            get { return _FilePath; }
            set { _FilePath = value; OnPropertyChanged("FilePath"); }
        }

        /// <summary>
        /// public property return the format of the file
        /// </summary>
        public string FileFormat
        {
            get { return _FileFormat; }
            set { _FileFormat = value; OnPropertyChanged("FileFormat"); }
        }

        /// <summary>
        /// public property return the linked music file icon
        /// </summary>
        public BitmapSource FileIcon
        {
            get { return _FileIcon; }
            set { _FileIcon = value; OnPropertyChanged("FileIcon"); }
        }

        /// <summary>
        /// public property return the duration of the linked music file
        /// </summary>
        public string FileDuration
        {
            get { return _FileDuration; }
            set { _FileDuration = value; OnPropertyChanged("FileDuration"); }
        }

        /// <summary>
        /// public property return the duration of the linked music file
        /// </summary>
        public long lDuration
        {
            // The duration in seconds is kept apart from FileDuration and raises no change notice,
            // so a view bound to it is not refreshed. It must be kept in step with FileDuration by
            // whoever sets both.
            get { return lSeconds; }
            set { lSeconds = value; }
        }


        /// <summary>
        /// public property to check if the item is selected
        /// </summary>
        public bool IsItemSelected
        {
            get { return _isItemSelected; }
            // The move handlers set ListBox.SelectedItem directly and do not update this flag.
            set { _isItemSelected = value; OnPropertyChanged("IsItemSelected"); }
        }

        /// <summary>
        /// public property check if the item is a wav file
        /// </summary>
        public bool IsWave
        {
            get { return _isWav; }
            // Setting this does not notify bindings.
            set { _isWav = value; }
        }


        /// <summary>
        /// public property check if the item is already converted to CDDA
        /// </summary>
        public bool IsConverted
        {
            get { return _isConverted; }
            // Setting this does not notify bindings either, so a view will not react to the
            // conversion state changing.
            set { _isConverted = value; }
        }

        /// <summary>
        /// public property return the temp path of the file
        /// </summary>
        public string TempPath
        {
            get { return _TempPath; }
            set { _TempPath = value; OnPropertyChanged("TempPath"); }
        }

        /// <summary>
        /// public property to check if the item is a folder
        /// </summary>
        public bool IsFolder
        {
            get { return _isFolder; }
            // Only the folder icon follows this flag, through the visibility converter. The other
            // two icons start collapsed; the burn panel shows the one its mode needs.
            set { _isFolder = value; OnPropertyChanged("IsFolder"); }
        }

        /// <summary>
        /// public property return the file size of the file
        /// </summary>
        public string FileSize
        {
            get { return _FileSize; }
            set { _FileSize = value; OnPropertyChanged("FileSize"); }
        }

        /// <summary>
        /// public property return the file size of the file
        /// </summary>
        public long lSize
        {
            // The byte count is kept apart from the FileSize text and raises no notice, so the two
            // must be set together by the caller.
            get { return lByteSize; }
            set { lByteSize = value; }
        }


        #endregion


        ////////////
        //EVENTS


        /// <summary>
        /// OnPropertyChanged: Event Handler triggering updates to the bindings
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            // Checking for null avoids a NullReferenceException when no view has subscribed yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        /// <summary>
        /// BtnMoveUp_Click: Event Handler for the MoveUp Button
        /// </summary>
        private void BtnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // retrieve the parent ListBox
            ListBox myParent = this.Parent as ListBox;

            // select the current item
            myParent.SelectedItem = this;

            // retrieve the current index
            var selectedIndex = myParent.SelectedIndex;

            // SelectedIndex is read before the removal, so inserting at selectedIndex - 1 after
            // Remove places the item exactly one slot higher. Index 0 is already the top, so
            // nothing moves there.
            if (selectedIndex > 0)
            {
                // remove current item from list parent
                myParent.Items.Remove(this);
                // insert one position higher in the list
                myParent.Items.Insert(selectedIndex - 1, this);
            }
        }

        /// <summary>
        /// BtnMoveDown_Click: Event Handler for the MoveDown Button
        /// </summary>
        private void BtnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            // retrieve the parent ListBox
            ListBox myParent = this.Parent as ListBox;

            // select the current item
            myParent.SelectedItem = this;

            // retrieve the current index
            var selectedIndex = myParent.SelectedIndex;

            // After Remove the list is one shorter, so inserting at selectedIndex + 1 puts the
            // item one slot lower. For 5 items, an item at index 3 goes to 4, and an item at index
            // 4 fails the check and stays as the last entry.
            if (selectedIndex + 1 < myParent.Items.Count)
            {
                // remove current item from list parent
                myParent.Items.Remove(this);
                // insert one position lower in the list
                myParent.Items.Insert(selectedIndex + 1, this);
            }
        }

        /// <summary>
        /// BtnDelete_Click: Event Handler for the Delete Button
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // retrieve the parent ListBox
            ListBox myParent = this.Parent as ListBox;

            // remove current item from list parent
            myParent.Items.Remove(this);

            // update the remaining burn capacity
            winMainWindow.ctrlBurn.UpdateCapacity();
        }
    }
}
