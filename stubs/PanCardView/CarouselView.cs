// Stand-in for the PanCardView package: a carousel that shows its selected item through the item template, and
// the arrow controls placed inside it (buttons "<" and ">") that move it; an arrow hides at its end of the list.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using PanCardView.Controls;
using Xamarin.Forms;

namespace PanCardView
{
    public class CarouselView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CarouselView),
            propertyChanged: (b, o, n) => ((CarouselView)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView));

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnSelectedIndexChanged());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnSelectedItemChanged());

        public static readonly BindableProperty ItemDisappearingCommandProperty =
            BindableProperty.Create(nameof(ItemDisappearingCommand), typeof(ICommand), typeof(CarouselView));

        View shownView;
        object shownItem;

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        /// <summary>Run with the item that leaves the screen when another is shown.</summary>
        public ICommand ItemDisappearingCommand { get => (ICommand)GetValue(ItemDisappearingCommandProperty); set => SetValue(ItemDisappearingCommandProperty, value); }

        int Count => ItemsSource?.Count ?? 0;

        internal void Move(int step)
        {
            if (Count > 0) SelectedIndex = Math.Min(Math.Max(SelectedIndex + step, 0), Count - 1);
        }

        void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null) oldItems.CollectionChanged -= OnItemsChanged;
            if (newItems != null) newItems.CollectionChanged += OnItemsChanged;
            OnItemsChanged(null, null);
        }

        // Keeps the selected item when it is still there, else takes the item now at the selected index; while that
        // index is past the end (a list being refilled) a selected item waits to come back.
        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var index = SelectedItem == null || Count == 0 ? -1 : ItemsSource.IndexOf(SelectedItem);
            if (Count == 0 || index < 0 && SelectedItem != null && SelectedIndex >= Count)
            {
                Show(null);
                return;
            }
            SelectedIndex = index >= 0 ? index : Math.Min(Math.Max(SelectedIndex, 0), Count - 1);
            SelectedItem = ItemsSource[SelectedIndex];
            Show(SelectedItem);
        }

        void OnSelectedIndexChanged()
        {
            if (SelectedIndex >= 0 && SelectedIndex < Count) SelectedItem = ItemsSource[SelectedIndex];
        }

        void OnSelectedItemChanged()
        {
            // A carousel with items always has one selected: clearing the selection selects the item at the index.
            if (SelectedItem == null && SelectedIndex >= 0 && SelectedIndex < Count)
            {
                SelectedItem = ItemsSource[SelectedIndex];
                return;
            }
            var index = SelectedItem == null || ItemsSource == null ? -1 : ItemsSource.IndexOf(SelectedItem);
            if (index < 0) return;
            SelectedIndex = index;
            Show(SelectedItem);
        }

        void Show(object item)
        {
            if (!Equals(item, shownItem) || (shownView != null) != (item != null))
            {
                if (shownView != null) Children.Remove(shownView);
                shownView = null;
                if (shownItem != null && !Equals(item, shownItem)) ItemDisappearingCommand?.Execute(shownItem);
                shownItem = item;
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                if (item != null && template?.CreateContent() is View view)
                {
                    view.BindingContext = item;
                    Children.Insert(0, shownView = view);
                }
            }
            ShowArrows();
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is Button) ShowArrows();
        }

        void ShowArrows()
        {
            foreach (var arrow in Children.OfType<LeftArrowControl>()) arrow.IsVisible = shownItem != null && SelectedIndex > 0;
            foreach (var arrow in Children.OfType<RightArrowControl>()) arrow.IsVisible = shownItem != null && SelectedIndex < Count - 1;
        }
    }
}

namespace PanCardView.Controls
{
    public class LeftArrowControl : Button
    {
        public LeftArrowControl()
        {
            Text = "<";
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Center;
            Command = new Command(() => (Parent as CarouselView)?.Move(-1));
        }
    }

    public class RightArrowControl : Button
    {
        public RightArrowControl()
        {
            Text = ">";
            HorizontalOptions = LayoutOptions.End;
            VerticalOptions = LayoutOptions.Center;
            Command = new Command(() => (Parent as CarouselView)?.Move(1));
        }
    }
}
