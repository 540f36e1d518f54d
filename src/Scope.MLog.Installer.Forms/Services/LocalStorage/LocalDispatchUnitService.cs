/*
 * Copies server dispatch units into a local repository one by one, returns the stored units, and
 * clears the stored table.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Scope.MLog.Installer.Core.Extensions;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.LocalStore;
using Scope.MLog.Installer.LocalStore.Entities;

namespace Scope.MLog.Installer.Forms.Services.LocalStorage
{
    public class LocalDispatchUnitService : ILocalDispatchUnitService
    {
        public ILocalRepository<LocalDispatchUnit> LocalDispatchUnitRepository { get; set; }

        /// <summary>
        /// Inserts one row per unit in list order, awaiting each insert; this method does no
        /// duplicate check, and if an insert throws, the units before it are already stored.
        /// </summary>
        public async Task StoreUnits(IList<DispatchUnit> units)
        {
            foreach (var unit in units)
            {
                var localUnit = new LocalDispatchUnit(unit);

                await LocalDispatchUnitRepository.Insert(localUnit);
            }
        }

        public async Task<List<LocalDispatchUnit>> GetUnits()
        {
           return await LocalDispatchUnitRepository.Get();
        }

        public async Task CleanData() {
            await LocalDispatchUnitRepository.ClearData();
        }
    }
}
