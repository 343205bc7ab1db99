/*
 * Lets the user search for cover pictures by text and apply one to the input item the dialog was
 * opened for. StartSearching copies the search text and starts a BackgroundWorker, whose DoWork
 * fills gItems with image URLs; the completion handler then shows up to twelve thumbnails on the
 * UI thread. Apply downloads the chosen URL into the main window's cover folder, rescales it to a
 * square JPEG in place and stores that path on the item. A file item shares the path with items on
 * the same CD drive or selected in the list, and a DVD title shares it with its chapters.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralbevel.ApplicationUtils;
using Freedb2;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using Image = System.Windows.Controls.Image;

namespace FreeTunes4
{
    public partial class wndCoverSearch : Window
    {
        /// <summary>
        /// Main window, also set as Owner; it supplies the cover folder, the input list and the
        /// player image that Apply updates.
        /// </summary>
        MainWindow App;
        /// <summary>
        /// Image URLs from the latest search, replaced before each run; only DoWork adds to it, and
        /// the completion handler reads it afterwards on the UI thread.
        /// </summary>
        ArrayList gItems;
        /// <summary>
        /// Search text copied from the text box on the UI thread before the worker starts; DoWork
        /// reads this copy rather than the control.
        /// </summary>
        string sTitle;
        /// <summary>
        /// Holds the selected image URL, then the local file path once the download succeeds;
        /// Cancel sets it to null.
        /// </summary>
        public string sCurCoverPath;
        BackgroundWorker worker;
        string s_CoverPath = "";
        /// <summary>
        /// Item whose cover is changed; its exact runtime type chooses the branch in
        /// btnApply_Click.
        /// </summary>
        object objInputItem = null;
        /// <summary>
        /// Prefills the search box but starts no search; Apply stays disabled until a thumbnail is
        /// selected.
        /// </summary>
        public wndCoverSearch(string searchtext, object inputitem)
        {
            this.InitializeComponent();

            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            worker = new BackgroundWorker();

            txtSearchString.Text = searchtext;
            App = Application.Current.MainWindow as MainWindow;
            Owner = App;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            BtnApply.IsEnabled = false;



            objInputItem = inputitem;
        }

        private void MediaRevealWindowMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtSearchString.Text))
                StartSearching();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            StartSearching();
        }

        private void txtSearchString_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                StartSearching();
        }

        private void StartSearching()
        {
            // A click while a search is running is ignored, since RunWorkerAsync throws on a busy
            // worker.
            if (worker.IsBusy != true)
            {
                gItems = new ArrayList();

                try
                {
                    listboxCover.Items.Clear();
                } catch
                {
                }
                sTitle = (string)txtSearchString.Text;
                // With empty text the list is still cleared, but no search starts and the
                // searching overlay stays hidden.
                if (sTitle != null && sTitle.Length > 0)
                {
                    gridSearching.Visibility = Visibility.Visible;
                    worker.RunWorkerAsync();
                }
            }

        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            FreedbHelper fb = new FreedbHelper();
            string[] sImages = fb.findCoverPicture(sTitle, 1);
            // A null result leaves gItems empty, so the completion handler adds no thumbnails.
            if (sImages != null)
            {
                foreach (string sImage in sImages)
                {
                    gItems.Add(sImage);
                }
            }

        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            gridSearching.Visibility = Visibility.Hidden;
            // Only the first twelve URLs are shown: a search returning 20 adds items 0 to 11 and
            // ignores the rest.
            int iCount = 0;
            foreach (string sItem in gItems)
            {
                if (iCount >= 12)
                    break;
                Image img = new Image();
                System.Windows.Media.RenderOptions.SetBitmapScalingMode(img, System.Windows.Media.BitmapScalingMode.HighQuality);
                img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri((string)sItem));
                img.Width = 120;
                img.Height = 120;
                // The Tag keeps the source URL, which btnApply_Click reads back from the selected
                // image.
                img.Tag = sItem;
                img.MouseDown += Image_MouseDown;
                img.Margin = new Thickness(4, 6, 6, 6);
                listboxCover.Items.Add(img);
                iCount++;
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click applies the cover; a single click just selects the
            // thumbnail through the list box.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left || e.ClickCount != 2)
                return;
            btnApply_Click(null, null);
        }

        private void listboxCover_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BtnApply.IsEnabled = true;
        }

        private void SaveImage()
        {
            // At this point sCurCoverPath is the downloaded temp file; a failed download returns
            // before SaveImage.
            System.Drawing.Image fullSizeImage = System.Drawing.Image.FromFile(sCurCoverPath);

            // CoverSize is split on 'x' and the first part is used as the height; the width is
            // then forced to match, so "300x200" gives a 300 by 300 picture.
            string[] sSize = Properties.Settings.Default.CoverSize.Split('x');
            int iHeight = int.Parse(sSize[0]);
            int iWidth = int.Parse(sSize[1]);
            if (iWidth != iHeight)
                iWidth = iHeight;

            Bitmap resizedImage = null;
            // DrawImage stretches the source to the square without keeping its aspect ratio.
            using (Graphics gr = Graphics.FromImage(resizedImage = new Bitmap(iWidth, iHeight)))
            {
                gr.DrawImage(fullSizeImage, 0, 0, iWidth, iHeight);
            }
            // The source is disposed before saving because Image.FromFile keeps its file locked,
            // and the result is written over that same path.
            fullSizeImage.Dispose();
            resizedImage.Save(sCurCoverPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            resizedImage.Dispose();

        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            sCurCoverPath = (string)(listboxCover.SelectedItem as Image).Tag;
            // Download image and save file
            if (sCurCoverPath != null)
            {
                WebClient webClient = new WebClient();
                try
                {
                    // The random name in the cover folder becomes the item's cover file, not just
                    // a temporary download.
                    var filePath = Path.Combine(App.g_sCoverPath, Path.GetRandomFileName() + "tmp.jpg");
                    webClient.DownloadFile(sCurCoverPath, filePath);
                    sCurCoverPath = filePath;
                }
                catch (Exception ex)
                {
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message);
                    return;
                }
                finally
                {
                    webClient.Dispose();
                }
            }
            SaveImage();


            // Exact type comparison, so a subclass of these controls matches none of the branches
            // and only DialogResult is set.
            if (objInputItem.GetType() == typeof(ucInputItem))
            {
                // Individuelle Datei
                ((ucInputItem)objInputItem).CoverLink = sCurCoverPath;
                string sDrive = ((ucInputItem)objInputItem).CDDrive;
                try
                {
                    // Other file items get the same cover when they share this item's CD drive or
                    // are selected; with a null drive only the selected items are updated.
                    foreach (ucInputItem item in App.ctrlInputList.inputList.Items.OfType<ucInputItem>())
                    {
                        if (item == objInputItem)
                            continue;
                        if ((sDrive != null && item.CDDrive == sDrive) || App.ctrlInputList.inputList.SelectedItems.Contains(item))
                        {
                            item.CoverLink = sCurCoverPath;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
                // The player shows the new cover at once only when this item is the selected one.
                if (App.ctrlInputList.inputList.SelectedItem == objInputItem)
                {
                    ((Image)App.ctrlInputList.ctrlMediaPlayer.borderPlayer.Child).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(((ucInputItem)objInputItem).CoverLink));
                }


            }
            else if (objInputItem.GetType() == typeof(ucInputDVDTitle))
            {
                // DVD-Title
                ((ucInputDVDTitle)objInputItem).CoverLink = sCurCoverPath;
                try
                {
                    // Chapters are taken to follow their title directly in the list: a title at
                    // index 3 with 2 chapters updates items 4 and 5.
                    int iIndex = 0;
                    for (int i = 0; i < App.ctrlInputList.inputList.Items.Count; i++)
                    {
                        if (App.ctrlInputList.inputList.Items[i] == objInputItem)
                        {
                            iIndex = i;
                            break;
                        }
                    }
                    for (int i = 0; i < ((ucInputDVDTitle)objInputItem).iNumberOfChapters; i++)
                    {
                        // An item that is not a chapter throws here; the exception is logged, and
                        // chapters already updated keep the new cover.
                        ucInputDVDChapter item2 = (ucInputDVDChapter)App.ctrlInputList.inputList.Items[iIndex + i + 1];
                        item2.CoverLink = sCurCoverPath;
                        if (App.ctrlInputList.inputList.SelectedItem == item2)
                        {
                            ((Image)App.ctrlInputList.ctrlMediaPlayer.borderPlayer.Child).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(((ucInputDVDTitle)objInputItem).CoverLink));
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
                if (App.ctrlInputList.inputList.SelectedItem == objInputItem)
                {
                    ((Image)App.ctrlInputList.ctrlMediaPlayer.borderPlayer.Child).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(((ucInputDVDTitle)objInputItem).CoverLink));
                }
            }
            else if (objInputItem.GetType() == typeof(ucInputDVDChapter))
            {
                ((ucInputDVDChapter)objInputItem).CoverLink = sCurCoverPath;
                if (App.ctrlInputList.inputList.SelectedItem == objInputItem)
                {
                    ((Image)App.ctrlInputList.ctrlMediaPlayer.borderPlayer.Child).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(((ucInputDVDChapter)objInputItem).CoverLink));
                }
            }

            // Setting DialogResult closes the dialog and reports success to the caller.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cleared so a caller reading sCurCoverPath after the dialog closes finds no path.
            sCurCoverPath = null;
            DialogResult = false;
        }

    }
}
