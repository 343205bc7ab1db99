using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using IMAPI2.Interop;

namespace FreeTunes4
{
    /// <summary>
    /// The burn's own settings and state, the back button, and the hand-on from the converter to
    /// the audio-CD burn.
    /// </summary>
    public partial class ucBurn
    {
        /// <summary>The client name the recorder is held and written under.</summary>
        private string mstrClientName = "freeTunes";

        /// <summary>
        /// The audio types an audio CD takes: the open-file filter, and the list a dropped file's
        /// extension is looked up in.
        /// </summary>
        private string m_audioFilter = "Audio (*.mp3;*.wav;*.wma;*.m4a;*.ogg)|*.mp3;*.wav;*.wma;*.m4a;*.ogg";

        /// <summary>True while the list is larger than the free space of the disc.</summary>
        private bool m_isOverCapacity;
        /// <summary>True when the recorder holds a disc that can be written.</summary>
        private bool m_mediaWritable;
        /// <summary>The tracks of the running audio-CD burn, in list order.</summary>
        private AudioTrackSource[] m_audioTracks;
        /// <summary>The entries of the running data-disc burn, in list order.</summary>
        private FreeMediaObject.MediaItem[] mObjects;

        /// <summary>Recordable and rewritable discs; pressed (ROM) discs cannot be burned.</summary>
        private static bool IsWritableMedia(IMAPI_MEDIA_PHYSICAL_TYPE type)
        {
            switch (type)
            {
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDR:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDRE:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR_DUALLAYER:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDRAM:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR_DUALLAYER:
                    return true;
                default:
                    return false;
            }
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            m_mainWindow.SlideTo(m_mainWindow.ctrlInputList);
        }

        /// <summary>
        /// The converter has finished the tracks of an audio CD (StartAudioBurn): unless it
        /// was cancelled or failed, the converted rows now burn from their copies in the temporary
        /// folder and the burn starts; otherwise the burn ends as the audio worker's end does.
        /// </summary>
        private void MediaConverter_OnStop(int disposition)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<int>(MediaConverter_OnStop), disposition);
                return;
            }

            bConverting = false;
            if (bAbortConvert || bErrorConvert)
            {
                backgroundAudioWorker_RunWorkerCompleted(this, new RunWorkerCompletedEventArgs(-1, null, false));
                return;
            }

            foreach (ucBurnItem item in burnList.Items)
            {
                if (!item.canBurnDirectly)
                    item.IsConverted = true;
            }
            StartAudioBurn();
        }

        private void MediaConverter_OnError(int errorCode, string description)
        {
            bErrorConvert = true;
        }
    }
}
