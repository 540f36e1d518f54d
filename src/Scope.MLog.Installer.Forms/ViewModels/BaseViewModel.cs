using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification, busy and refresh state, the device's
    /// connectivity, and the first load of a page.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool isBusy;
        private bool isRefreshing;
        private bool offlineModeAvailable;
        private bool dataLoaded;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        /// <summary>
        /// Only full internet access counts as online.
        /// </summary>
        public bool IsOnline => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// Set by a page whose data can come from local storage when offline.
        /// </summary>
        public bool OfflineModeAvailable
        {
            get => offlineModeAvailable;
            set => SetProperty(ref offlineModeAvailable, value);
        }

        /// <summary>
        /// True once the first load of the page has run.
        /// </summary>
        public bool DataLoaded
        {
            get => dataLoaded;
            set => SetProperty(ref dataLoaded, value);
        }

        /// <summary>
        /// Pull-to-refresh: reloads from the start with the refresh spinner instead of the busy
        /// overlay.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            IsRefreshing = true;
            await LoadData();
            IsRefreshing = false;
        });

        /// <summary>
        /// The first load of a page.
        /// </summary>
        public async Task InitLoad()
        {
            await LoadData();
            DataLoaded = true;
        }

        public virtual Task LoadData(int skip = 0, bool clear = true) => Task.CompletedTask;

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
