/*
 * Reads the selected recorder's media through IMAPI2, shows its type and free space, and decides
 * whether the burn button may be enabled. UpdateMediaInfo sets the shared fields m_mediaWritable
 * and m_discFreeBytes and then calls UpdateCapacity. UpdateCapacity sizes the burn list either as
 * summed file sizes or as audio sectors from track durations, then compares the result with the
 * free bytes. CreateMediaFileSystem builds an ISO9660 plus Joliet image from mObjects, optionally
 * on top of an earlier session, and hands back its stream unless the background burn worker was
 * cancelled.
 */
using FreeTunes4;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using BurnAudio;



namespace FreeTunes4
{
    /// <summary>
    /// Burn panel: the recorder's media, its file system image and the disc's capacity.
    /// </summary>
    public partial class ucBurn : UserControl
    {
        private void UpdateMediaInfo()
        {
            // Burning stays off until a writable disc is found below and UpdateCapacity finds the
            // list fitting on it.
            m_mediaWritable = false;
            txtDiscName.IsEnabled = false;
            BtnBurn.IsEnabled = false;

            // Stops when there are no recorders or when the selected index is past the end of the
            // list.
            if (devicesComboBox.Items.Count == 0)
                return;

            if (devicesComboBox.SelectedIndex + 1 > devicesComboBox.Items.Count)
                return;

            ComboBoxItem cbi = (ComboBoxItem)devicesComboBox.Items[devicesComboBox.SelectedIndex];
            // Each combo item carries its recorder object in Tag.
            IMAPI2.Interop.IDiscRecorder2 dr = (IMAPI2.Interop.IDiscRecorder2)cbi.Tag;

            IMAPI2.Interop.MsftDiscFormat2Data dmd2 = new IMAPI2.Interop.MsftDiscFormat2DataClass();
            // For unsupported media the free space drops to zero, but UpdateCapacity is not
            // called, so the size labels keep their previous text.
            if (!dmd2.IsCurrentMediaSupported(dr))
            {
                txtMediaType.Text = "Gerät in Benutzung";
                m_discFreeBytes = 0;
                return;
            }

            // The recorder is assigned before the media type and blank-state queries below, which
            // read from it.
            dmd2.Recorder = dr;

            IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE mt = dmd2.CurrentPhysicalMediaType;

            txtMediaType.Text = GetMediaTypeString(mt);
            m_mediaWritable = IsWritableMedia(mt);
            txtDiscName.IsEnabled = m_mediaWritable;

            IMAPI2.Interop.MsftFileSystemImage fsi = new IMAPI2.Interop.MsftFileSystemImageClass();

            try
            {
                // If no defaults exist for this medium, the method returns early and
                // m_discFreeBytes keeps its earlier value.
                fsi.ChooseImageDefaultsForMediaType(mt);
            }
            catch
            {
                return;
            }

            try
            {
                // On non-blank, non-DVD-ROM media the existing file system is imported, so
                // FreeMediaBlocks counts only the space left after earlier sessions.
                if (mt != IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDROM)
                {
                    if (!dmd2.MediaHeuristicallyBlank)
                    {
                        fsi.MultisessionInterfaces = dmd2.MultisessionInterfaces;
                        fsi.ImportFileSystem();
                    }
                }
            }
            catch
            {
                return;
            }

            long totalFreeSectors = fsi.FreeMediaBlocks;

            // Blocks are 2048-byte data sectors, so 359,844 free blocks give 359,844 × 2048 =
            // 736,960,512 bytes.
            m_discFreeBytes = 2048 * totalFreeSectors;

            try
            {
                // Exceptions from the capacity refresh are swallowed, and the burn button stays as
                // UpdateCapacity left it.
                UpdateCapacity();
            }
            catch
            {
            }
        }

