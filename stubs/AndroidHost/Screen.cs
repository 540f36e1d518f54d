// Stands in for the Android device's screen and its renderer: reads the page shown (shell content, modal pages on
// top, list items built from their item templates, the map's renderer) as text, keeping what a person can tap,
// type into and select.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using ZXing.Net.Mobile.Forms;
using Calendar = XamForms.Controls.Calendar;
using Renderers = Xamarin.Forms.Platform.Android.Platform;

namespace AndroidHost
{
    /// <summary>Something a person can tap or type into; Item is the list item it is in, 0 for none.</summary>
    sealed record Target(string[] Names, Element Element, int Item, Action Act);

    sealed class Screen
    {
        enum Kind { Text, Button, Line }

        // Item views made from templates, kept per list as the renderer keeps the views it realized.
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> realized = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        static readonly MethodInfo getContext = typeof(BindableObject).GetMethod("GetContext", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// A fixed count of items, whatever their size; Android's RecyclerView shows as many as its
        /// layout fits on the screen.
        /// </summary>
        const int Window = 5; // list items a phone's screen shows at once

        readonly List<(Kind kind, string text)> parts = new List<(Kind, string)>();
        readonly HashSet<Element> walked = new HashSet<Element>();
        public readonly List<Target> Targets = new List<Target>();
        public readonly List<Action> Items = new List<Action>();
        public readonly List<ItemsView> Lists = new List<ItemsView>();
        public readonly List<Map> Maps = new List<Map>();
        public RefreshView Refresh;
        public (View view, SwipeGestureRecognizer swipe) SwipeDown;
        public bool Busy, Modal;
        public Page Page;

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
            (Page, Modal) = (modal ?? shell.CurrentPage, modal != null);
            Line($"== {shell.CurrentState?.Location}{(Modal ? " + modal " + modal.GetType().Name : "")}");
            if (Page == null) return;
            if (!string.IsNullOrEmpty(Page.Title)) Line("title: " + Page.Title);
            if (!Modal)
            {
                var tabs = shell.CurrentItem.Items.Where(s => s.IsVisible).ToList();
                if (tabs.Count > 1 && Shell.GetTabBarIsVisible(Page))
                    Line("tabs: " + string.Join(" | ", tabs.Select(s => s == shell.CurrentItem.CurrentItem ? $"[{s.Title}]" : s.Title)));
                if (HasMenu(shell, Page)) Line("menu: " + string.Join(" | ", Menu(shell).Select(f => f.title)));
                if (shell.CurrentItem.CurrentItem?.Stack.Count > 1) Line("<- back");
                if (Shell.GetNavBarIsVisible(Page) && Shell.GetTitleView(Page) is View bar) Line("bar: " + Collect(bar, 0));
            }
            Walk(Page, 0);
        }

        public static bool HasMenu(Shell shell, Page page) =>
            (page.IsSet(Shell.FlyoutBehaviorProperty) ? Shell.GetFlyoutBehavior(page) : shell.FlyoutBehavior) != FlyoutBehavior.Disabled;

        public static IEnumerable<(string title, Element element)> Menu(Shell shell) =>
            ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g).Select(e => ((e as BaseShellItem)?.Title ?? (e as MenuItem)?.Text, e));

        /// <summary>The screen as text: runs of labels joined by " | ", runs of buttons by spaces.</summary>
        public override string ToString()
        {
            var lines = new List<(Kind kind, string text)>();
            foreach (var part in parts)
            {
                var last = lines.Count - 1;
                if (last >= 0 && part.kind != Kind.Line && lines[last].kind == part.kind && lines[last].text.Length + part.text.Length < 110)
                    lines[last] = (part.kind, lines[last].text + (part.kind == Kind.Text ? " | " : " ") + part.text);
                else lines.Add(part);
            }
            return string.Join(Environment.NewLine, lines.Select(l => l.text));
        }

        void Line(string text) => parts.Add((Kind.Line, text));

        // The parts of element on one line: a list item, a group header or the bar.
        string Collect(Element element, int item)
        {
            var start = parts.Count;
            Walk(element, item);
            var text = string.Join(" | ", parts.Skip(start).Select(p => p.text));
            parts.RemoveRange(start, parts.Count - start);
            return text;
        }

