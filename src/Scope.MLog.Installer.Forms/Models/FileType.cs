/*
 * Enumerates six file kinds: image, pdf, excel, txt, word and generic.
 */
namespace Scope.MLog.Installer.Forms.Models
{
    public enum FileType
    {
        image,
        pdf,
        excel,
        txt,
        word,
        generic
    }
}
