/*
 * Base for paged list screens. A subclass overrides GetData to fetch one page from a skip offset
 * and OnSelect to handle taps. LoadData appends or replaces Items and adjusts
 * RemainingItemsThreshold, so the list's end-of-scroll command keeps paging until a page comes
 * back empty. IsBusy, IsRefreshing and PreEventRemainingItemsThreshold are the shared gates
 * between pull-to-refresh, the threshold command and the loader.
 */
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class BaseCollectionViewModel<T>
        : BaseViewModel where T : class
    {
        /// <summary>
        /// Starts at -1, which in Xamarin.Forms turns the remaining-items event off until a load
        /// sets the value to 0.
        /// </summary>
        private int remainingItemsThreshold = -1;
        public int RemainingItemsThreshold
        {
            get => remainingItemsThreshold;
            set => SetProperty(ref remainingItemsThreshold, value);
        }

        private bool preEventRemainingItemsThreshold;
        public bool PreEventRemainingItemsThreshold
        {
            get => preEventRemainingItemsThreshold;
            set => SetProperty(ref preEventRemainingItemsThreshold, value);
        }

        private ObservableCollection<T> items = new ObservableCollection<T>();
        public ObservableCollection<T> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        private T selectedItem;
        public T SelectedItem
        {
            get => selectedItem;
            set => SetProperty(ref selectedItem, value);
        }

        public ICommand SelectedItemCommand => new Command<T>(async (e) =>
        {
            if (e != null)
            {
                // OnSelect receives the command parameter, so clearing the bound selection first
                // does not change which item is handled.
                SelectedItem = null; //brisem sta je selektovano jer se prva ne poziva
                await OnSelect(e);
            }
        });

        /// <summary>
        /// Offline, during a pull-to-refresh or while the pre-event flag is set, no page is
        /// requested; the next page starts at the current item count.
        /// </summary>
        public ICommand RemainingItemsThresholdReachedCommand => new Command(async () =>
        {
            if (IsOnline && !PreEventRemainingItemsThreshold && !IsRefreshing)
                await LoadData(Items.Count, false);
        });

        public virtual async Task OnSelect(T item) { await Task.FromResult(true); }

        public virtual async Task<List<T>> GetData(int skip = 0) => await Task.FromResult(new List<T>());
        public override async Task LoadData(int skip = 0, bool clear = true)
        {
            // A load that is already running wins; this call is dropped, not queued.
            if (IsBusy)
                return;

            // A pull-to-refresh shows its own spinner, so IsBusy is raised only for other loads.
            if (!IsRefreshing)
                IsBusy = true;

            try
            {
                var list = await GetData(skip);

                // Paging calls pass clear as false so the new page is appended, while a plain
                // reload replaces the whole list.
                if (clear)
                    Items.Clear();

                list.ForEach(Items.Add);

                // Example: a 15-item page sets the threshold to 0, so reaching the last item
                // requests the next page at skip = Items.Count. An empty page sets it to -1 and
                // stops paging. A 25-item page leaves the threshold unchanged.
                if (!list.Any())
                {
                    RemainingItemsThreshold = -1;
                }
                else if (list.Count <= 20)

                    RemainingItemsThreshold = 0;
            }
            catch (OperationCanceledException oce)
            {
                // Cancellations are only tracked, with no message shown to the user.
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

            // Reached on success and on caught errors, so both indicators always reset, and the
            // flag a search or scan sets lets the threshold load the next page again.
            IsBusy = false;
            IsRefreshing = false;
            PreEventRemainingItemsThreshold = false;
        }
    }
}
