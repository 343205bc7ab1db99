/*
 * Holds the state of one DVD chapter entry as a WPF user control: the source file name and path,
 * duration, title and chapter numbers, cut positions, tag metadata and the audio and subpicture
 * track lists. Most setters store their backing field and then raise PropertyChanged through
 * OnPropertyChanged, so bound UI refreshes. The setters for bitrate, millisecond duration,
 * screensize, framerate, cut positions, IsConverted, Genre, Composer, the play-time and property
 * strings, and the four lists store silently, so bindings on them refresh only when read again.
 * The read-only stream properties work out audio and subtitle stream data from the ID lists and
 * the selected language index. The 1591 warning suppression lets the public members go without XML
 * documentation.
 */
#pragma warning disable 1591

namespace FreeTunes4 {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// ucInputDVDChapter
    /// </summary>
    public partial class ucInputDVDChapter : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
        
        

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// Raised by OnPropertyChanged with the property name; it stays null until a binding or
        /// handler subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        private MainWindow mwMainWindow;
        /// <summary>
        /// Internal, unlike the other fields, so code elsewhere in the assembly can read or write
        /// it directly; a direct write skips the FileName setter and raises no change event.
        /// </summary>
        internal string sFileName;
        private string sFileLink;
        private string sFileDuration;
        private string sFileBitrate;
        /// <summary>
        /// Millisecond duration read and written through lDuration, kept apart from the display
        /// string in sFileDuration.
        /// </summary>
        private long lFileDuration;
        private string sFileScreensize;
        private string sFileFramerate;
        private double dCutStart;
        private double dCutStop;
        /// <summary>
        /// Starts as an empty string, so CutString reads as "" rather than null until something
        /// assigns it.
        /// </summary>
        private string strCutString = "";
        private string sTitleNode;
        private int iITitle;
        /// <summary>
        /// Backs iNumberOfChapters despite its name; the event raised for it carries
        /// "iNumberOfChapters".
        /// </summary>
        private int iNumberOfTitles;
        private int iChapterNumber;
        /// <summary>
        /// Index into ColLanguageIDs that uiStreamNumberAudio uses to pick the audio stream ID.
        /// </summary>
        private int iSelectedLanguageNumber;
        private int iSelectedSubpictureNumber;
        private long lFileStartTime;
        private bool bItemSelected;
        private bool bIsConverted;
        private string sMetaTitle;
        private string sMetaArtist;
        private string sMetaAlbum;
        private string sMetaComment;
        private string sMetaTrack;
        private string sMetaYear;
        private string sCoverLink;
        /// <summary>
        /// The four lists start empty rather than null, so the count properties below return 0 on a
        /// fresh object; replacing a list through its setter raises no change event.
        /// </summary>
        private ArrayList colLanguages = new ArrayList();
        private ArrayList colLanguageIDs = new ArrayList();
        private ArrayList colSubpictures = new ArrayList();
        private ArrayList colSubpictureIDs = new ArrayList();
        private Visibility _VisibilityState;

        /// <summary>
        /// Returns the filename of the current video object.
        /// </summary>
        /// <returns>The filename of the current video object.</returns>
        public override string ToString() {
            // Returns null if FileName was never set.
            return (sFileName);
        }

        #region Properties
        /// <summary>
        /// Gets/sets the current state of this ucInputDVD object. (Selected, normal)
        /// </summary>
        public Visibility VisibilityState {
            get { return _VisibilityState; }
            set {
                // No equality check is made, so assigning the same value still raises the event.
                _VisibilityState = value;
                // The string passed must match the property name exactly, or bindings on
                // VisibilityState will not refresh.
                OnPropertyChanged("VisibilityState");
            }
        }

