/*
 * Asynchronous navigation: going back, going back from a modal, navigating by route string, and
 * pushing a Xamarin.Forms Page modally.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Services.Routing
{
    public interface IRoutingService
    {
        Task GoBack();
        Task GoBackModal();
        Task NavigateTo(string route);
        Task PushModal(Page page);
    }
}
