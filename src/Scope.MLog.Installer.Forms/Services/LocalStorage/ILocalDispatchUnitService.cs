/*
 * Local store of dispatch units: StoreUnits takes Core DispatchUnit models, GetUnits returns
 * LocalDispatchUnit entities, and CleanData takes no arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.LocalStore.Entities;

namespace Scope.MLog.Installer.Forms.Services.LocalStorage
{
    public interface ILocalDispatchUnitService
    {
        Task StoreUnits(IList<DispatchUnit> units);
        Task<List<LocalDispatchUnit>> GetUnits();
        Task CleanData();
    }
}