        string[] Add(Element element, int item, Action act, params string[] names)
        {
            names = names.Where(n => !string.IsNullOrWhiteSpace(n) && n != "." && !n.All(c => c >= '\uE000' && c <= '\uF8FF')).Distinct().ToArray();
            if (names.Length > 0) Targets.Add(new Target(names, element, item, act));
            return names;
        }

        /// <summary>The last step of the path a property is bound to, as a person reads it in the XAML.</summary>
        static string Bound(BindableObject bindable, BindableProperty property)
        {
            var context = getContext?.Invoke(bindable, new object[] { property });
            var path = (context?.GetType().GetField("Binding")?.GetValue(context) as Binding)?.Path?.Split('.').Last();
            return path == "." ? null : path;
        }

        static string Id(Element e) => e.AutomationId ?? e.StyleId;

        static string Off(VisualElement e) => e.IsEnabled ? "" : " (disabled)";

        static Action Tap(View view, IEnumerable<TapGestureRecognizer> taps) => () =>
        {
            foreach (var tap in taps.ToList()) sendTapped.Invoke(tap, new object[] { view });
        };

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
                    var close = bar.Children.OfType<Button>().First();
                    Add(close, item, close.SendClicked, close.Text);
                    Line($"snackbar: {string.Join(" ", bar.Children.OfType<Label>().Select(l => l.Text))} [{close.Text}]");
                    return;
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    var taps = label.GestureRecognizers.OfType<TapGestureRecognizer>();
                    if (string.IsNullOrWhiteSpace(text)) return;
                    if (!taps.Any()) parts.Add((Kind.Text, text));
                    else parts.Add((Kind.Button, $"<{Add(label, item, Tap(label, taps), Id(label), text).Last()}>{Off(label)}"));
                    return;
                case Button button: Clickable(button, item, button.SendClicked, button.Text, Id(button), Bound(button, Button.CommandProperty)); return;
                case ImageButton image: Clickable(image, item, image.SendClicked, Id(image), Bound(image, ImageButton.CommandProperty)); return;
                case CheckBox check:
                    var named = Add(check, item, () => check.IsChecked = !check.IsChecked, Id(check), Bound(check, CheckBox.IsCheckedProperty));
                    parts.Add((Kind.Button, $"[{(check.IsChecked ? "x" : " ")}] {named.FirstOrDefault()}"));
                    return;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                    var names = Add(input, item, null, Id(input), placeholder, Bound(input, InputView.TextProperty));
                    var typed = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    Line($"{(input is SearchBar ? "search" : input is Editor ? "editor" : "entry")} {string.Join(" / ", names)} = \"{typed}\"{Off(input)}");
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) { Busy = true; Line("(busy)"); }
                    return;
                case ProgressBar progress: parts.Add((Kind.Text, $"progress {progress.Progress * 100:0}%")); return;
                case IndicatorView steps: Line($"step {steps.Position + 1} of {steps.Count}"); return;
                case ZXingScannerView camera:
                    if (camera.IsScanning) Line("camera: scanning (scan TEXT shows it a code)");
                    return;
                case Image picture:
                    // The app's own pictures (logo, background) and icon glyphs are decoration; a file or a download is shown.
                    var file = picture.Source is UriImageSource uri ? uri.Uri?.AbsolutePath : (picture.Source as FileImageSource)?.File;
                    if (file?.IndexOfAny(new[] { '/', '\\' }) >= 0) parts.Add((Kind.Text, "image " + System.IO.Path.GetFileName(file)));
                    else if (picture.Source is StreamImageSource) parts.Add((Kind.Text, "image"));
                    return;
                case RefreshView refresh:
                    Refresh ??= refresh;
                    if (refresh.IsRefreshing) { Busy = true; Line("(refreshing)"); }
                    break;
                case SwipeView swipe:
                    // Swipe items can be tapped without a swipe here, where Android shows them
                    // only once the row is swiped open.
                    foreach (var s in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.SelectMany(i => i ?? new SwipeItems()).OfType<SwipeItem>())
                        parts.Add((Kind.Button, $"[swipe {Add(s, item, s.OnInvoked, s.Text, Bound(s, MenuItem.CommandProperty)).FirstOrDefault()}]"));
                    break;
            }
            if (e is View view)
            {
                var down = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(s => s.Direction.HasFlag(SwipeDirection.Down));
                if (down != null && SwipeDown.view == null) SwipeDown = (view, down);
                if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) Add(view, item, Tap(view, view.GestureRecognizers.OfType<TapGestureRecognizer>()), Id(view));
            }
            if (e is Layout<View> layout && BindableLayout.GetItemsSource(layout) != null)
                foreach (var child in layout.Children.Where(c => c.IsVisible)) ItemLine(child, null);
            else
                foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, item);
        }

        // A button shows its text or id; an icon button the command it is bound to (the last name).
        void Clickable(VisualElement button, int item, Action click, params string[] names)
        {
            var named = Add(button, item, click, names);
            var shown = named.Where(n => names.Take(names.Length - 1).Contains(n)).DefaultIfEmpty(named.FirstOrDefault() ?? button.GetType().Name);
            parts.Add((Kind.Button, $"[{string.Join(" / ", shown)}]{Off(button)}"));
        }

        // One numbered line for a list item: the labels and buttons of its view. Selecting it taps what in it takes a
        // tap, else selects it (select), else toggles its check box.
        void ItemLine(View view, Action select, bool selected = false)
        {
            var number = Items.Count + 1;
            Items.Add(null);
            var line = Collect(view, number);
            var tapped = Descendants(view).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            var check = Descendants(view).OfType<CheckBox>().FirstOrDefault();
            Items[number - 1] = tapped != null ? Tap(tapped, tapped.GestureRecognizers.OfType<TapGestureRecognizer>())
                : select ?? (() => { if (check != null) check.IsChecked = !check.IsChecked; });
            Line($"  {number}.{(selected ? "*" : "")} {line}");
        }

        static IEnumerable<Element> Descendants(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

        void CollectionItems(ItemsView list)
        {
            // Each item gets its own view from its template, kept while the item stays in the
            // source, where Android's RecyclerView makes views only for items near the screen and
            // reuses them for others.
            var views = realized.GetValue(list, l =>
            {
                // A ScrollTo request puts the item at the top at once, ignoring its
                // ScrollToPosition and animate flag, which Android honours.
                l.ScrollToRequested += (sender, e) => Scrolled(l, e.Mode == ScrollToMode.Position ? e.Index : Flat(l).IndexOf(e.Item));
                return new Dictionary<object, View>();
            });
            var seen = new HashSet<object>();
            // The view of an item (or group header, footer, empty view) from its template, as the renderer makes it.
            View Make(object item, DataTemplate template, string kind)
            {
                var key = (kind, item);
                seen.Add(key);
                if (views.TryGetValue(key, out var made)) return made;
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template;
                var view = chosen?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                list.AddLogicalChild(view);
                return views[key] = view;
            }
            Lists.Add(list);
            var selectable = list as SelectableItemsView;
            var grouped = (list as GroupableItemsView)?.IsGrouped == true ? (GroupableItemsView)list : null;
            Line($"list {Id(list) ?? list.GetType().Name}{(grouped != null ? " (grouped)" : "")}:");
            var any = false;
            void Item(object item)
            {
                any = true;
                var select = selectable?.SelectionMode > SelectionMode.None ? () => selectable.SelectedItem = item : (Action)null;
                // In Multiple selection mode a selection still sets SelectedItem, where Android's
                // renderer adds the item to SelectedItems.
                ItemLine(Make(item, list.ItemTemplate, "item"), select, Equals(selectable?.SelectedItem, item));
            }
            foreach (var entry in list.ItemsSource ?? Array.Empty<object>())
            {
                if (grouped == null) { Item(entry); continue; }
                if (grouped.GroupHeaderTemplate != null) Line($"  -- {Collect(Make(entry, grouped.GroupHeaderTemplate, "header"), 0)} --");
                foreach (var item in entry as IEnumerable ?? Array.Empty<object>()) Item(item);
                if (grouped.GroupFooterTemplate != null) Line($"  ({Collect(Make(entry, grouped.GroupFooterTemplate, "footer"), 0)})");
            }
            if (!any && list.EmptyView != null)
                Line("  " + (list.EmptyViewTemplate != null ? Collect(Make(list.EmptyView, list.EmptyViewTemplate, "empty"), 0)
                    : list.EmptyView is View empty ? Collect(empty, 0) : list.EmptyView.ToString()));
            foreach (var gone in views.Where(p => !seen.Contains(p.Key)).ToList())
            {
                views.Remove(gone.Key);
                list.RemoveLogicalChild(gone.Value);
            }
        }

        static List<object> Flat(ItemsView list) => (list.ItemsSource ?? Array.Empty<object>()).Cast<object>()
            .SelectMany(e => (list as GroupableItemsView)?.IsGrouped == true ? (e as IEnumerable ?? Array.Empty<object>()).Cast<object>() : new[] { e }).ToList();

        /// <summary>The list shows item first at its top: the renderer reports the scroll, and near the end asks for more.</summary>
        public static void Scrolled(ItemsView list, int first)
        {
            var count = Flat(list).Count;
            first = Math.Max(0, Math.Min(first, count - Window));
            var last = Math.Max(0, Math.Min(count - 1, first + Window - 1));
            // The scroll deltas and offsets stay zero here, where Android reports how far the list
            // moved.
            list.SendScrolled(new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = first, CenterItemIndex = (first + last) / 2, LastVisibleItemIndex = last });
            if (count > 0 && list.RemainingItemsThreshold >= 0 && count - 1 - last <= list.RemainingItemsThreshold) list.SendRemainingItemsThresholdReached();
        }

        void ListItems(ListView list)
        {
            Line($"list {Id(list) ?? "ListView"}:");
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < cells.Count; i++)
            {
                var (index, cell) = (i, cells[i]);
                // A TextCell shows only its Text, without the Detail that Android's cell shows,
                // and any other cell that is not a ViewCell gives an item line with no text.
                var view = (cell as ViewCell)?.View ?? new Label { Text = (cell as TextCell)?.Text };
                ItemLine(view, () => list.NotifyRowTapped(index, cell), Equals(list.SelectedItem, cell.BindingContext));
            }
        }

        // A month of day buttons: the days marked (with a background pattern) and the one selected, by date.
        void CalendarLines(Calendar calendar, int item)
        {
            if (!(calendar.Content is Grid grid)) return;
            var (marked, selected) = (new List<string>(), "none");
            foreach (var button in Descendants(grid).OfType<Button>())
            {
                Add(button, item, button.SendClicked, button.AutomationId);
                if (!(button.Parent is Grid cell) || cell == grid) continue;
                if (cell.Children.OfType<Grid>().Any()) marked.Add(button.AutomationId + (button.FontAttributes.HasFlag(FontAttributes.Bold) ? " (bold)" : ""));
                if (button.BorderWidth > 1) selected = button.AutomationId;
            }
            Line($"calendar {grid.Children.OfType<Label>().FirstOrDefault()?.Text} [CalendarPreviousMonth] [CalendarNextMonth]; tap a day by its date, yyyy-MM-dd");
            Line($"  marked: {(marked.Count == 0 ? "none" : string.Join(", ", marked))}; selected: {selected}");
        }

        void MapLines(Map map)
        {
            Maps.Add(map);
            var shown = (Renderers.GetRenderer(map) as MapRenderer)?.ShownMap;
            Line($"map: {map.Pins.Count} pins" + (shown == null ? " (not drawn yet)" : $", {shown.Markers.Count} markers (marker N taps one)"));
            for (var i = 0; i < (shown?.Markers.Count ?? 0); i++)
            {
                var at = shown.Markers[i].Position;
                var pin = map.Pins.FirstOrDefault(p => p.Position.Latitude == at.Latitude && p.Position.Longitude == at.Longitude);
                var icon = typeof(Scope.MLog.Installer.Droid.Resource.Drawable).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == shown.Markers[i].Icon)?.Name;
                Line($"  marker {i + 1}: {string.Join(" ", new[] { pin?.Label, pin?.Address }.Where(t => !string.IsNullOrEmpty(t)))} ({at.Latitude:0.#####}, {at.Longitude:0.#####}) {icon ?? "default"} icon");
            }
            // The info window's texts, found by the app's resource ids.
            if (shown?.InfoWindow != null)
                Line("  info window: " + string.Join(" | ", typeof(Scope.MLog.Installer.Droid.Resource.Id).GetFields().Where(f => f.IsLiteral)
                    .Select(f => shown.InfoWindow.FindViewById<Android.Widget.TextView>((int)f.GetRawConstantValue())?.Text).Where(t => !string.IsNullOrEmpty(t))));
        }
    }
}
