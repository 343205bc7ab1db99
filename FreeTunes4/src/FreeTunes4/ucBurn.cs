/*
 * Builds the burn list from dropped files, a multi-select file dialog and a folder dialog, and
 * removes entries through the Delete key and the context menu. Every add or removal is followed by
 * UpdateCapacity. formatComboBox decides what an entry is: index 0 makes data entries with a size
 * and a shell icon, and any other index makes audio entries with a duration, a tag title and
 * artwork read through m_mediaReveal. fileSystemImage_Update writes progress text and the current
 * task into the shared m_burnData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using FreeTunes4;
using System.Drawing;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using MediaRevealWrapper;

namespace FreeTunes4
{
    /// <summary>
    /// Burn panel: the burn list, its drop, keys and menus.
    /// </summary>
    public partial class ucBurn : UserControl
    {
        /// <summary>
        /// Update of the file system image; only the file name of pszString is shown, and a null
        /// string leaves the status and task unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void fileSystemImage_Update(
        [In, MarshalAs(UnmanagedType.IDispatch)] Object pObject,
        [In, MarshalAs(UnmanagedType.BStr)] String pszString,
        [In]Int32 nCurrentIndex,
        [In]Int32 nTotalCount
        )
        {
            if (pszString != null)
            {
                // FileInfo is used only to cut the directory off the path, so "C:\Music\a.wav" is
                // shown as "a.wav".
                var oTrackFileInfo = new FileInfo(pszString);
                m_burnData.statusMessage = "Processing: " + oTrackFileInfo.Name + " [" + "/" + "]";
                m_burnData.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_FILE_SYSTEM;
            }
        }

        /// <summary>
        /// The caller does the extension filtering: a drop tests m_audioFilter and the file dialog
        /// uses it as its filter. This method builds the item for whichever mode is selected and
        /// appends it.
        /// </summary>
        public void AddSingleFile(string filename)
        {

            //add files to Burn

            var burnItem = new ucBurnItem();

            switch (formatComboBox.SelectedIndex)
            {
                case 0:
                    {
                        string path = filename;
                        burnItem.FilePath = path;
                        var OneFile = new FileInfo(path);
                        string fname = OneFile.Name;
                        // FileInfo.Exists is false for a directory, so a dropped folder is flagged
                        // as a folder here and measured with DirSize below.
                        burnItem.IsFolder = !OneFile.Exists;
                        burnItem.FileName = fname;
                        string extension = OneFile.Extension.ToLower();
                        burnItem.FileFormat = extension.Replace(".", "");
                        burnItem.SetDate(OneFile.LastWriteTime);

                        //set size
                        long size = OneFile.Exists ? OneFile.Length : DirSize(new DirectoryInfo(path));
                        burnItem.lSize = size;
                        burnItem.FileSize = ResourceCommon.FilesizeString(size);

                        // The system icon for the path becomes a WPF BitmapSource, because the
                        // item shows an ImageSource and not a GDI bitmap.
                        var fileIcon = new ShellIcons.FileIcon(path);
                        Bitmap bitIcoDataFile = fileIcon.Icon.ToBitmap();
                        var BisSource = ToBitmapSource(bitIcoDataFile);
                        burnItem.FileIcon = BisSource;

                        // Only the size dock and data icon are made visible, so a data entry shows
                        // a size and no duration.
                        burnItem.dockSize.Visibility = Visibility.Visible;
                        burnItem.icoDataFile.Visibility = Visibility.Visible;
                        break;
                    }

                default:
                    {
                        string path = filename;
                        burnItem.FilePath = path;
                        // The display name keeps the text after the last backslash and then drops
                        // the extension, so "C:\Music\song.mp3" becomes "song".
                        string fname = path.Substring(path.LastIndexOf("\\") + 1);
                        fname = fname.Remove(fname.LastIndexOf("."));
                        var fileInfo = new FileInfo(path);
                        burnItem.FileName = fname;
                        string extension = fileInfo.Extension.ToLower();
                        burnItem.FileFormat = extension.Replace(".", "");
                        burnItem.SetDate(fileInfo.LastWriteTime);
                        // A CD-format WAV is burned as it is; any other file is converted first.
                        burnItem.IsWave = IsWaveFile(path);

                        //data audio file duration
                        try
                        {
                            // An analysis failure is swallowed, which leaves the duration fields
                            // at their defaults while the item is still added.
                            m_mediaReveal.AnalyzeFile(filename);
                            burnItem.FileDuration = m_mediaReveal.sFileDuration;
                            // The numeric duration (seconds) is kept beside the text for the
                            // capacity sum.
                            burnItem.lDuration = m_mediaReveal.lFileDuration;
                        }
                        catch
                        {
                        }
                        // The title is read through m_mediaReveal outside the try block, so it is
                        // fetched even when the duration analysis failed.
                        burnItem.SetMp3Title(m_mediaReveal.getTag(filename));

                        //convert Artwork to bitmap
                        var fileInput = new MediaInput.FileInput(filename);
                        // The track's embedded artwork, not a shell icon, serves as the item's
                        // picture.
                        Bitmap bitArtworkIcoAudioFile = fileInput.Artwork.ToBitmap();
                        System.Windows.Media.Imaging.BitmapSource BisSource = ToBitmapSource(bitArtworkIcoAudioFile);
                        burnItem.FileIcon = BisSource;

                        burnItem.dockDuration.Visibility = Visibility.Visible;
                        burnItem.icoAudioFile.Visibility = Visibility.Visible;
                        break;
                    }
            }

            // The item goes into the list before UpdateCapacity, so the new total includes it.
            burnList.Items.Add(burnItem);
            UpdateCapacity();

        }



        private void burnList_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            // Drops that carry no file paths, such as plain text, are ignored.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                //Array of filenames and folders
                var fileSystemArray = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                // Loop for files and folders
                int i = 0;
                while (true)
                {
                    if (i >= fileSystemArray.Length)
                    {
                        break;
                    }
                    var filename = fileSystemArray[i];
                    // The text after the last dot is the extension: "Track.MP3" gives "MP3", which
                    // is lowered before the filter check. A name with no dot yields the whole
                    // path.
                    var extension = filename.Substring(filename.LastIndexOf(".") + 1);

                    switch (formatComboBox.SelectedIndex)
                    {
                        case 0:
                            {
                                // individual file
                                AddSingleFile(filename);
                                break;
                            }
                        default:
                            {
                                //individual file
                                if (m_audioFilter.Contains(extension.ToLower()))
                                {
                                    AddSingleFile(filename);
                                }
                                break;
                            }
                    }
                    i++;
                }
            }
        }

        private void burnList_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.Delete))
            {
                // The Delete key reuses the menu handler, which never reads its sender or event
                // arguments, so passing nulls is enough.
                burnList_MenuDelete(null, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BurnList_LostFocus(object sender, RoutedEventArgs e)
        {
            m_mainWindow.checkOutsideContextMenu(m_mainWindow.ctrlInputList);
        }

        private void menuBrowse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;

            // A filter is set only in audio mode, so data mode can pick any file.
            if (formatComboBox.SelectedIndex != 0)
            {
                openFileDialog.Filter = m_audioFilter;
            }

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] filenames = openFileDialog.FileNames;
                for (int i = 0; i <= filenames.Length - 1; i++)
                {
                    string filename = filenames[i];

                    // individual file
                    AddSingleFile(filename);
                }
            }
        }

        /// <summary>
        /// A folder becomes a single entry in either mode, and its size comes from FolderIcon.Size,
        /// not DirSize.
        /// </summary>
        private void menuBrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string folder = folderBrowserDialog.SelectedPath;

                //add folders to Burn
                var burnItem = new ucBurnItem();
                burnItem.FilePath = folder;

                var selectedFolder = new FileInfo(folder);
                // A directory path gives a FileInfo whose Exists is false, so the entry is flagged
                // as a folder.
                burnItem.IsFolder = !selectedFolder.Exists;
                burnItem.FileName = selectedFolder.Name;
                burnItem.FileFormat = "";
                burnItem.SetDate(selectedFolder.LastWriteTime);

                ShellIcons.FolderIcon folderIcon = null;
                try
                {
                    folderIcon = new ShellIcons.FolderIcon(folder);
                }
                catch (Exception)
                {
                    throw;
                }
                burnItem.lSize = folderIcon.Size;
                burnItem.FileSize = ResourceCommon.FilesizeString(folderIcon.Size);

                Bitmap bitIcoFolder = folderIcon.Icon.ToBitmap();
                var BisSource = ToBitmapSource(bitIcoFolder);
                burnItem.FileIcon = BisSource;

                // The folder icon and size dock are shown, so a folder entry displays a size and
                // no duration.
                burnItem.icoFolder.Visibility = Visibility.Visible;
                burnItem.dockSize.Visibility = Visibility.Visible;

                burnList.Items.Add(burnItem);
                UpdateCapacity();


            }
        }
        private void menuClear_Click(object sender, RoutedEventArgs e)
        {
            burnList.Items.Clear();
            UpdateCapacity();
        }
        private void btnBurn_Click(object sender, RoutedEventArgs e)
        {
            // While a burn is running, further clicks do nothing, which prevents a second
            // StartBurn call.
            if (m_isBurning)
            {
                return;
            }
            StartBurn();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CtxMenuBurnList_Opening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Both items are disabled first, so an empty selection returns early with them still
            // disabled.
            bool bEnabled = false;
            menuDelete.IsEnabled = bEnabled;
            menuDeleteAll.IsEnabled = bEnabled;
            if ((burnList.SelectedItem == null)) return;
            // The loop runs at most once: any selected item turns both menu items on.
            for (int i = 0; i < burnList.SelectedItems.Count; i++)
            {
                bEnabled = true;
                break;
            }
            menuDelete.IsEnabled = bEnabled;
            menuDeleteAll.IsEnabled = bEnabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void burnList_MenuDelete(object sender, RoutedEventArgs e)
        {
            var items = this.burnList.SelectedItems;
            // The selection is copied into an array before removal, because removing items from
            // the list changes SelectedItems while it would be enumerated.
            var objArray = new Object[items.Count];
            items.CopyTo(objArray, 0);
            foreach (var item in objArray)
            {
                // The type test is exact, so only ucBurnItem objects are removed and any other
                // entry stays even when selected.
                if (item.GetType() == typeof(FreeTunes4.ucBurnItem))
                {
                    burnList.Items.Remove(item);
                }
            }
            // Capacity is recalculated once, after every selected item is gone.
            UpdateCapacity();
        }
        private void burnList_MenuDeleteAll(object sender, RoutedEventArgs e)
        {
            // This clears the whole list just as menuClear_Click does, whatever is selected.
            burnList.Items.Clear();
            UpdateCapacity();
        }
    }
}
