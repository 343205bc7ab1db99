using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

using System.Diagnostics;
using System.Security.Principal;
using Ralbevel.ApplicationUtils;

namespace FreeTunes4
{
    /// <summary>
    /// Convert panel: progress, done and cancel, and the panel's view.
    /// </summary>
    public partial class ucConvert : UserControl
    {
        // Description: Called when MediaConverter Convert Progress Event is fired
        public void OnConvertProgress(int iProgressValue, string outputfile)
        {
            // Remembered so OnConvertStop can tag the file that just finished.
            sCurrentOutputFile = outputfile;
            AppHelper.Instance.WriteToLog(TraceEventType.Information, string.Format("Output file: {0}", outputfile));

            string sTempFile = Path.GetFileName(outputfile);
            AppHelper.Instance.WriteToLog(TraceEventType.Information, string.Format("File name: {0}", sTempFile));

            // currentItemIndex is already 1-based, so it is shown as the count of the file in
            // progress.
            txtConvertFile.Text = currentItemIndex + "/" + convertItemCount + " | " + sTempFile;

            progressCurrent.Value = iProgressValue;
            progressAll.Minimum = 0;
            progressAll.Maximum = convertItemCount * 100;
            // Overall bar counts 100 units per file, and currentItemIndex is 1-based. With 4 files,
            // file 3 at 40% gives 2 * 100 + 40 = 240 of 400.
            progressAll.Value = (currentItemIndex - 1) * 100 + iProgressValue;

            // Dividing by the file count turns the 0..N*100 scale back into a 0..100 percentage;
            // with 240 of 400 this shows 60%.
            txtProgressAll.Text = ((int)(progressAll.Value / convertItemCount)) + "%";

            currentTime = DateTime.Now;
            TimeSpan elapsed = currentTime.Subtract(startTime);
            double dElapsedSeconds = elapsed.TotalSeconds;
            double dPercent = progressAll.Value / convertItemCount;

            if (dPercent > 0)
            {
                // Linear extrapolation from the average rate so far: at 25% after 60 s, 60 / 25 *
                // 75 = 180 s remain. Skipped at 0% to avoid dividing by zero.
                double dRemainingSeconds = dElapsedSeconds / dPercent * (100 - dPercent);
                txtTimeRemaining.Text = new TimeSpan(0, 0, (int)dRemainingSeconds).ToString();
            }

            // Only a window that has taskbar progress shows it.
            if (mainWindow.TaskbarItemInfo == null)
            {
                return;
            }

            try
            {
                mainWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                // TaskbarItemInfo expects 0.0 to 1.0, so the percentage is divided by 100 again
                // (240 / 4 / 100 = 0.6). A failure here is only logged so the progress update
                // itself still completes.
                mainWindow.TaskbarItemInfo.ProgressValue = progressAll.Value / convertItemCount / 100;
            }
            catch (Exception ex)
            {
                AppHelper.Instance.WriteToLog(TraceEventType.Error, ex.ToString());
            }
            
        }


        // Description: Called when MediaConverter Convert Stop Event is fired
        public void OnConvertStop()
        {
            progressCurrent.Value = 0;

            convertedItemCount++;

            if (!bSkipTagging)
            {
                EncapsulateAlbumArt(sCurrentOutputFile);
            }

            // Tag fields are cleared after each file so values from one track never carry into the
            // next.
            tagAlbumArtist = null;
            tagAlbum = null;
            Artists = null;
            Title = null;
            tagTrack = null;
            tagYear = null;
            raw_Image = null;

            // Tagging must finish before the next conversion starts, because it reads
            // sCurrentOutputFile and the tag fields that the next file will overwrite.
            ConvertNextItem();
        }

        // Description: Writes tag information and album art into the file
        private void EncapsulateAlbumArt(string iFile)
        {
            ConvertOutput.EncapsulateAlbumArt(iFile, tagAlbumArtist, tagAlbum, Artists, tagTrack, tagYear, Title, raw_Image);
        }

