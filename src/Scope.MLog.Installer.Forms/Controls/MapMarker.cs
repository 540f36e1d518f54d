/*
 * Holds one map pin: a Xamarin.Forms.Maps position with a name, plus an optional address and info
 * text.
 */
using Xamarin.Forms.Maps;

namespace Scope.MLog.Installer.Forms.Controls
{
    public class MapMarker
    {
        public MapMarker()
        {
        }

        /// <summary>
        /// Sets only position and name; Address and Info stay null.
        /// </summary>
        public MapMarker(Position position, string name)
        {
            Position = position;
            Name = name;
        }

        public Position Position { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public MarkerInfo Info { get; set; }

    }
}
