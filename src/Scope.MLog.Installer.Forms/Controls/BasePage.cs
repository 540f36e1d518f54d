using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Controls
{
    /// <summary>
    /// Page whose content views are shown in one cell under a busy overlay bound to the view
    /// model's IsBusy, with a place at the bottom for the snackbar.
    /// </summary>
    [ContentProperty(nameof(BasePageContent))]
    public class BasePage : ContentPage
    {
        public static readonly BindableProperty BasePageContentProperty =
            BindableProperty.Create(nameof(BasePageContent), typeof(IList<View>), typeof(BasePage),
                defaultValueCreator: bindable => ((BasePage)bindable).CreateContent());

        private readonly Grid root = new Grid();
        private readonly ContentView snackBarPlace = new ContentView { VerticalOptions = LayoutOptions.End };

        public BasePage()
        {
            var busy = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            busy.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busy.SetBinding(IsVisibleProperty, "IsBusy");

            root.Children.Add(busy);
            root.Children.Add(snackBarPlace);
            Content = root;
        }

        public IList<View> BasePageContent => (IList<View>)GetValue(BasePageContentProperty);

        /// <summary>
        /// Shows a message in the snackbar place, replacing the one shown before.
        /// </summary>
        internal void ShowSnackBar(string message, Color color)
        {
            var close = new Button { Text = "X", StyleClass = new[] { "SnackBar" } };
            close.Clicked += (sender, e) => snackBarPlace.Content = null;

            var bar = new Grid { StyleClass = new[] { "SnackBar" }, BackgroundColor = color };
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            bar.Children.Add(new Label { Text = message, StyleClass = new[] { "SnackBar" } }, 0, 0);
            bar.Children.Add(close, 1, 0);
            snackBarPlace.Content = bar;
        }

        /// <summary>
        /// Content views go below the busy overlay and the snackbar place.
        /// </summary>
        private IList<View> CreateContent()
        {
            var views = new ObservableCollection<View>();
            views.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (View view in e.NewItems)
                        root.Children.Insert(root.Children.Count - 2, view);
                }
            };
            return views;
        }
    }
}
