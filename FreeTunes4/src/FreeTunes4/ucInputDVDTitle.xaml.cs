using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


namespace FreeTunes4
{
    public partial class ucInputDVDTitle : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The main window object
        /// </summary>
        private MainWindow m_mainWindow;
        /// <summary>
        /// The filename of the file, owner of this input title
        /// </summary>
        private string m_filename;
        /// <summary>
        /// the link of the file
        /// </summary>
        private string m_link;
        /// <summary>
        /// the duration of the file
        /// </summary>
        private string m_duration;
        /// <summary>
        /// the bitrate of the file
        /// </summary>
        private string m_bitrate;
        /// <summary>
        /// The duration of the file in milliseconds
        /// </summary>
        private long m_lDuration;
        /// <summary>
        /// The screensize of the file
        /// </summary>
        private string m_screenSize;
        /// <summary>
        /// The framerate of the file
        /// </summary>
        private string m_frameRate;
        /// <summary>
        /// The cut start position in percent
        /// </summary>
        private double m_cutStartPosition;
        /// <summary>
        /// The cut end position in percent
        /// </summary>
        private double m_cutStopPosition;
        /// <summary>
        /// The string, which represents the cut start and stop time
        /// </summary>
        private string m_cutString = string.Empty;
        /// <summary>
        /// the string, which represents the title node
        /// </summary>
        private string m_titleNode;
        /// <summary>
        /// The title number
        /// </summary>
        private int m_iTitle;
        /// <summary>
        /// The number of chapters, this title has
        /// </summary>
        private int m_iNumberOfChapters;
        /// <summary>
        /// the chapter cug
        /// </summary>
        private int m_iChapter;
        /// <summary>
        /// Selected language id
        /// </summary>
        private int m_iSelectedLanguage;
        /// <summary>
        /// Selected subpicture id
        /// </summary>
        private int m_iSelectedSubpicture;
        /// <summary>
        /// start time of the chapter in milliseconds
        /// </summary>
        private long m_lStartTime;
        /// <summary>
        /// Property, to indicate, wether the item is about to encoded or not
        /// </summary>
        private bool m_bIsItemSelected;
        /// <summary>
        /// Property, to indicate, wether the item is already converted or not
        /// </summary>
        private bool m_bIsConverted;
        /// <summary>
        /// MetaData, title
        /// </summary>
        private string m_MetaTitle;
        /// <summary>
        /// MetaData, artist
        /// </summary>
        private string m_MetaArtist;
        /// <summary>
        /// MetaData, album
        /// </summary>
        private string m_MetaAlbum;
        /// <summary>
        /// MetaData, comment
        /// </summary>
        private string m_MetaComment;
        /// <summary>
        /// MetaData, track
        /// </summary>
        private string m_MetaTrack;
        /// <summary>
        /// MetaData, year
        /// </summary>
        private string m_MetaYear;
        /// <summary>
        /// MetaData, CoverLink
        /// </summary>
        private string m_CoverLink;
        /// <summary>
        /// collection of available languages, we don't have any languages at the start
        /// </summary>
        private ArrayList m_colLanguages = new ArrayList();
        /// <summary>
        /// collection of available subpictures, same for subpictures
        /// </summary>
        private ArrayList m_colSubpictures = new ArrayList();
        /// <summary>
        /// collection of language ids
        /// </summary>
        private ArrayList m_colLanguageIDs = new ArrayList();
        /// <summary>
        /// collection of subppicture ids
        /// </summary>
        private ArrayList m_colSubpictureIDs = new ArrayList();
        /// <summary>
        /// Visibility of the containing window
        /// </summary>
        private Visibility m_Visibility;