        private void BtnOutput_OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Quoted so paths containing spaces reach Explorer as one argument.
                Process.Start("explorer.exe", "\"" + mainWindow.ctrlInputList.txtOutputPath.Text + "\"");
            }
            catch(Exception ex)
            {
                AppHelper.Instance.WriteToLog(TraceEventType.Error, ex.ToString());
            }            
        }

        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            isConverting = false;

            bool? bSystemSounds = mainWindow.ctrlSettings.checkSystemSounds.IsChecked;
            if (bSystemSounds == true && File.Exists(mainWindow.g_sSoundPath))
            {
                soundRegWrapper.LoadSystemSound(mainWindow.g_sSoundPath);
                soundRegWrapper.SetSystemSound();
            }

            // Enable "Done" button
            mainWindow.btnSettings.IsEnabled = true;
            mainWindow.btnBurn.IsEnabled = true;

            // Returns to the input list; the settings and burn buttons are re-enabled first.
            mainWindow.SlideTo(mainWindow.ctrlInputList);
        }
        
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelConvert();
            mainWindow.SlideTo(mainWindow.ctrlInputList);
        }

        public void InitializeComponent()
        {
            UserControl = this;

            LayoutRoot = new Grid();
            StackPanel panel = new StackPanel();

            txtConvertFile = new TextBlock();
            txtConvertFormat = new TextBlock();
            progressCurrent = new ProgressBar();
            progressAll = new ProgressBar();
            txtProgressAll = new TextBlock();
            txtTimeStart = new TextBlock();
            txtTimeRemaining = new TextBlock();
            checkBoxShutdown = new CheckBox();

            gridBtnOpenOutput = new Grid();
            Button btnOpenOutput = new Button();
            btnOpenOutput.Click += new RoutedEventHandler(BtnOutput_OpenFolder_Click);
            gridBtnOpenOutput.Children.Add(btnOpenOutput);

            gridBtnDone = new Grid();
            BtnDone = new Button();
            BtnDone.Click += new RoutedEventHandler(BtnDone_Click);
            gridBtnDone.Children.Add(BtnDone);
            Button btnDoneSecondary = new Button();
            btnDoneSecondary.Click += new RoutedEventHandler(BtnDone_Click);
            gridBtnDone.Children.Add(btnDoneSecondary);

            gridBtnCancel = new Grid();
            BtnCancel = new Button();
            BtnCancel.Click += new RoutedEventHandler(BtnCancel_Click);
            gridBtnCancel.Children.Add(BtnCancel);

            panel.Children.Add(txtConvertFile);
            panel.Children.Add(txtConvertFormat);
            panel.Children.Add(progressCurrent);
            panel.Children.Add(progressAll);
            panel.Children.Add(txtProgressAll);
            panel.Children.Add(txtTimeStart);
            panel.Children.Add(txtTimeRemaining);
            panel.Children.Add(checkBoxShutdown);
            panel.Children.Add(gridBtnOpenOutput);
            panel.Children.Add(gridBtnDone);
            panel.Children.Add(gridBtnCancel);

            // Sizes, captions (string resources) and labels of the elements above
            panel.Margin = new Thickness(16);
            txtConvertFile.TextTrimming = TextTrimming.CharacterEllipsis;
            txtConvertFile.Margin = new Thickness(0, 0, 0, 4);
            txtConvertFormat.Margin = new Thickness(0, 0, 0, 8);
            progressCurrent.Minimum = 0;
            progressCurrent.Maximum = 100;
            progressCurrent.Height = 18;
            progressCurrent.Margin = new Thickness(0, 0, 0, 8);
            progressAll.Height = 18;
            progressAll.Margin = new Thickness(0, 0, 0, 4);
            txtProgressAll.HorizontalAlignment = HorizontalAlignment.Right;
            TextBlock txtTimeStartLabel = new TextBlock();
            txtTimeStartLabel.SetResourceReference(TextBlock.TextProperty, "strConvertTimeStart");
            panel.Children.Insert(panel.Children.IndexOf(txtTimeStart), txtTimeStartLabel);
            TextBlock txtTimeRemainingLabel = new TextBlock();
            txtTimeRemainingLabel.SetResourceReference(TextBlock.TextProperty, "strConvertTimeRemaining");
            panel.Children.Insert(panel.Children.IndexOf(txtTimeRemaining), txtTimeRemainingLabel);
            // Nothing reads the box (no shutdown is done after converting), so it is not shown.
            checkBoxShutdown.Visibility = Visibility.Collapsed;
            btnOpenOutput.SetResourceReference(ContentControl.ContentProperty, "strConvertOpenOutput");
            gridBtnOpenOutput.Margin = new Thickness(0, 16, 0, 0);
            BtnDone.SetResourceReference(ContentControl.ContentProperty, "strConvertDone");
            btnDoneSecondary.SetResourceReference(ContentControl.ContentProperty, "strConvertBack");
            gridBtnDone.ColumnDefinitions.Add(new ColumnDefinition());
            gridBtnDone.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(btnDoneSecondary, 1);
            gridBtnDone.Margin = new Thickness(0, 8, 0, 0);
            BtnCancel.SetResourceReference(ContentControl.ContentProperty, "strConvertCancel");
            gridBtnCancel.Margin = new Thickness(0, 16, 0, 0);
            gridBtnOpenOutput.Visibility = Visibility.Collapsed;
            gridBtnDone.Visibility = Visibility.Collapsed;

            LayoutRoot.Children.Add(panel);
            Content = LayoutRoot;
        }

    }

}
