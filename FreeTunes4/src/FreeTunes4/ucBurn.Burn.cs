/*
 * Starts, cancels and finishes a disc burn from the burn panel. StartBurn checks the burn list,
 * the media and the formatting state, switches to the progress page, and then either hands off to
 * the audio path or builds media objects and starts backgroundBurnWorker with m_burnData. The
 * worker's DoWork runs on a background thread: it opens the chosen recorder exclusively, builds a
 * file system with CreateMediaFileSystem, writes it and reports an int code through e.Result.
 * RunWorkerCompleted turns that code into status text. CancelBurn sets m_isBurningCanceled, which
 * the completion handler reads, and routes the cancel request by format index and bConverting.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using IMAPI2.Interop;
using System.Runtime.InteropServices.ComTypes;
using FMO = FreeTunes4.FreeMediaObject.MediaItem;

namespace FreeTunes4
{
    /// <summary>
    /// Burn panel: starting, running and cancelling the burn.
    /// </summary>
    public partial class ucBurn : System.Windows.Controls.UserControl
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartBurn()
        {
            // An empty burn list is reported and rejected before any burn state or UI is changed.
            if (burnList.Items.Count == 0)
            {
                String strNoItems = (String)Application.Current.FindResource("BurnListEmpty");
                m_mainWindow.appAssembly.ShowMessageDialog(strNoItems, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Exclamation);
                return;
            }

            // A media type text of one character or fewer is treated as no usable disc in the
            // drive.
            if (txtMediaType.Text.Length <= 1)
            {
                String strNoMedia = (String)Application.Current.FindResource("BurnNoMedia");
                m_mainWindow.appAssembly.ShowMessageDialog(strNoMedia, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Exclamation);
                return;
            }

            // A running format holds the drive, so a burn cannot start at the same time.
            if (m_isFormatting)
            {
                String strDeviceBusy = (String)Application.Current.FindResource("BurnDeviceBusy");
                m_mainWindow.appAssembly.ShowMessageDialog(strDeviceBusy, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Exclamation);
                return;
            }

            m_isBurning = true;
            // The cancel flag is reset here so a cancel from an earlier burn does not make
            // RunWorkerCompleted show the cancel text for this one.
            m_isBurningCanceled = false;
            m_burnName = txtDiscName.Text;

            // Start Timer
            m_startTime = DateTime.Now;
            // Each part is padded to two digits, so a start at 9:05:07 shows as "09:05:07".
            String strSecond = String.Format("{0:00}", m_startTime.Second);
            String strMinute = String.Format("{0:00}", m_startTime.Minute);
            String strHour = String.Format("{0:00}", m_startTime.Hour);

            m_mainWindow.ctrlBurnProgress.txtTimeStart.Text = String.Concat(new String[] { strHour, ":", strMinute, ":", strSecond });
            m_mainWindow.ctrlBurnProgress.txtTimeRemaining.Text = "00:00:00";

            FocusManager.SetFocusedElement(m_mainWindow, m_mainWindow.ctrlBurnProgress);
            // The progress page shows Cancel while the burn runs; completion swaps in Done.
            m_mainWindow.ctrlBurnProgress.gridBtnCancel.Visibility = System.Windows.Visibility.Visible;
            m_mainWindow.ctrlBurnProgress.gridBtnDone.Visibility = System.Windows.Visibility.Collapsed;
            m_mainWindow.SlideTo(m_mainWindow.ctrlBurnProgress);
            // The Settings and Burn buttons are disabled before the device selection is read.
            m_mainWindow.btnSettings.IsEnabled = false;
            m_mainWindow.btnBurn.IsEnabled = false;

            ComboBoxItem selDeviceItem;
            IDiscRecorder2 idr = null;

            if (devicesComboBox.Items.Count == 0)
                return;

            if (devicesComboBox.SelectedIndex + 1 > devicesComboBox.Items.Count)
                return;

            selDeviceItem = (ComboBoxItem)devicesComboBox.Items[devicesComboBox.SelectedIndex];
            // Each device combo item carries its IDiscRecorder2 in Tag, and ActiveDiscRecorder
            // gives the unique id that DoWork later passes to InitializeDiscRecorder.
            idr = (IDiscRecorder2)selDeviceItem.Tag;

            if (formatComboBox.SelectedIndex != 0)
            {
                m_burnAudio.uniqueRecorderId = idr.ActiveDiscRecorder;
                // Any format other than index 0 takes the audio path; m_burnAudio gets the recorder
                // id and StartAudioBurn runs it, so the data-disc preparation below is skipped.
                StartAudioBurn();
                return;
            }

            m_burnData.uniqueRecorderId = idr.ActiveDiscRecorder;

            // mObjects is rebuilt on every data burn with one entry per burn list item, in list
            // order; folders become DirectoryItem and files become FileItem.
            mObjects = new FMO[burnList.Items.Count];
            for (int nItem = 0; nItem < burnList.Items.Count; nItem++)
            {
                ucBurnItem item = (ucBurnItem)burnList.Items[nItem];
                FMO mediaObject = null;

                if (item.IsFolder)
                    mediaObject = new FreeMediaObject.DirectoryItem(item.FilePath);
                else
                    mediaObject = new FreeMediaObject.FileItem(item.FilePath);

                mObjects[nItem] = mediaObject;
            }

            // Start Burn
            backgroundBurnWorker.RunWorkerAsync(m_burnData);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelBurn()
        {
            //  The Burning is in progress.
            //
            if (m_isBurning)
            {
                // RunWorkerCompleted reads this flag only when the result is not success, to
                // choose the cancel text over the error text.
                m_isBurningCanceled = true;

                String strBurnCancel = (String)Application.Current.FindResource("1021");
                m_mainWindow.ctrlBurnProgress.txtStatus.Text = strBurnCancel;

                // Format index 0 is the data burn worker. Other indexes are audio burns, which are
                // cancelled in the conversion step while bConverting is set and in the audio
                // worker otherwise.
                if (formatComboBox.SelectedIndex == 0)
                {
                    backgroundBurnWorker.CancelAsync();
                }
                else if (bConverting == true)
                {
                    CancelConvert();
                }
                else
                {
                    backgroundAudioWorker.CancelAsync();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void backgroundBurnWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A new recorder object is created on the worker thread and bound to the device by its
            // id, not by reusing the combo item's instance.
            MsftDiscRecorder2 discRecorder = new MsftDiscRecorder2Class();
            BurnData burnData = (BurnData)e.Argument;

            discRecorder.InitializeDiscRecorder(burnData.uniqueRecorderId);
            // The drive is held exclusively from here until ReleaseExclusiveAccess in the finally
            // block, which also runs after a file system error or a failed write.
            discRecorder.AcquireExclusiveAccess(true, mstrClientName);

            try
            {
                MsftDiscFormat2Data discFormatData = new MsftDiscFormat2DataClass();
                discFormatData.Recorder = discRecorder;
                discFormatData.ClientName = mstrClientName;
                // With ForceMediaToBeClosed set, the disc is closed after this write, so no later
                // session can be added to it.
                discFormatData.ForceMediaToBeClosed = true;

                object[] multisessionInterfaces = null;
                // Existing sessions are read only from non-blank media; for blank media null is
                // passed to CreateMediaFileSystem.
                if (!discFormatData.MediaHeuristicallyBlank)
                    multisessionInterfaces = discFormatData.MultisessionInterfaces;

                IStream fileSystem = null;
                if (!CreateMediaFileSystem(discRecorder, multisessionInterfaces, out fileSystem))
                {
                    // Error
                    e.Result = -1;
                    return;
                }

                // discFormatData_Update is called while Write runs and is detached after Write
                // either succeeds or throws a COMException.
                discFormatData.Update += new DiscFormat2Data_EventHandler(discFormatData_Update);

                try
                {
                    // Start burn
                    discFormatData.Write(fileSystem);
                    e.Result = 0;
                }
                catch (COMException ex)
                {
                    // The COM error code becomes the result; any nonzero value is treated as a
                    // failed or cancelled burn.
                    e.Result = ex.ErrorCode;
                }

                discFormatData.Update -= new DiscFormat2Data_EventHandler(discFormatData_Update);
            }
            finally
            {
                discRecorder.ReleaseExclusiveAccess();
                // The disc is ejected after every attempt, whether it succeeded or failed.
                discRecorder.EjectMedia();
            }
        }
        /// <summary>
        /// Progress is not reported through the worker; the page is updated from the Update event
        /// handler instead.
        /// </summary>
        private void backgroundBurnWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }
        private void backgroundBurnWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The Error check comes first because reading e.Result throws when DoWork ended with
            // an exception other than COMException.
            if (e.Error == null && ((int)e.Result) == 0) // Success
            {
                String strBurnSuccess = (String)Application.Current.FindResource("1019");
                m_mainWindow.ctrlBurnProgress.txtStatus.Text = strBurnSuccess;
            }
            else if (m_isBurningCanceled)
            {
                String strBurnCancel = (String)Application.Current.FindResource("1021");
                m_mainWindow.ctrlBurnProgress.txtStatus.Text = strBurnCancel;
            }
            else
            {
                String strBurnError = (String)Application.Current.FindResource("1022");
                m_mainWindow.ctrlBurnProgress.txtStatus.Text = strBurnError;    //Error...
            }

            // The overall progress text and bar are reset to zero after every outcome.
            m_mainWindow.ctrlBurnProgress.txtProgressAll.Text = "0%";
            m_mainWindow.ctrlBurnProgress.progressAll.Value = 0.0;

            m_isBurning = false;

            m_mainWindow.ctrlBurnProgress.txtTimeRemaining.Text = "00:00:00";

            // Showing Done and hiding Cancel reverses the button swap that StartBurn made.
            m_mainWindow.ctrlBurnProgress.gridBtnDone.Visibility = System.Windows.Visibility.Visible;
            m_mainWindow.ctrlBurnProgress.gridBtnCancel.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
