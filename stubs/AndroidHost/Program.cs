// Stands in for the Android device and its renderer: the phone. Starts MainActivity as Android does, hands Firebase
// a device token at first start, then reads a person's actions from standard input, one a line, and shows the screen.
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
        const string Help = @"The phone: actions from standard input, one a line (lines starting with # are skipped).
  show                 print the screen: route, title, tabs, menu, labels, entries, buttons, lists, snackbar, busy
  type NAME TEXT       type TEXT into the entry, editor or search bar NAME, then press the keyboard's enter key
  tap NAME             tap a button, link, check box, swipe item or calendar day; tap #N NAME: the one in list item N
  select N             tap item N of the page's lists (numbered from 1 across the page, as show prints them)
  tab TITLE            tap a tab of the bottom bar
  menu TEXT            open the flyout and tap its item TEXT (e.g. Logout), or a toolbar item
  back                 press Android's back button
  refresh              pull the page's list down to refresh
  scroll-end           scroll the page's list to its end
  offline | online     switch the network off or on
  pick FILE            the next file the picker or camera returns
  scan TEXT            the camera of the scanner on screen sees a code with TEXT
  finger ok|fail|cancel  how the finger answers fingerprint prompts from now on
  push TITLE|BODY      a Firebase message arrives (push BODY: a data-only message)
  marker N             tap pin N of the map on screen
  wait MS              wait MS milliseconds, then until the app is idle
  help | quit
