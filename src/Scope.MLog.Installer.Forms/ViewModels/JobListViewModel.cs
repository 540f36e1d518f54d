/*
 * Presents a paged, searchable list of installer jobs limited to a chosen date range. Changes to
 * the date filter, a search or a scanned barcode call LoadData(0, true). GetData answers by
 * turning DateFilter into a UTC start and end and asking MLogClient for 20 jobs from the given
 * skip, filtered by Search. Two MessagingCenter subscriptions set up in the constructor clear the
 * list on "ResetData" and start a search on "BarcodeScanned". Selecting a job routes to its
 * details page by id.
 */
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Extensions;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class JobListViewModel : BaseCollectionViewModel<Job>
    {
        public JobListViewModel()
        {
            // The parameter is an enum name such as "ThisWeek" (Enum.Parse also accepts "4"). Any
            // other text makes Enum.Parse throw.
            DateFilterCommand = new Command<string>(async (index) =>
            {
                await SetDateFilter((DateFilterOptions)Enum.Parse(typeof(DateFilterOptions), index));
            });
            // Logout sends "ResetData": the next user must not see this list or its search. Busy
            // while clearing, so the emptied search bar does not reload the list.
            MessagingCenter.Subscribe<AppShellViewModel>(this, "ResetData", sender =>
            {
                IsBusy = true;
                Search = "";
                Items.Clear();
                DataLoaded = false;
                IsBusy = false;
            });
            // Any BaseViewModel can send "BarcodeScanned"; its result text becomes the search.
            MessagingCenter.Subscribe<BaseViewModel, BarcodeResultModel>(this, "BarcodeScanned", async (sender, args) =>
            {
                await SetBarcode(args);
            });
        }

        private async Task SetBarcode(BarcodeResultModel args)
        {
            // A missing or empty scan result is ignored and leaves Search unchanged.
            if (args == null || string.IsNullOrEmpty(args.ResultText)) return;
            Search = args.ResultText;
            // The reload mirrors SearchJobsCommand but runs on the main thread, presumably because
            // the message can arrive from elsewhere. IsBusy is cleared afterwards.
            await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(async () =>
             {
                 PreEventRemainingItemsThreshold = true;
                 await LoadData(0, true);
                 IsBusy = false;
             });
        }

        private bool scrollTopVisible;

        public IMLogClient MLogClient { get; set; }
        public IRoutingService NavigationService { get; set; }

        public bool ScrollTopVisible { get => scrollTopVisible; set => SetProperty(ref scrollTopVisible, value); }

        private DateFilterOptions dateFilter = DateFilterOptions.Today;
        private string searchStr = "";
        private bool scanBarcodeEnabled = true;

        public DateFilterOptions DateFilter { get => dateFilter; set => SetProperty(ref dateFilter, value); }

        public string Search { get => searchStr; set => SetProperty(ref searchStr, value); }
        public bool ScanBarcodeEnabled { get => scanBarcodeEnabled; set => SetProperty(ref scanBarcodeEnabled, value); }
        public ICommand DateFilterCommand { get; set; }

        public ICommand NavigateToScheduleCommand => new Command(async (obj) =>
        {
            await NavigationService.NavigateTo("jobSchedule");
        });

        /// <summary>
        /// The query argument is unused; the search text comes from the bound Search property.
        /// </summary>
        public ICommand SearchJobsCommand => new Command<string>(async (query) =>
        {
            PreEventRemainingItemsThreshold = true;
            await LoadData(0, true);
            IsBusy = false;
        });

        public override async Task<List<Job>> GetData(int skip = 0)
        {
            return await GetFilteredData(skip, Search);
        }

        /// <summary>
        /// The scan button stays disabled while the scanner page is pushed, and the finally block
        /// re-enables it even if the push fails.
        /// </summary>
        public ICommand OpenBarcodeScanerCommand => new Command(async () =>
        {
            try
            {
                ScanBarcodeEnabled = false;
                IsBusy = true;
                await NavigationService.PushModal(new BarcodeScannerPage());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                SnackBar.Error(AppResources.UnhandledError);

            }
            finally
            {
                IsBusy = false;
                ScanBarcodeEnabled = true;
            }
        });

        public override async Task OnSelect(Job job)
        {
            await NavigationService.NavigateTo("jobDetails?jobId=" + job.Id.ToString());
        }

        /// <summary>
        /// Each range runs from local midnight, converted to UTC, to one second before the span
        /// ends. For example, with Today at UTC+2 the range is 22:00:00 UTC on the previous day to
        /// 21:59:59 UTC. An option not listed in the switch leaves both bounds null.
        /// </summary>
        async Task<List<Job>> GetFilteredData(int skip = 0, string search = "")
        {
            DateTime? startFilter = null;
            DateTime? endFilter = null;
            switch (DateFilter)
            {
                case DateFilterOptions.Today:
                    startFilter = DateTime.Now.Date.ToUniversalTime();
                    endFilter = startFilter.Value.AddDays(1).AddSeconds(-1);
                    break;

                case DateFilterOptions.Yesterday:
                    startFilter = DateTime.Now.Date.AddDays(-1).ToUniversalTime();
                    endFilter = startFilter.Value.AddDays(1).AddSeconds(-1);
                    break;

                case DateFilterOptions.Tomorrow:
                    startFilter = DateTime.Now.Date.AddDays(1).ToUniversalTime();
                    endFilter = startFilter.Value.AddDays(1).AddSeconds(-1);
                    break;

                case DateFilterOptions.ThisWeek:
                    // The week starts on the Monday given by DateExtensions.FirstDayOfWeek;
                    // PreviousWeek and NextWeek shift that start by 7 days.
                    startFilter = DateExtensions.FirstDayOfWeek(DateTime.Now, DayOfWeek.Monday).Date.ToUniversalTime();
                    endFilter = startFilter.Value.AddDays(7).AddSeconds(-1);
                    break;

                case DateFilterOptions.PreviousWeek:
                    startFilter = DateExtensions.FirstDayOfWeek(DateTime.Now, DayOfWeek.Monday).Date.AddDays(-7).ToUniversalTime();
                    endFilter = startFilter.Value.AddDays(7).AddSeconds(-1);
                    break;

                case DateFilterOptions.NextWeek:
                    startFilter = DateExtensions.FirstDayOfWeek(DateTime.Now, DayOfWeek.Monday).Date.AddDays(7).ToUniversalTime();
                    endFilter = startFilter.Value.AddDays(7).AddSeconds(-1);
                    break;
            }
            // The first argument is null and the page size is fixed at 20, so paging callers
            // should advance skip by 20.
            return await MLogClient.GetInstallerJobs(null, startFilter, endFilter, skip, 20, search);
        }

        /// <summary>
        /// Hiding the scroll-to-top control here matters because the reload starts again from skip
        /// 0.
        /// </summary>
        async Task SetDateFilter(DateFilterOptions dateFilter)
        {
            DateFilter = dateFilter;
            ScrollTopVisible = false;
            await LoadData(0, true);
        }

        /// <summary>
        /// The values start at 1, and DateFilterCommand parses the member names (or these numbers)
        /// from its string parameter.
        /// </summary>
        public enum DateFilterOptions
        {
            Today = 1,
            Yesterday = 2,
            Tomorrow = 3,
            ThisWeek = 4,
            PreviousWeek = 5,
            NextWeek = 6
        }
    }
}