        /// <summary>
        /// event, to tell the containing listbox, that our favored item changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public ucInputDVDTitle()
        {
            InitializeComponent();

            // Null if the application's main window is not a MainWindow. Every handler that
            // reaches the input list then throws inside its try, or in btnCover_Click and
            // BtnInfo_Click it does not use the list.
            m_mainWindow = Application.Current.MainWindow as MainWindow;
        }
        public override string ToString()
        {
            // Throws if FileName has never been set, because m_filename starts as null.
            return m_filename.ToString();
        }
        #region Properties
        /// <summary>
        /// Wether the containing window is visible or not
        /// </summary>
        public Visibility VisibilityState
        {
            get { return m_Visibility; }
            // Notifies the containing list so bindings on this item refresh. Setting the value
            // again with no change still raises the event.
            set { m_Visibility = value; OnPropertyChanged("VisibilityState"); }
        }
        /// <summary>
        /// The name of the file
        /// </summary>
        public string FileName
        {
            get { return m_filename; }
            set { m_filename = value; OnPropertyChanged("FileName"); }
        }
        /// <summary>
        /// The link of the file
        /// </summary>
        public string FileLink
        {
            get { return m_link; }
            set { m_link = value; OnPropertyChanged("FileLink"); }
        }
        /// <summary>
        /// The duration of the file
        /// </summary>
        public string FileDuration
        {
            get { return m_duration; }
            set { m_duration = value; OnPropertyChanged("FileDuration"); }
        }
        /// <summary>
        /// the bitrate of the file
        /// </summary>
        public string FileBitrate
        {
            get { return m_bitrate; }
            // Unlike most properties here, this setter raises no PropertyChanged, so bindings to
            // it do not refresh.
            set { m_bitrate = value; }
        }
        /// <summary>
        /// The duration of the file in milliseconds
        /// </summary>
        public long lDuration
        {
            get { return m_lDuration; }
            set { m_lDuration = value; }
        }
        /// <summary>
        /// The screensize of the file
        /// </summary>
        public string FileScreensize
        {
            get { return m_screenSize; }
            set { m_screenSize = value; }
        }
        /// <summary>
        /// The framerate of the file
        /// </summary>
        public string FileFramerate
        {
            get { return m_frameRate; }
            set { m_frameRate = value; }
        }
        /// <summary>
        /// The cut start position in percent
        /// </summary>
        public double dCutStartPosition
        {
            get { return m_cutStartPosition; }
            set { m_cutStartPosition = value; }
        }
        /// <summary>
        /// The cut end position in percent
        /// </summary>
        public double dCutStopPosition
        {
            get { return m_cutStopPosition; }
            set { m_cutStopPosition = value; }
        }
        /// <summary>
        /// the string, that represents the cut start and stop time
        /// </summary>
        public string CutString
        {
            get { return m_cutString; }
            set { m_cutString = value; OnPropertyChanged("CutString");}
        }
        /// <summary>
        /// The string, that represents the title node
        /// </summary>
        public string TitleNode
        {
            get { return m_titleNode; }
            set { m_titleNode = value; OnPropertyChanged("TitleNode"); }
        }
        /// <summary>
        /// Title number
        /// </summary>
        public int iTitle
        {
            get { return m_iTitle; }
            set { m_iTitle = value; OnPropertyChanged("iTitle"); }
        }
        /// <summary>
        /// The number of chapters
        /// </summary>
        public int iNumberOfChapters
        {
            get { return m_iNumberOfChapters; }
            set { m_iNumberOfChapters = value; OnPropertyChanged("iNumberOfChapters"); }
        }
        /// <summary>
        /// chapter number
        /// </summary>
        public int iChapter
        {
            get { return m_iChapter; }
            set { m_iChapter = value; OnPropertyChanged("iChapter"); }
        }
        /// <summary>
        /// the selected language
        /// </summary>
        public int iSelectedLanguage
        {
            get { return this.m_iSelectedLanguage; }
            set
            {
                this.m_iSelectedLanguage = value;

                OnPropertyChanged("iSelectedLanguage");

                // Setting this from code also moves the combobox. That raises
                // cbLanguage_SelectionChanged, which passes the same index to every chapter of
                // this title, so a value outside the combobox range ends up as index -1 there.
                this.cbLanguage.SelectedIndex = this.m_iSelectedLanguage;
            }
        }
        /// <summary>
        /// the selected subpicture
        /// </summary>
        public int iSelectedSubpicture
        {
            get { return this.m_iSelectedSubpicture; }
            set { this.m_iSelectedSubpicture = value; OnPropertyChanged("iSelectedSubpicture"); }
        }
        /// <summary>
        /// start time of the chapter (ms)
        /// </summary>
        public long lStartTime
        {
            get { return m_lStartTime; }
            set { m_lStartTime = value; OnPropertyChanged("lStartTime"); }
        }
        /// <summary>
        /// Property, to indicate wether the item is already about to get converted
        /// </summary>
        public bool IsItemSelected
        {
            get { return m_bIsItemSelected; }
            set { m_bIsItemSelected = value; OnPropertyChanged("IsItemSelected"); }
        }
        /// <summary>
        /// Propery, to indicate wether the item is already converted or not
        /// </summary>
        public bool IsConverted
        {
            get { return m_bIsConverted; }
            // No change notification, so a binding to IsConverted shows only the value it read
            // first.
            set { m_bIsConverted = value; }
        }
        /// <summary>
        /// MetaData, title
        /// </summary>
        public string MetaTitle
        {
            get { return m_MetaTitle; }
            set { m_MetaTitle = value; OnPropertyChanged("MetaTitle"); }
        }
        /// <summary>
        /// MetaData, artist
        /// </summary>
        public string MetaArtist
        {
            get { return m_MetaArtist; }
            set { m_MetaArtist = value; OnPropertyChanged("MetaArtist"); }
        }
        /// <summary>
        /// MetaData Album
        /// </summary>
        public string MetaAlbum
        {
            get { return m_MetaAlbum; }
            set { m_MetaAlbum = value; OnPropertyChanged("MetaAlbum"); }
        }
        /// <summary>
        /// MetaData, comment
        /// </summary>
        public string MetaComment
        {
            get { return m_MetaComment; }
            set { m_MetaComment = value; OnPropertyChanged("MetaComment"); }
        }
        /// <summary>
        /// MetaData, track number
        /// </summary>
        public string MetaTrack
        {
            get { return m_MetaTrack; }
            set { m_MetaTrack = value; OnPropertyChanged("MetaTrack"); }
        }
        /// <summary>
        /// MetaData, year
        /// </summary>
        public string MetaYear
        {
            get { return m_MetaYear; }
            set { m_MetaYear = value; OnPropertyChanged("MetaYear"); }
        }
        /// <summary>
        /// MetaData, link to the coverart
        /// </summary>
        public string CoverLink
        {
            get { return m_CoverLink; }
            set { m_CoverLink = value; OnPropertyChanged("CoverLink"); }
        }
        /// <summary>
        /// available languages
        /// </summary>
        public ArrayList ColLanguages
        {
            get { return m_colLanguages; }
            // The combobox is bound to a copy made by ToArray. Items added to the returned
            // ArrayList later do not show up until the property is assigned again. Assign
            // ColLanguageIDs in the same order, because the language handler indexes it by the
            // combobox position.
            set { m_colLanguages = value; this.cbLanguage.ItemsSource = m_colLanguages.ToArray(); }
        }
        /// <summary>
        /// available subpictures
        /// </summary>
        public ArrayList ColSubpictures
        {
            get { return m_colSubpictures; }
            // Same rule as ColLanguages: the combobox shows a copy, so assign a new list to
            // refresh it.
            set { m_colSubpictures = value; this.cbSubtitle.ItemsSource = m_colSubpictures.ToArray(); }        
        }
        /// <summary>
        /// available language ids
        /// </summary>
        public ArrayList ColLanguageIDs
        {
            get { return m_colLanguageIDs; }
            set { m_colLanguageIDs = value; }
        }
        /// <summary>
        /// available subpicture ids
        /// </summary>
        public ArrayList ColSubpictureIDs
        {
            get { return m_colSubpictureIDs; }
            set { m_colSubpictureIDs = value; }
        }
        public string Genre { get; set; }
        public string Composer { get; set; }

