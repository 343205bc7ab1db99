/*
 * Wraps a COM media converter so that callers can queue conversion jobs for video files, DVD
 * titles, audio files and DVD audio, then start or stop the whole batch. The constructor forwards
 * the converter's start, stop, progress and error callbacks to this class's own events. Progress
 * callbacks also update the public current-file and current-index fields, and errors set
 * bErrorConvert. Each Add method picks a unique output name and builds a job. Simple jobs are
 * queued directly; jobs with a video filter chain are serialized to XML and queued that way. Run
 * then converts everything queued, and Abort requests a stop and raises the abort flag.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using HDX4MediaConverter2;
using System.Windows.Threading;
using Ralbevel.ApplicationUtils;
using CLSCTX = FreeTunes4.CLSCTX;

namespace MediaConverterWrapper {
    #region CHDX4MediaConverterImpl
    public partial class MediaConverter {
        /// <summary>
        /// With PreserveSig = false, the interop layer turns a failing HRESULT from ole32 into an
        /// exception, and the returned pointer becomes the method's return value, marshalled as a
        /// COM interface of the requested riid.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, CLSCTX dwClsContext, IntPtr pvReserved, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// The single converter instance behind this wrapper. Every Add method queues onto it, and
        /// Run and Abort drive it, so all jobs added between two Run calls form one batch.
        /// </summary>
        private CHDX4MediaConverterImpl m_encoder;
        /// <summary>
        /// Set by Abort and cleared by Run. The wrapper does not read it itself; it is exposed for
        /// callers to inspect.
        /// </summary>
        public bool bAbortConvert = false;
        /// <summary>
        /// Cleared at the start of Run and set whenever an error is reported, either by the
        /// converter's OnError callback or by InformOnMediaConverterError when EncRun throws.
        /// </summary>
        public bool bErrorConvert = false;
        /// <summary>
        /// Holds the source file name from the most recent progress callback and stays empty until
        /// the first one arrives.
        /// </summary>
        public string sCurrentInputFile = "";
        /// <summary>
        /// Holds the job number from the most recent progress callback and stays -1 until the first
        /// one arrives.
        /// </summary>
        public int iCurrentConvertIndex = -1;

        /// <summary>
        /// Creates the converter and wires its four callbacks to this class's events, so
        /// subscribers never talk to the COM object directly.
        /// </summary>
        public MediaConverter()
        {
            m_encoder = new CHDX4MediaConverterImplClass();

            // Add callback interfaces for events

            OnMediaConverterStart += delegate { };
            // These no-op subscriptions, together with the Start one just above, give each event
            // at least one handler. That lets the forwarding delegates below invoke the events
            // without a null check.
            OnMediaConverterStop += delegate { };
            OnMediaConverterProgress += delegate { };
            OnMediaConverterError += delegate { };

            // Start carries no details, so subscribers receive null instead of an EventArgs
            // instance.
            m_encoder.OnStart += delegate
            {
                OnMediaConverterStart(this, null);
            };

            // The converter's integer disposition is passed through unchanged inside
            // MediaConverterStopEventArgs.
            m_encoder.OnStop += delegate(int disposition)
            {
                OnMediaConverterStop(this, new MediaConverterStopEventArgs(disposition));
            };

            // The converter reports overall progress, per-job progress and per-segment progress
            // separately, together with file sizes and pass counters. All thirteen values are
            // copied into one MediaConverterProgressEventArgs in the same order.
            m_encoder.OnProgress += delegate(int jobsProgress,
                                            int jobProgress,
                                            int segmentProgress,
                                            int jobNumber,
                                            int jobsCount,
                                            long destFileSize,
                                            long fullDestSize,
                                            string destFileName,
                                            string sourceFileName,
                                            int isMediaFile,
                                            int isDVD,
                                            int passIndex,
                                            int totalPassNumber)
            {
                // The public fields are updated before the event is raised, so a handler reading
                // sCurrentInputFile or iCurrentConvertIndex sees this callback's values.
                sCurrentInputFile = sourceFileName;
                iCurrentConvertIndex = jobNumber;
                OnMediaConverterProgress(this, new MediaConverterProgressEventArgs(jobsProgress,
                                            jobProgress,
                                            segmentProgress,
                                            jobNumber,
                                            jobsCount,
                                            destFileSize,
                                            fullDestSize,
                                            destFileName,
                                            sourceFileName,
                                            isMediaFile,
                                            isDVD,
                                            passIndex,
                                            totalPassNumber));
            };

            // The flag is set after the handlers have run, so a handler reading bErrorConvert
            // during this event still sees its previous value.
            m_encoder.OnError += delegate(int iErrorCode, string sDescription)
            {
                OnMediaConverterError(this, new MediaConverterErrorEventArgs(iErrorCode, sDescription));
                bErrorConvert = true;
            };
        }

        #region event handlers, EventArgs

        #region event OnMediaConverterStart
        /// <summary>
        /// Raised only by the constructor's forwarding of the converter's OnStart; the helper below
        /// raises it with the same null arguments.
        /// </summary>
        public event MediaConverterStartEventHandler OnMediaConverterStart;
        /// <summary>
        /// Builds an EventArgs instance but, like the forwarding delegate, passes null to the
        /// handlers.
        /// </summary>
        private void InformOnMediaConverterStart()
        {

            MediaConverterStartEventArgs e;

            e = new MediaConverterStartEventArgs();

            if (OnMediaConverterStart != null)
            {
                //
                // Invokes the delegates. 
                //
                OnMediaConverterStart(this, null);
            }
        }
        #endregion

        #region event OnMediaConverterStop
        /// <summary>
        /// Raised when the converter stops, or by Run after EncRun throws, in which case the
        /// disposition is 0.
        /// </summary>
        public event MediaConverterStopEventHandler OnMediaConverterStop;
        /// <summary>
        /// Wraps the disposition in MediaConverterStopEventArgs when at least one handler is
        /// attached.
        /// </summary>
        private void InformOnMediaConverterStop(int disposition)
        {
            MediaConverterStopEventArgs e;

            if (OnMediaConverterStop != null)
            {
                //
                // Populate the event arguments.
                //
                e = new MediaConverterStopEventArgs(disposition);

                //
                // Invokes the delegates. 
                //
                OnMediaConverterStop(this, e);
            }
        }
        #endregion

        #region event OnMediaConverterProgress
        /// <summary>
        /// Raised for every progress callback from the converter, after the current-file fields
        /// have been updated.
        /// </summary>
        public event MediaConverterProgressEventHandler OnMediaConverterProgress;
        /// <summary>
        /// Passes its thirteen arguments positionally to the MediaConverterProgressEventArgs
        /// constructor, so each value lands in the slot matching its position, whatever the
        /// parameter is called here.
        /// </summary>
        private void InformOnMediaConverterProgress(int jobProgress,
                                                    int totalJobProgress,
                                                    int jobsProcessed,
                                                    int totalJobsProcessed,
                                                    int processingTime,
                                                    long expectedFilesize,
                                                    long currentFilesize,
                                                    string currentInputFile,
                                                    string currentOutputFile,
                                                    int currentConvertIndex,
                                                    int beginTimestamp,
                                                    int endTimestamp,
                                                    int rate)
        {
            MediaConverterProgressEventArgs e;

            if (OnMediaConverterProgress != null)
            {
                //
                // Populate the event arguments.
                //
                e = new MediaConverterProgressEventArgs(jobProgress,
                                                        totalJobProgress,
                                                        jobsProcessed,
                                                        totalJobsProcessed,
                                                        processingTime,
                                                        expectedFilesize,
                                                        currentFilesize,
                                                        currentInputFile,
                                                        currentOutputFile,
                                                        currentConvertIndex,
                                                        beginTimestamp,
                                                        endTimestamp,
                                                        rate);
                //
                // Invokes the delegates. 
                //
                OnMediaConverterProgress(this, e);
            }
        }
        #endregion

        #region event OnMediaConverterError
        /// <summary>
        /// Raised for converter errors and for exceptions thrown by EncRun inside Run.
        /// </summary>
        public event MediaConverterErrorEventHandler OnMediaConverterError;
        /// <summary>
        /// Sets the error flag before notifying, so handlers see bErrorConvert already true. Run
        /// uses this to report an EncRun exception as error code 0.
        /// </summary>
        private void InformOnMediaConverterError(int iErrorCode, string sDescription)
        {
            MediaConverterErrorEventArgs e;

            bErrorConvert = true;

            if (OnMediaConverterError != null)
            {
                //
                // Populate the event arguments.
                //
                e = new MediaConverterErrorEventArgs(iErrorCode, sDescription);

                //
                // Invokes the delegates. 
                //
                OnMediaConverterError(this, e);
            }
        }
        #endregion
        #endregion

        #region public functions

        /// <summary>
        /// Queues one video file conversion and chooses between three job shapes. With neither
        /// enhancement nor 2D-to-3D, a plain job is queued through AddJob. With 2D-to-3D, a neutral
        /// enhancement filter is followed by the 3D filter. With enhancement only, enhancement is
        /// followed by optional stabilization and rotation. Both filter shapes are queued as XML.
        /// </summary>
        public void AddVideoFile(string inputfile,     // absolute filepath to input media file (example:E:\tmp.flv)
                          string filename,      // filename exclusive extension and counter
                          string outputpath,      // output path (example:E:\file_converter_output\tmp)
                          string fileextension,
                          string profilestring,
                          double cutstart,
                          double cutstop,
                          bool bEnhance, int iEnhanceLevel, bool bAutoColor,
                          int iAngle,
                          int iStabilizeLevel, int iStabPass, string sStabID,
                          bool b2Dto3D, int i3DMode, bool b3DFlip, int i3DBrightness, int i3DDepth, int i3DFrames, bool b3DNoFlow)
        {
            // The output name is chosen here and is not reserved, so two jobs queued before either
            // writes its file can still pick the same name.
            string jobfilename;

            // create output filename
            jobfilename = Path.Combine(outputpath, filename + fileextension);
            var fi = new FileInfo(jobfilename);
            // Appends an increasing counter until no file by that name exists. For example, with
            // E:\out, "clip" and ".mp4", it tries clip.mp4, then clip_1.mp4, then clip_2.mp4.
            int i = 0;
            while (fi.Exists)
            {
                i++;
                jobfilename = Path.Combine(outputpath, filename + "_" + i + fileextension);
                fi = new FileInfo(jobfilename);
            }

            // The default range of 0 to -1 is passed through unchanged when no valid cut is given.
            // A cut replaces it only when cutstop is positive and after cutstart; for example, 10
            // and 25 select 10 to 25, while 30 and 20 leave the default.
            double partstart = 0;
            double partstop = -1;
            if (cutstop > 0 && cutstop - cutstart > 0)
            {
                partstart = cutstart;
                partstop = cutstop;
            }

            // Stabilization and rotation exist only in the final branch, which runs only when
            // bEnhance is true and b2Dto3D is false. With bEnhance false and iAngle 90, this plain
            // job is built and no rotation is applied. When both flags are true, the 3D branch
            // wins.
            if (!bEnhance && !b2Dto3D)
            {
                #region SINGLE FILE JOB
                // instantiate a media converter job
                CHDX4MediaConverterJobImpl encoderjob = new CHDX4MediaConverterJobImplClass();
                // The profile is set before the job is created from the input file and the
                // selected range.
                encoderjob.SetProfile(profilestring);
                encoderjob.CreateFileJob(jobfilename, inputfile, partstart, partstop);

                // Set the audio & videostream to use - default 0
                encoderjob.AddVideoStream(0, 0);
                encoderjob.AddAudioStream(0, 0);

                // Queue the job to be converted.
                try
                {
                    // Exceptions from AddJob are swallowed, so a rejected plain job is not queued
                    // and the caller gets no signal. The XML branches below do not catch
                    // exceptions.
                    m_encoder.AddJob(encoderjob);
                }
                catch (Exception)
                {
                }
                #endregion
            }
            else if (b2Dto3D)
            {
                #region 2DTO3D
                // instantiate a media converter job
                var job_2d = (IHDX4MediaConverterJob2)new CHDX4MediaConverterJob2ImplClass();
                // A second-generation job object is used here because only this interface accepts
                // a processor with filters on a stream.
                job_2d.CreateFileJob(inputfile);
                job_2d.LoadProfile(profilestring);
                job_2d.SetTargetFileName(jobfilename);
                job_2d.SelectPart(partstart, partstop);

                // One video processor collects the filters; they are applied in the order they are
                // added, here neutral enhancement and then 3D.
                IHDX4MediaConverterProcessorManager manager = new HDX4MediaConverterProcessorManagerClass();
                IHDX4MediaConverterProcessorJob job;
                manager.CreateProcessor(EBEProcessingStreamType.EBEProcessingStreamType_Video, out job);
                string filtername, filterdesc;

                //Enhancement with neutral settings
                IHDX4MediaConverterFilter filterEnhancement;
                IHDX4MediaConverterFiltersSettingsZones filterzonesEnhancement;
                IHDX4MCFVideoEnhancerSettings filtersettingsEnhancement;
                IHDX4MediaConverterFiltersSettings filtersettingsEnhancement_Dummy;
                EBEProcessingFilterType ebefiltertypeEnhancement;
                EBEProcessingFilterType ebefiltertypeEnhancement_Dummy;

                manager.CreateFilter(EBEProcessingFilterType.EBEFT_VideoEnhancement, out filterEnhancement);
                // The description outputs are required by the call signature and are not used
                // afterwards.
                filterEnhancement.GetDescription(out filtername, out filterdesc, out ebefiltertypeEnhancement);
                filterEnhancement.GetSettingsZones(out filterzonesEnhancement);
                // Adds one zone from 0 to 0 and returns its settings object, which is then read
                // back for its type and cast to the enhancer settings interface. If the object
                // does not implement that interface, the cast throws InvalidCastException.
                filterzonesEnhancement.AddZone(0, 0, out filtersettingsEnhancement_Dummy);
                filtersettingsEnhancement_Dummy.GetID(out ebefiltertypeEnhancement_Dummy);
                filtersettingsEnhancement = (IHDX4MCFVideoEnhancerSettings)filtersettingsEnhancement_Dummy;
                // Auto colour off and strength 0 leave the picture unchanged in this branch,
                // whatever bEnhance, iEnhanceLevel or bAutoColor say.
                filtersettingsEnhancement.SetAutoColorBalance(false);
                filtersettingsEnhancement.SetEnhancementStrength(0);
                job.AddFilter(filterEnhancement);

                //Add 3D Process
                IHDX4MediaConverterFilter filter;
                IHDX4MediaConverterFiltersSettingsZones filterzones;
                IHDX4MCFVideo3DSettings filtersettings;
                IHDX4MediaConverterFiltersSettings filtersettings_Dummy;
                EBEProcessingFilterType ebefiltertype;
                EBEProcessingFilterType ebefiltertype_Dummy;

                // Built through the same sequence as the enhancement filter (create, describe, one
                // zone, cast), this time to the 3D settings interface.
                manager.CreateFilter(EBEProcessingFilterType.EBEFT_Video3DProcessor, out filter);
                filter.GetDescription(out filtername, out filterdesc, out ebefiltertype);
                filter.GetSettingsZones(out filterzones);
                filterzones.AddZone(0, 0, out filtersettings_Dummy);
                filtersettings_Dummy.GetID(out ebefiltertype_Dummy);
                filtersettings = (IHDX4MCFVideo3DSettings)filtersettings_Dummy;
                // The integer mode is cast straight to the 3D mode enum, so the caller must pass a
                // value that the enum defines.
                filtersettings.Set3DMode((EBEPF3DMode)i3DMode);
                filtersettings.SetFlip(b3DFlip);
                filtersettings.SetBrightness(i3DBrightness);
                filtersettings.SetDepthEffect(i3DDepth);
                filtersettings.SetFrameOffset(i3DFrames);
                // Feature count starts at 64 and is reset to 0 if any later condition holds:
                // b3DNoFlow, a frame offset above 1, or a depth outside -10 to 10. For example,
                // depth 12 with frames 1 ends at 0, while depth 5 with frames 1 and flow enabled
                // stays 64.
                filtersettings.SetFeatureCount(64);
                if (b3DNoFlow) filtersettings.SetFeatureCount(0);
                if (i3DFrames > 1) filtersettings.SetFeatureCount(0);
                if (i3DDepth < -10 || i3DDepth > 10) filtersettings.SetFeatureCount(0);
                job.AddFilter(filter);

                // Associate a processor-job "boinar" with the encoder job.
                job_2d.AddVideoStream((uint)0, EBEStreamIDType.EBEST_Default, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, job);
                job_2d.AddAudioStream((uint)0, EBEStreamIDType.EBEST_Default, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, null);

                // Queue the job to be converted.
                string sXmlString;
                // The finished job is serialized to an XML string and queued with AddJobXML rather
                // than AddJob.
                job_2d.Get(out sXmlString);
                m_encoder.AddJobXML(sXmlString);
                #endregion
            }
            else
            {
                #region FILTERS
                // Filter branch, reached only when bEnhance is true and b2Dto3D is false. The job
                // setup is the same as in the 3D branch.
                var encoderjob2 = (IHDX4MediaConverterJob2)new CHDX4MediaConverterJob2ImplClass();
                encoderjob2.CreateFileJob(inputfile);
                encoderjob2.LoadProfile(profilestring);
                encoderjob2.SetTargetFileName(jobfilename);
                encoderjob2.SelectPart(partstart, partstop);

                IHDX4MediaConverterProcessorManager manager = new HDX4MediaConverterProcessorManagerClass();
                IHDX4MediaConverterProcessorJob job;
                manager.CreateProcessor(EBEProcessingStreamType.EBEProcessingStreamType_Video, out job);
                string filtername, filterdesc;

                //Enhancement
                IHDX4MediaConverterFilter filterEnhancement;
                IHDX4MediaConverterFiltersSettingsZones filterzonesEnhancement;
                IHDX4MCFVideoEnhancerSettings filtersettingsEnhancement;
                IHDX4MediaConverterFiltersSettings filtersettingsEnhancement_Dummy;
                EBEProcessingFilterType ebefiltertypeEnhancement;
                EBEProcessingFilterType ebefiltertypeEnhancement_Dummy;

                manager.CreateFilter(EBEProcessingFilterType.EBEFT_VideoEnhancement, out filterEnhancement);
                filterEnhancement.GetDescription(out filtername, out filterdesc, out ebefiltertypeEnhancement);
                filterEnhancement.GetSettingsZones(out filterzonesEnhancement);
                filterzonesEnhancement.AddZone(0, 0, out filtersettingsEnhancement_Dummy);
                filtersettingsEnhancement_Dummy.GetID(out ebefiltertypeEnhancement_Dummy);
                filtersettingsEnhancement = (IHDX4MCFVideoEnhancerSettings)filtersettingsEnhancement_Dummy;
                filtersettingsEnhancement.SetAutoColorBalance(bAutoColor);
                filtersettingsEnhancement.SetEnhancementStrength((uint)iEnhanceLevel);
                // Since bEnhance is already true here, the values finally applied depend on
                // iStabPass. Stabilization pass 1 forces a neutral enhancement (strength 0, no
                // auto colour); any other pass keeps the caller's level and colour setting.
                if (bEnhance && iStabPass != 1)
                {
                    filtersettingsEnhancement.SetAutoColorBalance(bAutoColor);
                    filtersettingsEnhancement.SetEnhancementStrength((uint)iEnhanceLevel);
                }
                else
                {
                    filtersettingsEnhancement.SetAutoColorBalance(false);
                    filtersettingsEnhancement.SetEnhancementStrength(0);
                }
                job.AddFilter(filterEnhancement);

                //Stabilize
                if (iStabilizeLevel > 0)
                {
                    IHDX4MediaConverterFilter filterStabilize;
                    IHDX4MediaConverterFiltersSettingsZones filterzonesStabilize;
                    IHDX4MCFVideoStabilisationSettings filtersettingsStabilize;
                    IHDX4MediaConverterFiltersSettings filtersettingsStabilize_Dummy;
                    EBEProcessingFilterType ebefiltertypeStabilize;
                    EBEProcessingFilterType ebefiltertypeStabilize_Dummy;

                    manager.CreateFilter(EBEProcessingFilterType.EBEFT_VideoStabilization, out filterStabilize);
                    filterStabilize.GetDescription(out filtername, out filterdesc, out ebefiltertypeStabilize);
                    filterStabilize.GetSettingsZones(out filterzonesStabilize);
                    filterzonesStabilize.AddZone(0, 0, out filtersettingsStabilize_Dummy);
                    filtersettingsStabilize_Dummy.GetID(out ebefiltertypeStabilize_Dummy);
                    filtersettingsStabilize = (IHDX4MCFVideoStabilisationSettings)filtersettingsStabilize_Dummy;
                    // Pass 1 and pass 2 set the second-pass flag explicitly; any other iStabPass
                    // value leaves the filter's own default in place.
                    if (iStabPass == 1)
                    {
                        filtersettingsStabilize.SetSecondPass(false);
                    }
                    if (iStabPass == 2)
                    {
                        filtersettingsStabilize.SetSecondPass(true);
                    }
                    filtersettingsStabilize.SetStabMode(EBEPFStabilisationMode.EBEPFSM_MotionDetection);
                    // The level is shifted down by one before the enum cast, so level 1 maps to
                    // enum value 0 and level 3 to value 2.
                    filtersettingsStabilize.SetLopassStrength((EBEPFStabilisationStrength)(iStabilizeLevel - 1));
                    filtersettingsStabilize.SetFeatureCount(128);
                    filtersettingsStabilize.SetDrawMotion(false);
                    filtersettingsStabilize.SetResize(true);

                    // Combining with an empty string returns the application data path itself.
                    // When sStabID is given, a subfolder of that name is used, which gives
                    // separate passes a shared folder keyed by that ID.
                    string sStabPath = Path.Combine(AppHelper.Instance.ApplicationDataPath, "");
                    if (sStabID != null) { sStabPath = Path.Combine(sStabPath, sStabID); }
                    DirectoryInfo di = new DirectoryInfo(sStabPath);
                    // Failures to create the folder are ignored, and the path is handed to the
                    // filter whether or not it exists.
                    try { if (!di.Exists) di.Create(); } catch { }
                    filtersettingsStabilize.SetTempPath(sStabPath);

                    job.AddFilter(filterStabilize);
                }

                //Rotate/Flip
                if (iAngle != 0 && iStabPass != 1)
                {
                    IHDX4MediaConverterFilter filterRotator;
                    IHDX4MediaConverterFiltersSettingsZones filterzonesRotator;
                    IHDX4MCFVideoRotarorSettings filtersettingsRotator;
                    IHDX4MediaConverterFiltersSettings filtersettingsRotator_Dummy;
                    EBEProcessingFilterType ebefiltertypeRotator;
                    EBEProcessingFilterType ebefiltertypeRotator_Dummy;

                    manager.CreateFilter(EBEProcessingFilterType.EBEFT_VideoRotator, out filterRotator);
                    filterRotator.GetDescription(out filtername, out filterdesc, out ebefiltertypeRotator);
                    filterRotator.GetSettingsZones(out filterzonesRotator);
                    filterzonesRotator.AddZone(0, 0, out filtersettingsRotator_Dummy);
                    filtersettingsRotator_Dummy.GetID(out ebefiltertypeRotator_Dummy);
                    filtersettingsRotator = (IHDX4MCFVideoRotarorSettings)filtersettingsRotator_Dummy;
                    // Negative angles map to the matching positive rotation, so -90 uses Rotate270
                    // and -270 uses Rotate90. Any other nonzero angle, such as 45, still adds the
                    // rotator but sets no mode.
                    if (iAngle == 90) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate90, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == 180) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate180, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == 270) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate270, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == -90) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate270, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == -180) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate180, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == -270) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate90, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    job.AddFilter(filterRotator);
                }

                // Associate a processor-job "boinar" with the encoder job.
                encoderjob2.AddVideoStream((uint)0, EBEStreamIDType.EBEST_Default, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, job);
                // On stabilization pass 1 only the video stream is added, so the audio stream is
                // left out of that job.
                if (iStabPass != 1)
                    encoderjob2.AddAudioStream((uint)0, EBEStreamIDType.EBEST_Default, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, null);

                // Queue the job to be converted.
                string sXmlString;
                encoderjob2.Get(out sXmlString);
                m_encoder.AddJobXML(sXmlString);
                #endregion
            }
        }

        /// <summary>
        /// Queues a conversion of one DVD title. Compared with AddVideoFile, it differs in three
        /// ways: the default range is start to stop, audio and subpicture streams are chosen by
        /// index, and plain jobs are created with CreateDVDJob. A negative langIndex or subpicIndex
        /// leaves that stream out.
        /// </summary>
        public void AddVideoDVD(string inputpath,      //dvd input path
                         int title,           //title no in input dvd
                         string outputpath,      // output path (example:E:\file_converter_output\tmp)
                         double start, double stop, //time
                         int langIndex, int subpicIndex, //language / subtitle
                         string filename,       //filename
                         string fileextension,
                         string profilestring, //profile
                         double cutstart, double cutstop,
                         bool bEnhance, int iEnhanceLevel, bool bAutoColor,
                         int iAngle,
                         int iStabilizeLevel, int iStabPass, string sStabID,
                         bool b2Dto3D, int i3DMode, bool b3DFlip, int i3DBrightness, int i3DDepth, int i3DFrames, bool b3DNoFlow)
        {
            string jobfilename;
            // Picks a free output name with the same counter scheme as AddVideoFile: name, then
            // name_1, name_2, and so on.
            jobfilename = Path.Combine(outputpath, filename + fileextension);
            var fi = new FileInfo(jobfilename);
            int i = 0;
            while (fi.Exists)
            {
                i++;
                jobfilename = Path.Combine(outputpath, filename + "_" + i + fileextension);
                fi = new FileInfo(jobfilename);
            }

            // Here the default range is the caller's start and stop rather than 0 to -1. A valid
            // cut (cutstop positive and after cutstart) still overrides them.
            double partstart = start;
            double partstop = stop;
            if (cutstop > 0 && cutstop - cutstart > 0)
            {
                partstart = cutstart;
                partstop = cutstop;
            }

            // The branch choice is the same as in AddVideoFile: plain job, 3D chain, or filter
            // chain, with b2Dto3D taking precedence.
            if (!bEnhance && !b2Dto3D)
            {
                CHDX4MediaConverterJobImpl encoderjob = new CHDX4MediaConverterJobImplClass();
                encoderjob.SetProfile(profilestring);
                encoderjob.CreateDVDJob(jobfilename, inputpath, title, partstart, partstop);

                // Set the video- and audio-streams to use - default 
                encoderjob.AddVideoStream(0, 0);
                // Negative indexes skip the stream, so -1 for both produces a job with video only.
                if (langIndex >= 0) encoderjob.AddAudioStream(langIndex, 0);
                if (subpicIndex >= 0) encoderjob.AddSubpictureStream(subpicIndex, 0);

                // Queue the job to be converted.
                try
                {
                    // Exceptions from AddJob are swallowed here too, so a failing DVD job is not
                    // queued and nothing reports it.
                    m_encoder.AddJob(encoderjob);
                }
                catch (Exception)
                {
                }
            }
            else if (b2Dto3D)
            {
                // Instantiate and prepare the dvd job.
                var encoderjob2 = (IHDX4MediaConverterJob2)new CHDX4MediaConverterJob2ImplClass();
                // The title number is passed to CreateDVDJob here, and the range is applied
                // separately through SelectPart.
                encoderjob2.CreateDVDJob(inputpath, title);
                encoderjob2.LoadProfile(profilestring);
                encoderjob2.SetTargetFileName(jobfilename);
                encoderjob2.SelectPart(partstart, partstop);

                IHDX4MediaConverterProcessorManager manager = new HDX4MediaConverterProcessorManagerClass();
                IHDX4MediaConverterProcessorJob job;
                manager.CreateProcessor(EBEProcessingStreamType.EBEProcessingStreamType_Video, out job);
                string filtername, filterdesc;

                //Enhancement with neutral settings
                IHDX4MediaConverterFilter filterEnhancement;
                IHDX4MediaConverterFiltersSettingsZones filterzonesEnhancement;
                IHDX4MCFVideoEnhancerSettings filtersettingsEnhancement;
                IHDX4MediaConverterFiltersSettings filtersettingsEnhancement_Dummy;
                EBEProcessingFilterType ebefiltertypeEnhancement;
                EBEProcessingFilterType ebefiltertypeEnhancement_Dummy;

                manager.CreateFilter(EBEProcessingFilterType.EBEFT_VideoEnhancement, out filterEnhancement);
                filterEnhancement.GetDescription(out filtername, out filterdesc, out ebefiltertypeEnhancement);
                filterEnhancement.GetSettingsZones(out filterzonesEnhancement);
                filterzonesEnhancement.AddZone(0, 0, out filtersettingsEnhancement_Dummy);
                filtersettingsEnhancement_Dummy.GetID(out ebefiltertypeEnhancement_Dummy);
                filtersettingsEnhancement = (IHDX4MCFVideoEnhancerSettings)filtersettingsEnhancement_Dummy;
                filtersettingsEnhancement.SetAutoColorBalance(false);
                filtersettingsEnhancement.SetEnhancementStrength(0);
                job.AddFilter(filterEnhancement);

                //Add 3D Process
                IHDX4MediaConverterFilter filter;
                IHDX4MediaConverterFiltersSettingsZones filterzones;
                IHDX4MCFVideo3DSettings filtersettings;
                IHDX4MediaConverterFiltersSettings filtersettings_Dummy;
                EBEProcessingFilterType ebefiltertype;
                EBEProcessingFilterType ebefiltertype_Dummy;

                manager.CreateFilter(EBEProcessingFilterType.EBEFT_Video3DProcessor, out filter);
                filter.GetDescription(out filtername, out filterdesc, out ebefiltertype);
                filter.GetSettingsZones(out filterzones);
                filterzones.AddZone(0, 0, out filtersettings_Dummy);
                filtersettings_Dummy.GetID(out ebefiltertype_Dummy);
                filtersettings = (IHDX4MCFVideo3DSettings)filtersettings_Dummy;
                filtersettings.Set3DMode((EBEPF3DMode)i3DMode);
                filtersettings.SetFlip(b3DFlip);
                filtersettings.SetBrightness(i3DBrightness);
                filtersettings.SetDepthEffect(i3DDepth);
                filtersettings.SetFrameOffset(i3DFrames);
                filtersettings.SetFeatureCount(64);
                if (b3DNoFlow) filtersettings.SetFeatureCount(0);
                if (i3DFrames > 1) filtersettings.SetFeatureCount(0);
                if (i3DDepth < -10 || i3DDepth > 10) filtersettings.SetFeatureCount(0);
                job.AddFilter(filter);

                // Associate a processor-job "boinar" with the encoder job.
                encoderjob2.AddVideoStream((uint)0, EBEStreamIDType.EBEST_Default, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, job);
                // Audio and subpicture streams are picked with EBEST_Index and the caller's index,
                // unlike video, which uses the default stream ID type.
                if (langIndex >= 0) encoderjob2.AddAudioStream((uint)langIndex, EBEStreamIDType.EBEST_Index, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, null);
                if (subpicIndex >= 0) encoderjob2.AddSubpictureStream((uint)subpicIndex, EBEStreamIDType.EBEST_Index, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, null);

                // Queue the job to be converted.
                string sXmlString;
                encoderjob2.Get(out sXmlString);
                m_encoder.AddJobXML(sXmlString);
            }
            else
            {
                // Instantiate and prepare the dvd job.
                var encoderjob2 = (IHDX4MediaConverterJob2)new CHDX4MediaConverterJob2ImplClass();
                // Filter chain for a DVD title, reached only with enhancement on and 2D-to-3D off.
                // It matches the file version except for how streams are selected.
                encoderjob2.CreateDVDJob(inputpath, title);
                encoderjob2.LoadProfile(profilestring);
                encoderjob2.SetTargetFileName(jobfilename);
                encoderjob2.SelectPart(partstart, partstop);

                IHDX4MediaConverterProcessorManager manager = new HDX4MediaConverterProcessorManagerClass();
                IHDX4MediaConverterProcessorJob job;
                manager.CreateProcessor(EBEProcessingStreamType.EBEProcessingStreamType_Video, out job);
                string filtername, filterdesc;

                //Enhancement
                IHDX4MediaConverterFilter filterEnhancement;
                IHDX4MediaConverterFiltersSettingsZones filterzonesEnhancement;
                IHDX4MCFVideoEnhancerSettings filtersettingsEnhancement;
                IHDX4MediaConverterFiltersSettings filtersettingsEnhancement_Dummy;
                EBEProcessingFilterType ebefiltertypeEnhancement;
                EBEProcessingFilterType ebefiltertypeEnhancement_Dummy;

                manager.CreateFilter(EBEProcessingFilterType.EBEFT_VideoEnhancement, out filterEnhancement);
                filterEnhancement.GetDescription(out filtername, out filterdesc, out ebefiltertypeEnhancement);
                filterEnhancement.GetSettingsZones(out filterzonesEnhancement);
                filterzonesEnhancement.AddZone(0, 0, out filtersettingsEnhancement_Dummy);
                filtersettingsEnhancement_Dummy.GetID(out ebefiltertypeEnhancement_Dummy);
                filtersettingsEnhancement = (IHDX4MCFVideoEnhancerSettings)filtersettingsEnhancement_Dummy;
                filtersettingsEnhancement.SetAutoColorBalance(bAutoColor);
                filtersettingsEnhancement.SetEnhancementStrength((uint)iEnhanceLevel);
                // As in AddVideoFile, stabilization pass 1 gets a neutral enhancement; other
                // passes use the caller's strength and colour setting.
                if (bEnhance && iStabPass != 1)
                {
                    filtersettingsEnhancement.SetAutoColorBalance(bAutoColor);
                    filtersettingsEnhancement.SetEnhancementStrength((uint)iEnhanceLevel);
                }
                else
                {
                    filtersettingsEnhancement.SetAutoColorBalance(false);
                    filtersettingsEnhancement.SetEnhancementStrength(0);
                }
                job.AddFilter(filterEnhancement);

                //Stabilize
                if (iStabilizeLevel > 0)
                {
                    IHDX4MediaConverterFilter filterStabilize;
                    IHDX4MediaConverterFiltersSettingsZones filterzonesStabilize;
                    IHDX4MCFVideoStabilisationSettings filtersettingsStabilize;
                    IHDX4MediaConverterFiltersSettings filtersettingsStabilize_Dummy;
                    EBEProcessingFilterType ebefiltertypeStabilize;
                    EBEProcessingFilterType ebefiltertypeStabilize_Dummy;

                    manager.CreateFilter(EBEProcessingFilterType.EBEFT_VideoStabilization, out filterStabilize);
                    filterStabilize.GetDescription(out filtername, out filterdesc, out ebefiltertypeStabilize);
                    filterStabilize.GetSettingsZones(out filterzonesStabilize);
                    filterzonesStabilize.AddZone(0, 0, out filtersettingsStabilize_Dummy);
                    filtersettingsStabilize_Dummy.GetID(out ebefiltertypeStabilize_Dummy);
                    filtersettingsStabilize = (IHDX4MCFVideoStabilisationSettings)filtersettingsStabilize_Dummy;
                    if (iStabPass == 1)
                    {
                        filtersettingsStabilize.SetSecondPass(false);
                    }
                    if (iStabPass == 2)
                    {
                        filtersettingsStabilize.SetSecondPass(true);
                    }
                    filtersettingsStabilize.SetStabMode(EBEPFStabilisationMode.EBEPFSM_MotionDetection);
                    // The level is cast after subtracting one, so level 2 becomes enum value 1.
                    filtersettingsStabilize.SetLopassStrength((EBEPFStabilisationStrength)(iStabilizeLevel - 1));
                    filtersettingsStabilize.SetFeatureCount(128);
                    filtersettingsStabilize.SetDrawMotion(false);
                    filtersettingsStabilize.SetResize(true);

                    // Uses the application data folder, or its sStabID subfolder, for
                    // stabilization data. Folder creation errors are ignored.
                    string sStabPath = Path.Combine(AppHelper.Instance.ApplicationDataPath, "");
                    if (sStabID != null) { sStabPath = Path.Combine(sStabPath, sStabID); }
                    DirectoryInfo di = new DirectoryInfo(sStabPath);
                    try { if (!di.Exists) di.Create(); } catch { }
                    filtersettingsStabilize.SetTempPath(sStabPath);

                    job.AddFilter(filterStabilize);
                }

                //Rotate/Flip
                if (iAngle != 0 && iStabPass != 1)
                {
                    IHDX4MediaConverterFilter filterRotator;
                    IHDX4MediaConverterFiltersSettingsZones filterzonesRotator;
                    IHDX4MCFVideoRotarorSettings filtersettingsRotator;
                    IHDX4MediaConverterFiltersSettings filtersettingsRotator_Dummy;
                    EBEProcessingFilterType ebefiltertypeRotator;
                    EBEProcessingFilterType ebefiltertypeRotator_Dummy;

                    manager.CreateFilter(EBEProcessingFilterType.EBEFT_VideoRotator, out filterRotator);
                    filterRotator.GetDescription(out filtername, out filterdesc, out ebefiltertypeRotator);
                    filterRotator.GetSettingsZones(out filterzonesRotator);
                    filterzonesRotator.AddZone(0, 0, out filtersettingsRotator_Dummy);
                    filtersettingsRotator_Dummy.GetID(out ebefiltertypeRotator_Dummy);
                    filtersettingsRotator = (IHDX4MCFVideoRotarorSettings)filtersettingsRotator_Dummy;
                    // The angle mapping is the same as for files: negative angles map to the
                    // opposite positive rotation, and any unlisted angle adds the rotator with no
                    // mode set.
                    if (iAngle == 90) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate90, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == 180) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate180, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == 270) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate270, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == -90) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate270, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == -180) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate180, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    if (iAngle == -270) { filtersettingsRotator.SetRotationMode(EBEPFRotationMode.EBEPFRM_Rotate90, EBEPFRotationPlacingMode.EBEPFRPM_InPlace); }
                    job.AddFilter(filterRotator);
                }

                // Associate a processor-job "boinar" with the encoder job.
                encoderjob2.AddVideoStream((uint)0, EBEStreamIDType.EBEST_Default, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, job);
                // On stabilization pass 1, both audio and subpictures are left out, so only the
                // filtered video stream goes into that job.
                if (iStabPass != 1)
                {
                    if (langIndex >= 0) encoderjob2.AddAudioStream((uint)langIndex, EBEStreamIDType.EBEST_Index, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, null);
                    if (subpicIndex >= 0) encoderjob2.AddSubpictureStream((uint)subpicIndex, EBEStreamIDType.EBEST_Index, EBEStreamEditingMode.EBESEM_ProcessSpecifiedStream, null);
                }

                // Queue the job to be converted.
                string sXmlString;
                encoderjob2.Get(out sXmlString);
                m_encoder.AddJobXML(sXmlString);
            }
        }

        /// <summary>
        /// Queues an audio-only conversion. It always uses the plain job type with audio stream 0
        /// and no video or filters. The metadata parameters are accepted but not passed to the job.
        /// </summary>
        public void AddAudioFile(string inputfile,     // absolute filepath to input media file (example:E:\tmp.flv)
                          string filename,      // filename exclusive extension and counter
                          string outputpath,      // output path (example:E:\file_converter_output\tmp)
                          string fileextension,
                          string profilestring, //profile
                          string metatitle, string metaartist, string metaalbum, string metacomment,
                          double cutstart, double cutstop)
        {
            string jobfilename;

            // Picks a free output name by appending _1, _2 and so on until no file with that name
            // exists.
            jobfilename = Path.Combine(outputpath, filename + fileextension);
            var fi = new FileInfo(jobfilename);
            int i = 0;
            while (fi.Exists)
            {
                i++;
                jobfilename = Path.Combine(outputpath, filename + "_" + i + fileextension);
                fi = new FileInfo(jobfilename);
            }

            // The default range is 0 to -1, replaced only by a valid cut where cutstop is positive
            // and after cutstart.
            double partstart = 0;
            double partstop = -1;
            if (cutstop > 0 && cutstop - cutstart > 0)
            {
                partstart = cutstart;
                partstop = cutstop;
            }

            // The profile is set first; the branch below then decides whether an audio CD job or a
            // file job is created.
            CHDX4MediaConverterJobImpl encoderjob = new CHDX4MediaConverterJobImplClass();
            encoderjob.SetProfile(profilestring);

            var fiInput = new FileInfo(inputfile);
            string sInputExtension = fiInput.Extension;
            if (sInputExtension.Contains(""))
            {
                // Audio cd track: read the track number from the file name.
                string sTrack = inputfile;
                sTrack = sTrack.Remove(0, sTrack.LastIndexOf("") + 5);
                sTrack = sTrack.Remove(sTrack.LastIndexOf("."));
                // Convert.ToInt32 in base 10 throws a FormatException if the remaining text is not
                // a number. The track number is passed to CreateAudioCDJob minus one, so track 3
                // becomes index 2.
                int iTrack = Convert.ToInt32(sTrack, 10);

                if (fileextension.Contains(""))
                    encoderjob.CreateAudioCDJob(jobfilename, inputfile, iTrack - 1, 0, 30);
                else
                    encoderjob.CreateAudioCDJob(jobfilename, inputfile, iTrack - 1, partstart, partstop);
            }
            else if (fileextension.Contains(""))
            {
                // This path ignores the cut and always requests the range 0 to 30.
                encoderjob.CreateFileJob(jobfilename, inputfile, 0, 30);
            }
            else
            {
                encoderjob.CreateFileJob(jobfilename, inputfile, partstart, partstop);
            }

            // Only the first audio stream of the input is converted.
            encoderjob.AddAudioStream(0, 0);

            // Queue the job to be converted.
            try
            {
                // Exceptions from AddJob are swallowed, so a failing audio job is silently not
                // queued.
                m_encoder.AddJob(encoderjob);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Queues audio extraction from a DVD title as a plain job. A negative langIndex or
        /// subpicIndex leaves that stream out, and no video stream is added.
        /// </summary>
        public void AddAudioDVD(string inputpath,      //dvd input path
                         int title,           //title no in input dvd
                         string outputpath,      // output path (example:E:\file_converter_output\tmp)
                         double start, double stop, //time
                         int langIndex, int subpicIndex, //language / subtitle
                         string filename,       //filename
                         string fileextension,
                         string profilestring, //profile
                         double cutstart, double cutstop)
        {
            string jobfilename;
            // Picks a free output name with the same _1, _2 counter scheme as the other Add
            // methods.
            jobfilename = Path.Combine(outputpath, filename + fileextension);
            var fi = new FileInfo(jobfilename);
            int i = 0;
            while (fi.Exists)
            {
                i++;
                jobfilename = Path.Combine(outputpath, filename + "_" + i + fileextension);
                fi = new FileInfo(jobfilename);
            }

            // Instantiate and prepare the single-file extraction job.
            CHDX4MediaConverterJobImpl encoderjob = new CHDX4MediaConverterJobImplClass();
            encoderjob.SetProfile(profilestring);

            // Defaults to the caller's start and stop, overridden by a valid cut where cutstop is
            // positive and after cutstart.
            double partstart = start;
            double partstop = stop;
            if (cutstop > 0 && cutstop - cutstart > 0)
            {
                partstart = cutstart;
                partstop = cutstop;
            }
            if (fileextension.Contains("") && partstop - partstart > 30)
            {
                // Caps the range at 30 seconds from its start; for example, 100 to 200 becomes 100
                // to 130, while 100 to 120 is left as it is.
                partstop = partstart + 30;
            }

            // Unlike the video DVD path, the range is passed directly to CreateDVDJob.
            encoderjob.CreateDVDJob(jobfilename, inputpath, title, partstart, partstop);
            if (langIndex >= 0) encoderjob.AddAudioStream(langIndex, 0);
            if (subpicIndex >= 0) encoderjob.AddSubpictureStream(subpicIndex, 0);

            // Queue the job to be converted.
            try
            {
                m_encoder.AddJob(encoderjob);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts converting every job queued since the converter was created. Both flags are
        /// cleared first, so each run reports only its own errors and aborts.
        /// </summary>
        public void Run()
        {
            bErrorConvert = false;
            bAbortConvert = false;

            // Launch the encoder and start converting.
            try
            {
                m_encoder.EncRun();
            }
            catch (Exception exc)
            {
                // If EncRun throws, the exception is reported as an error with code 0 (which also
                // sets bErrorConvert) and then as a stop with disposition 0. Subscribers therefore
                // see the same error-then-stop sequence as for converter-reported failures.
                InformOnMediaConverterError(0, exc.Message);
                InformOnMediaConverterStop(0);
            }
        }

        /// <summary>
        /// Sets bAbortConvert before asking the converter to stop, so the flag is set even if
        /// EncStop throws. Any exception from EncStop is swallowed.
        /// </summary>
        public void Abort()
        {
            bAbortConvert = true;
            try
            {
                m_encoder.EncStop();
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Declares the COM IClassFactory2 interface by its interface ID for use through interop.
        /// The methods must stay in this order, because a ComImport interface maps its methods to
        /// vtable slots by declaration order.
        /// </summary>
        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(int fLock);

            /// <summary>
            /// Returns the factory's licence information as a raw pointer, which the caller must
            /// interpret.
            /// </summary>
            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }
    }
    #endregion
}
