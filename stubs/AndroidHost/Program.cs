// Stands in for the Android device and its renderer: the phone. Starts MainActivity as Android does, hands Firebase a
// device token at first start, then reads a person's actions from standard input, one a line, and shows the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Biometric;
using Firebase.Messaging;
using Scope.MLog.Installer.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using ZXing.Net.Mobile.Forms;
using UI = Xamarin.Forms.Platform.Android.MainThreadDispatcher;
using Renderers = Xamarin.Forms.Platform.Android.Platform;

namespace AndroidHost
{
    public static class Program
    {
        const string Help = @"The phone: actions from standard input, one a line (a line starting with # is skipped).
  show                   print the screen: route, title, tabs, menu, labels, entries, buttons, lists, snackbar, busy
  type NAME TEXT         type TEXT into the entry, editor or search bar NAME, then press the keyboard's enter key
  tap NAME               tap a button, link <...>, check box, swipe item or calendar day; tap #N NAME: the one in item N
  select N               tap item N of the page's lists (numbered from 1 across the page, as show prints them)
  tab TITLE              tap a tab of the bottom bar
  menu TEXT              open the flyout and tap its item TEXT (e.g. Logout), or tap a toolbar item
  back                   press Android's back button
  refresh                pull the page's list down to refresh it
  scroll-end             scroll the page's list to its end
  offline | online       switch the device's network off or on
  pick FILE              the next file the picker or the camera returns
  scan TEXT              the camera of the scanner on screen sees a code with TEXT
  finger ok|fail|cancel  how the finger answers fingerprint prompts from now on
  push TITLE|BODY        a Firebase message arrives (push BODY: a message with data only)
  marker N               tap pin N of the map on screen
  wait MS                wait MS milliseconds, then until the app is idle
  help | quit
NAME is an AutomationId, x:Name, button text, placeholder or link text, or for an icon button the command it is bound
to, as show prints them; case and spaces don't matter. After each action the screen is printed when it changed.
Flags: --device DIR (the device's storage folder; also the variable MLOG_DEVICE_DIR), --clean (empty it first),
--finger ok|fail|cancel (the finger's answer from the start), --quiet (print the screen on show only).";

        static string last;
        static bool quiet;

        public static async Task<int> Main(string[] args)
        {
            var clean = false;
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--device" && value != null) (DeviceStorage.Folder, i) = (Path.GetFullPath(value), i + 1);
                else if (args[i] == "--finger" && Finger(value)) i++;
                else if (args[i] == "--clean") clean = true;
                else if (args[i] == "--quiet") quiet = true;
                else { Console.WriteLine(Help); return args[i] == "--help" ? 0 : 2; }
            }
            if (clean && Directory.Exists(DeviceStorage.Folder)) Directory.Delete(DeviceStorage.Folder, true);

            // Android starts the launcher activity; Firebase gives a device without a token one.
            new Instrumentation().StartActivitySync(new Intent(Android.App.Application.Context, typeof(MainActivity)));
            if (string.IsNullOrEmpty(await SecureStorage.GetAsync("device_token")))
                await FirebaseMessagingService.DeliverNewToken("fcm-" + Guid.NewGuid().ToString("N"));
            await Settle();
            await Print(true);

            string line;
            while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
            {
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                var space = line.IndexOf(' ');
                var (verb, rest) = space < 0 ? (line, "") : (line.Substring(0, space), line.Substring(space + 1).Trim());
                try
                {
                    var shown = await Act(verb.ToLowerInvariant(), rest);
                    if (shown == null) continue;
                    await Settle();
                    await Print(shown.Value);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"! {verb} failed: {e.GetBaseException().Message}");
                }
            }
            await Settle();
            return 0;
        }

