/*
 * Holds three text strings for a pin's info window, all null until set.
 */
namespace Scope.MLog.Installer.Forms.Controls
{
	public class InfoWindow
	{
		public string Title { get; set; }
		public string Subtitle { get; set; }
		public string Subtext { get; set; }
	}
}
