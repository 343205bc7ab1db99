/*
 * Adds audio CD tracks and DVD folders to the input list and keeps the preview player in step with
 * the selection. For CD tracks, AddCDTracks lists the files in a drive folder. For each file it
 * calls cMedia.AnalyzeCD, copies the shared cMedia fields into a new ucInputItem and overlays disc
 * text when it can be read. For DVDs, BtnOpenDVD_Click checks a chosen folder with a recursive
 * search and passes it to AddDVDFolder. AddDVDFolder resolves one source file, rejects it when it
 * is missing or when cMedia.IsCSS is true, and otherwise lets cMedia.AnalyzeAudioDVD fill the
 * list. On a selection change, chapter rows are shown or hidden before the player opens the
 * selected item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralbevel.ApplicationUtils;
using System.IO;
using System.Diagnostics;
using CDTextReader = FreeTunes4.AudioCD.CDInfo;

namespace FreeTunes4
{
    /// <summary>
    /// User Control: Input list / Playlist
    /// </summary>
    public partial class ucInputList : UserControl
    {
        /// <summary>
        /// Adds one item per matching file in folder d. nTrack is the file's position in GetFiles
        /// order, and that one index goes both to AnalyzeCD and to ReadTrack, so the tags come from
        /// the same track the media fields describe.
        /// </summary>
        private void AddCDTracks(string d)
        {
            DirectoryInfo directory = new DirectoryInfo(d);
            FileInfo[] files = null;

            // If the folder cannot be listed, the method returns and the list is unchanged.
            try
            {
                files = directory.GetFiles(StringTable.Get(9968));
            }
            catch (Exception)
            {
                return;
            }

            int nTrack = 0;
            CDTextReader cdText = new CDTextReader();
            // A failed Open is swallowed and cdText is still used below, where every ReadTrack
            // call has its own try.
            try
            {
                cdText.Open(d);
            }
            catch
            {
            }

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i];
                string sFileName = file.FullName;
                // Keeps the path up to and including the last match of the first string, then the
                // part from the last match of the second string onward. If the second string is
                // absent, LastIndexOf returns -1 and Substring throws.
                string sName = sFileName.Substring(0, sFileName.LastIndexOf(StringTable.Get(3190)) + 1);
                sName = sName.Substring(sName.LastIndexOf(StringTable.Get(320)));

                ucInputItem item = new ucInputItem();
                // The CD icon replaces the file icon so the row reads as a disc track.
                item.icoFile.Visibility = Visibility.Collapsed;
                item.icoCD.Visibility = Visibility.Visible;
                item.FileName = sName;
                item.FileLink = sFileName;
                item.IsCDTrack = true;

                // This call refills the shared cMedia fields, so it must come before the reads
                // below and once per track.
                cMedia.AnalyzeCD(d, nTrack);

                item.CDDrive = d;
                item.FileFormat = StringTable.Get(9982);
                // Channels, bitrate, sample rate and duration are read from the shared cMedia
                // fields that AnalyzeCD filled for this track, so they must be read before the
                // next track is opened.
                item.FileChannels = cMedia.sChannels;
                item.FileBitrate = cMedia.sFileBitrate;
                item.FileSamplerate = cMedia.sSampleRate;
                item.Codec = StringTable.Get(2574);

                try
                {
                    // Disc text is optional. If Open or ReadTrack failed or found nothing, the
                    // item keeps the file-derived FileName and has no tag fields.
                    if (cdText.ReadTrack(nTrack))
                    {
                        item.MetaArtist = cdText.Artist;
                        item.MetaAlbum = cdText.Album;
                        item.MetaTitle = cdText.Title;
                        item.Genre = cdText.Genre;
                        item.MetaYear = cdText.Year;
                        item.Composer = cdText.Composer;
                        item.MetaComment = cdText.Comment;
                        item.MetaTrack = cdText.TrackNo;
                        // Once tags are read, the display name becomes artist, a separator string,
                        // then title, replacing the name taken from the file.
                        item.FileName = item.MetaArtist + StringTable.Get(7182) + item.MetaTitle;
                    }
                }
                catch
                {
                }

                // The disc text block does not touch cMedia, so the duration still belongs to this
                // track.
                item.FileDuration = cMedia.sFileDuration;

                inputList.Items.Add(item);
                // Setting this after the item is added means every added track starts checked.
                item.IsItemSelected = true;

                nTrack++;
            }
        }

        /// <summary>
        /// Uses the Windows Forms folder dialog, starting at the last input folder when that folder
        /// still exists.
        /// </summary>
        private void BtnOpenDVD_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = false;

            if (Directory.Exists(Properties.Settings.Default.LastInputFolder))
                dlg.SelectedPath = Properties.Settings.Default.LastInputFolder;

            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, 0, StringTable.Get(9670), dlg.SelectedPath);

            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            DirectoryInfo directory = new DirectoryInfo(dlg.SelectedPath);
            if (!directory.Exists)
                return;

            // The folder is remembered even when the search below finds nothing.
            Properties.Settings.Default.LastInputFolder = dlg.SelectedPath;

            FileInfo[] files = null;
            bool blFound = false;
            try
            {
                // Searches subfolders too. Any exception during the search counts as nothing found
                // and leads to the error message.
                files = directory.GetFiles(StringTable.Get(9990), SearchOption.AllDirectories);
                blFound = files.Length > 0;
            }
            catch
            {
                blFound = false;
            }

            if (blFound)
            {
                AddDVDFolder(dlg.SelectedPath);
            }
            else
            {
                string sMessage = Properties.Resources.ResourceManager.GetString(StringTable.Get(10018));
                mainWindow.appAssembly.ShowMessageDialog(sMessage, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Resolves sSource as follows: if d ends with one string, d is taken as is or the file
        /// name is appended. Otherwise, if that file lies directly in d, it is combined with d; if
        /// not, the first string is replaced by the file name inside d.
        /// </summary>
        private void AddDVDFolder(string d)
        {
            string sSource = null;

            if (d.EndsWith(StringTable.Get(10056)))
            {
                if (d.EndsWith(StringTable.Get(9990)))
                    sSource = d;
                else
                    sSource = Path.Combine(d, StringTable.Get(9990));
            }
            else
            {
                DirectoryInfo directory = new DirectoryInfo(d);
                // Unlike the caller's search, this listing is not wrapped in a try, so a failure
                // here propagates out.
                FileInfo[] files = directory.GetFiles(StringTable.Get(9990));

                if (files.Length > 0)
                    sSource = Path.Combine(d, StringTable.Get(9990));
                else
                    sSource = d.Replace(StringTable.Get(10056), StringTable.Get(9990));
            }

            if (sSource == null || !File.Exists(sSource))
            {
                string sMessage = Properties.Resources.ResourceManager.GetString(StringTable.Get(10018));
                mainWindow.appAssembly.ShowMessageDialog(sMessage, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Error);
                return;
            }

            // When IsCSS reports true, an error message is shown and nothing is added.
            if (cMedia.IsCSS(sSource))
            {
                string sMessage = Properties.Resources.ResourceManager.GetString(StringTable.Get(10076));
                mainWindow.appAssembly.ShowMessageDialog(sMessage, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Error);
                return;
            }

            // The list itself is passed in, so AnalyzeAudioDVD adds the items directly.
            cMedia.AnalyzeAudioDVD(inputList, sSource);
        }

        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            inputList.Items.Clear();
        }

        private void inputList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            #region SetMetaInfo
            // With nothing selected, the player is closed instead of opened.
            if (inputList.SelectedItem == null)
            {
                ctrlMediaPlayer.ClosePlayer();
                return;
            }

            // Selecting a chapter hides every other chapter in the list.
            if (inputList.SelectedItem.GetType() == typeof(ucInputDVDChapter))
            {
                for (int i = 0; i < mainWindow.ctrlInputList.inputList.Items.Count; i++)
                {
                    if (mainWindow.ctrlInputList.inputList.Items.GetItemAt(i).GetType() == typeof(ucInputDVDChapter) && inputList.Items.GetItemAt(i) != inputList.SelectedItem)
                    {
                        ((ucInputDVDChapter)inputList.Items.GetItemAt(i)).Visibility = Visibility.Collapsed;
                    }
                }
            }

            if (inputList.SelectedItem.GetType() == typeof(ucInputDVDTitle))
            {
                try
                {
                    // If the title is not found by reference, the index stays 0 and chapters are
                    // taken from the start of the list.
                    int titleIndex = 0;

                    for (int i = 0; i < mainWindow.ctrlInputList.inputList.Items.Count; i++)
                    {
                        if (mainWindow.ctrlInputList.inputList.Items.GetItemAt(i) == inputList.SelectedItem)
                        {
                            titleIndex = i;
                            break;
                        }
                    }

                    // show the checked chapters of the selected title, hide the others
                    for (int delta = 0; delta < ((ucInputDVDTitle)inputList.SelectedItem).iNumberOfChapters; delta++)
                    {
                        // Chapters are expected right after their title. If a position is past the
                        // end or holds another item type, the exception ends the loop and the
                        // catch below ignores it.
                        ucInputDVDChapter cChapter = (ucInputDVDChapter)mainWindow.ctrlInputList.inputList.Items.GetItemAt(titleIndex + delta + 1);
                        if (cChapter.IsItemSelected == true)
                            cChapter.Visibility = Visibility.Visible;
                        else
                            cChapter.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Every selected item type is opened here, titles and chapters included, after their
            // visibility has been adjusted.
            ctrlMediaPlayer.Open(inputList.SelectedItem);
        }

        #endregion
    }
}
