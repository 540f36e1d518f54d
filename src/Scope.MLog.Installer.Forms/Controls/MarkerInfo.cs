/*
 * Plain text shown for a marker: title, content and subtext.
 */
namespace Scope.MLog.Installer.Forms.Controls
{
    public class MarkerInfo
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string Subtext { get; set; }
    }
}
