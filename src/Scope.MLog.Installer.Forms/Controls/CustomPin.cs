/*
 * A map pin that also carries an icon string and a set of info-window texts.
 */
using Xamarin.Forms.Maps;

namespace Scope.MLog.Installer.Forms.Controls
{
	public class CustomPin : Pin
	{
		public CustomPin() { }

		public string Icon { get; set; }

		public InfoWindow InfoWindow { get; set; }
	}
}
