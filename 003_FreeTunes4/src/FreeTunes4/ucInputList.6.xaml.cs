using mp4interface;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;


namespace FreeTunes4
{
    /// <summary>
    /// Interaction logic for ucInputList.xaml
    /// </summary>
    public partial class ucInputList : System.Windows.Controls.UserControl
    {
        public ucInputList()
        {
            InitializeComponent();

            loadCDDevices();
        }

        void loadCDDevices()
        {
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (di.DriveType == DriveType.CDRom)
                {
                    cboCDDrive.Items.Add(di.Name);
                }
            }

            if (cboCDDrive.Items.Count > 0 && Properties.Settings.Default.LastCDDirectory.Length > 0)
            {
                try
                {
                    if (cboCDDrive.Items.Count > 0)
                    {
                        cboCDDrive.SelectedItem = Properties.Settings.Default.LastCDDirectory;
                    }
                }
                catch { }

                if (cboCDDrive.SelectedIndex == -1)
                    cboCDDrive.SelectedIndex = 0;
            }
        }

        void addCD()
        {
            bool selectCD = false;
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (di.DriveType == DriveType.CDRom)
                {
                    if (cboCDDrive.Items.Contains(di.Name) == false)
                    {
                        cboCDDrive.Items.Add(di.Name);
                        selectCD = true;
                    }
                }
            }