NAME is an AutomationId, x:Name, button text, placeholder, link text, or for an icon button the command it is bound
to (show prints it). After each action the screen is printed when it changed (--quiet: only on show).
Flags: --device DIR (the device's storage folder, also MLOG_DEVICE_DIR), --clean (empty it first),
--finger ok|fail|cancel (the finger's answer from the start), --quiet.";

        static string last;
        static bool quiet;

        public static async Task<int> Main(string[] args)
        {
            var clean = false;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--device" when i + 1 < args.Length: DeviceStorage.Folder = Path.GetFullPath(args[++i]); break;
                    case "--clean": clean = true; break;
                    case "--quiet": quiet = true; break;
                    case "--finger" when i + 1 < args.Length: Finger(args[++i]); break;
                    case "--help": case "-h": Console.WriteLine(Help); return 0;
                    default: Console.Error.WriteLine($"unknown flag {args[i]}\n{Help}"); return 2;
                }
            }
            if (clean && Directory.Exists(DeviceStorage.Folder)) Directory.Delete(DeviceStorage.Folder, true);

            // Android starts the launcher activity; Firebase gives a device without a token one.
            new Instrumentation().StartActivitySync(new Intent(Android.App.Application.Context, typeof(MainActivity)));
            if (string.IsNullOrEmpty(await SecureStorage.GetAsync("device_token")))
                await FirebaseMessagingService.DeliverNewToken("fcm-" + Guid.NewGuid().ToString("N"));
            await Settle();
            await Print(true);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                var space = line.IndexOf(' ');
                var (verb, rest) = space < 0 ? (line, "") : (line.Substring(0, space), line.Substring(space + 1).Trim());
                if (verb == "quit") break;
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
            return 0;
        }

        // Runs an action; null when nothing was done (a message says why), else whether the screen is printed in full.
        static async Task<bool?> Act(string verb, string rest)
        {
            switch (verb)
            {
                case "show": return true;
                case "help": Console.WriteLine(Help); return null;
                case "type":
                {
                    var space = rest.IndexOf(' ');
                    var (name, text) = space < 0 ? (rest, "") : (rest.Substring(0, space), rest.Substring(space + 1));
                    var input = await OnScreen(s => Find(s.Inputs, name, out var why) ?? Say(why));
                    if (input == null) return null;
                    var view = (InputView)input.Element;
                    // A person types one key at a time, each after what the last one started has settled; the
                    // first key replaces what the field held.
                    if (text.Length == 0) await UI.InvokeAsync(() => view.Text = "");
                    for (var i = 0; i < text.Length; i++)
                    {
                        var typed = text.Substring(0, i + 1);
                        await UI.InvokeAsync(() => view.Text = typed);
                        await UI.WaitIdleAsync(TimeSpan.FromMilliseconds(80));
                    }
                    await UI.InvokeAsync(() =>
                    {
                        if (view is SearchBar search) search.OnSearchButtonPressed();
                        else if (view is Entry entry) entry.SendCompleted();
                    });
                    return false;
                }
                case "tap":
                    return await OnScreen(s =>
                    {
                        var target = Find(s.Targets, rest, out var why);
                        if (target == null) return Say<bool?>(why);
                        if (target.Element is VisualElement v && !v.IsEnabled) return Say<bool?>($"{rest} is disabled");
                        target.Act();
                        return false;
                    });
                case "select":
                    return await OnScreen(s =>
                    {
                        if (!int.TryParse(rest, out var n) || n < 1 || n > s.Items.Count)
                            return Say<bool?>(s.Items.Count == 0 ? "no list items on screen" : $"select takes a number from 1 to {s.Items.Count}");
                        s.Items[n - 1]();
                        return false;
                    });
                case "tab":
                    return await OnScreen(s =>
                    {
                        var shell = Shell.Current;
                        var section = s.Modal || !Shell.GetTabBarIsVisible(s.Page) ? null
                            : shell.CurrentItem?.Items.FirstOrDefault(t => t.IsVisible && Same(t.Title, rest));
                        if (section == null) return Say<bool?>($"no tab {rest} on screen");
                        // Tapping the tab on show takes it back to its first page.
                        if (section == shell.CurrentItem.CurrentItem) section.Navigation.PopToRootAsync();
                        else ((IShellItemController)shell.CurrentItem).ProposeSection(section);
                        return false;
                    });
                case "menu":
                    return await OnScreen(s =>
                    {
                        var shell = Shell.Current;
                        var tool = s.Page.ToolbarItems.FirstOrDefault(t => Same(t.Text, rest));
                        if (tool != null) { ((IMenuItemController)tool).Activate(); return false; }
                        var flyout = s.Page.IsSet(Shell.FlyoutBehaviorProperty) ? Shell.GetFlyoutBehavior(s.Page) : shell.FlyoutBehavior;
                        if (s.Modal || flyout == FlyoutBehavior.Disabled) return Say<bool?>("this screen has no menu");
                        var item = Screen.FlyoutItems(shell).FirstOrDefault(f => Same(f.title, rest));
                        if (item.element == null) return Say<bool?>($"the menu has no {rest}");
                        ((IShellController)shell).OnFlyoutItemSelected(item.element);
                        return false;
                    });
                case "back":
                    return await OnScreen(s =>
                    {
                        if (s.Modal)
                        {
                            if (!s.Page.SendBackButtonPressed()) Shell.Current.Navigation.PopModalAsync();
                        }
                        else if (!Shell.Current.SendBackButtonPressed()) return Say<bool?>("[android] back at the app's first page: Android would put the app in the background");
                        return false;
                    });
                case "refresh":
                    return await OnScreen(s =>
                    {
                        if (s.Refresh != null && s.Refresh.IsEnabled) s.Refresh.IsRefreshing = true;
                        else if (s.SwipeDown.swipe != null) s.SwipeDown.swipe.SendSwiped(s.SwipeDown.view, SwipeDirection.Down);
                        else return Say<bool?>("nothing on screen refreshes");
                        return false;
                    });
                case "scroll-end":
                    return await OnScreen(s =>
                    {
                        var list = s.Lists.FirstOrDefault();
                        if (list == null) return Say<bool?>("no list on screen scrolls");
                        Screen.Scrolled(list, int.MaxValue);
                        return false;
                    });
                case "offline": Connectivity.NetworkAccess = NetworkAccess.None; return false;
                case "online": Connectivity.NetworkAccess = NetworkAccess.Internet; return false;
                case "pick":
                    if (!File.Exists(rest)) return Say<bool?>($"no file {rest}");
                    PickedFiles.Enqueue(rest);
                    Console.WriteLine($"(the next file picked or photo taken is {Path.GetFileName(rest)})");
                    return null;
                case "scan":
                    return await UI.InvokeAsync(() => ZXingScannerView.CameraSees(rest)) ? false : Say<bool?>("no scanner on screen is looking");
                case "finger":
                    if (!Finger(rest)) return Say<bool?>("finger takes ok, fail or cancel");
                    Console.WriteLine($"(the finger answers prompts with {rest})");
                    return null;
                case "push":
                {
                    var bar = rest.IndexOf('|');
                    var message = bar < 0 ? new RemoteMessage("mlog", data: new Dictionary<string, string> { ["message"] = rest })
                        : new RemoteMessage("mlog", new RemoteMessage.Notification(rest.Substring(0, bar), rest.Substring(bar + 1)));
                    await FirebaseMessagingService.DeliverMessage(message);
                    return false;
                }
                case "marker":
                    return await OnScreen(s =>
                    {
                        var shown = s.Maps.Select(m => (Renderers.GetRenderer(m) as MapRenderer)?.ShownMap).FirstOrDefault(m => m != null);
                        if (shown == null) return Say<bool?>("no map on screen");
                        if (!int.TryParse(rest, out var n) || n < 1 || n > shown.Markers.Count) return Say<bool?>($"marker takes a number from 1 to {shown.Markers.Count}");
                        shown.TapMarker(shown.Markers[n - 1]);
                        if (shown.InfoWindow == null) Console.WriteLine("(the tap shows no info window)");
                        return false;
                    });
                case "wait":
                    if (!int.TryParse(rest, out var ms)) return Say<bool?>("wait takes milliseconds");
                    await Task.Delay(ms);
                    return false;
                default:
                    return Say<bool?>($"unknown action {verb}; help lists the actions");
            }
        }

        static bool Finger(string answer)
        {
            switch (answer)
            {
                case "ok": BiometricPrompt.Finger = FingerResponse.Accept; return true;
                case "fail": BiometricPrompt.Finger = FingerResponse.Reject; return true;
                case "cancel": BiometricPrompt.Finger = FingerResponse.Cancel; return true;
                default: return false;
            }
        }

        static T Say<T>(string why)
        {
            Console.WriteLine("(" + why + ")");
            return default;
        }

        static Target Say(string why) => Say<Target>(why);

        // Names match ignoring case and spaces: "Logout" is the item "Log out".
        static bool Same(string a, string b) => a != null && string.Equals(a.Replace(" ", ""), b.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);

        static Task<T> OnScreen<T>(Func<Screen, T> act) => UI.InvokeAsync(() => act(Screen.Read()));

        // The target a person names: "#N NAME" is the one in list item N; else the one outside lists, or the only one.
        static Target Find(List<Target> targets, string name, out string why)
        {
            why = null;
            var item = 0;
            if (name.StartsWith("#"))
            {
                var space = name.IndexOf(' ');
                if (space < 0 || !int.TryParse(name.Substring(1, space - 1), out item)) { why = "say #N NAME"; return null; }
                name = name.Substring(space + 1).Trim();
            }
            var found = targets.Where(t => t.Names.Any(n => Same(n, name)) && (item == 0 || t.Item == item)).ToList();
            var outside = found.FirstOrDefault(t => t.Item == 0);
            if (outside != null || found.Count == 1) return outside ?? found[0];
            why = found.Count == 0 ? $"nothing named {name} on screen" : $"{name} is in items {string.Join(", ", found.Select(t => t.Item))}: say #N {name}";
            return null;
        }

        // Waits until the main thread has been idle for 600 ms (longer than the app's half-second pauses before a
        // prompt or a load) and the screen shows nothing busy (20 s at most).
        static async Task Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                await UI.WaitIdleAsync(TimeSpan.FromMilliseconds(600), TimeSpan.FromSeconds(20));
                if (!await UI.InvokeAsync(() => Screen.Read().Busy)) return;
                if (DateTime.UtcNow > end) { Console.WriteLine("(still busy after 20 s)"); return; }
                await Task.Delay(100);
            }
        }

        static async Task Print(bool full)
        {
            var text = await UI.InvokeAsync(() => Screen.Read().ToString());
            if (full || !quiet) Console.WriteLine(!full && text == last ? "(screen unchanged)" : text);
            last = text;
        }
    }
}
