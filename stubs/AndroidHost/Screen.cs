// Stands in for the Android device's screen and its renderer: reads the page on show as the renderer would lay it
// out (shell content, modal pages on top, list items built from their item templates, the map's renderer) and
// writes it as text, keeping what a person can tap, type into and select.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Calendar = XamForms.Controls.Calendar;
using ZXing.Net.Mobile.Forms;
using Renderers = Xamarin.Forms.Platform.Android.Platform;

namespace AndroidHost
{
    enum Kind { Text, Button, Line }

    /// <summary>Something a person can tap (or type into); Item is the list item it belongs to, 0 for none.</summary>
    sealed class Target
    {
        public string[] Names;
        public Element Element;
        public int Item;
        public Action Act;
    }

    sealed class Screen
    {
        // Item views made from templates, kept per list as the renderer keeps its realized views.
        static readonly ConditionalWeakTable<Element, Dictionary<object, View>> realized = new ConditionalWeakTable<Element, Dictionary<object, View>>();
        static readonly ConditionalWeakTable<ItemsView, object> hooked = new ConditionalWeakTable<ItemsView, object>();
        static readonly MethodInfo getContext = typeof(BindableObject).GetMethod("GetContext", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        public const int Window = 5; // list items a phone screen shows at once

        readonly List<(Kind kind, string text)> parts = new List<(Kind, string)>();
        readonly HashSet<Element> walked = new HashSet<Element>();
        public readonly List<Target> Targets = new List<Target>();
        public readonly List<Target> Inputs = new List<Target>();
        public readonly List<Action> Items = new List<Action>();
        public readonly List<ItemsView> Lists = new List<ItemsView>();
        public readonly List<Map> Maps = new List<Map>();
        public RefreshView Refresh;
        public (View view, SwipeGestureRecognizer swipe) SwipeDown;
        public bool Busy;
        public Page Page;
        public bool Modal;

        /// <summary>Reads the screen now; runs on the main thread.</summary>
        public static Screen Read()
        {
            var screen = new Screen();
            screen.Build(Shell.Current);
            return screen;
        }

        void Build(Shell shell)
        {
            var modal = shell.Navigation.ModalStack.LastOrDefault();
            Page = modal ?? shell.CurrentPage;
            Modal = modal != null;
            Line($"== {shell.CurrentState?.Location}{(Modal ? " + modal " + modal.GetType().Name : "")}");
            if (Page == null) return;
            if (!string.IsNullOrEmpty(Page.Title)) Line("title: " + Page.Title);
            if (!Modal)
            {
                var sections = shell.CurrentItem?.Items.Where(s => s.IsVisible).ToList() ?? new List<ShellSection>();
                if (sections.Count > 1 && Shell.GetTabBarIsVisible(Page))
                    Line("tabs: " + string.Join(" | ", sections.Select(s => s == shell.CurrentItem.CurrentItem ? $"[{s.Title}]" : s.Title)));
                var flyout = Page.IsSet(Shell.FlyoutBehaviorProperty) ? Shell.GetFlyoutBehavior(Page) : shell.FlyoutBehavior;
                if (flyout != FlyoutBehavior.Disabled)
                    Line("menu: " + string.Join(" | ", FlyoutItems(shell).Select(f => f.title)));
                if (shell.CurrentItem?.CurrentItem?.Stack.Count > 1) Line("<- back");
                if (Shell.GetNavBarIsVisible(Page) && Shell.GetTitleView(Page) is View bar)
                {
                    var line = Collect(bar, 0);
                    if (line.Length > 0) Line("bar: " + line);
                }
            }
            foreach (var item in Page.ToolbarItems) Target(item, 0, () => ((IMenuItemController)item).Activate(), item.Text);
            Walk(Page, 0);
        }

        public static List<(string title, Element element)> FlyoutItems(Shell shell) =>
            ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g)
                .Select(e => (title: (e as BaseShellItem)?.Title ?? (e as MenuItem)?.Text, element: e)).ToList();

        /// <summary>The screen as text, runs of labels joined on one line.</summary>
        public override string ToString()
        {
            var lines = new List<string>();
            string run = null;
            Kind runKind = Kind.Line;
            foreach (var (kind, text) in parts)
            {
                if (run != null && kind == runKind && kind != Kind.Line && run.Length + text.Length < 110)
                {
                    run += (kind == Kind.Text ? " | " : " ") + text;
                    continue;
                }
                if (run != null) lines.Add(run);
                (run, runKind) = (text, kind);
            }
            if (run != null) lines.Add(run);
            return string.Join(Environment.NewLine, lines);
        }

        void Line(string text) => parts.Add((Kind.Line, text));

