// Stand-in for the Xamarin.Essentials package: the file picker and the camera. Both return the file the device's
// user was handed next (PickedFiles, filled by the phone stand-in's `pick FILE` or a test), or null when none
// was handed: the user closed the picker.
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class PickedFiles
    {
        static readonly ConcurrentQueue<string> next = new ConcurrentQueue<string>();

        /// <summary>Queues a file that the next picker or camera call returns.</summary>
        public static void Enqueue(string path) => next.Enqueue(Path.GetFullPath(path));

        public static void Clear()
        {
            while (next.TryDequeue(out _)) { }
        }

        internal static Task<FileResult> Take() =>
            Task.FromResult(next.TryDequeue(out var path) ? new FileResult(path) : null);
    }

    public class PickOptions
    {
        public static PickOptions Default => new PickOptions();
    }

    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options = null) => PickedFiles.Take();
    }

    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync() => PickedFiles.Take();
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public string ContentType
        {
            get
            {
                var extension = Path.GetExtension(FullPath).TrimStart('.').ToLowerInvariant();
                return extension == "jpg" || extension == "jpeg" ? "image/jpeg"
                    : extension == "png" || extension == "gif" || extension == "bmp" ? "image/" + extension
                    : extension == "pdf" ? "application/pdf"
                    : extension == "txt" ? "text/plain"
                    : "application/octet-stream";
            }
        }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
