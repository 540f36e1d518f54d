using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms.Services.Routing;
using XamForms.Controls;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    /// <summary>
    /// View model for the monthly job calendar: loads every job of the shown month once, marks
    /// their days, and lists the jobs of the selected day.
    /// </summary>
    public class JobScheduleViewModel : BaseCollectionViewModel<Job>
    {
        /// <summary>
        /// Every job of the month currently shown, as last returned by GetJobsAsync; null until the
        /// first load.
        /// </summary>
        private IList<Job> jobs;
        private ObservableCollection<SpecialDate> jobDates;
        /// <summary>
        /// True only while an arrow command reloads the month, so GetData reselects the date for
        /// the new month.
        /// </summary>
        private bool setupDate;
        private DateTime? date;

        #region Dependencies

        public IMLogClient MLogClient { get; set; }

        public IRoutingService NavigationService { get; set; }

        #endregion

        #region PublicProperties

        /// <summary>
        /// Gets or sets JobDates
        /// </summary>
        public ObservableCollection<SpecialDate> JobDates
        {
            get => jobDates;
            set
            {
                jobDates = value;
                OnPropertyChanged(nameof(JobDates));
            }
        }

        /// <summary>
        /// Gets or sets the selected date
        /// </summary>
        public DateTime? Date
        {
            get => date;
            set
            {
                // Restore the previous date shortly after it has been cleared
                if (value == null && date != null)
                {
                    // Captured before the field is cleared so the delayed restore puts back the
                    // date that was selected before the clear.
                    var oldDate = date.Value;

                    // Runs on the UI thread after 50 ms, so a cleared date never stays null; the
                    // setter re-enters itself with a non-null value unless a new date was picked.
                    Task.Run(async () =>
                    {
                        await Task.Delay(50);

                        Device.BeginInvokeOnMainThread(() => { if (date == null) Date = oldDate; });
                    });
                }

                date = value;

                OnPropertyChanged(nameof(Date));
            }
        }

        /// <summary>
        /// Navigates to the details of the selected job
        /// </summary>
        public override async Task OnSelect(Job job)
        {
            await NavigationService.NavigateTo($"jobDetails?jobId={job.Id}");
        }

        /// <summary>
        /// Gets or sets the navigation to the job list command.
        /// </summary>
        /// <value>The navigate to job list command.</value>
        public ICommand NavigateToJobListCommand => new Command(async (obj) => await NavigationService.GoBack());

        /// <summary>
        /// Gets or sets the date chosen command.
        /// </summary>
        /// <value>The date chosen.</value>
        public ICommand DateChosen => new Command<DateTime?>((date) => SetJobItems());

        /// <summary>
        /// Gets or sets the right arrow command.
        /// </summary>
        /// <value>The right arrow command.</value>
        public ICommand RightArrowCommand => new Command(async (obj) =>
        {
            // The calendar passes the first date of the month now shown; setting it first makes
            // GetJobsAsync query that month.
            Date = (DateTime)obj;

            setupDate = true;

            // Refetches the whole month, not just one day, since the calendar has moved to another
            // month.
            await LoadData(0, true);

            SetJobItems();

            // Reset afterwards so later ordinary loads keep the date the user picked.
            setupDate = false;
        });

        /// <summary>
        /// Gets or sets the left arrow command.
        /// </summary>
        /// <value>The left arrow command.</value>
        public ICommand LeftArrowCommand => new Command(async (obj) =>
        {
            Date = (DateTime?)obj;

            setupDate = true;

            await LoadData(0, true);

            SetJobItems();

            setupDate = false;
        });

        #endregion

        private void SetJobItems()
        {
            // Falls back to today when no date is set, matching GetJobsAsync.
            DateTime selectedDate = Date ?? DateTime.Now;

            Items.Clear();

            // Items is cleared before this check, so with no jobs or no loaded data the list shows
            // empty.
            if (jobs == null || jobs.Count <= 0 || !DataLoaded) return;

            // Scheduled dates are compared in local time; a job at 23:30 UTC can fall on the next
            // local day.
            var currentItems = jobs.Where(s =>
                 s.DateScheduled.HasValue && s.DateScheduled.Value.ToLocalTime().Date == selectedDate.Date);

            Items = new ObservableCollection<Job>(currentItems);
        }

        /// <summary>
        /// Gets the job collection
        /// </summary>
        /// <returns>IEnumerable collection of job objects</returns>
        public override async Task<List<Job>> GetData(int skip = 0)
        {
            IsRefreshing = true;

            jobs = await GetJobsAsync();

            SetupJobDates();

            // After an arrow press the date is reselected; otherwise a date the user chose is
            // kept.
            if (!Date.HasValue || setupDate) SetupSelectedDate();

            // Returns null when no date is set, rather than an empty list.
            return Date.HasValue ? jobs.Where(s => s.DateScheduled.HasValue && s.DateScheduled.Value.ToLocalTime().Date == Date.Value.Date).ToList() : default;
        }

        #region Private Methods

        /// <summary>
        /// Gets the jobs list for the month shown on screen based on the scheduled date for the job
        /// </summary>
        private async Task<List<Job>> GetJobsAsync(DateTime? startDate = null, DateTime? endDate = null)
        {
            // With no date set the current month is queried.
            var date = Date ?? DateTime.Now;

            var startOfMonth = startDate ?? new DateTime(date.Year, date.Month, 1);

            // Last second of the month, e.g. 1 March gives 31 March 23:59:59.
            var endOfMonth = endDate ?? startOfMonth.AddMonths(1).AddSeconds(-1);

            // Bounds are built in local time and converted to UTC for the request.
            return await MLogClient.GetInstallerJobs(scheduledFrom: startOfMonth.ToUniversalTime(), scheduledTo: endOfMonth.ToUniversalTime(), top: 500);
        }

        /// <summary>
        /// Sets up the job dates and inserts them into the JobDates collection.
        /// </summary>
        private void SetupJobDates()
        {
            var jobDateList = new List<SpecialDate>();

            foreach (var job in jobs)
            {
                // Assumes each returned job has a scheduled date; a job without one throws here.
                var jobScheduledDate = new SpecialDate(job.DateScheduled.Value.ToLocalTime())
                {
                    TextColor = Color.White,
                    Selectable = true,
                    BackgroundPattern = new BackgroundPattern(1)
                    {
                        Pattern = new List<Pattern>
                            {
                                new Pattern
                                {
                                    // Transparent upper 90% with a 10% strip below draws an
                                    // underline on each job day.
                                    WidthPercent = 1,
                                    HightPercent = .9f,
                                    Color = Color.Transparent
                                },
                                new Pattern
                                {
                                    WidthPercent = 1,
                                    HightPercent = .1f,
                                    Color = Color.FromHex("#80c342")
                                }
                            }
                    }
                };

                jobDateList.Add(jobScheduledDate);
            }

            // Today is added last with a white underline and bold text; it can share a day with a
            // job entry.
            var today = new SpecialDate(DateTime.Now)
            {
                Selectable = true,
                FontAttributes = FontAttributes.Bold,
                BackgroundPattern = new BackgroundPattern(1)
                {
                    Pattern = new List<Pattern>
                        {
                            new Pattern
                            {
                                WidthPercent = 1,
                                HightPercent = .9f,
                                Color = Color.Transparent
                            },
                            new Pattern
                            {
                                WidthPercent = 1,
                                HightPercent = .1f,
                                Color = Color.White
                            }
                        }
                }
            };

            // Appended after the job dates, so today is the final entry in the list.
            jobDateList.Add(today);

            JobDates = new ObservableCollection<SpecialDate> (jobDateList);
        }


        /// <summary>
        /// Sets up the selected date.
        /// </summary>
        private void SetupSelectedDate()
        {
            // If the date is not set or is in today's month, select today; otherwise the first scheduled job.
            if (!Date.HasValue || (Date.Value.Month == DateTime.Now.Month && Date.Value.Year == DateTime.Now.Year)) Date = DateTime.Now;
            else Date = jobs.Count > 0 ? jobs.OrderBy(s => s.DateScheduled).FirstOrDefault().DateScheduled.Value.ToLocalTime() : Date;
        }

        #endregion
    }
}
