/*
 * Extends the Xamarin.Forms map with a pin list, an icon string and a flag, and announces changes
 * to the latter two.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Scope.MLog.Installer.Forms.Controls
{
	public class CustomMap : Map
	{
		private string mapTypeIcon;
		private bool showDirectionIcon;

		public CustomMap() { }

		public CustomMap(MapSpan mapSpan) : base(mapSpan) { }

		/// <summary>
		/// Plain auto-property: assigning a new list raises no property-changed notification,
		/// unlike the two properties below.
		/// </summary>
		public IList<CustomPin> CustomPins { get; set; }

		public string MapTypeIcon
		{
			get => mapTypeIcon;
			set
			{
				mapTypeIcon = value;
				OnPropertyChanged(nameof(MapTypeIcon));
			}
		}

		public bool ShowDirectionIcon
		{
			get => showDirectionIcon;
			set
			{
				showDirectionIcon = value;
				OnPropertyChanged(nameof(ShowDirectionIcon));
			}
		}
	}
}