            if (selectCD == true)
                cboCDDrive.SelectedIndex = 0;
        }

        public void addCDMusics(bool AddAll)
        {            
            CDInfo.CDTrackInfo info;
            info = new CDInfo.CDTrackInfo();
            info.ReadDrive(cboCDDrive.SelectedItem.ToString());

            string cddrive = cboCDDrive.SelectedItem.ToString();
            int tracknumber = 1;

            while (info.ReadTrack(tracknumber))
            {
                string filepath = string.Concat(cddrive, "Track", tracknumber.ToString("00"), ".cda");

                ucInputItem ucitem = new ucInputItem();
                ucitem.FileLink = filepath;
                ucitem.FileName = info.Artist + " - " + info.Title;
                ucitem.FileFormat = "AUDIO CD";

                ucitem.MetaArtist = info.Artist;
                ucitem.MetaTitle = info.Title;
                ucitem.MetaAlbum = info.Album;
                ucitem.MetaComment = info.Comment;
                ucitem.MetaTrack = info.TrackNo;
                ucitem.MetaYear = info.Year;

                
                MediaReveal.AnalyzeCD(cddrive, tracknumber);
                
                ucitem.FileDuration = MediaReveal.Duration;
                ucitem.FileDRM = MediaReveal.DRM;
                ucitem.FileChannels = MediaReveal.Channels;
                ucitem.FileBitrate = MediaReveal.AudioBitrate;
                ucitem.FileSamplerate = MediaReveal.AudioSamplerate;

                ucitem.CoverLink = MediaReveal.CoverLink;

                ucitem.CDDrive = cddrive;

                UserControl.cboInputList.Items.Add(ucitem);
                
                if (AddAll == true)
                    ucitem.IsItemSelected = true;

                tracknumber++;
            }
        }
        
        public void addFileMusics(bool AddAll)
        {
            string path = Properties.Settings.Default.LastInputDir;
            if (path.Length == 0)
            {
                path = Properties.Settings.Default.LastInputDir;
            }

            DirectoryInfo dir = new DirectoryInfo(path);

            FileInfo[] files = dir.GetFiles("*.*");

            foreach (FileInfo fi in files)
            {
                string filepath = fi.DirectoryName + "\\" + fi.Name;

                MediaReveal.AnalyzeFile(filepath);

                ucInputItem ucitem = new ucInputItem();
                ucitem.FileLink = filepath;
                ucitem.FileName = fi.Name;
                ucitem.FileFormat = fi.Extension.TrimStart('.').ToUpper();
                ucitem.MetaArtist = MediaReveal.Artist;
                ucitem.MetaTitle = MediaReveal.Title;
                ucitem.MetaAlbum = MediaReveal.Album;
                ucitem.MetaTrack = MediaReveal.TrackNo;
                ucitem.MetaYear = MediaReveal.Year;
                ucitem.MetaComment = MediaReveal.Comment;

                ucitem.FileDuration = MediaReveal.Duration;
                ucitem.FileDRM = MediaReveal.DRM;
                ucitem.FileChannels = MediaReveal.Channels;
                ucitem.FileBitrate = MediaReveal.AudioBitrate;
                ucitem.FileSamplerate = MediaReveal.AudioSamplerate;

                ucitem.CoverLink = MediaReveal.CoverLink;

                UserControl.cboInputList.Items.Add(ucitem);
                
                if (AddAll == true)
                    ucitem.IsItemSelected = true;
            }
        }
        
        private void BtnSelectCD_Click(object sender, RoutedEventArgs e)
        {
            addCDMusics(true);
        }

        private void BtnRefreshCD_Click(object sender, RoutedEventArgs e)
        {
            addCD();
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectTestListItems(true);
        }

        private void BtnUnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectTestListItems(false);
        }

        private void BtnDVDSelect_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.ShowNewFolderButton = false;
            fbd.SelectedPath = Properties.Settings.Default.LastDVDDirectory;

            if (Directory.Exists(fbd.SelectedPath) == false)
            {
                fbd.SelectedPath = Properties.Settings.Default.LastInputDir;
            }

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DVDDirectory.Text = fbd.SelectedPath;

                if (MediaReveal.IsCSS(fbd.SelectedPath) == true)
                {
                    System.Windows.MessageBox.Show("The selected DVD is encrypted (CSS), FreeTunes can not read them.");
                    return;
                }

                MediaReveal.AnalyzeAudioDVD(lstDVD, fbd.SelectedPath);

                if (lstDVD.Items.Count > 0)
                {
                    MediaRevealWrapper.DVDVideoTitle title;
                    title = (MediaRevealWrapper.DVDVideoTitle)lstDVD.Items[0];
                    cboInputList.SelectedIndex = (int)title.Index;
                }
            }

            Properties.Settings.Default.LastDVDDirectory = DVDDirectory.Text;
            Properties.Settings.Default.Save();
        }

        private void cboInputList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cboInputList.Items.Count == 0 || cboInputList.SelectedItem == null)
            {
                MediaPlayer.ClosePlayer();
                return;
            }

            if (cboInputList.SelectedItem.GetType() == typeof(ucInputDVDTitle))
            {
                ucInputDVDTitle dvdtitle = new ucInputDVDTitle();
                dvdtitle = (ucInputDVDTitle)cboInputList.SelectedItem;
                MediaPlayer.Open(dvdtitle.FileLink);
            }
            else if ( cboInputList.SelectedItem.GetType() == typeof(ucInputDVDChapter))
            {
                ucInputDVDChapter dvdchapter = new ucInputDVDChapter();
                dvdchapter = (ucInputDVDChapter)cboInputList.SelectedItem;
                
                if (dvdchapter.FileLink != null)
                    MediaPlayer.Open(dvdchapter.FileLink);
            }
            else
            {
                ucInputItem ucinput = new ucInputItem();
                ucinput = (ucInputItem)cboInputList.SelectedItem;
                
                if (ucinput.FileLink != null)
                    MediaPlayer.Open(ucinput.FileLink);
            }
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        private void ListboxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ucInputItem i = (ucInputItem)cboInputList.SelectedItem;
                Process.Start(i.FileLink);
            }
            catch (Exception ex) { }
        }

        private void ListboxItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if ((cboInputList.SelectedItem as ucInputItem) == null)
                e.Handled = true;
        }

        private void lstDVD_Drop(object sender, System.Windows.DragEventArgs e)
        {
            return;
        }
    }
}
