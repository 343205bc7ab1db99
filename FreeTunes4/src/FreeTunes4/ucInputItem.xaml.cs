/*
 * A WPF user control that stands for one input file in the main window's input list. It holds that
 * file's details, cut range, tag fields and cover link as properties, and most setters raise
 * PropertyChanged so bound text refreshes. The delete button removes the row from the main
 * window's list, found through the window cached at construction. The cover and info buttons open
 * modal dialogs and hand this row to them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace FreeTunes4
{
    public partial class ucInputItem : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged with the name of the property that changed, so data
        /// bindings on the row can re-read that value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Cached owning window; only the delete handler uses it, to reach the input list that
        /// holds this row.
        /// </summary>
        MainWindow mParent;

        string myFileName;
        string myFileLink;
        string myFileFormat;
        string myFileDuration;
        string myFileDRM;
        string myFileChannels;
        string myFileBitrate;
        string myFileSamplerate;
        /// <summary>
        /// Flags and cut positions below back properties whose setters raise no change event, so
        /// bindings on them won't refresh after a set.
        /// </summary>
        bool myIsItemSelected;
        bool myIsConverted;
        bool myIsDRM;
        double mydCutStartPosition;
        double mydCutStopPosition;
        string myCutString;
        string myMetaTitle;
        string myMetaArtist;
        string myMetaAlbum;
        string myMetaComment;
        string myMetaTrack;
        string myMetaYear;
        string myCoverLink;
        string myCDNr;
        string myCDDrive;

        public ucInputItem()
        {
            InitializeComponent();

            
                // The as-cast gives null when the application's main window is not yet set or is
                // not a MainWindow; the delete button then needs mParent non-null, so rows should
                // be created after the main window is assigned.
                mParent = Application.Current.MainWindow as MainWindow;
            
        }

        /// <summary>
        /// Needs FileName set first, because calling ToString on a null myFileName throws
        /// NullReferenceException.
        /// </summary>
        public override string ToString()
        {
            return myFileName.ToString();
        }

        public string FileName
        {
            get { return myFileName; }
            set
            {
                myFileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string FileLink
        {
            get { return myFileLink; }
            set
            {
                myFileLink = value;
                OnPropertyChanged("FileLink");
            }
        }

        public string FileFormat
        {
            get { return myFileFormat; }
            set
            {
                myFileFormat = value;
                OnPropertyChanged("FileFormat");
            }
        }

        public string FileDuration
        {
            get { return myFileDuration; }
            set
            {
                myFileDuration = value;
                OnPropertyChanged("FileDuration");
            }
        }

        public string FileDRM
        {
            get { return myFileDRM; }
            set
            {
                myFileDRM = value;
                OnPropertyChanged("FileDRM");
            }
        }

        public string FileChannels
        {
            get { return myFileChannels; }
            set
            {
                myFileChannels = value;
                OnPropertyChanged("FileChannels");
            }
        }

        public string FileBitrate
        {
            get { return myFileBitrate; }
            set
            {
                myFileBitrate = value;
                OnPropertyChanged("FileBitrate");
            }
        }

        public string FileSamplerate
        {
            get { return myFileSamplerate; }
            set
            {
                myFileSamplerate = value;
                OnPropertyChanged("FileSamplerate");
            }
        }

        public bool IsItemSelected
        {
            get { return myIsItemSelected; }
            set
            {
                myIsItemSelected = value;
                OnPropertyChanged("IsItemSelected");
            }
        }

        /// <summary>
        /// Unlike the file and tag properties, this setter stores only and notifies no listener.
        /// </summary>
        public bool IsConverted
        {
            get { return myIsConverted; }
            set
            {
                myIsConverted = value;
            }
        }

        public bool IsDRM
        {
            get { return myIsDRM; }
            set
            {
                myIsDRM = value;
            }
        }

        /// <summary>
        /// Held in seconds, judging by uStartCutTime, which multiplies this value by
        /// TimeSpan.TicksPerSecond.
        /// </summary>
        public double dCutStartPosition
        {
            get { return mydCutStartPosition; }
            set
            {
                mydCutStartPosition = value;
            }
        }

        public double dCutStopPosition
        {
            get { return mydCutStopPosition; }
            set
            {
                mydCutStopPosition = value;
            }
        }

        public string CutString
        {
            get { return myCutString; }
            set
            {
                myCutString = value;
                OnPropertyChanged("CutString");
            }
        }

        public string MetaTitle
        {
            get { return myMetaTitle; }
            set
            {
                myMetaTitle = value;
                OnPropertyChanged("MetaTitle");
            }
        }

        public string MetaArtist
        {
            get { return myMetaArtist; }
            set
            {
                myMetaArtist = value;
                OnPropertyChanged("MetaArtist");
            }
        }

        public string MetaAlbum
        {
            get { return myMetaAlbum; }
            set
            {
                myMetaAlbum = value;
                OnPropertyChanged("MetaAlbum");
            }
        }

        public string MetaComment
        {
            get { return myMetaComment; }
            set
            {
                myMetaComment = value;
                OnPropertyChanged("MetaComment");
            }
        }

        public string MetaTrack
        {
            get { return myMetaTrack; }
            set
            {
                myMetaTrack = value;
                OnPropertyChanged("MetaTrack");
            }
        }

        public string MetaYear
        {
            get { return myMetaYear; }
            set
            {
                myMetaYear = value;
                OnPropertyChanged("MetaYear");
            }
        }

        public string CoverLink
        {
            get { return myCoverLink; }
            set
            {
                myCoverLink = value;
                OnPropertyChanged("CoverLink");
            }
        }

        public string CDNr
        {
            get { return myCDNr; }
            set
            {
                myCDNr = value;
                OnPropertyChanged("CDNr");
            }
        }

        public string CDDrive
        {
            get { return myCDDrive; }
            set
            {
                myCDDrive = value;
                OnPropertyChanged("CDDrive");
            }
        }

        /// <summary>
        /// Auto-properties with no change notification; bindings see only the value present when
        /// they first read it.
        /// </summary>
        public string Genre { get; set; }
        public string Composer { get; set; }
        public string Codec { get; set; }
        public bool IsCDTrack { get; set; }

        // The rows keep no album artist of their own: the artist stands in.
        public string AlbumArtist => MetaArtist;

        /// <summary>
        /// Converts the cut position from seconds to 100-nanosecond ticks, with the cast dropping
        /// any fraction. For example, 2.5 seconds times 10,000,000 gives 25,000,000 ticks.
        /// </summary>
        public long uStartCutTime => (long)(dCutStartPosition * System.TimeSpan.TicksPerSecond);
        public long uStopCutTime => (long)(dCutStopPosition * System.TimeSpan.TicksPerSecond);
        /// <summary>
        /// Plain auto-properties; nothing in this control reads or sets them, so their values come
        /// from callers.
        /// </summary>
        public int uStreamNumberAudio { get; set; }
        public int uStreamNumberSubtitle { get; set; }
        public string sPropertiesAudio { get; set; }
        public string sPropertiesVideo { get; set; }

        /// <summary>
        /// The output file's name: FileLink's name without folder and extension.
        /// </summary>
        public string OutputFileName => System.IO.Path.GetFileNameWithoutExtension(FileLink);

        /// <summary>
        /// Goes through the IsItemSelected setter rather than the field, so a PropertyChanged event
        /// for "IsItemSelected" is raised too.
        /// </summary>
        public void SetState(bool state)
        {
            IsItemSelected = state;
        }

        /// <summary>
        /// Sends the event only when at least one handler is attached; with no subscribers the call
        /// does nothing.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            
        }

        private void BtnItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
                if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1)
                {

                }
            
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Takes this row out of the main window's input list Items; the control does nothing
            // else to itself on delete.
            mParent.ctrlInputList.inputList.Items.Remove(this);
        }

        private void BtnCover_Click(object sender, RoutedEventArgs e)
        {
            
                // The cover search starts from the file name unless both artist and album are set.
                string FixString = FileName;

                // Both must be non-null, though empty strings still pass: artist "A" and album "B"
                // give "A - B", while a missing album keeps the file name.
                if (MetaArtist != null && MetaAlbum != null)
                    FixString = MetaArtist + " - " + MetaAlbum;

                // The dialog gets this row along with the search text, so it has a reference to
                // the item it was opened for.
                wndCoverSearch wndCoverDialog = new wndCoverSearch(FixString, this);
                // ShowDialog is modal and blocks this handler until the cover window closes.
                wndCoverDialog.ShowDialog();
            
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            
                // The metadata dialog gets this row and is shown modally, so the click handler
                // returns only after it closes.
                wndMetaTags wndMetaDialog = new wndMetaTags(this);
                wndMetaDialog.ShowDialog();
            
        }
    }
}