        // The rows keep no album artist of their own: the artist stands in.
        public string AlbumArtist { get { return MetaArtist; } }

        public int uiStreamNumberAudio { get { return iSelectedLanguage >= 0 && iSelectedLanguage < ColLanguageIDs.Count ? (int)ColLanguageIDs[iSelectedLanguage] : 0; } }
        public int uiStreamCountAudio { get { return ColLanguageIDs.Count; } }
        public int uiStreamCountSubtitle { get { return ColSubpictureIDs.Count; } }
        public double dPlayTime { get; set; }
        public string sPropertiesAudio { get; set; }
        public string sPropertiesVideo { get; set; }

        public void SetState(bool state)
        {
            IsItemSelected = state;
        }

        public long uiStartCutTime { get { return (long)(dCutStartPosition * TimeSpan.TicksPerSecond); } }
        public long uiStopCutTime { get { return (long)(dCutStopPosition * TimeSpan.TicksPerSecond); } }
        #endregion
        #region Methode

        /// <summary>
        /// event handler, to visualize that our favored state changed
        /// </summary>
        /// <param name="info"></param>
        protected void OnPropertyChanged(String info)
        {
            // The handler is null until someone subscribes, so properties set before binding raise
            // nothing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// event handler, when the delete button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If this control is not found in the list, index stays 0. The chapter loop then
                // starts from the item at position 1, which need not belong to this title.
                int index = 0;
                // look for the position of this disc title in the list
                for (int i = 0; i < m_mainWindow.ctrlInputList.inputList.Items.Count; i++)
                {
                    if (m_mainWindow.ctrlInputList.inputList.Items[i] == this)
                    {
                        index = i;
                        break;
                    }
                }

                // if we want to delete the top level item, we have to delete all children too, which
                // belong to the same disc-title
                int x = 0;
                while (x < iNumberOfChapters)
                {
                    // Each pass reads the item just below the title at index + 1. Removing it
                    // shifts the next chapter up into that slot, so the same index is read
                    // iNumberOfChapters times. This only works if the title's chapters sit
                    // directly after it in the list. If fewer chapters follow, the cast or the
                    // index throws, and the catch below stops the loop after some items are
                    // already gone.
                    ucInputDVDChapter UserControl = (ucInputDVDChapter)m_mainWindow.ctrlInputList.inputList.Items[index + 1];
                    m_mainWindow.ctrlInputList.inputList.Items.Remove(UserControl);
                    x++;
                }
                // The title is removed last. Removing it first would shift every chapter down one
                // slot, and index + 1 would no longer point at its first chapter.
                m_mainWindow.ctrlInputList.inputList.Items.Remove(this);
            }
            catch (Exception ex)
            { }
        }


        /// <summary>
        /// This Method opens a window to search for coverart
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">RoutedEvenArgs</param>
        private void btnCover_Click(object sender, RoutedEventArgs e)
        {
            wndCoverSearch am;
            string filename = FileName;
            // Artist and album are only used as the search text when both are set. Otherwise the
            // file name is used, which may be null.
            if (MetaArtist != null && MetaAlbum != null)
            {
                filename = MetaArtist + " - " + MetaAlbum;
            }

            am = new wndCoverSearch(filename, this);
            // Modal, so the cover search window can write back to this control through the
            // reference passed in before the click handler returns.
            am.ShowDialog();
        }

        /// <summary>
        /// Event handler, open a window to edit tags
        /// </summary>
        /// <param name="d">Sender of the event</param>
        /// <param name="e">Argument of the event</param>
        private void BtnInfo_Click(object d, RoutedEventArgs e)
        {
            wndMetaTags wtags = new wndMetaTags(this);
            // Modal; the tag window receives this control and edits its Meta properties directly.
            wtags.ShowDialog();
        }

        /// <summary>
        /// event handler, if we selected a language
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private void cbLanguage_SelectionChanged(object d, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Setting iSelectedLanguage writes the same index back to cbLanguage.SelectedIndex.
            // Because the value is unchanged, the handler is not raised again.
            iSelectedLanguage = this.cbLanguage.SelectedIndex;

            // collect all chapters of the title, change the languages of all childs
            try
            {
                if (m_mainWindow.ctrlInputList.inputList.SelectedItem == this)
                {
                    // ColLanguageIDs is read at the combobox index, so it must have the same order
                    // and length as ColLanguages. When the selection is cleared, SelectedIndex is
                    // -1 and this throws. The catch below swallows it, so no chapter gets the new
                    // language.
                    m_mainWindow.ctrlInputList.ctrlMediaPlayer.SetAudioStream((int)ColLanguageIDs[this.cbLanguage.SelectedIndex]);
                }

                // As in BtnDelete_Click, a title that is missing from the list leaves titleIndex
                // at 0.
                int titleIndex = 0;
                for (int j = 0; j < m_mainWindow.ctrlInputList.inputList.Items.Count; j++)
                {
                    if (m_mainWindow.ctrlInputList.inputList.Items[j] == this)
                    {
                        titleIndex = j;
                        break;
                    }
                }

                // look how many chapters the title has and set the language for each one
                // but... there might be another title later in the list, so we only count those chapters
                // which belong together with the one we found
                for (int iChapter = 0; iChapter < iNumberOfChapters; iChapter++)
                {
                    // Chapters are expected at titleIndex + 1 through titleIndex +
                    // iNumberOfChapters, directly after the title. Counting only iNumberOfChapters
                    // items keeps chapters of a later title in the list from being changed. An
                    // item there that is not a ucInputDVDChapter makes the cast throw, and the
                    // catch below ends the loop early.
                    ucInputDVDChapter ctrlChapter = (ucInputDVDChapter)m_mainWindow.ctrlInputList.inputList.Items[titleIndex + iChapter + 1];
                    ctrlChapter.iSelectedLanguage = this.iSelectedLanguage;

                    // The player only switches its audio stream when the chapter being changed is
                    // the one currently selected. Chapters that are not selected only store the
                    // index.
                    if (m_mainWindow.ctrlInputList.inputList.SelectedItem == ctrlChapter)
                    {
                        m_mainWindow.ctrlInputList.ctrlMediaPlayer.SetAudioStream((int)ColLanguageIDs[this.cbLanguage.SelectedIndex]);
                    }
                }
            }
            catch (Exception ex)
            { }

            // "clear the selection" for the combobox, even if upper we set the selection index
            e.Handled = true;
        }

        /// <summary>
        /// event handler if we selected a subpicture
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private void cbSubtitle_SelectionChanged(object d, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only stops the event from bubbling to the containing list. The subtitle choice is
            // not stored in iSelectedSubpicture here.
            e.Handled = true;
        }
        #endregion
    }
}