        // Runs an action: null when nothing was done (a message says why), else whether the screen is printed in full.
        static async Task<bool?> Act(string verb, string rest)
        {
            int n;
            switch (verb)
            {
                case "show": return true;
                case "help": return Say(Help);
                case "type":
                    var split = (rest + " ").IndexOf(' ');
                    var text = rest.Substring(Math.Min(split + 1, rest.Length));
                    var input = (await OnScreen(s => Find(s.Targets.Where(t => t.Element is InputView), rest.Substring(0, split))))?.Element as InputView;
                    if (input == null) return null;
                    // A person types a key at a time, each once what the last one started has settled; the first key
                    // replaces what the field held.
                    if (text.Length == 0) await UI.InvokeAsync(() => input.Text = "");
                    for (var i = 1; i <= text.Length; i++)
                    {
                        var typed = text.Substring(0, i);
                        // Each key sets the whole text to the letters typed so far, so they always
                        // land at its end, wherever a caret would stand on a phone.
                        await UI.InvokeAsync(() => input.Text = typed);
                        await UI.WaitIdleAsync(TimeSpan.FromMilliseconds(80));
                    }
                    // The enter key does nothing in an Editor here, where on Android it adds a new
                    // line to the Editor's text.
                    await UI.InvokeAsync(() => { if (input is SearchBar search) search.OnSearchButtonPressed(); else (input as Entry)?.SendCompleted(); });
                    return false;
                case "tap":
                    return await OnScreen(s => Find(s.Targets.Where(t => t.Act != null), rest) is Target t
                        ? t.Element is VisualElement { IsEnabled: false } ? Say($"{rest} is disabled") : Do(t.Act) : null);
                case "select":
                    return await OnScreen(s => int.TryParse(rest, out n) && n >= 1 && n <= s.Items.Count ? Do(s.Items[n - 1])
                        : Say(s.Items.Count == 0 ? "no list items on screen" : $"select takes a number from 1 to {s.Items.Count}"));
                case "tab":
                    return await OnScreen(s =>
                    {
                        var item = Shell.Current.CurrentItem;
                        var tab = s.Modal || !Shell.GetTabBarIsVisible(s.Page) ? null : item.Items.FirstOrDefault(t => t.IsVisible && Same(t.Title, rest));
                        // Tapping the tab on show takes it back to its first page.
                        return tab == null ? Say($"no tab {rest} on screen")
                            : Do(() => { if (tab == item.CurrentItem) tab.Navigation.PopToRootAsync(); else ((IShellItemController)item).ProposeSection(tab); });
                    });
                case "menu":
                    return await OnScreen(s =>
                    {
                        if (s.Page.ToolbarItems.FirstOrDefault(t => Same(t.Text, rest)) is ToolbarItem tool) return Do(((IMenuItemController)tool).Activate);
                        if (s.Modal || !Screen.HasMenu(Shell.Current, s.Page)) return Say("this screen has no menu");
                        var entry = Screen.Menu(Shell.Current).FirstOrDefault(f => Same(f.title, rest)).element;
                        return entry == null ? Say($"the menu has no {rest}") : Do(() => ((IShellController)Shell.Current).OnFlyoutItemSelected(entry));
                    });
                case "back":
                    // At the app's first page the app stays in front and runs on here, where
                    // Android would move it to the background.
                    return await OnScreen(s => s.Modal ? Do(() => { if (!s.Page.SendBackButtonPressed()) Shell.Current.Navigation.PopModalAsync(); })
                        : Shell.Current.SendBackButtonPressed() ? false : Say("back at the app's first page: Android puts the app in the background"));
                case "refresh":
                    return await OnScreen(s => s.Refresh?.IsEnabled == true ? Do(() => s.Refresh.IsRefreshing = true)
                        : s.SwipeDown.swipe != null ? Do(() => s.SwipeDown.swipe.SendSwiped(s.SwipeDown.view, SwipeDirection.Down)) : Say("nothing on screen refreshes"));
                case "scroll-end":
                    return await OnScreen(s => s.Lists.Count > 0 ? Do(() => Screen.Scrolled(s.Lists[0], int.MaxValue)) : Say("no list on screen scrolls"));
                case "offline": Connectivity.NetworkAccess = NetworkAccess.None; return false;
                case "online": Connectivity.NetworkAccess = NetworkAccess.Internet; return false;
                case "pick":
                    if (!File.Exists(rest)) return Say($"no file {rest}");
                    PickedFiles.Enqueue(rest);
                    return Say($"the next file picked or photo taken is {Path.GetFileName(rest)}");
                case "scan":
                    return await UI.InvokeAsync(() => ZXingScannerView.CameraSees(rest)) ? false : Say("no scanner on screen is looking");
                case "finger": return Say(Finger(rest) ? $"the finger answers prompts with {rest}" : "finger takes ok, fail or cancel");
                case "push":
                    var bar = rest.IndexOf('|');
                    await FirebaseMessagingService.DeliverMessage(bar < 0 ? new RemoteMessage("mlog", data: new Dictionary<string, string> { ["message"] = rest })
                        : new RemoteMessage("mlog", new RemoteMessage.Notification(rest.Substring(0, bar), rest.Substring(bar + 1))));
                    return false;
                case "marker":
                    return await OnScreen(s =>
                    {
                        var map = s.Maps.Select(m => (Renderers.GetRenderer(m) as MapRenderer)?.ShownMap).FirstOrDefault(m => m != null);
                        if (map == null || !int.TryParse(rest, out n) || n < 1 || n > map.Markers.Count)
                            return Say(map == null ? "no map on screen" : $"marker takes a number from 1 to {map.Markers.Count}");
                        map.TapMarker(map.Markers[n - 1]);
                        return map.InfoWindow == null ? Say("the tap shows no info window") ?? false : false;
                    });
                case "wait":
                    if (!int.TryParse(rest, out n)) return Say("wait takes milliseconds");
                    await Task.Delay(n);
                    return false;
                default: return Say($"unknown action {verb}; help lists the actions");
            }
        }