        /// <summary>
        /// The filename of the current vob file on the DVD.
        /// </summary>
        public string FileName {
            get { return (sFileName); }
            set {
                sFileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// The full path to the current file. This is only used outside of the object and will be subject to change.
        /// </summary>
        public string FileLink {
            get { return (sFileLink); }
            set {
                sFileLink = value;
                OnPropertyChanged("FileLink");
            }
        }

        /// <summary>
        /// The duration of the current vob file as a string.
        /// </summary>
        public string FileDuration {
            get { return (sFileDuration); }
            set {
                sFileDuration = value;
                OnPropertyChanged("FileDuration");
            }
        }

        /// <summary>
        /// The current bitrate.
        /// </summary>
        public string FileBitrate {
            get { return (sFileBitrate); }
            set {
                // Stored without a change event, unlike FileDuration, so a bound view of the
                // bitrate only updates when it is read again.
                sFileBitrate = value;
            }
        }

        /// <summary>
        /// The current duration of the selected vob object in milliseconds.
        /// </summary>
        public long lDuration {
            get { return (lFileDuration); }
            set {
                // Stored without a change event; lFileDuration and FileDuration are separate
                // fields and setting one leaves the other unchanged.
                lFileDuration = value;
            }
        }

        /// <summary>
        /// The current screensize.
        /// </summary>
        public string FileScreensize {
            get { return (sFileScreensize); }
            set {
                sFileScreensize = value;
            }
        }

        /// <summary>
        /// The current framerate.
        /// </summary>
        public string FileFramerate {
            get { return (sFileFramerate); }
            set {
                sFileFramerate = value;
            }
        }

        /// <summary>
        /// Gets/sets the start cut position. Only used internally.
        /// </summary>
        public double dCutStartPosition {
            get { return (dCutStart); }
            set {
                // The cut positions change silently; anything shown from them must be refreshed
                // some other way, for example through CutString, which does notify.
                dCutStart = value;
            }
        }

        /// <summary>
        /// Gets/sets the stop cut position. Only used internally.
        /// </summary>
        public double dCutStopPosition {
            get { return (dCutStop); }
            set {
                dCutStop = value;
            }
        }

        /// <summary>
        /// Gets/sets the cut string that would be added to the external application.
        /// </summary>
        public string CutString {
            get { return (strCutString); }
            set {
                strCutString = value;
                // The only cut-related member that raises a change event.
                OnPropertyChanged("CutString");
            }
        }

        /// <summary>
        /// Gets/sets the full path to the node containing the node title and chapter size.
        /// </summary>
        public string TitleNode {
            get { return (sTitleNode); }
            set {
                sTitleNode = value;
                OnPropertyChanged("TitleNode");
            }
        }

        /// <summary>
        /// Gets/sets the current title number.
        /// </summary>
        public int iTitle {
            get { return (iITitle); }
            set {
                iITitle = value;
                OnPropertyChanged("iTitle");
            }
        }

        /// <summary>
        /// Gets/sets the number of chapters that are included in the current title.
        /// </summary>
        public int iNumberOfChapters {
            // Reads and writes iNumberOfTitles, so the chapter count and that field are one and
            // the same value.
            get { return (iNumberOfTitles); }
            set {
                iNumberOfTitles = value;
                OnPropertyChanged("iNumberOfChapters");
            }
        }

        /// <summary>
        /// Gets/sets the current chapter number. Used internally.
        /// </summary>
        public int iChapter {
            get { return (iChapterNumber); }
            set {
                iChapterNumber = value;
                OnPropertyChanged("iChapter");
            }
        }

        /// <summary>
        /// Gets/sets the selected audio track.
        /// </summary>
        public int iSelectedLanguage {
            get { return (iSelectedLanguageNumber); }
            set {
                iSelectedLanguageNumber = value;
                OnPropertyChanged("iSelectedLanguage");
            }

        }

        /// <summary>
        /// Gets/sets the selected subpicture language.
        /// </summary>
        public int iSelectedSubpicture {
            get { return (iSelectedSubpictureNumber); }
            set {
                iSelectedSubpictureNumber = value;
                OnPropertyChanged("iSelectedSubpicture");
            }
        }

        /// <summary>
        /// Gets/sets the timestamp of the file if the DVD video files is splitted in chapter files.
        /// </summary>
        public long lStartTime {
            get { return (lFileStartTime); }
            set {
                lFileStartTime = value;
                OnPropertyChanged("lStartTime");
            }
        }

        /// <summary>
        /// Gets/sets wether this object is selected or not.
        /// </summary>
        public bool IsItemSelected {
            get { return (bItemSelected); }
            set {

                // Assigned before the event fires, so handlers reading IsItemSelected see the new
                // value; SetState routes through here too.
                bItemSelected = value;
                OnPropertyChanged("IsItemSelected");
            }
        }

        /// <summary>
        /// Gets/sets if the chapter object has been converted for encoding. Only used internally.
        /// </summary>
        public bool IsConverted {
            get { return (bIsConverted); }
            set {
                // Stored without a change event.
                bIsConverted = value;
            }
        }

        /// <summary>
        /// Gets/sets the title of the associated track.
        /// </summary>
        public string MetaTitle {
            get { return (sMetaTitle); }
            set {
                sMetaTitle = value;
                OnPropertyChanged("MetaTitle");
            }
        }

        /// <summary>
        /// Gets/sets the artist of the associated track.
        /// </summary>
        public string MetaArtist {
            get { return (sMetaArtist); }
            set {
                sMetaArtist = value;
                OnPropertyChanged("MetaArtist");
            }
        }

        /// <summary>
        /// Gets/sets the album of the associated track.
        /// </summary>
        public string MetaAlbum {
            get { return (sMetaAlbum); }
            set {
                sMetaAlbum = value;
                OnPropertyChanged("MetaAlbum");
            }
        }

        /// <summary>
        /// Gets/sets the comment of the associated track.
        /// </summary>
        public string MetaComment {
            get { return (sMetaComment); }
            set {
                sMetaComment = value;
                OnPropertyChanged("MetaComment");
            }
        }

        /// <summary>
        /// Gets/sets the track number of the associated track.
        /// </summary>
        public string MetaTrack {
            get { return (sMetaTrack); }
            set {
                sMetaTrack = value;
                OnPropertyChanged("MetaTrack");
            }
        }

        /// <summary>
        /// Gets/sets the release year of the associated track.
        /// </summary>
        public string MetaYear {
            get { return (sMetaYear); }
            set {
                sMetaYear = value;
                OnPropertyChanged("MetaYear");
            }
        }

        /// <summary>
        /// Gets/sets the cover link of the associated track.
        /// </summary>
        public string CoverLink {
            get { return (sCoverLink); }
            set {
                sCoverLink = value;
                OnPropertyChanged("CoverLink");
            }
        }

        /// <summary>
        /// Gets/sets the ArrayList that contains the list of the supported languages.
        /// </summary>
        public ArrayList ColLanguages {
            get { return (colLanguages); }
            set {
                // Replacing the list swaps the reference held here; uiStreamNumberAudio and the
                // counts only read ColLanguageIDs and ColSubpictureIDs, not this list.
                colLanguages = value;
            }
        }

        /// <summary>
        /// Gets/sets the ArrayList that contains the list of supported subpicture languages.
        /// </summary>
        public ArrayList ColSubpictures {
            get { return (colSubpictures); }
            set {
                colSubpictures = value;
            }
        }

        /// <summary>
        /// Gets/sets the ArrayList that contains the ID's of the supported supported languages.
        /// </summary>
        public ArrayList ColLanguageIDs {
            get { return (colLanguageIDs); }
            set {
                colLanguageIDs = value;
            }
        }

        /// <summary>
        /// Gets/sets the ArrayList that contains the ID's of the supported subpicture languages.
        /// </summary>
        public ArrayList ColSubpictureIDs {
            get { return (colSubpictureIDs); }
            set {
                colSubpictureIDs = value;
            }
        }
        /// <summary>
        /// Genre and Composer are plain auto-properties with no change event, unlike the Meta tag
        /// properties.
        /// </summary>
        public string Genre { get; set; }
        public string Composer { get; set; }

        // The rows keep no album artist of their own: the artist stands in.
        public string AlbumArtist { get { return MetaArtist; } }

        /// <summary>
        /// Returns the stream ID at the selected index, or 0 when the index is out of range; with
        /// ColLanguageIDs holding boxed 128 and 129, index 1 gives 129, while -1 or 2 gives 0. The
        /// cast unboxes, so each stored element must be a boxed int or an InvalidCastException is
        /// thrown.
        /// </summary>
        public int uiStreamNumberAudio { get { return iSelectedLanguage >= 0 && iSelectedLanguage < ColLanguageIDs.Count ? (int)ColLanguageIDs[iSelectedLanguage] : 0; } }
        /// <summary>
        /// Counts ColLanguageIDs, not ColLanguages, so only the ID list decides the audio stream
        /// count.
        /// </summary>
        public int uiStreamCountAudio { get { return ColLanguageIDs.Count; } }
        /// <summary>
        /// Likewise counts ColSubpictureIDs only; an empty list gives 0 subtitle streams.
        /// </summary>
        public int uiStreamCountSubtitle { get { return ColSubpictureIDs.Count; } }
        /// <summary>
        /// dPlayTime and the two property strings are auto-properties with no change event.
        /// </summary>
        public double dPlayTime { get; set; }
        public string sPropertiesAudio { get; set; }
        public string sPropertiesVideo { get; set; }

        /// <summary>
        /// Goes through IsItemSelected rather than the field, so the selection change always raises
        /// PropertyChanged.
        /// </summary>
        public void SetState(bool state)
        {
            IsItemSelected = state;
        }

        #endregion

        /// <summary>
        /// Called from within the setters. Used internally.
        /// </summary>
        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string info) {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        public ucInputDVDChapter() {
            // Loads the control's XAML layout, and must run before any named element from that
            // layout is used.
            InitializeComponent();
        }

    }
}

#pragma warning restore 1591
