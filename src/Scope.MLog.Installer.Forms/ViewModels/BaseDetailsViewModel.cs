/*
 * Base for single-record screens. A subclass overrides GetData, and LoadData stores the result in
 * Item, shows a connection or load error through the snackbar, and then resets the busy and
 * refresh flags.
 */
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Resources;
using System;
using System.Threading.Tasks;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class BaseDetailsViewModel<T>
        : BaseViewModel where T : class
    {
        private T item;
        public int Id { get; set; }

        public T Item
        {
            get => item;
            set => SetProperty(ref item, value);
        }

        /// <summary>
        /// Without an override this returns null, so a load sets Item to null.
        /// </summary>
        public virtual async Task<T> GetData() => await Task.FromResult(default(T));

        /// <summary>
        /// The skip and clear arguments are ignored here, and a failed load leaves the previous
        /// Item in place.
        /// </summary>
        public override async Task LoadData(int skip = 0, bool clear = true)
        {
            if (!IsRefreshing)
                IsBusy = true;

            try
            {
                Item = await GetData();
                
            }
            catch (OperationCanceledException oce)
            {
                Crashes.TrackError(oce);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                if (!IsOnline)
                    SnackBar.Error(AppResources.CheckInternet);
                else
                    SnackBar.Error(AppResources.ErrorLoadingData);
            }

            IsBusy = false;
            IsRefreshing = false;


        }
    }
}
