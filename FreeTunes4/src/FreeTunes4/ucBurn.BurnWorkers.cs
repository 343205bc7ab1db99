/*
 * Runs the burn stages of the burn control against the IMAPI2 COM interfaces and mirrors their
 * state on the main window's burn progress panel. discFormatData_Update handles data-write
 * progress events: it moves onto the UI thread, copies each event into m_burnData, then shows
 * status text, a percentage and an estimated remaining time. backgroundAudioWorker_DoWork runs on
 * a BackgroundWorker thread: it opens each track in m_audioTracks, prepares the disc in
 * track-at-once mode, adds each track's stream, then releases and ejects the media.
 * backgroundAudioWorker_RunWorkerCompleted turns e.Error, e.Result and m_isBurningCanceled into a
 * final message, resets the panel, and removes m_tempFolder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;

namespace FreeTunes4
{
    public partial class ucBurn : UserControl
    {
        /// <summary>
        /// d is the IDiscFormat2Data that raised the event and e its progress arguments, both
        /// marshalled as IDispatch.
        /// </summary>
        private void discFormatData_Update([In, MarshalAs(UnmanagedType.IDispatch)] object d, [In, MarshalAs(UnmanagedType.IDispatch)] object e)
        {
            var burnProgress = m_mainWindow.ctrlBurnProgress;
            // Off the UI thread, the handler calls itself again through the text block's
            // dispatcher with the same arguments, then returns. Dispatcher.Invoke is synchronous,
            // so the COM callback waits until the UI pass is done.
            if (!burnProgress.txtStatus.CheckAccess())
            {
                burnProgress.txtStatus.Dispatcher.Invoke(DispatcherPriority.Normal, new IMAPI2.Interop.DiscFormat2Data_EventHandler(discFormatData_Update), d, e);
                return;
            }

            // On cancellation, no progress is shown and the format object is asked to stop
            // writing. Any exception from CancelWrite is swallowed so that it does not travel back
            // into the COM event source.
            if (backgroundBurnWorker.CancellationPending)
            {
                var discFormat2Data = (IMAPI2.Interop.IDiscFormat2Data)d;
                try
                {
                    discFormat2Data.CancelWrite();
                }
                catch 
                {/* do nothing */}
                return;
            }

            var progress = (IMAPI2.Interop.IDiscFormat2DataEventArgs)e;
            // The task is set to writing on every event, before the fields are copied and read
            // back below.
            m_burnData.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_WRITING;
            m_burnData.elapsedTime = progress.ElapsedTime;
            m_burnData.remainingTime = progress.RemainingTime;
            m_burnData.totalTime = progress.TotalTime;
            m_burnData.currentAction = progress.CurrentAction;
            m_burnData.startLba = progress.StartLba;
            m_burnData.sectorCount = progress.SectorCount;
            m_burnData.lastReadLba = progress.LastReadLba;
            m_burnData.lastWrittenLba = progress.LastWrittenLba;
            m_burnData.totalSystemBuffer = progress.TotalSystemBuffer;
            m_burnData.usedSystemBuffer = progress.UsedSystemBuffer;
            m_burnData.freeSystemBuffer = progress.FreeSystemBuffer;

            var burnData = m_burnData;
            if (burnData.task == BURN_MEDIA_TASK.BURN_MEDIA_TASK_PREPARING)
            {
                burnProgress.txtStatus.Text = burnData.statusMessage;
                return;
            }
            if (burnData.task != BURN_MEDIA_TASK.BURN_MEDIA_TASK_WRITING)
            {
                return;
            }

            // Every action except WRITING_DATA shows a timestamped message and returns without
            // touching the percentage or the progress bar.
            switch (burnData.currentAction)
            {
                case IMAPI2.Interop.IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FORMATTING_MEDIA:
                    burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_FORMMATING_MEDIA);
                    return;
                case IMAPI2.Interop.IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_INITIALIZING_HARDWARE:
                    burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_INITIALIZING_HARDWARE);
                    return;
                case IMAPI2.Interop.IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED:
                    burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_COMPLETED);
                    return;
                case IMAPI2.Interop.IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_VALIDATING_MEDIA:
                    burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_VALIDATING_MEDIA);
                    return;
                case IMAPI2.Interop.IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_CALIBRATING_POWER:
                    burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_CALIBRATING_POWER);
                    return;
                case IMAPI2.Interop.IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FINALIZATION:
                    burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_FINISHING);
                    return;
                case IMAPI2.Interop.IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA:
                    // Sectors written, counted from the start of this write. Example: startLba
                    // 1000, lastWrittenLba 151000 and sectorCount 300000 give 150000.
                    long lastWrittenSector = burnData.lastWrittenLba - burnData.startLba;
                    // This guards the division below against sectorCount 0. It also covers the
                    // phase before the first sector is written, which shows a plain running text
                    // and an empty bar.
                    if (lastWrittenSector <= 0 || burnData.sectorCount <= 0)
                    {
                        burnProgress.txtStatus.Text = "";
                        burnProgress.txtProgressAll.Text = ResourceCommon.BURN_RUNNING;
                        burnProgress.progressAll.Value = 0;
                        return;
                    }

                    // The arithmetic is long integer math, multiplied before it divides: 100 *
                    // 150000 / 300000 = 50. A result under 1% truncates to 0.
                    int percent = (int)(100 * lastWrittenSector / burnData.sectorCount);
                    burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_ERASE_COMPLETED);
                    m_lastUpdate = DateTime.Now;
                    var timeSpan = m_lastUpdate - m_startTime;
                    var timeSpendSecond = timeSpan.TotalSeconds;
                    double percentDone = percent;
                    // When the percent truncates to 0, the remaining-time estimate is skipped and
                    // the previous text stays.
                    if (percentDone > 0)
                    {
                        // This is a linear estimate from the elapsed time since m_startTime.
                        // Example: 120 s at 50% gives 120 / 50 * 50 = 120 s, shown as 00:02:00
                        // because the cast drops fractional seconds.
                        double timeRemainingSecond = timeSpendSecond / percentDone * (100 - percentDone);
                        burnProgress.txtTimeRemaining.Text = new TimeSpan(0, 0, (int)timeRemainingSecond).ToString();
                    }
                    burnProgress.txtProgressAll.Text = string.Format(ResourceCommon.BURN_PROGRESS_FORMAT, percent);
                    burnProgress.progressAll.Value = percent;
                    break;
                default:
                    return;
            }
        }

        private void backgroundAudioWorker_DoWork(object d, DoWorkEventArgs e)
        {
            // A result of 0 means success. The writing loop sets it to -1 when it stops on
            // cancellation.
            e.Result = 0;
            IMAPI2.Interop.MsftDiscMaster2 _ = new IMAPI2.Interop.MsftDiscMaster2Class();
            IMAPI2.Interop.MsftDiscRecorder2 discRecorder2 = new IMAPI2.Interop.MsftDiscRecorder2Class();
            BurnAudio burnAudio = (BurnAudio)e.Argument;
            // Binds the recorder to the drive whose unique id came in the worker argument.
            discRecorder2.InitializeDiscRecorder(burnAudio.uniqueRecorderId);
            IMAPI2.Interop.MsftDiscFormat2TrackAtOnce discFormat2TrackAtOnce = new IMAPI2.Interop.MsftDiscFormat2TrackAtOnceClass();
            discFormat2TrackAtOnce.ClientName = mstrClientName;
            discFormat2TrackAtOnce.Recorder = discRecorder2;

            m_burnAudio.totalTracks = m_audioTracks.Length;
            m_burnAudio.currentTrackNumber = 0;
            // The first pass opens each track and updates m_burnAudio with its name and a 1-based
            // track counter. Cancelling only ends this loop, and PrepareMedia below still runs.
            foreach (var track in m_audioTracks)
            {
                if (backgroundAudioWorker.CancellationPending)
                {
                    break;
                }
                m_burnAudio.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_PREPARING;
                m_burnAudio.filename = track.ToString();
                m_burnAudio.currentTrackNumber++;
                track.Open();
            }

            // The progress handler is attached before PrepareMedia, so preparation and writing
            // both report progress. The finally block detaches it again.
            discFormat2TrackAtOnce.Update += new IMAPI2.Interop.DiscFormat2TrackAtOnce_EventHandler(discFormat2TrackAtOnce_Update);
            discFormat2TrackAtOnce.PrepareMedia();

            // The media is released and the disc ejected also when a track fails or is cancelled.
            try
            {
                foreach (var track in m_audioTracks)
                {
                    if (backgroundAudioWorker.CancellationPending)
                    {
                        // Setting -1 here keeps the completion handler from reporting success.
                        e.Result = -1;
                        break;
                    }
                    m_burnAudio.filename = track.ToString();
                    IStream musicStream = track.GetStream();
                    discFormat2TrackAtOnce.AddAudioTrack(musicStream);
                }
            }
            finally
            {
                // A new delegate instance still removes the handler, because delegate equality
                // compares the target and the method.
                discFormat2TrackAtOnce.Update -= new IMAPI2.Interop.DiscFormat2TrackAtOnce_EventHandler(discFormat2TrackAtOnce_Update);
                discFormat2TrackAtOnce.ReleaseMedia();
                discRecorder2.EjectMedia();
            }
            discFormat2TrackAtOnce = null;
            discRecorder2 = null;
        }

        private void backgroundAudioWorker_ProgressChanged(object d, ProgressChangedEventArgs e)
        {
        }

        private void backgroundAudioWorker_RunWorkerCompleted(object d, RunWorkerCompletedEventArgs e)
        {
            var burnProgress = m_mainWindow.ctrlBurnProgress;
            // The && test reads e.Result only when there is no error. Reading Result after DoWork
            // has thrown would rethrow that exception.
            if (e.Error == null && (int)e.Result == 0)
            {
                burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_COMPLETED);
            }
            else if (m_isBurningCanceled)
            {
                burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_CANCELED);
            }
            else
            {
                burnProgress.txtStatus.Text = timeFormat.Format(DateTime.Now, ResourceCommon.BURN_FAILED);
            }

            burnProgress.txtProgressAll.Text = ResourceCommon.BURN_PROGRESS_DONE;
            burnProgress.progressAll.Value = 0;
            m_isBurning = false;
            burnProgress.txtTimeRemaining.Text = ResourceCommon.BURN_TIME_REMAINING;

            if (Directory.Exists(m_tempFolder))
            {
                try
                {
                    // Deletes the folder recursively. Failures such as locked files are ignored,
                    // so completion always continues to the reset below.
                    Directory.Delete(m_tempFolder, true);
                }
                catch (Exception)
                {
                }
            }
            // The converted copies went with the folder.
            foreach (ucBurnItem item in burnList.Items)
            {
                // Each item's flag is cleared even when the delete above failed.
                item.IsConverted = false;
            }

            // Swaps the cancel button for the done button once the burn has ended.
            burnProgress.gridBtnDone.Visibility = Visibility.Visible;
            burnProgress.gridBtnCancel.Visibility = Visibility.Collapsed;
        }
    }
}
