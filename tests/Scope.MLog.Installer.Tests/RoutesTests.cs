/*
 * Opens every route of the signed-in app and waits for each page to finish loading, which builds
 * it from its XAML. BuildItems then makes every list row through its item template, and it checks
 * that bound layouts built one child per item. A template that names a missing resource or
 * converter only fails at that point. The job details page is also used to open the gallery, the
 * map and the barcode scanner.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.ViewModels;
using Scope.MLog.Installer.Forms.Views;
using Xamarin.Forms;
using Xunit;
using Main = Xamarin.Forms.Platform.Android.MainThreadDispatcher;
using static Scope.MLog.Installer.Tests.Phone;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// Every route of the app MainActivity starts opens its page, built from its XAML with its
    /// resources, converters and item templates.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class RoutesTests : StartedTests
    {
        public RoutesTests(MLogServerFixture fixture) : base(fixture) { }

        /// <summary>
        /// Builds each item of every list on the page through the list's item template, as the
        /// renderer does when it shows the list; a template that names a missing resource throws.
        /// </summary>
        static Task<int> BuildItems(Page page) => Main.InvokeAsync(() =>
        {
            // Counts every row built, across all lists and bound layouts on the page.
            int built = 0;
            foreach (var list in page.LogicalChildren.OfType<Element>().SelectMany(All).OfType<ItemsView>())
            {
                foreach (var item in (list.ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                {
                    // In a grouped list each item is a group, and its entries are built one by
                    // one. An ungrouped item is built on its own.
                    var groups = list is GroupableItemsView grouped && grouped.IsGrouped ? ((IEnumerable)item).Cast<object>() : new[] { item };
                    foreach (var entry in groups)
                    {
                        // A selector picks a template for each entry; otherwise the list's single
                        // template is used.
                        var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(entry, list) : list.ItemTemplate;
                        var view = (View)template.CreateContent();
                        view.BindingContext = entry;
                        built++;
                    }
                }
            }
            // A layout bound to a list builds its children itself.
            foreach (var layout in page.LogicalChildren.OfType<Element>().SelectMany(All).OfType<Layout<View>>())
            {
                var items = (BindableLayout.GetItemsSource(layout) as IEnumerable)?.Cast<object>().Count() ?? 0;
                // A layout with 3 items must hold 3 children. Layouts with no items are not
                // checked, since the comparison is then 0 against 0.
                Assert.Equal(items, items == 0 ? 0 : layout.Children.Count);
                built += items;
            }
            return built;
        });

        [Fact]
        public async Task EveryRouteOpensItsPage()
        {
            await SignIn();

            await Open<DashboardPage>("//main/dashboard");
            await Open<SynchronizedJobListPage>("syncJobList");
            // A count above zero ensures the seed data gives these lists rows, so their templates
            // were actually used.
            Assert.True(await BuildItems(await Open<WorkListPage>("//main/work")) > 0);
            Assert.True(await BuildItems(await Open<JobListPage>("//main/jobs")) > 0);
            await Open<JobSchedulePage>("jobSchedule");
            await Open<JobListPage>("//main/jobs");

            // Job 2 has one image attachment on the server, which is shown as the single built
            // row.
            var details = await Open<JobDetailsPage>("jobDetails?jobId=2");
            var job = (JobDetailsViewModel)details.BindingContext;
            Assert.Equal("J-0002", job.Item.JobNo);
            await Wait(() => job.AttachedImages?.Count == 1);
            Assert.Equal(1, await BuildItems(details));
            await Main.InvokeAsync(() => job.OpenGalleryCommand.Execute(job.AttachedImages[0]));
            await Wait(() => Top is ImageGalleryControl);
            // The gallery is modal and is popped before the map is opened.
            await Main.InvokeAsync(() => Shell.Current.Navigation.PopModalAsync());

            await Main.InvokeAsync(() => job.OpenMapCommand.Execute(null));
            await Wait(() => Top is JobDetailsMapPage && ((JobDetailsMapViewModel)Top.BindingContext).Job?.JobNo == "J-0002");

            await Open<WorkListPage>("//main/work");
            await Open<JobWizardPage>("jobWizard?jobId=12");
            var scanner = (JobListViewModel)(await Open<JobListPage>("//main/jobs")).BindingContext;
            // The scanner is opened from the job list's command and is checked as the page on top.
            await Main.InvokeAsync(() => scanner.OpenBarcodeScanerCommand.Execute(null));
            await Wait(() => Top is BarcodeScannerPage);
        }
    }
}
