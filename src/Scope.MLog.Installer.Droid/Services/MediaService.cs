/*
 * Saves streamed content as files in the device's public Downloads folder. Images are also handed
 * to the media scanner so that gallery apps can find them.
 */
using Android.Media;
using Java.IO;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Forms.Services.Notification;
using System.IO;

namespace Scope.MLog.Installer.Droid.Services
{
    public class MediaService : IMediaService
    {
        [System.Obsolete]
        public void SaveFileFromStream(Stream stream, string fileName)
        {
            DownloadFile(stream, fileName);
        }

        [System.Obsolete]
        public void SaveImageFromStream(Stream stream, string filename)
        {
            string path = DownloadFile(stream, filename);
            
            // No MIME type is given, so the scanner takes the type from the file's extension.
            MediaScannerConnection.ScanFile(Android.App.Application.Context, new string[] { path }, null, null);
        }

        [System.Obsolete]
        private string DownloadFile(Stream stream, string fileName)
        {
            Java.IO.File file = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
            // The file name is joined as given, and FileMode.Create replaces any existing file of
            // that name. Copying starts at the stream's current position.
            string path = System.IO.Path.Combine(file.ToString(), fileName);

            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                stream.CopyTo(fileStream);
            }

            return path;
        }
    }
}
