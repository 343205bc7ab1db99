/*
 * Wraps one licensed COM media-analysis component: the constructor gets its class factory through
 * ole32 and creates an instance with a combined license key, and every public method then opens a
 * path on that one shared instance and queries it. AnalyzeFile and AnalyzeCD return nothing and
 * leave their results in the public fields instead, so callers read those fields after the call.
 * In most field pairs the string holds a display form and its partner holds the raw number. IsDRM
 * and IsCSS report whether the component calls the opened content protected. AnalyzeAudioDVD turns
 * every title and chapter of a disc folder into items in a WPF ListBox, and getTag reads a title
 * tag through TagLib without using the component.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using HDX4MediaRevealLib;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using FreeTunes4;

namespace MediaRevealWrapper
{
    /// <summary>
    /// One object keeps a single component instance for its whole life, and each analysis call
    /// overwrites the same public fields, so results from one call must be read before the next
    /// call on the same object.
    /// </summary>
    public class MediaReveal
    {
        /// <summary>
        /// Creation takes four steps: fetch the class factory for the component's CLSID as an
        /// in-process server, ask it for a runtime license key, interleave that key with a fixed
        /// key string, and pass the result to CreateInstanceLic. Any exception is logged and turned
        /// into MissingComponentException, so an object never exists without a component instance.
        /// </summary>
        public MediaReveal()
        {
            // create the licensed MediaReveal instance
            try
            {
                // The cast uses as, so a factory that lacks IClassFactory2 gives null, and the
                // call on the next line then throws NullReferenceException into the general catch
                // below.
                IClassFactory2 objClassFactory2 = CoGetClassObject(typeof(HDX4MediaRevealLib.MediaRevealClass).GUID, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;
                // The reserved argument is passed as zero, which IClassFactory2::RequestLicKey
                // requires.
                string licKey = objClassFactory2.RequestLicKey(0);
                string hexkey = "YOUR_MEDIAREVEAL_LICENSE_KEY";
                int ikeylen = hexkey.Length;
                int ilickeylen = licKey.Length;
                string combinedKey = "";
                int j = 0;
                // The two keys are interleaved one character at a time: each fixed-key character
                // is followed by the next license-key character, and the license key restarts when
                // it runs out. For example, "ABC" with "xy" gives "AxByCx", so the result is
                // always twice the fixed key's length. An empty license key makes Substring throw,
                // which ends in MissingComponentException.
                for (int i = 0; i < ikeylen; i++)
                {
                    combinedKey += hexkey.Substring(i, 1);
                    // The wrap runs before the read, so j never indexes past the end of licKey.
                    if (j >= ilickeylen) j = 0;
                    combinedKey += licKey.Substring(j, 1);
                    j++;
                }
                // No aggregating outer object is passed, and the IMediaReveal interface is
                // requested directly, so MediaReveal_objApp is null if the returned object lacks
                // that interface.
                MediaReveal_objApp = objClassFactory2.CreateInstanceLic(null, null, typeof(HDX4MediaRevealLib.IMediaReveal).GUID, combinedKey) as HDX4MediaRevealLib.IMediaReveal;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // COM failures get their own catch because COMException must come before the
                // general Exception catch, but the handling is the same in both: trace the message
                // to the app tracer and to System.Diagnostics.Trace.
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.Message);
                // The thrown exception carries a component name and the burning action, not the
                // original error, so the message traced above is the only record of the cause.
                throw new Ralbevel.Exceptions.MissingComponentException("HDX4 Dynamite", Ralbevel.Exceptions.ActionType.BurningProcess);
            }
            catch (Exception ex)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.Message);
                throw new Ralbevel.Exceptions.MissingComponentException("HDX4 Dynamite", Ralbevel.Exceptions.ActionType.BurningProcess);
            }
        }

        #region Ole32

        /// <summary>
        /// These values mirror the Windows CLSCTX flags. Only the in-process server value is passed
        /// to CoGetClassObject.
        /// </summary>
        private enum CLSCTX
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_REMOTE_SERVER = 0x10
        }

        /// <summary>
        /// With PreserveSig false, a failing HRESULT from CoGetClassObject becomes an exception
        /// instead of a return code. LPStruct marshals each Guid by pointer, as the REFCLSID and
        /// REFIID parameters expect.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ole32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, PreserveSig = false)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        private static extern object CoGetClassObject(
            [System.Runtime.InteropServices.In,
        System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)]
            System.Guid rclsid, CLSCTX dwClsContext, IntPtr pvReserved,
            [System.Runtime.InteropServices.In,
        System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)]
             System.Guid riid);

        /// <summary>
        /// The interface derives from IUnknown, so the declared methods map in order onto vtable
        /// slots: the two IClassFactory methods come first, then the three licensing methods.
        /// Reordering or removing any of them would make calls land in the wrong slot.
        /// </summary>
        [ComImport, Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In] [MarshalAs(UnmanagedType.Interface)] object unused, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In] [MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In] [MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In] [MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In] [MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        #endregion

        #region private attributes

        /// <summary>
        /// The component instance is set once by the constructor. Every public method except getTag
        /// opens a new path on it and then reads only through it.
        /// </summary>
        private HDX4MediaRevealLib.IMediaReveal MediaReveal_objApp;

        #endregion

        #region public attributes

        /// <summary>
        /// Both duration fields are written by AnalyzeFile and AnalyzeCD. The string takes the form
        /// "hh:mm:ss", and the long holds whole seconds, not ticks.
        /// </summary>
        public string sFileDuration;
        public long lFileDuration;
        /// <summary>
        /// The string takes the form "128kbps", and the int holds the same value in kilobits per
        /// second, truncated.
        /// </summary>
        public string sFileBitrate;
        public int iFileBitrate;
        /// <summary>
        /// The string is a channel layout label such as "2.0", and the int holds the raw channel
        /// count even when the label is empty.
        /// </summary>
        public string sChannels;
        public int iChannels;
        /// <summary>
        /// The string takes the form "44100Hz", and the int holds the same rate.
        /// </summary>
        public string sSampleRate;
        public int iSampleRate;
        public string sBitsPerSample;
        public int iBitsPerSample;

        /// <summary>
        /// The string takes the form "WIDTHxHEIGHT" and is filled only when both dimensions are
        /// positive.
        /// </summary>
        public string sScreenSize;
        public int iWidth;
        public int iHeight;
        /// <summary>
        /// The string is the rate with two decimals plus " fps", or null when no positive rate is
        /// known.
        /// </summary>
        public string sFramerate;
        public double dFramerate;

        /// <summary>
        /// AnalyzeFile sets these metadata strings to null, and nothing here gives them other
        /// values; getTag is the separate route to a title tag.
        /// </summary>
        public string sMetaArtist;
        public string sMetaTitle;
        public string sMetaAlbum;
        public string sMetaComment;
        public string sMetaTrackNo;
        public string sMetaYear;

        /// <summary>
        /// The string is a protection label chosen from the numeric DRM status code, or empty when
        /// the code has no label.
        /// </summary>
        public string sDRM;

        #endregion

        #region public methods

        #region IsDRM

        /// <summary>
        /// A failed Open is ignored, so the status query still runs. The method returns false only
        /// when the status is UNPROTECTABLE, and that also happens when GetDRMStatus throws,
        /// because the variable is preset to UNPROTECTABLE.
        /// </summary>
        public bool IsDRM(string inputfile)
        {
            HDX4MediaRevealLib.IMediaReveal objApp = MediaReveal_objApp;
            HDX4MediaRevealLib.EMR_DRM_STATUS DRM = EMR_DRM_STATUS.EMR_DRM_STATUS_UNPROTECTABLE;

            try
            {
                objApp.Open(inputfile, EMR_OPEN_MODE.EMR_OPEN_MODE_ANALYZE, EMR_OPEN_SPEED.EMR_OPEN_SPEED_FAST);
            }
            catch { }

            // The reset before the query keeps a throwing GetDRMStatus from being read as
            // protected.
            DRM = EMR_DRM_STATUS.EMR_DRM_STATUS_UNPROTECTABLE;
            try { objApp.GetDRMStatus(out DRM); }
            catch { }

            if (DRM == EMR_DRM_STATUS.EMR_DRM_STATUS_UNPROTECTABLE) return false;
            else return true;
        }

        #endregion IsDRM

        #region IsCSS

        /// <summary>
        /// The folder is opened in video-DVD mode. Unlike IsDRM, a failed Open counts as protected
        /// and returns true before any status query.
        /// </summary>
        public bool IsCSS(string folder)
        {
            HDX4MediaRevealLib.IMediaReveal objApp = MediaReveal_objApp;
            HDX4MediaRevealLib.EMR_DRM_STATUS DRM = EMR_DRM_STATUS.EMR_DRM_STATUS_UNPROTECTABLE;
            try { objApp.Open(folder, HDX4MediaRevealLib.EMR_OPEN_MODE.EMR_OPEN_MODE_VIDEO_DVD, EMR_OPEN_SPEED.EMR_OPEN_SPEED_FAST); }
            catch { return true; }
            DRM = EMR_DRM_STATUS.EMR_DRM_STATUS_UNPROTECTABLE;
            try { objApp.GetDRMStatus(out DRM); }
            catch { }
            // Any status other than UNPROTECTABLE counts as CSS here, so other protection kinds
            // also return true.
            if (DRM == EMR_DRM_STATUS.EMR_DRM_STATUS_UNPROTECTABLE) return false;
            else return true;
        }

        #endregion

        #region AnalyzeFile

        /// <summary>
        /// Every result field is cleared first. The method then opens the file and reads DRM,
        /// duration, bitrate, video and audio values, each query in its own try, so one failed
        /// query leaves only its own fields at their defaults. It reads only title 0, video stream
        /// 0 and audio stream 0.
        /// </summary>
        public void AnalyzeFile(string inputfile)
        {
            string DRM_info;
            long llDuration;
            int iDuration;
            int iMins;
            int iHours;
            string sTemp;
            string[] list = new string[5];
            string t, a, b;
            uint DRMStatus;
            uint number_of_titles;

            sFileDuration = null;
            lFileDuration = 0;
            sFileBitrate = null;
            iFileBitrate = 0;
            sChannels = null;
            iChannels = 0;
            sSampleRate = null;
            iSampleRate = 0;
            sBitsPerSample = null;
            iBitsPerSample = 0;
            sScreenSize = null;
            iWidth = 0;
            iHeight = 0;
            sFramerate = null;
            dFramerate = 0;
            sDRM = "";
            sMetaArtist = null;
            sMetaTitle = null;
            sMetaAlbum = null;
            sMetaComment = null;
            sMetaTrackNo = null;
            sMetaYear = null;

            HDX4MediaRevealLib.IMediaReveal objApp = MediaReveal_objApp;
            try
            {
                objApp.Open(inputfile, HDX4MediaRevealLib.EMR_OPEN_MODE.EMR_OPEN_MODE_ANALYZE, EMR_OPEN_SPEED.EMR_OPEN_SPEED_FAST);
            }
            catch
            {
                // A failed Open returns with the cleared values, so most string fields are null.
                // Fields from an opened file whose value is missing are set to "" instead, which
                // lets callers tell the two cases apart.
                return;
            }

            #region DRM

            HDX4MediaRevealLib.EMR_DRM_STATUS drmState = EMR_DRM_STATUS.EMR_DRM_STATUS_UNPROTECTABLE;
            try
            {
                objApp.GetDRMStatus(out drmState);
            }
            catch { }
            // The enum is cast to its numeric code so the chain below can compare plain numbers.
            DRMStatus = (uint)drmState;

            DRM_info = "";
            // Codes 2 to 11 get fixed labels. Codes 0 and 1, and any code above 11, leave sDRM
            // empty.
            if (DRMStatus == 0)
            {

                DRM_info = "";
            }
            else if (DRMStatus == 1)
            {

                DRM_info = "";
            }
            else if (DRMStatus == 2)
            {

                DRM_info = "DVD region protected";
            }
            else if (DRMStatus == 3)
            {

                DRM_info = "Cinavia";
            }
            else if (DRMStatus == 4)
            {

                DRM_info = "Macrovision";
            }
            else if (DRMStatus == 5)
            {

                DRM_info = "Fingerprinted";
            }
            else if (DRMStatus == 6)
            {

                DRM_info = "DTCP protected";
            }
            else if (DRMStatus == 7)
            {

                DRM_info = "WMDRM protected";
            }
            else if (DRMStatus == 8)
            {

                DRM_info = "Content Guard";
            }
            else if (DRMStatus == 9)
            {

                DRM_info = "FPS protected";
            }
            else if (DRMStatus == 10)
            {

                DRM_info = "CPPM protected";
            }
            else if (DRMStatus == 11)
            {

                DRM_info = "UNSUPPORTED";
            }
            else
            {
                DRM_info = "";
            }
            sDRM = DRM_info;
            #endregion DRM

            #region duration

            // The preset of 0 means a throwing GetDuration takes the empty-duration branch.
            llDuration = 0;
            try
            {
                objApp.GetDuration(out llDuration);
            }
            catch { }

            // The value is treated as TimeSpan ticks, 10,000,000 per second. For example,
            // 37,230,000,000 ticks is 3723 s, which splits into 62 minutes and 3 seconds, then 1
            // hour and 2 minutes, giving "01:02:03". Hours are not capped, so 100 hours or more
            // gives three digits. A duration under one second becomes "00:00:00" with
            // lFileDuration 0.
            if (llDuration > 0)
            {
                llDuration /= TimeSpan.TicksPerSecond;
                // The int cast holds second counts far beyond any media length, since int reaches
                // about 68 years of seconds.
                iDuration = (int)llDuration;
                iMins = iDuration / 60;
                iDuration %= 60;
                iHours = iMins / 60;
                iMins %= 60;

                t = System.String.Format("{0:00}", iHours);
                a = System.String.Format("{0:00}", iMins);
                b = System.String.Format("{0:00}", iDuration);

                list[0] = t;
                list[1] = ":";
                list[2] = a;
                list[3] = ":";
                list[4] = b;

                sTemp = String.Concat(list);

                sFileDuration = sTemp.ToString();
                lFileDuration = llDuration;
            }
            else
            {
                sFileDuration = "";
                lFileDuration = 0;
            }
            #endregion duration

            #region Bitrate
            uint uiNetBitrate = 0;
            try
            {
                objApp.GetAverageBitrate(out uiNetBitrate);
            }
            catch { }
            // The value is treated as bits per second, and integer division truncates it, so
            // 128,500 becomes 128. Anything under 1000 becomes 0 and is reported as empty.
            uiNetBitrate = uiNetBitrate / 1000;
            if (uiNetBitrate > 0)
            {
                sFileBitrate = uiNetBitrate.ToString() + "kbps";
                iFileBitrate = (int)uiNetBitrate;
            }
            else
            {
                sFileBitrate = "";
                iFileBitrate = 0;
            }
            #endregion Bitrate

            #region VideoStream

            number_of_titles = 0;
            try
            {
                objApp.GetNumberOfTitles(out number_of_titles);
            }
            catch (Exception) { }

            // Only title 0 is examined. If this query fails, pStreamsInfo stays null, so the
            // stream calls below throw into their own empty catches, and the video and audio
            // fields keep their defaults.
            HDX4MediaRevealLib.IMediaRevealStreamsInfo pStreamsInfo = null;

            try
            {
                objApp.GetTitleStreamsInfo(0, out pStreamsInfo);
            }
            catch (Exception ex)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message);
            }
            HDX4MediaRevealLib.IMediaRevealVideoStreamDescription pVideoStream = null;
            try
            {
                pStreamsInfo.GetVideoStreamInfo(0, out pVideoStream);
            }
            catch (Exception) { }

            int iFrameWidth = 0;
            int iFrameHeight = 0;
            try
            {
                pVideoStream.GetFarmeSize(out iFrameWidth, out iFrameHeight);
            }
            catch { }

            // Both dimensions must be positive. A stream that reports only one of them is treated
            // as having no size.
            if (iFrameWidth > 0 && iFrameHeight > 0)
            {
                sScreenSize = iFrameWidth.ToString() + "x" + iFrameHeight.ToString();
                iWidth = iFrameWidth;
                iHeight = iFrameHeight;
            }
            else
            {
                sScreenSize = "";
                iWidth = 0;
                iHeight = 0;
            }
            #endregion VideoStream

            #region Framerate

            dFramerate = 0;
            try
            {
                // The preset of 0 means a failed GetFramerate leaves sFramerate null.
                pVideoStream.GetFramerate(out dFramerate);
            }
            catch { }

            sFramerate = null;
            if (dFramerate > 0)
            {
                // The "f" format gives two decimals in the current culture, so 29.97 becomes
                // "29.97 fps" and 25 becomes "25.00 fps". The space comes from the format string
                // itself.
                sFramerate = System.String.Format("{0:f} ", dFramerate);
                sFramerate = sFramerate + "fps";
            }

            #endregion Framerate

            #region Statistics

            HDX4MediaRevealLib.IMediaRevealAudioStreamDescription pAudio = null;

            try
            {
                // Only the first audio stream is read. A failure leaves pAudio null, so the three
                // audio queries below fall back to their defaults.
                pStreamsInfo.GetAudioStreamsInfo(0, out pAudio);
            }
            catch (Exception) { }

            #region Channels

            uint nchannels = 0;
            try
            {
                pAudio.GetNumberOfChannels(out nchannels);
            }
            catch { }
            if (nchannels > 0)
            {
                // Counts of 1 and 2 get the layout labels "1.0" and "2.0", and counts of 3 to 6
                // get fixed labels. Larger counts leave sChannels empty, while iChannels still
                // holds the count.
                if (nchannels == 1) sChannels = "1.0";
                else if (nchannels == 2) sChannels = "2.0";
                else if (nchannels == 3) sChannels = "CHANNELS_3";
                else if (nchannels == 4) sChannels = "CHANNELS_4";
                else if (nchannels == 5) sChannels = "CHANNELS_5";
                else if (nchannels == 6) sChannels = "CHANNELS_6";
                else sChannels = "";
                iChannels = (int)nchannels;
            }
            else
            {
                sChannels = "";
                iChannels = 0;
            }

            #endregion Channels

            #region SampleRate

            uint nSamplePerSecRate = 0;
            try
            {
                // The rate is stored as given, with "Hz" appended; it is not scaled.
                pAudio.GetSamplesPerSec(out nSamplePerSecRate);
            }
            catch { }

            if (nSamplePerSecRate > 0)
            {
                sSampleRate = nSamplePerSecRate.ToString() + "Hz";
                iSampleRate = (int)nSamplePerSecRate;
            }
            else
            {
                sSampleRate = "";
                iSampleRate = 0;
            }

            #endregion SampleRate

            #region BitsPerSample

            uint nbitspersample = 0;
            try
            {
                pAudio.GetBitsPerSample(out nbitspersample);
            }
            catch { }

            if (nbitspersample > 0)
            {
                // The bit depth is stored as a bare number, with no unit suffix.
                sBitsPerSample = nbitspersample.ToString();
                iBitsPerSample = (int)nbitspersample;
            }
            else
            {
                sBitsPerSample = "";
                iBitsPerSample = 0;
            }

            #endregion BitsPerSample

            #endregion Statistics

            #region Meta

            // The metadata fields are cleared again here. No component query fills them.
            sMetaArtist = null;
            sMetaTitle = null;
            sMetaAlbum = null;
            sMetaComment = null;
            sMetaTrackNo = null;
            sMetaYear = null;

            #endregion Meta

            return;
        }

        #endregion AnalyzeFile

        #region AnalyzeCD

        /// <summary>
        /// The path is opened in video-DVD mode, and only title 0 is read. Its chapter at index
        /// track is used as is, with no 1-based adjustment, and a negative track wraps to a large
        /// uint. Fields are not cleared first, and only the audio-stream and channel queries have
        /// their own try. Any other failure jumps to the outer catch, so fields not yet reached
        /// keep the values from earlier calls.
        /// </summary>
        public void AnalyzeCD(string inputpath, int track)
        {
            try
            {
                HDX4MediaRevealLib.IMediaReveal objApp = MediaReveal_objApp;
                objApp.Open(inputpath, HDX4MediaRevealLib.EMR_OPEN_MODE.EMR_OPEN_MODE_VIDEO_DVD, EMR_OPEN_SPEED.EMR_OPEN_SPEED_FAST);

                IMediaRevealStreamsInfo pStreamsInfo;
                objApp.GetTitleStreamsInfo(0, out pStreamsInfo);

                HDX4MediaRevealLib.MR_CHAPTER_DESCRIPTION chapterdescription = new MR_CHAPTER_DESCRIPTION();

                pStreamsInfo.GetChaptersInfo((uint)track, out chapterdescription);
                // The chapter's own duration is in ticks and is converted below exactly as in
                // AnalyzeFile.
                long llDuration = chapterdescription.llDuration;

                #region duration

                if (llDuration > 0)
                {
                    llDuration /= TimeSpan.TicksPerSecond;
                    int iDuration = (int)llDuration;
                    int iMins = iDuration / 60;
                    iDuration %= 60;
                    int iHours = iMins / 60;
                    iMins %= 60;

                    string t = System.String.Format("{0:00}", iHours);
                    string a = System.String.Format("{0:00}", iMins);
                    string b = System.String.Format("{0:00}", iDuration);

                    string sTemp = String.Concat(t, ":", a, ":", b);

                    sFileDuration = sTemp.ToString();
                    lFileDuration = llDuration;
                }
                else
                {
                    sFileDuration = "";
                    lFileDuration = 0;
                }
                #endregion duration

                #region Statistics

                HDX4MediaRevealLib.IMediaRevealAudioStreamDescription pAudio = null;
                try
                {
                    pStreamsInfo.GetAudioStreamsInfo(0, out pAudio);
                }
                catch (Exception) { }
                #region Channels
                uint nchannels = 0;
                try
                {
                    pAudio.GetNumberOfChannels(out nchannels);
                }
                catch { }
                if (nchannels > 0)
                {
                    // Only mono and stereo are labelled here. Other counts leave sChannels empty,
                    // while iChannels keeps the count.
                    if (nchannels == 1) sChannels = "1.0";
                    else if (nchannels == 2) sChannels = "2.0";
                    else sChannels = "";
                    iChannels = (int)nchannels;
                }
                else
                {
                    sChannels = "";
                    iChannels = 0;
                }
                #endregion Channels

                #region Bitrate
                uint uiNetBitrate = 0;
                // The bitrate is queried on the opened source as a whole, not on the chapter, and
                // a failure here aborts the rest of the method.
                objApp.GetAverageBitrate(out uiNetBitrate);
                uiNetBitrate = uiNetBitrate / 1000;
                if (uiNetBitrate > 0)
                {
                    sFileBitrate = uiNetBitrate.ToString() + "kbps";
                    iFileBitrate = (int)uiNetBitrate;
                }
                else
                {
                    sFileBitrate = "";
                    iFileBitrate = 0;
                }
                #endregion Bitrate

                #region SampleRate

                uint nSamplePerSecRate = 0;
                pAudio.GetSamplesPerSec(out nSamplePerSecRate);

                if (nSamplePerSecRate > 0)
                {
                    sSampleRate = nSamplePerSecRate.ToString() + "Hz";
                    iSampleRate = (int)nSamplePerSecRate;
                }
                else
                {
                    sSampleRate = "";
                    iSampleRate = 0;
                }
                #endregion SampleRate

                #region BitsPerSample

                uint nbitspersample = 0;
                pAudio.GetBitsPerSample(out nbitspersample);

                if (nbitspersample > 0)
                {
                    sBitsPerSample = nbitspersample.ToString();
                    iBitsPerSample = (int)nbitspersample;
                }
                else
                {
                    sBitsPerSample = "";
                    iBitsPerSample = 0;
                }

                #endregion BitsPerSample
                #endregion Statistics
            }
            catch (Exception ex)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message);
            }
        }

        #endregion AnalyzeCD

        #region AnalyzeAudioDVD
        /// <summary>
        /// Two passes over the titles of the opened disc folder. The first finds the title with the
        /// longest video stream. The second adds one title item and then one item per chapter to
        /// listBox. Any exception stops the work and is logged, and items already added stay in the
        /// list.
        /// </summary>
        public void AnalyzeAudioDVD(ListBox listBox, string folder)
        {
            long llDuration;

            try
            {
                HDX4MediaRevealLib.IMediaReveal objApp = MediaReveal_objApp;
                objApp.Open(folder, HDX4MediaRevealLib.EMR_OPEN_MODE.EMR_OPEN_MODE_VIDEO_DVD, EMR_OPEN_SPEED.EMR_OPEN_SPEED_FAST);
                uint number_of_titles;
                objApp.GetNumberOfTitles(out number_of_titles);



                // The strict greater-than keeps the earliest title on ties. If every length is
                // zero, title 0 stays the one marked.
                int ilongestiTitle = 0;
                llDuration = 0;
                for (int iTitle = 0; iTitle < (int)number_of_titles; iTitle++)
                {
                    IMediaRevealStreamsInfo pStreamsInfo;
                    objApp.GetTitleStreamsInfo((uint)iTitle, out pStreamsInfo);

                    HDX4MediaRevealLib.IMediaRevealVideoStreamDescription pVideoStream = null;
                    pStreamsInfo.GetVideoStreamInfo(0, out pVideoStream);

                    long llD = 0;
                    pVideoStream.GetLength(out llD);

                    if (llD > llDuration)
                    {
                        llDuration = llD;
                        ilongestiTitle = iTitle;
                    }

                }



                for (int iTitle = 0; iTitle < (int)number_of_titles; iTitle++)
                {
                    IMediaRevealStreamsInfo pStreamsInfo;

                    objApp.GetTitleStreamsInfo((uint)iTitle, out pStreamsInfo);

                    HDX4MediaRevealLib.IMediaRevealVideoStreamDescription pVideoStream = null;
                    pStreamsInfo.GetVideoStreamInfo(0, out pVideoStream);
                    // The same variable is reused for each title's own length, overwriting the
                    // longest length found in the first pass; ilongestiTitle keeps the index.
                    llDuration = 0;
                    pVideoStream.GetLength(out llDuration);

                    double ff = 0;
                    pVideoStream.GetFramerate(out ff);

                    // Unlike AnalyzeFile, the rate is formatted with default ToString, so 29.97
                    // stays "29.97fps" and 25 becomes "25fps", with no space.
                    string sfFramerate = ff.ToString() + "fps";

                    int iw = 0, ih = 0;
                    pVideoStream.GetFarmeSize(out iw, out ih);

                    string sScreenSize = iw.ToString() + "x" + ih.ToString();

                    // This holds the chosen audio entry as an index into colLanguages, not as a
                    // stream number. It stays 0, the blank entry, when the title has no audio
                    // streams.
                    int ispdifTrate = 0;

                    // Slot 0 of each list is a blank entry paired with id -1, so audio stream a
                    // sits at index a + 1 in both lists and the two lists stay parallel.
                    ArrayList colLanguages = new ArrayList();
                    colLanguages.Add("");

                    ArrayList colLanguageIDs = new ArrayList();
                    colLanguageIDs.Add(-1);

                    uint anum;
                    pStreamsInfo.GetNumberOfAudioStreams(out anum);

                    for (uint a = 0; a < anum; a++)
                    {
                        HDX4MediaRevealLib.IMediaRevealAudioStreamDescription pAudio = null;
                        pStreamsInfo.GetAudioStreamsInfo(a, out pAudio);

                        uint locateID;
                        pAudio.GetMSLocateID(out locateID);

                        string sLanguage = "";
                        System.Globalization.CultureInfo cultureInfo = null;
                        try
                        {
                            // The locate ID is used as a Windows LCID. An ID that CultureInfo
                            // rejects throws and is caught, leaving the language name empty.
                            cultureInfo = new System.Globalization.CultureInfo((int)locateID);

                            sLanguage = cultureInfo.DisplayName;

                            // A stream whose culture keyboard layout equals the current culture's
                            // LCID becomes the choice. A later match overwrites an earlier one, so
                            // the last matching stream wins.
                            if (cultureInfo.KeyboardLayoutId == System.Threading.Thread.CurrentThread.CurrentCulture.LCID) ispdifTrate = (int)(a + 1);
                        }
                        catch (Exception) { }
                        // This runs after the first stream, so with no match ispdifTrate ends at
                        // 1, the first stream. For example, with three streams where only the
                        // third matches, the value goes 1, 1, then 3.
                        if (ispdifTrate == 0) ispdifTrate = (int)(a + 1);



                        EMR_DVD_AUDIO_FORMAT acodec;
                        pAudio.GetAudioFormat(out acodec);
                        string sCodec = "";

                        // Both PCM formats share the label "PCM". SDDS and any unlisted format
                        // give an empty codec label.
                        switch (acodec)
                        {
                            case HDX4MediaRevealLib.EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_AC3:
                                sCodec = "AC3";
                                break;
                            case HDX4MediaRevealLib.EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG1:
                                sCodec = "MPG";
                                break;
                            case HDX4MediaRevealLib.EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG1_DRC:
                                sCodec = "MPG1DRC";
                                break;
                            case HDX4MediaRevealLib.EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG2:
                                sCodec = "MPG2";
                                break;
                            case HDX4MediaRevealLib.EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_LPCM:
                                sCodec = "PCM";
                                break;
                            case HDX4MediaRevealLib.EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_DTS:
                                sCodec = "DTS";
                                break;
                            case HDX4MediaRevealLib.EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_DTS_HD:
                                sCodec = "DTSHD";
                                break;
                            case HDX4MediaRevealLib.EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_PCM:
                                sCodec = "PCM";
                                break;
                            case HDX4MediaRevealLib.EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_SDDS:
                                sCodec = "";
                                break;
                            default:
                                sCodec = "";
                                break;
                        }
                        uint nchannels = 0;
                        pAudio.GetNumberOfChannels(out nchannels);

                        // The parts are joined with en spaces (U+2002), for example "English AC3
                        // [6ch]". A stream with no known language or codec still gets its channel
                        // count.
                        sLanguage = sLanguage + "\u2002" + sCodec + "\u2002[" + nchannels + "ch]";

                        colLanguages.Add(sLanguage);

                        uint streamid = 0;
                        pAudio.GetStreamID(out streamid);

                        // The stream id goes in at the same index as its label, keeping the two
                        // lists parallel.
                        colLanguageIDs.Add((int)streamid);
                    }

                    // Subpicture lists follow the audio pattern of a blank entry first and
                    // parallel ids, but no default subpicture is chosen.
                    ArrayList colSubpictures = new ArrayList();
                    colSubpictures.Add("");

                    ArrayList colSubpictureIDs = new ArrayList();
                    colSubpictureIDs.Add(-1);
                    uint subnum;
                    pStreamsInfo.GetNumberOfSubpictureStreams(out subnum);

                    for (uint a = 0; a < subnum; a++)
                    {
                        HDX4MediaRevealLib.IMediaRevealSubpictureStreamDescription pSubPicture = null;
                        pStreamsInfo.GetSubpictureStreamInfo(a, out pSubPicture);

                        uint locateID;
                        pSubPicture.GetMSLocateID(out locateID);

                        string sLanguage = "";
                        try
                        {
                            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo((int)locateID);
                            sLanguage = cultureInfo.DisplayName;
                        }
                        catch (Exception) { }


                        colSubpictures.Add(sLanguage);

                        uint id = 0;
                        pSubPicture.GetStreamID(out id);
                        colSubpictureIDs.Add((int)id);
                    }

                    // The label is taken from the folder path: UNC paths and folders on non-CD
                    // drives use the name of the folder two levels up, and CD-ROM drives use the
                    // volume label. For example, D:\Movies\Film\VIDEO_TS on a hard disk gives
                    // "Movies".
                    string sFolder = folder;
                    string sDrive = null;
                    if (sFolder.StartsWith(@"\\"))
                    {
                        System.IO.DirectoryInfo drivepath = new System.IO.DirectoryInfo(sFolder);
                        drivepath = drivepath.Parent;
                        drivepath = drivepath.Parent;
                        sDrive = drivepath.Name;
                    }
                    else
                    {
                        System.IO.DriveInfo driveinfo = new System.IO.DriveInfo(sFolder);

                        if (driveinfo.DriveType == System.IO.DriveType.CDRom)
                            sDrive = driveinfo.VolumeLabel;
                        else
                        {
                            System.IO.DirectoryInfo drivepath = new System.IO.DirectoryInfo(sFolder);
                            drivepath = drivepath.Parent;
                            drivepath = drivepath.Parent;
                            sDrive = drivepath.Name;
                        }
                    }

                    ucInputDVDTitle TitleItem = new ucInputDVDTitle();
                    // Titles are numbered from 1 for display, while iTitle below keeps the 0-based
                    // index.
                    TitleItem.FileName = sDrive + "\u2002" + TranslationManager.Instance.GetString(@"general_DVDMenu_Title") + "\u2002" + (iTitle + 1);

                    string sTime = "";

                    // A zero length leaves the displayed time empty. Otherwise the ticks are split
                    // into "hh:mm:ss" the same way as in AnalyzeFile.
                    if (llDuration > 0)
                    {
                        int total_seconds = (int)(llDuration / TimeSpan.TicksPerSecond);
                        int iMins = total_seconds / 60;
                        total_seconds %= 60;
                        int iHours = iMins / 60;
                        iMins %= 60;

                        string t = System.String.Format("{0:00}", iHours);
                        string a = System.String.Format("{0:00}", iMins);
                        string b = System.String.Format("{0:00}", total_seconds);

                        string sTemp = String.Concat(t, ":", a, ":", b);

                        sTime = sTemp.ToString();
                    }

                    TitleItem.lDuration = llDuration;
                    TitleItem.FileDuration = sTime;
                    TitleItem.FileLink = folder;
                    TitleItem.iTitle = iTitle;
                    uint chapterCount = 0;
                    pStreamsInfo.GetNumberOfChapters(out chapterCount);
                    TitleItem.iNumberOfChapters = (int)chapterCount;
                    // An iChapter of -1 marks this item as a whole title; chapter items carry
                    // their 0-based chapter index instead.
                    TitleItem.iChapter = -1;
                    // The title item and all its chapter items share the same list objects, not
                    // copies, so a change to one list is seen by every item of that title.
                    TitleItem.ColLanguages = colLanguages;
                    TitleItem.ColSubpictures = colSubpictures;
                    TitleItem.iSelectedLanguage = ispdifTrate;
                    TitleItem.ColLanguageIDs = colLanguageIDs;
                    TitleItem.ColSubpictureIDs = colSubpictureIDs;
                    TitleItem.FileScreensize = sScreenSize;
                    TitleItem.FileFramerate = sfFramerate;
                    TitleItem.lStartTime = 0;
                    TitleItem.lDuration = llDuration;
                    TitleItem.TitleNode = "DVD_Title";
                    TitleItem.IsItemSelected = false;
                    // Only the longest title found in the first pass starts selected.
                    if (iTitle == ilongestiTitle)
                        TitleItem.IsItemSelected = true;

                    listBox.Items.Add(TitleItem);


                    pStreamsInfo.GetNumberOfChapters(out chapterCount);

                    for (uint chapter = 0; chapter < chapterCount; chapter++)
                    {
                        HDX4MediaRevealLib.MR_CHAPTER_DESCRIPTION chapterdescription = new MR_CHAPTER_DESCRIPTION();
                        pStreamsInfo.GetChaptersInfo(chapter, out chapterdescription);

                        ucInputDVDChapter ChapterItem = new ucInputDVDChapter();

                        // The chapter label extends the title label with a backslash and a 1-based
                        // chapter number, for example "Movies Title 2\Chapter 3".
                        ChapterItem.FileName = sDrive + "\u2002" + TranslationManager.Instance.GetString(@"general_DVDMenu_Title") + "\u2002" + (iTitle + 1) + @"\" + TranslationManager.Instance.GetString(@"general_DVDMenu_Chapter") + "\u2002" + (chapter + 1);
                        ChapterItem.FileLink = folder;

                        sTime = "";
                        if (chapterdescription.llDuration > 0)
                        {
                            // The chapter length in ticks is cut to whole seconds for display
                            // only, while lDuration below keeps the ticks.
                            long llchapteDiration = (long)chapterdescription.llDuration / TimeSpan.TicksPerSecond;

                            int total_seconds = (int)llchapteDiration;
                            int iMins = total_seconds / 60;
                            total_seconds %= 60;
                            int iHours = iMins / 60;
                            iMins %= 60;

                            string t = System.String.Format("{0:00}", iHours);
                            string a = System.String.Format("{0:00}", iMins);
                            string b = System.String.Format("{0:00}", total_seconds);

                            string[] list = new string[5];

                            list[0] = t;
                            list[1] = ":";
                            list[2] = a;
                            list[3] = ":";
                            list[4] = b;

                            string sTemp = String.Concat(list);
                            sTime = sTemp.ToString();
                        }

                        ChapterItem.FileDuration = sTime;

                        ChapterItem.iTitle = iTitle;
                        ChapterItem.iNumberOfChapters = 0;
                        ChapterItem.iChapter = (int)chapter;
                        ChapterItem.IsItemSelected = true;
                        ChapterItem.ColLanguages = colLanguages;
                        ChapterItem.ColSubpictures = colSubpictures;
                        ChapterItem.iSelectedLanguage = ispdifTrate;

                        ChapterItem.ColLanguageIDs = colLanguageIDs;
                        ChapterItem.ColSubpictureIDs = colSubpictureIDs;
                        ChapterItem.FileScreensize = sScreenSize;
                        ChapterItem.FileFramerate = sfFramerate;
                        // Start time and length stay in raw ticks, so each chapter can be located
                        // within its title.
                        ChapterItem.lStartTime = chapterdescription.llStartTime;
                        ChapterItem.lDuration = chapterdescription.llDuration;

                        ChapterItem.IsItemSelected = false;
                        // Chapter items start collapsed, so only the title rows show at first.
                        ChapterItem.VisibilityState = Visibility.Collapsed;

                        listBox.Items.Add(ChapterItem);
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message);
            }
            return;
        }
        #endregion AnalyzeAudioDVD

        #region getTag

        /// <summary>
        /// The file's own title tag, read as ucInputList reads tags; null when it has none or cannot be read.
        /// </summary>
        public string getTag(string inputfile)
        {
            try
            {
                // TagLib chooses a reader for the file's format, and the using block disposes the
                // file once Title is read, so no file handle stays open after the method returns.
                using (TagLib.File file = TagLib.File.Create(inputfile))
                    return file.Tag.Title;
            }
            catch
            {
                return null;
            }
        }

        #endregion getTag
        #endregion public methods
    }
}