        // The parts of element on one line: an item of a list or the bar.
        string Collect(Element element, int item)
        {
            var start = parts.Count;
            Walk(element, item);
            var texts = parts.Skip(start).Select(p => p.text).ToList();
            parts.RemoveRange(start, parts.Count - start);
            return string.Join(" | ", texts);
        }

        Target Target(Element element, int item, Action act, params string[] names)
        {
            var target = new Target
            {
                Element = element, Item = item, Act = act,
                Names = names.Where(n => !string.IsNullOrWhiteSpace(n) && n != "." && !IsGlyph(n)).Distinct().ToArray()
            };
            if (target.Names.Length > 0) Targets.Add(target);
            return target;
        }

        static bool IsGlyph(string text) => text.Length > 0 && text.All(c => c >= '\uE000' && c <= '\uF8FF');

        static string Shown(Target target, string fallback) => target.Names.FirstOrDefault() ?? fallback;

        /// <summary>The last step of the path a property is bound to, as a person reads it in the XAML.</summary>
        public static string Bound(BindableObject bindable, BindableProperty property)
        {
            var context = getContext?.Invoke(bindable, new object[] { property });
            var binding = context?.GetType().GetField("Binding")?.GetValue(context) as Binding;
            var path = binding?.Path?.Split('.').Last();
            return path == "." ? null : path;
        }

        static string Ids(Element e) => e.AutomationId ?? e.StyleId;