        public void UpdateCapacity()
        {
            // Burning is on only for a non-empty list that fits on a writable disc (set at the end).
            BtnBurn.IsEnabled = false;

            // Zero free bytes means no usable disc, and returning here also keeps the percentage
            // division below from dividing by zero.
            if (m_discFreeBytes == 0)
            {
                txtTotalSize.Text = "0 MB";
                return;
            }

            txtTotalSize.Text = ResourceCommon.FilesizeString(m_discFreeBytes);

            long iCurrentSize = 0;

            try
            {
                // Format index 0 sums the items' file sizes, while any other index treats the list
                // as audio tracks.
                if (formatComboBox.SelectedIndex == 0)
                {
                    for (int n = 0; n < burnList.Items.Count; n++)
                    {
                        ucBurnItem i = (ucBurnItem)burnList.Items[n];
                        iCurrentSize += i.lSize;
                    }
                }
                else
                {
                    long seconds = 0;
                    for (int n = 0; n < burnList.Items.Count; n++)
                    {
                        ucBurnItem i = (ucBurnItem)burnList.Items[n];
                        new cReaper(i.FilePath);
                        seconds += i.lDuration;
                        // Audio size is seconds × 75 sectors per second × WaveTrack.SectorSize. It
                        // is recomputed from the running total on every pass, so after the loop it
                        // covers the whole list, for example 600 seconds → 45,000 sectors.
                        iCurrentSize = seconds * 75 * WaveTrack.SectorSize;
                    }
                }
            }
            catch
            {
            }

            // An empty list, or a sum lost to an exception above, resets the bar and leaves
            // burning disabled.
            if (iCurrentSize == 0)
            {
                txtCurrentSize.Text = "0 MB";
                this.progressBarCapacity.Value = 0;
                return;
            }

            // Uses decimal megabytes (integer division by 1,000,000), unlike the free-space label,
            // which uses FilesizeString.
            txtCurrentSize.Text = string.Format("{0} MB", iCurrentSize / 1000000);

            // Multiplying before dividing keeps integer precision: 350,000,000 × 100 / 700,000,000
            // = 50.
            int proz = (int) (iCurrentSize * 100 / m_discFreeBytes);

            // Over 100 percent, the bar is pinned at full and marked red, and burning stays off.
            if (proz > 100)
            {
                this.progressBarCapacity.Value = 100;
                this.progressBarCapacity.Foreground = Brushes.Red;
                m_isOverCapacity = true;
            }
            else
            {
                this.progressBarCapacity.Value = proz;
                m_isOverCapacity = false;
            }

            // Both a writable disc and a fitting list are required.
            BtnBurn.IsEnabled = m_mediaWritable && !m_isOverCapacity;
        }

        /// <summary>
        /// Maps the physical media type to display text, and unknown or unlisted types fall to the
        /// default message.
        /// </summary>
        private string GetMediaTypeString(IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE mediaType)
        {
            switch (mediaType)
            {
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDROM:
                    return "CD-ROM";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR:
                    return "CD-R";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW:
                    return "CD-RW";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDROM:
                    return "DVD-ROM";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDRAM:
                    return "DVD-RAM";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR:
                    return "DVD+R";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW:
                    return "DVD+RW";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR_DUALLAYER:
                    return "DVD+R DL";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR:
                    return "DVD-R";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW:
                    return "DVD-RW";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR_DUALLAYER:
                    return "DVD-R DL";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DISK:
                    return "Unknown";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW_DUALLAYER:
                    return "DVD+RW DL";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDROM:
                    return "HD DVD-ROM";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDR:
                    return "HD DVD-R";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDRAM:
                    return "HD DVD-RAM";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDROM:
                    return "Blu-Ray Disc (ROM)";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDR:
                    return "Blu-Ray Disc (Write-Once)";
                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDRE:
                    return "Blu-Ray Disc (Re-Writable)";

                case IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_UNKNOWN:
                default:
                    return "Keine Rohlinge verfügbar";
            }
        }

        /// <summary>
        /// Returns true with the image stream, or false with a null stream when the burn worker has
        /// a cancellation pending.
        /// </summary>
        private bool CreateMediaFileSystem(
            IMAPI2.Interop.IDiscRecorder2 recorder,
            object[] multisessionInterfaces,
            out System.Runtime.InteropServices.ComTypes.IStream outStream)
        {
            IMAPI2.Interop.MsftFileSystemImage iso = new IMAPI2.Interop.MsftFileSystemImageClass();

            // Takes the recorder's current media into account for the image defaults.
            iso.ChooseImageDefaults(recorder);

            iso.FileSystemsToCreate = IMAPI2.Interop.FsiFileSystems.FsiFileSystemISO9660 | IMAPI2.Interop.FsiFileSystems.FsiFileSystemJoliet;

            iso.VolumeName = m_burnName;

            // The handler is attached only while items are being added, so progress events report
            // file-system building.
            iso.Update += new IMAPI2.Interop.DFileSystemImage_EventHandler(fileSystemImage_Update);

            // Passing the previous session's interfaces imports its file system, so the new files
            // are added to the existing ones.
            if (multisessionInterfaces != null)
            {
                iso.MultisessionInterfaces = multisessionInterfaces;
                iso.ImportFileSystem();
            }

            IMAPI2.Interop.IFsiDirectoryItem rootItem = iso.Root;

            foreach (FreeMediaObject.MediaItem a in mObjects)
            {
                // Cancellation is checked between items, so an item already being added still
                // finishes.
                if (backgroundBurnWorker.CancellationPending)
                    break;

                a.AddToFileSystem(rootItem);
            }

            // Removing a newly created delegate works because delegates compare equal by target
            // and method.
            iso.Update -= new IMAPI2.Interop.DFileSystemImage_EventHandler(fileSystemImage_Update);

            if (backgroundBurnWorker.CancellationPending)
            {
                outStream = null;
                return false;
            }

            // The result image is only built after every item was added without cancellation.
            outStream = iso.CreateResultImage().ImageStream;

            return true;
        }
    }
}
