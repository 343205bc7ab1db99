/*
 * Handles the input list's commands: checking or unchecking every entry, removing selected
 * entries, choosing and validating the output folder, and starting the conversion. The list holds
 * three control types, each with its own SetState, so the select and remove handlers test the
 * exact runtime type before casting. ReadTags fills the shared tag fields from a media file
 * through TagLib and writes its first embedded picture into the cover folder. ApplySort and
 * ApplyFilter change the default collection view of inputList.ItemsSource, and ArtistFilter
 * supplies the filter predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace FreeTunes4
{
    /// <summary>
    /// Interaction logic for ucInputList.xaml
    /// </summary>
    public partial class ucInputList : UserControl
    {
        /// <summary>
        /// Checks every entry of the three known types; because GetType is compared exactly, a
        /// subclass or any other item type is skipped.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            IList items = inputList.Items;

            foreach (object n in items)
            {
                if (n.GetType() == typeof(ucInputDVDTitle))
                {
                    ((ucInputDVDTitle)n).SetState(true);
                }
                else if (n.GetType() == typeof(ucInputItem))
                {
                    ((ucInputItem)n).SetState(true);
                }
                else if (n.GetType() == typeof(ucInputDVDChapter))
                {
                    ((ucInputDVDChapter)n).SetState(true);
                }
            }

        }

        /// <summary>
        /// Unchecks entries with the same exact-type dispatch as select all.
        /// </summary>
        private void btnDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            IList items = inputList.Items;

            foreach (object n in items)
            {
                if (n.GetType() == typeof(ucInputDVDTitle))
                {
                    ((ucInputDVDTitle)n).SetState(false);
                }
                else if (n.GetType() == typeof(ucInputItem))
                {
                    ((ucInputItem)n).SetState(false);
                }
                else if (n.GetType() == typeof(ucInputDVDChapter))
                {
                    ((ucInputDVDChapter)n).SetState(false);
                }
            }

        }

        /// <summary>
        /// Removes plain items directly and hands DVD titles to their own delete handler; chapters
        /// and any other types stay in the list.
        /// </summary>
        private void RemoveSelected(object sender, RoutedEventArgs e)
        {
            IList items;
            object[] selectedItems;

            items = inputList.SelectedItems;
            // The selection is copied to an array first because removing an item also changes
            // SelectedItems, and enumerating a collection while it changes throws.
            selectedItems = new object[items.Count];

            items.CopyTo(selectedItems, 0);

            foreach (object n in selectedItems)
            {
                if (n.GetType() == typeof(ucInputItem))
                {
                    inputList.Items.Remove(n);
                }
                else if (n.GetType() == typeof(ucInputDVDTitle))
                {
                    ((ucInputDVDTitle)n).BtnDelete_Click(null, null);
                }
            }
        }

        private void BtnClearList_Click(object sender, RoutedEventArgs e)
        {
            inputList.Items.Clear();
        }

        private void inputList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Delete to Remove
            if (e.Key == Key.Delete)
            {
                // RemoveSelected ignores its sender and args, so nulls are passed.
                RemoveSelected(null, null);
            }
        }

        private void BtnOutputPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog FBD = new System.Windows.Forms.FolderBrowserDialog();

            // The dialog opens at the current text only when that text names an existing
            // directory; otherwise it keeps its default start folder.
            if (System.IO.Directory.Exists(txtOutputPath.Text))
            {
                FBD.SelectedPath = txtOutputPath.Text;
            }

            if (FBD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen folder is kept in the user settings and shown in the text box.
                Properties.Settings.Default.LastOutputPath = FBD.SelectedPath;
                txtOutputPath.Text = FBD.SelectedPath;
            }
        }

        private void BtnStartConvert_Click(object sender, RoutedEventArgs e)
        {
            System.IO.DirectoryInfo decodeDirectoryInfo = null;
            // DirectoryInfo throws on empty or malformed path text; the catch leaves it null so
            // the check below takes the error branch.
            try
            {
                decodeDirectoryInfo = new System.IO.DirectoryInfo(txtOutputPath.Text);
            }
            catch { }

            //make sure the output directory exists and can be written to
            if (decodeDirectoryInfo != null && decodeDirectoryInfo.Exists && IsDirectoryWritable(txtOutputPath.Text))
            {
                mainWindow.ctrlConvert.StartConvert();
            }
            else
            {
                // The message text is looked up as an application resource and shown as an error
                // dialog with only an OK button.
                string message = (string)Application.Current.FindResource(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(10116));
                mainWindow.appAssembly.ShowMessageDialog(message, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Probes write access by creating a new, randomly named file: CreateNew fails if the name
        /// already exists, and DeleteOnClose removes the probe when it is closed. Any exception,
        /// such as access denied, yields false.
        /// </summary>
        private bool IsDirectoryWritable(string path)
        {
            try
            {
                System.IO.FileStream FS = new System.IO.FileStream(System.IO.Path.Combine(path, System.IO.Path.GetRandomFileName()), System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None, 1, System.IO.FileOptions.DeleteOnClose);

                FS.Close();
                FS = null;

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void ReadTags(string fileName)
        {
            uint year;
            uint track;
            TagLib.IPicture pic;
            MemoryStream ms;
            System.Drawing.Image o;
            int i;

            TagLib.File decodeFile = null;
            // All tag fields are reset first, so a file TagLib cannot open leaves every field null
            // rather than values from the previous file.
            tagArtist = null;
            tagAlbum = null;
            tagTitle = null;
            tagYear = null;
            tagTrack = null;
            tagCoverLink = null;
            tagGenre = null;

            try
            {
                decodeFile = TagLib.File.Create(fileName);
            }
            catch
            {
                return;
            }

            //get tag info from file
            try
            {
                string[] performers = decodeFile.Tag.Performers;
                // Performers are joined into one string with a separator, so two performers become
                // one artist value.
                tagArtist = string.Join(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(980), performers);
                tagAlbum = decodeFile.Tag.Album;
                tagTitle = decodeFile.Tag.Title;
                year = decodeFile.Tag.Year;
                // Year and track are unsigned numbers turned into text as they are.
                tagYear = year.ToString();
                track = decodeFile.Tag.Track;
                tagTrack = track.ToString();
                tagGenre = decodeFile.Tag.FirstGenre;
            }
            catch { }

            //get cover art from the first picture
            try
            {
                TagLib.IPicture[] pics = decodeFile.Tag.Pictures;

                // Only index 0 is checked, so at most the first picture is used, and an empty
                // array writes no cover file.
                i = 0;
                if (i < pics.Length)
                {
                    pic = pics[i];

                    ms = new System.IO.MemoryStream(pic.Data.Data);
                    // The picture bytes are decoded into an image and saved under a random file
                    // name in the cover folder; tagCoverLink holds that full path.
                    o = System.Drawing.Image.FromStream(ms);

                    //save cover art image to a new file in the cover folder
                    tagCoverLink = System.IO.Path.Combine(mainWindow.g_sCoverPath, System.IO.Path.GetRandomFileName() + HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(5638));
                    o.Save(tagCoverLink);

                    o.Dispose();
                    o = null;
                }
            }
            catch { }
        }

        private void BtnOutputFormat_Click(object sender, RoutedEventArgs e)
        {
            // Clears the selection before the view slides to the output format panel.
            inputList.SelectedIndex = -1;
            mainWindow.SlideTo(mainWindow.ctrlOutputFormat);
        }

        private void ApplySort(string propertyName, ListSortDirection direction = ListSortDirection.Ascending)
        {
            // Each call replaces any earlier sort with this single property and direction.
            CollectionView cv = CollectionViewSource.GetDefaultView(inputList.ItemsSource) as CollectionView;

            cv.SortDescriptions.Clear();
            cv.SortDescriptions.Add(new SortDescription(propertyName, direction));
        }

        private void ApplyFilter(string artist = null)
        {
            ArtistFilter cf = new ArtistFilter();

            cf.ArtistString = artist;

            CollectionView cv = (CollectionView)CollectionViewSource.GetDefaultView(inputList.ItemsSource);

            //apply filter
            if (!string.IsNullOrEmpty(cf.ArtistString))
            {
                // A non-empty artist installs the predicate; null or empty removes the filter so
                // every entry shows again.
                cv.Filter = new Predicate<object>(cf.Matches);
            }
            else
            {
                cv.Filter = null;
            }
        }
    }

    /// <summary>
    /// Filter for the list view: an entry passes when its artist is the one searched for.
    /// </summary>
    public class ArtistFilter
    {
        public string ArtistString { get; set; }

        public bool Matches(object o)
        {
            // Only ucInputItem entries can pass, so DVD titles and chapters are hidden while a
            // filter is active; the artist must equal the search text exactly, case included.
            return o is ucInputItem && ((ucInputItem)o).MetaArtist == ArtistString;
        }
    }
}
