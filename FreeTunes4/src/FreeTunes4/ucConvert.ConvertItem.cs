/*
 * Three overloads of ConvertItem each convert one input row: a file item, a DVD title or a DVD
 * chapter. Each one works out an output folder and creates it if it is missing. It copies a cover
 * image there when the settings ask for one, then configures the shared cEncoder field and calls
 * Run. The file overload writes into a fixed folder under the application data path and passes an
 * embedded script. The DVD overloads compute a time window in seconds, cap stream numbers, and can
 * take subfolders and a file name from ReplaceStringWithFillIns when renaming is ticked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MediaConverterWrapper;
using Ralbevel.ApplicationUtils;
using System.Windows.Forms;

namespace FreeTunes4
{
    /// <summary>
    /// Convert panel: the conversion of one input row of each kind.
    /// </summary>
    public partial class ucConvert : System.Windows.Controls.UserControl
    {
        #region Events

        /// <summary>
        /// Converts one file row. The script resource is read first. GetManifestResourceStream
        /// returns null when no resource has that name, and the StreamReader constructor then
        /// throws, so a missing resource stops the conversion before any folder is created.
        /// </summary>
        private void ConvertItem(ucInputItem input)
        {
            string script = String.Empty;
            using (Stream stream = GetType().Assembly.GetManifestResourceStream("<script-resource>"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    script = reader.ReadToEnd();
                }
            }

            string preset = "<preset>";
            string outputFileName = input.OutputFileName;
            // File rows ignore the output path text box and always go under the application data
            // path, keeping the row's own output file name.
            string outputPath = Path.Combine(AppHelper.Instance.ApplicationDataPath, "<output-folder>");

            // CreateDirectory also creates any missing parent folders, so a nested output path
            // works on first use.
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }

            if (Properties.Settings.Default.SaveCover)
            {
                string coverPath = Path.Combine(outputPath, Properties.Settings.Default.CoverFileName + "<cover-suffix>");
                try
                {
                    // The copy runs only when the row names a cover file that exists. The
                    // overwrite flag lets a later row replace a cover that an earlier row left in
                    // this shared folder.
                    if (!String.IsNullOrEmpty(input.CoverLink) && File.Exists(input.CoverLink))
                    {
                        File.Copy(input.CoverLink, coverPath, true);
                    }
                }
                catch (Exception ex)
                {
                    // Output an error message to the event log
                    Logger.LogEvent(AppHelper.Instance.ProductTitle, System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
                }
            }

            // The encoder is configured first, and Run() then runs the job with these settings.
            cEncoder.encode(input.FileLink, outputFileName, outputPath, preset, script, input.uStartCutTime, input.uStopCutTime,
                            input.uStreamNumberAudio, input.uStreamNumberSubtitle, input.sPropertiesAudio, input.sPropertiesVideo);

            try
            {
                cEncoder.Run();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Converts one DVD title. The title number, time window, capped stream numbers and the
        /// resolved folder and file name all go to encodeDVD.
        /// </summary>
        private void ConvertItem(ucInputDVDTitle input)
        {
            double startTime = 0;
            double duration = 0;
            // A nonzero dPlayTime selects start 0 with duration -1 and ignores the cut markers.
            // Only a zero dPlayTime uses uiStartCutTime and uiStopCutTime.
            if (input.dPlayTime != 0)
            {
                startTime = 0;
                duration = -1;
            }
            else
            {
                // The ticks are divided as doubles, so 25,000,000 gives 2.5 seconds.
                startTime = input.uiStartCutTime / (double)TimeSpan.TicksPerSecond;
                duration = input.uiStopCutTime / (double)TimeSpan.TicksPerSecond;
            }

            // Math.Min caps each chosen stream at its count. For example, a chosen audio stream 5
            // on a title with 3 streams passes 3, while 2 passes through unchanged.
            int audioStream = Math.Min(input.uiStreamNumberAudio, input.uiStreamCountAudio);
            int titleStream = Math.Min(input.iSelectedSubpicture, input.uiStreamCountSubtitle);

            // output stays null unless renaming is ticked. IsChecked is a nullable bool, so the
            // null test must come before the cast.
            string output = null;
            var rename = mainWindow.ctrlSettings.checkRename.IsChecked;
            if (rename != null && (bool)rename)
            {
                output = ReplaceStringWithFillIns(input);
                // The leading backslash is removed because Path.Combine discards the base path
                // when its second argument is rooted.
                if (output != null && output.StartsWith("\\"))
                {
                    output = output.Remove(0, 1);
                }
            }

            // The base folder is the input list's path box exactly as typed.
            string outputPath = mainWindow.ctrlInputList.txtOutputPath.Text;
            string outputFileName = input.FileName;

            if (output != null)
            {
                // A trailing backslash means the result names folders only. For example,
                // "Movies\Kids\" adds the subfolders Movies and Kids, and the file keeps the
                // title's own name.
                if (output.EndsWith("\\"))
                {
                    output = output.Remove(output.Length - 1);
                    foreach (string subfolder in output.Split('\\'))
                    {
                        // Each segment is trimmed of spaces and dots at both ends, so " Vol. 1. "
                        // becomes "Vol. 1". An empty segment from a doubled backslash adds no
                        // folder level.
                        outputPath = Path.Combine(outputPath, subfolder.Trim(' ', '.'));
                    }
                }
                else
                {
                    // Otherwise the last segment replaces the file name. For example,
                    // "Movies\Title 1" gives the subfolder Movies and the file "Title 1", and a
                    // result with no backslash only renames the file. Only spaces are trimmed from
                    // the name.
                    outputFileName = Path.GetFileName(output).Trim(' ');
                    string subfolders = Path.GetDirectoryName(output);
                    if (!String.IsNullOrEmpty(subfolders))
                    {
                        foreach (string subfolder in subfolders.Split('\\'))
                        {
                            outputPath = Path.Combine(outputPath, subfolder.Trim(' ', '.'));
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
                string coverPath = Path.Combine(outputPath, Properties.Settings.Default.CoverFileName + "<cover-suffix>");
                try
                {
                    // Without the overwrite flag, Copy throws if the cover already exists. It also
                    // throws if CoverLink is null or missing. Both cases are only logged, and the
                    // conversion continues.
                    File.Copy(input.CoverLink, coverPath);
                }
                catch (Exception ex)
                {
                    // Output an error message to the event log
                    Logger.LogEvent(AppHelper.Instance.ProductTitle, System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
                }
            }

            // outputExtension and profileXml come from this control, not from the row, so every
            // DVD row uses the same output format.
            cEncoder.encodeDVD(input.FileLink, input.iTitle, outputPath, startTime, duration, audioStream, titleStream,
                            outputFileName, outputExtension, profileXml,
                            input.sPropertiesAudio, input.sPropertiesVideo);

            // Run failures are logged and not rethrown, so whatever called this method carries on
            // afterwards.
            try
            {
                cEncoder.Run();
            }
            catch (Exception ex)
            {
                // Output an error message to the event log
                Logger.LogEvent(AppHelper.Instance.ProductTitle, System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
            }
        }

        /// <summary>
        /// Converts one DVD chapter. The steps match the title overload, except that the window
        /// comes from the chapter's start and length and the name comes from sFileName.
        /// </summary>
        private void ConvertItem(ucInputDVDChapter input)
        {
            double startTime = 0;
            double duration = 0;
            if (input.dPlayTime != 0)
            {
                startTime = 0;
                duration = -1;
            }
            else
            {
                // The same division applies here: a start of 15,000,000 gives 1.5 seconds.
                startTime = input.lStartTime / (double)TimeSpan.TicksPerSecond;
                // The duration argument here receives the chapter's end position. For example, a
                // start of 15,000,000 and a length of 30,000,000 ticks gives 4.5 seconds.
                duration = (input.lStartTime + input.lDuration) / (double)TimeSpan.TicksPerSecond;
            }

            int audioStream = Math.Min(input.uiStreamNumberAudio, input.uiStreamCountAudio);
            // Both stream numbers are capped at their counts in the same way as for titles.
            int titleStream = Math.Min(input.iSelectedSubpicture, input.uiStreamCountSubtitle);

            string output = null;
            var rename = mainWindow.ctrlSettings.checkRename.IsChecked;
            if (rename != null && (bool)rename)
            {
                output = ReplaceStringWithFillIns(input);
                if (output != null && output.StartsWith("\\"))
                {
                    output = output.Remove(0, 1);
                }
            }

            string outputPath = mainWindow.ctrlInputList.txtOutputPath.Text;
            string outputFileName = input.sFileName;

            // Folder and file name resolution matches the title overload, using the fill-in result
            // for this chapter.
            if (output != null)
            {
                if (output.EndsWith("\\"))
                {
                    output = output.Remove(output.Length - 1);
                    foreach (string subfolder in output.Split('\\'))
                    {
                        outputPath = Path.Combine(outputPath, subfolder.Trim(' ', '.'));
                    }
                }
                else
                {
                    outputFileName = Path.GetFileName(output).Trim(' ');
                    string subfolders = Path.GetDirectoryName(output);
                    if (!String.IsNullOrEmpty(subfolders))
                    {
                        foreach (string subfolder in subfolders.Split('\\'))
                        {
                            outputPath = Path.Combine(outputPath, subfolder.Trim(' ', '.'));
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
                string coverPath = Path.Combine(outputPath, Properties.Settings.Default.CoverFileName + "<cover-suffix>");
                try
                {
                    // When several chapters resolve to the same folder, the first copy keeps its
                    // cover. Each later copy throws because the file already exists, and the error
                    // is logged before conversion continues.
                    File.Copy(input.CoverLink, coverPath);
                }
                catch (Exception ex)
                {
                    // Output an error message to the event log
                    Logger.LogEvent(AppHelper.Instance.ProductTitle, System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
                }
            }

            cEncoder.encodeDVD(input.FileLink, input.iTitle, outputPath, startTime, duration, audioStream, titleStream,
                            outputFileName, outputExtension, profileXml,
                            input.sPropertiesAudio, input.sPropertiesVideo);

            try
            {
                // Encoder errors for a chapter are logged to the event log in the same way as for
                // titles.
                cEncoder.Run();
            }
            catch (Exception ex)
            {
                // Output an error message to the event log
                Logger.LogEvent(AppHelper.Instance.ProductTitle, System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
            }
        }


        #endregion


    }
}
