/*
 * Writes stream content to a named file, with separate methods for images and other files.
 */
using System.IO;

namespace Scope.MLog.Installer.Forms.Services
{
    public interface IMediaService
    {
        void SaveImageFromStream(Stream stream, string filename);
        void SaveFileFromStream(Stream stream, string fileName);
    }
}
