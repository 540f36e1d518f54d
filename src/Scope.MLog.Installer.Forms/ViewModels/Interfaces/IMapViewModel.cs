/*
 * Declares a map view model exposing a CustomMap and its commands, with methods to set up the map,
 * move to a position, and redraw or clear a route.
 */
using System.Windows.Input;
using Scope.MLog.Installer.Forms.Controls;
using Xamarin.Forms.Maps;

namespace Scope.MLog.Installer.Forms.ViewModels.Interfaces
{
    public interface IMapViewModel
    {
        ICommand SateliteViewCommand { get; set; }

        CustomMap Map { get; set; }

        ICommand OpenDirectionsCommand { get; set; }

        void InitMap(MapParams mapParams = null);

        void MoveToPoint(Position position, double zoom);

        void RefreshRoute(MapRoute mapRoute);

        void ClearRoute();
    }
}
