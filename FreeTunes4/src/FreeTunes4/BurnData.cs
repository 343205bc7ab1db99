using System;

namespace FreeTunes4
{
    /// <summary>
    /// What the data-disc burn is doing, copied from each IMAPI2 Update event
    /// (ucBurn.BurnWorkers.cs) and read back by the progress page.
    /// </summary>
    public enum BURN_MEDIA_TASK
    {
        BURN_MEDIA_TASK_FILE_SYSTEM,
        BURN_MEDIA_TASK_WRITING,
        BURN_MEDIA_TASK_PREPARING
    }

    /// <summary>
    /// State of a data-disc burn: the recorder it runs on and the values of the last Update event.
    /// </summary>
    public class BurnData
    {
        public string uniqueRecorderId;
        public string statusMessage;
        public BURN_MEDIA_TASK task;
        public long elapsedTime;
        public long remainingTime;
        public long totalTime;
        public IMAPI2.Interop.IMAPI_FORMAT2_DATA_WRITE_ACTION currentAction;
        public long startLba;
        public long sectorCount;
        public long lastReadLba;
        public long lastWrittenLba;
        public long totalSystemBuffer;
        public long usedSystemBuffer;
        public long freeSystemBuffer;
    }

    public partial class ucBurn
    {
        /// <summary>
        /// State of an audio-CD burn: the recorder, the track being written and the values of the
        /// last track-at-once Update event.
        /// </summary>
        public class BurnAudio
        {
            public string uniqueRecorderId;
            public BURN_MEDIA_TASK task;
            public string filename;
            public int totalTracks;
            public long currentTrackNumber;
            public long elapsedTime;
            public long remainingTime;
            public IMAPI2.Interop.IMAPI_FORMAT2_TAO_WRITE_ACTION currentAction;
            public long startLba;
            public long sectorCount;
            public long lastReadLba;
            public long lastWrittenLba;
            public long totalSystemBuffer;
            public long usedSystemBuffer;
            public long freeSystemBuffer;
        }
    }
}