        static bool Finger(string answer)
        {
            var finger = answer switch { "ok" => FingerResponse.Accept, "fail" => FingerResponse.Reject, "cancel" => FingerResponse.Cancel, _ => (FingerResponse?)null };
            if (finger != null) BiometricPrompt.Finger = finger.Value;
            return finger != null;
        }

        static bool? Do(Action act)
        {
            act();
            return false;
        }

        static bool? Say(string why)
        {
            Console.WriteLine(why.Contains('\n') ? why : "(" + why + ")");
            return null;
        }

        // Names match ignoring case and spaces: "Logout" is the item "Log out".
        static bool Same(string a, string b) => a != null && string.Equals(a.Replace(" ", ""), b.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);

        static Task<T> OnScreen<T>(Func<Screen, T> act) => UI.InvokeAsync(() => act(Screen.Read()));

        // The target a person names: "#N NAME" is the one in list item N; else the one outside lists, or the only one.
        static Target Find(IEnumerable<Target> targets, string name)
        {
            var item = 0;
            var space = name.IndexOf(' ');
            if (name.StartsWith("#") && (space < 0 || !int.TryParse(name.Substring(1, space - 1), out item)))
            {
                Say("say #N NAME");
                return null;
            }
            if (item > 0) name = name.Substring(space + 1).Trim();
            var found = targets.Where(t => t.Names.Any(n => Same(n, name)) && (item == 0 || t.Item == item)).ToList();
            var outside = found.FirstOrDefault(t => t.Item == 0) ?? (found.Count == 1 ? found[0] : null);
            if (outside == null) Say(found.Count == 0 ? $"nothing named {name} on screen" : $"{name} is in items {string.Join(", ", found.Select(t => t.Item))}: say #N {name}");
            return outside;
        }

        // Waits until the main thread has been idle for 600 ms (longer than the app's half-second pauses before a
        // prompt or a load) and the screen shows nothing busy, 20 s at most.
        static async Task Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            do await UI.WaitIdleAsync(TimeSpan.FromMilliseconds(600), TimeSpan.FromSeconds(20));
            while (await UI.InvokeAsync(() => Screen.Read().Busy) && DateTime.UtcNow < end && await Task.Delay(100).ContinueWith(_ => true));
            if (DateTime.UtcNow >= end) Console.WriteLine("(still busy after 20 s)");
        }

        static async Task Print(bool full)
        {
            var text = await UI.InvokeAsync(() => Screen.Read().ToString());
            if (full || !quiet) Console.WriteLine(!full && text == last ? "(screen unchanged)" : text);
            last = text;
        }
    }
}
