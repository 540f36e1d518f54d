/*
 * Holds a route as a list of positions.
 */
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace Scope.MLog.Installer.Forms.Controls
{
    public struct MapRoute
    {
        /// <summary>
        /// this() zero-initialises the struct before the auto-property is set; the list reference
        /// is kept, not copied.
        /// </summary>
        public MapRoute(IList<Position> positions) : this()
        {
            Positions = positions;
        }

        public IList<Position> Positions { get; private set; }
    }
}
