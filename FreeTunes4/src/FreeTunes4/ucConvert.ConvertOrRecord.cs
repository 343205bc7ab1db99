/*
 * Each method prepares one input item for output and hands it to an engine. It starts from the
 * output folder typed on the main window and the item's own output file name. If renaming is
 * ticked, the fill-in result can add subfolders and replace the file name. It then creates the
 * folder and, when the setting is on, copies the item's cover image into it. Converting queues the
 * item on cEncoder and runs it; recording queues it on cRecorder, sets bitrate, channels and
 * sample rate from the output-format controls, and starts it. Both use the shared outputExtension
 * and profileXml fields.
 */
namespace FreeTunes4
{
    using AudioRecorderWrapper;
    using Ralbevel.ApplicationUtils;
    using MediaConverterWrapper;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;

    public partial class ucConvert : UserControl
    {
        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so StackTrace().GetFrame(1) in the
        /// log calls below names whoever called beginConvertingProcess.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void beginConvertingProcess(ucInputItem item)
        {
            AppHelper.Instance.Logger.Log(TraceEventType.Information, new StackTrace().GetFrame(1).GetMethod(), item);
            string relativePath = null;
            // IsChecked is a nullable bool, so comparing with true treats an indeterminate (null)
            // checkbox as unchecked, and relativePath stays null.
            if (this.mainWindow.ctrlSettings.checkRename.IsChecked == true)
            {
                relativePath = this.ReplaceStringWithFillIns(item);
                // Only one leading character is dropped when the fill-in result begins with that
                // table string, so the result stays relative and is combined under outputPath.
                if (relativePath != null && relativePath.StartsWith(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3190)))
                {
                    relativePath = relativePath.Remove(0, 1);
                }
            }
            AppHelper.Instance.Logger.Log(TraceEventType.Information, new StackTrace().GetFrame(1).GetMethod(), string.Concat(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(5606), relativePath, HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(5632)));
            string outputPath = this.mainWindow.ctrlInputList.txtOutputPath.Text;
            string outputFileName = item.OutputFileName;
            // A result that ends with the table string names folders only, and the item keeps its
            // own file name. Any other result has its last segment used as the file name. For
            // example, "Artist\Album\Song" gives outputFileName "Song" and folders Artist and
            // Album. "Song" alone has an empty directory name, so no folder is added. Each folder
            // segment is trimmed of spaces and dots, so " .Live. " becomes "Live".
            if (relativePath != null)
            {
                if (relativePath.EndsWith(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3190)))
                {
                    relativePath = relativePath.Remove(relativePath.Length - 1);
                    foreach (string folder in relativePath.Split(new char[] { '\\' }))
                    {
                        outputPath = Path.Combine(outputPath, folder.Trim(new char[] { ' ', '.' }));
                    }
                }
                else
                {
                    outputFileName = Path.GetFileName(relativePath).Trim(new char[] { ' ' });
                    string subFolderPath = Path.GetDirectoryName(relativePath);
                    if (!string.IsNullOrEmpty(subFolderPath))
                    {
                        foreach (string folder in subFolderPath.Split(new char[] { '\\' }))
                        {
                            outputPath = Path.Combine(outputPath, folder.Trim(new char[] { ' ', '.' }));
                        }
                    }
                }
            }
            // CreateDirectory also builds any missing intermediate folders, such as both Artist
            // and Album from the example above.
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }
            // The cover is copied with overwrite enabled, so an existing cover file in the target
            // folder is replaced. A missing link skips the copy, and a copy error is only logged,
            // so the item is still queued.
            if (Properties.Settings.Default.SaveCover)
            {
                string coverTarget = Path.Combine(outputPath, Properties.Settings.Default.CoverFileName + HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(5638));
                try
                {
                    if (!string.IsNullOrEmpty(item.CoverLink) && File.Exists(item.CoverLink))
                    {
                        File.Copy(item.CoverLink, coverTarget, true);
                    }
                }
                catch (Exception ex)
                {
                    AppHelper.Instance.Logger.Log(TraceEventType.Error, 0, ex.Message);
                }
            }
            // The year and track are passed here as well as artist, title, album and genre. A
            // failure inside Run is logged by message and does not reach the caller.
            this.cEncoder.AddFile(item.FileLink, outputFileName, outputPath, this.outputExtension, this.profileXml, item.MetaArtist, item.MetaTitle, item.MetaAlbum, item.Genre, item.MetaYear, item.MetaTrack);
            try
            {
                this.cEncoder.Run();
            }
            catch (Exception ex)
            {
                AppHelper.Instance.Logger.Log(TraceEventType.Error, 0, ex.Message);
            }
        }

        /// <summary>
        /// This method follows the same path and cover steps as beginConvertingProcess but writes
        /// no log line of its own at the start.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void beginRecordingProcess(ucInputItem item)
        {
            string relativePath = null;
            if (this.mainWindow.ctrlSettings.checkRename.IsChecked == true)
            {
                relativePath = this.ReplaceStringWithFillIns(item);
                if (relativePath != null && relativePath.StartsWith(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3190)))
                {
                    relativePath = relativePath.Remove(0, 1);
                }
            }
            string outputPath = this.mainWindow.ctrlInputList.txtOutputPath.Text;
            string outputFileName = item.OutputFileName;
            if (relativePath != null)
            {
                if (relativePath.EndsWith(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3190)))
                {
                    relativePath = relativePath.Remove(relativePath.Length - 1);
                    foreach (string folder in relativePath.Split(new char[] { '\\' }))
                    {
                        outputPath = Path.Combine(outputPath, folder.Trim(new char[] { ' ', '.' }));
                    }
                }
                else
                {
                    outputFileName = Path.GetFileName(relativePath).Trim(new char[] { ' ' });
                    string subFolderPath = Path.GetDirectoryName(relativePath);
                    if (!string.IsNullOrEmpty(subFolderPath))
                    {
                        foreach (string folder in subFolderPath.Split(new char[] { '\\' }))
                        {
                            outputPath = Path.Combine(outputPath, folder.Trim(new char[] { ' ', '.' }));
                        }
                    }
                }
            }
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }
            if (Properties.Settings.Default.SaveCover)
            {
                string coverTarget = Path.Combine(outputPath, Properties.Settings.Default.CoverFileName + HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(5638));
                try
                {
                    if (!string.IsNullOrEmpty(item.CoverLink) && File.Exists(item.CoverLink))
                    {
                        File.Copy(item.CoverLink, coverTarget, true);
                    }
                }
                catch (Exception ex)
                {
                    AppHelper.Instance.Logger.Log(TraceEventType.Error, 0, ex.Message);
                }
            }
            // Unlike the encoder call, no year or track is passed, and the format is set after the
            // file is added.
            this.cRecorder.AddFile(item.FileLink, outputFileName, outputPath, this.outputExtension, this.profileXml, item.MetaArtist, item.MetaTitle, item.MetaAlbum, item.Genre);
            // Index 1 of the channel list means mono; every other selection is recorded as two
            // channels.
            int numChannel = 2;
            if (this.mainWindow.ctrlOutputFormat.comboChannelsAudio.SelectedIndex == 1)
            {
                numChannel = 1;
            }
            // The slider value is truncated, not rounded, so 192.7 becomes 192.
            int bitrate = (int) this.mainWindow.ctrlOutputFormat.sliderBitrateAudio.Value;
            // The combo text must be a base-10 integer such as 44100. Any other text makes
            // Convert.ToInt32 throw before SetFormat is reached, and this happens outside any try
            // block.
            int samplerate = Convert.ToInt32(this.mainWindow.ctrlOutputFormat.comboSamplerateAudio.Text, 10);
            this.cRecorder.SetFormat(bitrate, numChannel, samplerate);
            // Any exception from Start is caught and discarded without logging.
            try
            {
                this.cRecorder.Start();
            }
            catch
            {
            }
        }
    }
}
