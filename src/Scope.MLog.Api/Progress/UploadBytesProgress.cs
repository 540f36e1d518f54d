/*
 * Holds one upload's progress, built by the upload path for each report. The setters are private,
 * so the values come only from the constructor, and the percent and finished flags are worked out
 * from the two byte counts on each read.
 */
namespace Scope.MLog.Api.Progress
{
    public class UploadBytesProgress
    {

        public UploadBytesProgress()
        {
        }

        public UploadBytesProgress(string fileName, int bytesSended, int totalBytes)
        {
            Filename = fileName;
            BytesSended = bytesSended;
            TotalBytes = totalBytes;
        }

        public int TotalBytes { get; private set; }
        public int BytesSended { get; private set; }
        /// <summary>
        /// Returns a fraction, not a percentage: 51200 of 102400 bytes gives 0.5. When both counts
        /// are 0, the float division 0/0 gives NaN.
        /// </summary>
        public float PercentComplete
        {
            get
            {
                return (float)BytesSended / TotalBytes;
            }
        }
        public string Filename { get; private set; }

        /// <summary>
        /// True only when the counts match exactly, so the parameterless constructor's 0 of 0
        /// counts as finished.
        /// </summary>
        public bool IsFinished {

            get
            {
                return BytesSended == TotalBytes;
            }

        }
    }
}