        void Walk(Element e, int item)
        {
            if (e == null || !walked.Add(e) || e is VisualElement v && !v.IsVisible) return;
            switch (e)
            {
                case Calendar calendar: CalendarLines(calendar, item); return;
                case ListView list: ListItems(list); return;
                case ItemsView list: CollectionItems(list); return;
                case Map map: MapLines(map); return;
                case Grid bar when bar.StyleClass?.Contains("SnackBar") == true:
                    var close = bar.Children.OfType<Button>().FirstOrDefault();
                    if (close != null) Target(close, item, close.SendClicked, close.Text);
                    Line($"snackbar: {string.Join(" ", bar.Children.OfType<Label>().Select(l => l.Text))} [{close?.Text}]");
                    return;
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (string.IsNullOrWhiteSpace(text)) return;
                    var taps = label.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count == 0) parts.Add((Kind.Text, text));
                    else
                    {
                        Target(label, item, Tapper(label, taps), Ids(label), text);
                        parts.Add((Kind.Button, label.IsEnabled ? $"<{text}>" : $"<{text}> (disabled)"));
                    }
                    return;
                case Button button:
                    Clickable(button, item, button.SendClicked, button.Text, Ids(button), Bound(button, Button.CommandProperty));
                    return;
                case ImageButton image:
                    Clickable(image, item, image.SendClicked, Ids(image), Bound(image, ImageButton.CommandProperty));
                    return;
                case InputView input:
                    Input(input, item);
                    return;
                case CheckBox check:
                    var box = Target(check, item, () => check.IsChecked = !check.IsChecked, Ids(check), Bound(check, CheckBox.IsCheckedProperty));
                    parts.Add((Kind.Button, $"[{(check.IsChecked ? "x" : " ")}] {Shown(box, "check box")}"));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) { Busy = true; Line("(busy)"); }
                    return;
                case ProgressBar progress:
                    parts.Add((Kind.Text, "progress " + progress.Progress.ToString("P0", CultureInfo.InvariantCulture)));
                    return;
                case IndicatorView steps:
                    Line($"step {steps.Position + 1} of {steps.Count}");
                    return;
                case ZXingScannerView camera:
                    if (camera.IsScanning) Line("camera: scanning (scan TEXT shows it a code)");
                    return;
                case Image picture:
                    // Pictures of the app's resources (logo, background) and icon glyphs are decoration; a file or download is shown.
                    var file = picture.Source is UriImageSource uri ? uri.Uri?.AbsolutePath : (picture.Source as FileImageSource)?.File;
                    if (file != null && (file.Contains('/') || file.Contains('\\'))) parts.Add((Kind.Text, "image " + System.IO.Path.GetFileName(file)));
                    else if (picture.Source is StreamImageSource) parts.Add((Kind.Text, "image"));
                    return;
                case RefreshView refresh:
                    Refresh ??= refresh;
                    if (refresh.IsRefreshing) { Busy = true; Line("(refreshing)"); }
                    break;
                case SwipeView swipe:
                    foreach (var swipeItem in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }
                        .Where(s => s != null).SelectMany(s => s).OfType<SwipeItem>().Where(s => s.IsVisible))
                    {
                        Target(swipeItem, item, swipeItem.OnInvoked, swipeItem.Text, Bound(swipeItem, MenuItem.CommandProperty));
                        parts.Add((Kind.Button, $"[swipe {swipeItem.Text}]"));
                    }
                    break;
            }
            if (e is View view)
            {
                var down = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(s => s.Direction.HasFlag(SwipeDirection.Down));
                if (down != null && SwipeDown.view == null) SwipeDown = (view, down);
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0 && Ids(view) != null) Target(view, item, Tapper(view, taps), Ids(view));
            }
            if (e is Layout<View> layout && BindableLayout.GetItemsSource(layout) != null)
            {
                foreach (var child in layout.Children.Where(c => c.IsVisible)) ItemLine(child, child.BindingContext, null);
                return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, item);
        }

        void Clickable(VisualElement element, int item, Action click, params string[] names)
        {
            var target = Target(element, item, click, names);
            // A button with a text or an id shows those; an icon button shows the command it is bound to (the last name).
            var named = names.Take(names.Length - 1).Where(n => target.Names.Contains(n)).ToList();
            var shown = string.Join(" / ", named.Count > 0 ? named : target.Names.DefaultIfEmpty(element.GetType().Name));
            parts.Add((Kind.Button, element.IsEnabled ? $"[{shown}]" : $"[{shown}] (disabled)"));
        }

        void Input(InputView input, int item)
        {
            var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
            var target = new Target { Element = input, Item = item };
            target.Names = new[] { Ids(input), placeholder, Bound(input, InputView.TextProperty) }.Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().ToArray();
            Inputs.Add(target);
            var kind = input is SearchBar ? "search" : input is Editor ? "editor" : "entry";
            var text = input.Text ?? "";
            if (input is Entry entry && entry.IsPassword) text = new string('*', text.Length);
            Line($"{kind} {string.Join(" / ", target.Names.DefaultIfEmpty("?"))} = \"{text}\"{(input.IsEnabled ? "" : " (disabled)")}");
        }

        static Action Tapper(View view, List<TapGestureRecognizer> taps) => () =>
        {
            foreach (var tap in taps) sendTapped.Invoke(tap, new object[] { view });
        };

        // One numbered line for a list item: the labels and buttons of its view; selecting it taps the view.
        void ItemLine(View view, object item, Action select, bool selected = false)
        {
            var number = Items.Count + 1;
            Items.Add(null);
            var line = Collect(view, number);
            var taps = Descendants(view).OfType<View>().SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Select(t => (v, t))).FirstOrDefault();
            var check = Descendants(view).OfType<CheckBox>().FirstOrDefault();
            Items[number - 1] = taps.t != null ? () => sendTapped.Invoke(taps.t, new object[] { taps.v })
                : select ?? (check != null ? () => check.IsChecked = !check.IsChecked : (Action)(() => { }));
            Line($"  {number}.{(selected ? "*" : "")} {line}");
        }

        static IEnumerable<Element> Descendants(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

        static View Realize(Element list, object item, DataTemplate template, string kind, Action<Element> add)
        {
            var views = realized.GetOrCreateValue(list);
            var key = (kind, item);
            if (views.TryGetValue(key, out var view)) return view;
            var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template;
            view = chosen?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            add(view);
            return views[key] = view;
        }

        void CollectionItems(ItemsView list)
        {
            Lists.Add(list);
            if (!hooked.TryGetValue(list, out _))
            {
                hooked.Add(list, null);
                list.ScrollToRequested += (sender, e) => ScrolledTo(list, e);
            }
            var seen = new HashSet<View>();
            View Make(object item, DataTemplate template, string kind)
            {
                var view = Realize(list, item, template, kind, list.AddLogicalChild);
                seen.Add(view);
                return view;
            }
            var selectable = list as SelectableItemsView;
            var grouped = list as GroupableItemsView;
            Line($"list {Ids(list) ?? list.GetType().Name}{(grouped?.IsGrouped == true ? " (grouped)" : "")}:");
            var any = false;
            void Item(object item)
            {
                any = true;
                var select = selectable != null && selectable.SelectionMode != SelectionMode.None ? () => selectable.SelectedItem = item : (Action)null;
                ItemLine(Make(item, list.ItemTemplate, "item"), item, select, selectable != null && Equals(selectable.SelectedItem, item));
            }
            foreach (var entry in list.ItemsSource ?? Array.Empty<object>())
            {
                if (grouped?.IsGrouped != true) { Item(entry); continue; }
                if (grouped.GroupHeaderTemplate != null) Line($"  -- {Collect(Make(entry, grouped.GroupHeaderTemplate, "header"), 0)} --");
                foreach (var item in entry as IEnumerable ?? Array.Empty<object>()) Item(item);
                if (grouped.GroupFooterTemplate != null) Line($"  ({Collect(Make(entry, grouped.GroupFooterTemplate, "footer"), 0)})");
            }
            if (!any && list.EmptyView != null)
                Line("  " + (list.EmptyViewTemplate != null ? Collect(Make(list.EmptyView, list.EmptyViewTemplate, "empty"), 0)
                    : list.EmptyView is View empty ? Collect(empty, 0) : list.EmptyView.ToString()));
            if (realized.TryGetValue(list, out var views))
            {
                foreach (var gone in views.Where(p => !seen.Contains(p.Value)).ToList())
                {
                    views.Remove(gone.Key);
                    list.RemoveLogicalChild(gone.Value);
                }
            }
        }

        public static List<object> Flat(ItemsView list) =>
            (list.ItemsSource ?? Array.Empty<object>()).Cast<object>()
                .SelectMany(e => list is GroupableItemsView g && g.IsGrouped ? (e as IEnumerable ?? Array.Empty<object>()).Cast<object>() : new[] { e }).ToList();

        /// <summary>The list scrolled so that first is the top item shown: the renderer reports it, and asks for more near the end.</summary>
        public static void Scrolled(ItemsView list, int first)
        {
            var count = Flat(list).Count;
            first = Math.Max(0, Math.Min(first, count - Window));
            var last = Math.Max(0, Math.Min(count - 1, first + Window - 1));
            list.SendScrolled(new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = first, CenterItemIndex = (first + last) / 2, LastVisibleItemIndex = last });
            var threshold = list.RemainingItemsThreshold;
            if (count > 0 && threshold >= 0 && count - 1 - last <= threshold) list.SendRemainingItemsThresholdReached();
        }

        static void ScrolledTo(ItemsView list, ScrollToRequestEventArgs e) =>
            Scrolled(list, e.Mode == ScrollToMode.Position ? e.Index : Flat(list).IndexOf(e.Item));

        void ListItems(ListView list)
        {
            Line($"list {Ids(list) ?? "ListView"}:");
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < cells.Count; i++)
            {
                var index = i;
                var cell = cells[i];
                var view = cell is ViewCell viewCell ? viewCell.View : new Label { Text = (cell as TextCell)?.Text };
                ItemLine(view, cell.BindingContext, () => list.NotifyRowTapped(index, cell), Equals(list.SelectedItem, cell.BindingContext));
            }
        }

        void CalendarLines(Calendar calendar, int item)
        {
            if (!(calendar.Content is Grid grid)) return;
            var title = grid.Children.OfType<Label>().FirstOrDefault()?.Text;
            var marked = new List<string>();
            string selected = null;
            foreach (var button in Descendants(grid).OfType<Button>())
            {
                Target(button, item, button.SendClicked, button.AutomationId, button.Text.Length > 2 ? null : button.AutomationId);
                if (!(button.Parent is Grid cell) || cell == grid) continue;
                if (cell.Children.OfType<Grid>().Any()) marked.Add(button.AutomationId + (button.FontAttributes.HasFlag(FontAttributes.Bold) ? " (bold)" : ""));
                if (button.BorderWidth > 1) selected = button.AutomationId;
            }
            Line($"calendar {title} [CalendarPreviousMonth] [CalendarNextMonth]; tap a day by its date, yyyy-MM-dd");
            Line("  marked: " + (marked.Count == 0 ? "none" : string.Join(", ", marked)) + "; selected: " + (selected ?? "none"));
        }

        void MapLines(Map map)
        {
            Maps.Add(map);
            var shown = (Renderers.GetRenderer(map) as MapRenderer)?.ShownMap;
            Line($"map: {map.Pins.Count} pins" + (shown == null ? " (not drawn yet)" : $", {shown.Markers.Count} markers"));
            if (shown == null) return;
            for (var i = 0; i < shown.Markers.Count; i++)
            {
                var at = shown.Markers[i].Position;
                var pin = map.Pins.FirstOrDefault(p => p.Position.Latitude == at.Latitude && p.Position.Longitude == at.Longitude);
                Line($"  marker {i + 1}: {pin?.Label} {pin?.Address} ({at.Latitude.ToString(CultureInfo.InvariantCulture)}, {at.Longitude.ToString(CultureInfo.InvariantCulture)})");
            }
            if (shown.InfoWindow != null) Line("  info window: " + string.Join(" | ", InfoTexts(shown.InfoWindow)));
        }

        // The texts of the info window's views, found by the app's resource ids.
        static IEnumerable<string> InfoTexts(Android.Views.View window) =>
            typeof(Scope.MLog.Installer.Droid.Resource.Id).GetFields().Where(f => f.IsLiteral)
                .Select(f => window.FindViewById<Android.Widget.TextView>((int)f.GetRawConstantValue())?.Text).Where(t => !string.IsNullOrEmpty(t));
    }
}
