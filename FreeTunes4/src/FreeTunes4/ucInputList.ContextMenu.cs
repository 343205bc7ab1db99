/*
 * Builds the input list's context menu and handles its commands. The opening handler turns menu
 * entries on or off from the selection, the total row count and the selected row's CoverLink. The
 * click handlers act on the selected row, the selected rows or every row. Each supports three row
 * types, ucInputItem, ucInputDVDTitle and ucInputDVDChapter, by testing the type and casting
 * before reading the same-named member.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace FreeTunes4
{
    public partial class ucInputList : UserControl
    {
        /// <summary>
        /// Runs just before the menu shows, and later assignments override earlier ones. For
        /// example, a single DVD chapter row that is selected first gets every entry enabled, and
        /// then Delete is turned off at the end.
        /// </summary>
        private void inputList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool enabled = false;
            object o = null;
            string path = null;

            // Item menus are only available when an item is selected
            if (inputList.SelectedItem != null)
            {
                enabled = true;
            }

            menuInformation.IsEnabled = enabled;
            menuSearchCover.IsEnabled = enabled;
            menuRemoveCover.IsEnabled = enabled;

            o = inputList.SelectedItem;
            path = null;

            // Remove Cover depends on whether a cover path exists, not only on the selection.
            // Each type reports it through CoverLink. This overrides the value set above.
            if (inputList.SelectedItem != null)
            {
                // The exact type comparison ignores subclasses. A row of any other type leaves
                // path null, so Remove Cover stays disabled.
                if (o.GetType() == typeof(ucInputItem))
                {
                    path = ((ucInputItem)o).CoverLink;
                }

                if (o.GetType() == typeof(ucInputDVDTitle))
                {
                    path = ((ucInputDVDTitle)o).CoverLink;
                }

                if (o.GetType() == typeof(ucInputDVDChapter))
                {
                    path = ((ucInputDVDChapter)o).CoverLink;
                }
            }

            if (path != null)
            {
                // Cover has been set, enable remove cover button
                menuRemoveCover.IsEnabled = true;
            }
            else
            {
                menuRemoveCover.IsEnabled = false;
            }

            menuActivate.IsEnabled = enabled;
            menuDeactivate.IsEnabled = enabled;
            menuActivateAll.IsEnabled = enabled;
            menuDeactivateAll.IsEnabled = enabled;
            menuDelete.IsEnabled = enabled;
            menuDeleteAll.IsEnabled = enabled;

            // This counts all rows, not the selected ones. With three rows and one of them
            // selected, Information and Search Cover are still disabled.
            if (inputList.Items.Count > 1)
            {
                // Disable meta tag information and cover search if there are more than 1 source file
                menuInformation.IsEnabled = false;
                menuSearchCover.IsEnabled = false;
            }
            else if (inputList.Items.Count == 1)
            {
                // Only 1 item in list, enable information
                menuInformation.IsEnabled = true;
                menuSearchCover.IsEnabled = true;
            }

            // Only disable delete for a DVD chapter if there is only 1 source
            if (inputList.Items.Count == 1)
            {
                // A lone chapter row cannot be deleted from this menu, but Delete All keeps the
                // value it got from the selection.
                if (inputList.SelectedItem != null && inputList.SelectedItem.GetType() == typeof(ucInputDVDChapter))
                {
                    menuDelete.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Filters the list by the selected row's artist. Because `is` is used here, subclasses
        /// match too. If the row has no MetaArtist, or is none of the three types, null is passed
        /// to ApplyFilter.
        /// </summary>
        private void menuSearchArtist_Click(object sender, RoutedEventArgs e)
        {
            string artist = null;

            if (inputList.SelectedItem == null) return;

            // DVD title and chapter rows carry an artist as file rows do.
            if (inputList.SelectedItem is ucInputItem) artist = ((ucInputItem)inputList.SelectedItem).MetaArtist;
            if (inputList.SelectedItem is ucInputDVDTitle) artist = ((ucInputDVDTitle)inputList.SelectedItem).MetaArtist;
            if (inputList.SelectedItem is ucInputDVDChapter) artist = ((ucInputDVDChapter)inputList.SelectedItem).MetaArtist;

            ApplyFilter(artist);
        }

        /// <summary>
        /// Hands the selected row object itself to the tag window. ShowDialog blocks until that
        /// window closes.
        /// </summary>
        private void menuInformation_Click(object sender, RoutedEventArgs e)
        {
            if (inputList.SelectedItem != null)
            {
                // Load meta tags window
                wndMetaTags win = new wndMetaTags(inputList.SelectedItem);
                win.ShowDialog();
            }
        }

        private void menuOpenDirectory_Click(object sender, RoutedEventArgs e)
        {
            object o = null;
            string path = null;

            if (inputList.SelectedItem == null) return;

            o = inputList.SelectedItem;

            // Dispatches on the full type name string. A row whose type name matches no case
            // leaves path null, and the method returns without opening anything.
            switch (o.GetType().ToString())
            {
                case "FreeTunes4.ucInputItem":
                    {
                        path = ((ucInputItem)o).FileLink;
                        // DirectoryName gives the parent folder of the linked file, so
                        // "C:\Music\a.mp3" becomes "C:\Music".
                        FileInfo file = new FileInfo(path);
                        path = file.DirectoryName;
                    }
                    break;
                case "FreeTunes4.ucInputDVDTitle":
                    {
                        path = ((ucInputDVDTitle)o).FileLink;
                        FileInfo file = new FileInfo(path);
                        path = file.DirectoryName;
                    }
                    break;
                case "FreeTunes4.ucInputDVDChapter":
                    {
                        path = ((ucInputDVDChapter)o).FileLink;
                        FileInfo file = new FileInfo(path);
                        path = file.DirectoryName;
                    }
                    break;
            }

            if (path == null) return;

            // The existence check means a folder that has been moved or deleted opens nothing.
            // Otherwise the directory path is handed to Process.Start.
            if (Directory.Exists(path)) System.Diagnostics.Process.Start(path);
        }

        /// <summary>
        /// Builds a cover search query and opens the search dialog for the selected row.
        /// </summary>
        private void menuSearchCover_Click(object sender, RoutedEventArgs e)
        {
            object o;
            String s;

            if (inputList.SelectedItem == null) return;

            o = inputList.SelectedItem;
            s = null;

            if (o.GetType() == typeof(ucInputItem))
            {
                // Uses "Artist-Album" only when both tags are non-null. For example, artist "A"
                // with album "B" gives "A-B", and if the album is null the row's FileName is used.
                // Empty but non-null tags still give "-".
                if (((ucInputItem)o).MetaArtist != null && ((ucInputItem)o).MetaAlbum != null) s = ((ucInputItem)o).MetaArtist + "-" + ((ucInputItem)o).MetaAlbum;
                else s = ((ucInputItem)o).FileName;
            }

            if (o.GetType() == typeof(ucInputDVDTitle))
            {
                if (((ucInputDVDTitle)o).MetaArtist != null && ((ucInputDVDTitle)o).MetaAlbum != null) s = ((ucInputDVDTitle)o).MetaArtist + "-" + ((ucInputDVDTitle)o).MetaAlbum;
                else s = ((ucInputDVDTitle)o).FileName;
            }

            if (o.GetType() == typeof(ucInputDVDChapter))
            {
                if (((ucInputDVDChapter)o).MetaArtist != null && ((ucInputDVDChapter)o).MetaAlbum != null) s = ((ucInputDVDChapter)o).MetaArtist + "-" + ((ucInputDVDChapter)o).MetaAlbum;
                else s = ((ucInputDVDChapter)o).FileName;
            }

            // The row is passed along with the query, so the dialog gets the row the query came
            // from.
            wndCoverSearch win = new wndCoverSearch(s, o);
            win.ShowDialog();
        }

        private void menuRemoveCover_Click(object sender, RoutedEventArgs e)
        {
            // Clears the selected row's cover, then the player's preview. The preview line casts
            // the player border's child to Image, so it throws if that child is something else. It
            // clears whatever the preview shows, whichever row that came from.
            if (inputList.SelectedItem == null) return;

            object o = inputList.SelectedItem;

            // Each type keeps its cover in CoverLink. Only the stored cover is cleared here. The
            // preview image in the player is cleared separately below.
            if (o.GetType() == typeof(ucInputItem))
            {
                ((ucInputItem)o).CoverLink = null;
            }

            if (o.GetType() == typeof(ucInputDVDTitle))
            {
                ((ucInputDVDTitle)o).CoverLink = null;
            }

            if (o.GetType() == typeof(ucInputDVDChapter))
            {
                ((ucInputDVDChapter)o).CoverLink = null;
            }

            ((Image)mainWindow.ctrlInputList.ctrlMediaPlayer.borderPlayer.Child).Source = null;
        }

        /// <summary>
        /// Unlike the single-row commands, this walks SelectedItems, so every selected row of the
        /// three types is activated. Rows of other types are skipped.
        /// </summary>
        private void menuActivate_Click(object sender, RoutedEventArgs e)
        {
            foreach (object o in inputList.SelectedItems)
            {
                if (o is ucInputItem) ((ucInputItem)o).SetState(true);
                if (o is ucInputDVDTitle) ((ucInputDVDTitle)o).SetState(true);
                if (o is ucInputDVDChapter) ((ucInputDVDChapter)o).SetState(true);
            }
        }

        /// <summary>
        /// The mirror of menuActivate_Click: SetState(false) on each selected row of the three
        /// types.
        /// </summary>
        private void menuDeactivate_Click(object sender, RoutedEventArgs e)
        {
            foreach (object o in inputList.SelectedItems)
            {
                if (o is ucInputItem) ((ucInputItem)o).SetState(false);
                if (o is ucInputDVDTitle) ((ucInputDVDTitle)o).SetState(false);
                if (o is ucInputDVDChapter) ((ucInputDVDChapter)o).SetState(false);
            }
        }

        /// <summary>
        /// Acts on every row in the list, whether selected or not. It matches by type name string,
        /// so rows of other types are skipped.
        /// </summary>
        private void menuActivateAll_Click(object sender, RoutedEventArgs e)
        {
            System.Collections.IList items = inputList.Items;

            foreach (object o in items)
            {
                switch (o.GetType().ToString())
                {
                    case "FreeTunes4.ucInputItem":
                        ((ucInputItem)o).SetState(true);
                        break;
                    case "FreeTunes4.ucInputDVDTitle":
                        ((ucInputDVDTitle)o).SetState(true);
                        break;
                    case "FreeTunes4.ucInputDVDChapter":
                        ((ucInputDVDChapter)o).SetState(true);
                        break;
                }

            }
        }

        /// <summary>
        /// The mirror of menuActivateAll_Click: each row of the three types is deactivated,
        /// whatever the selection.
        /// </summary>
        private void menuDeactivateAll_Click(object sender, RoutedEventArgs e)
        {
            System.Collections.IList items = inputList.Items;

            foreach (object o in items)
            {
                switch (o.GetType().ToString())
                {
                    case "FreeTunes4.ucInputItem":
                        ((ucInputItem)o).SetState(false);
                        break;
                    case "FreeTunes4.ucInputDVDTitle":
                        ((ucInputDVDTitle)o).SetState(false);
                        break;
                    case "FreeTunes4.ucInputDVDChapter":
                        ((ucInputDVDChapter)o).SetState(false);
                        break;
                }

            }
        }
    }
}
