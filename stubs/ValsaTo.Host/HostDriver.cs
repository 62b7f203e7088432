// Stands in for the phone's Xamarin.Forms platform: boots the real App on a UI thread of its own
// (Forms.Init, the activity start), raises the page lifecycle, shows dialogs, and takes the user's
// input (tap, type, pick, back) by number or visible text. Program.cs and the tests drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalroNo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ValsaTo.Host
{
    public sealed class HostDriver : IDisposable
    {
        static HostDriver current;
        static Dictionary<FieldInfo, object> appStatics;
        static bool logHooked;

        internal UiLoop Loop { get; } = new UiLoop();
        readonly TextScreen screen = new TextScreen();
        readonly List<object> dialogs = new List<object>();
        readonly Dictionary<object, string> promptValues = new Dictionary<object, string>();
        readonly List<string> notices = new List<string>();
        List<Page> shownPages = new List<Page>();
        List<ScreenItem> items = new List<ScreenItem>();
        Thread uiThread;
        volatile bool stopping;
        bool syncQueued;
        App app;
        BankServer.Server ownServer, server;
        HostSmsRetriever sms;
        HostNfc nfc;
        TaskCompletionSource<string> cardScan;

        public string DataDir { get; private set; }
        public string ServerBase { get; private set; }
        /// <summary>True once the app ended (IFinishApp, Application.Quit, back at the root).</summary>
        public bool Exited { get; private set; }
        /// <summary>Exceptions that escaped the app's handlers; each is also shown on the screen.</summary>
        public List<Exception> Errors { get; } = new List<Exception>();
        /// <summary>XF log lines and stand-in messages.</summary>
        public List<string> Log { get; } = new List<string>();
        /// <summary>The items of the last rendered screen.</summary>
        public IReadOnlyList<ScreenItem> Items => items;
        public App App => app;

        HostDriver() { }

        /// <summary>
        /// Boots the app. dataDir: the folder of the stores (default VALSATO_DATA, else ~/.valsato).
        /// serverBase: the bank server's address (default VALSATO_SERVER, else a bank server stand-in
        /// started here and stopped by Dispose). One driver per process at a time.
        /// </summary>
        public static HostDriver Boot(string dataDir = null, string serverBase = null) => Boot(dataDir, serverBase, null);

        /// <summary>Boots the app against a bank server stand-in that the caller started; its SMS reach the SMS retriever.</summary>
        public static HostDriver Boot(string dataDir, BankServer.Server server) => Boot(dataDir, server.BaseAddress, server);

        static HostDriver Boot(string dataDir, string serverBase, BankServer.Server server)
        {
            if (current != null) throw new InvalidOperationException("A HostDriver is already running; Dispose it first.");
            var d = new HostDriver();
            current = d;
            try
            {
                string dir = dataDir;
                if (string.IsNullOrEmpty(dir)) dir = Environment.GetEnvironmentVariable("VALSATO_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".valsato");
                d.DataDir = Path.GetFullPath(dir);
                Directory.CreateDirectory(d.DataDir);
                // The Xamarin.Essentials stand-in finds the same folder through this variable.
                Environment.SetEnvironmentVariable("VALSATO_DATA", d.DataDir);

                serverBase = serverBase ?? Environment.GetEnvironmentVariable("VALSATO_SERVER");
                if (string.IsNullOrEmpty(serverBase))
                {
                    server = d.ownServer = BankServer.Server.Start();
                    serverBase = server.BaseAddress;
                }
                d.ServerBase = serverBase.TrimEnd('/');
                d.server = server;
                if (server != null) server.SmsSent += d.OnSmsSent;

                Exception bootError = null;
                using (var ready = new ManualResetEventSlim())
                {
                    d.uiThread = new Thread(() => d.UiThread(ready, ex => bootError = ex)) { Name = "UI", IsBackground = true };
                    d.uiThread.Start();
                    ready.Wait();
                }
                if (bootError != null) throw new InvalidOperationException("The app failed to start: " + bootError.Message, bootError);
                d.Settle();
                return d;
            }
            catch
            {
                d.Dispose();
                throw;
            }
        }

        void UiThread(ManualResetEventSlim ready, Action<Exception> failed)
        {
            Loop.Attach();
            try { BootOnUi(); }
            catch (Exception e) { failed(e); }
            ready.Set();
            while (!stopping) Loop.RunOne(50);
        }

        void BootOnUi()
        {
            Loop.Error += OnError;
            // A phone's runtime has the Windows code pages (the app decodes windows-1251 forms).
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            Device.PlatformServices = new HostPlatformServices(Loop, DataDir) { OpenUri = u => Notice("open " + u), Quit = () => Exit("Application.Quit") };
            Device.Info = new HostDeviceInfo();
            // The idiom is fixed to Phone here; on a real device, Xamarin.Forms takes it from the
            // hardware.
            Device.SetIdiom(TargetIdiom.Phone);
            if (!logHooked)
            {
                logHooked = true;
                Xamarin.Forms.Internals.Log.Listeners.Add(new DelegateLogListener((c, m) => current?.Log.Add("xf " + c + ": " + m)));
            }

            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            DependencyService.RegisterSingleton<IDeserializer>(new HostDeserializer(DataDir));
            DependencyService.RegisterSingleton<IFCM>(new HostFcm());
            DependencyService.RegisterSingleton<NordaLia.IFinishApp>(new HostFinishApp(this));
            DependencyService.RegisterSingleton<NordaLia.IListenToSmsRetriever>(sms = new HostSmsRetriever(this));
            DependencyService.RegisterSingleton<NordaLia.IContactService>(new HostContacts());
            DependencyService.RegisterSingleton<NordaLia.IDevicePermission>(new HostDevicePermission());
            DependencyService.RegisterSingleton<NordaLia.IClearCache>(new HostClearCache());
            DependencyService.RegisterSingleton<CameraInterface>(new HostCamera(this));
            nfc = new HostNfc(this);
            Plugin.PayCards.CrossPayCards.Current.ReadCardNumber = ScanCard;

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => dialogs.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => dialogs.Add(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => dialogs.Add(a));

            // A fresh process: the app's statics as they were before the first App.
            if (appStatics == null)
                appStatics = new[] { typeof(App), typeof(ConfigClass), typeof(LastPaymentSource) }
                    .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    .Where(f => !f.IsInitOnly && !f.IsLiteral)
                    .Select(f => (f, v: f.GetValue(null)))
                    .Where(x => x.v == null || x.v is string || x.v.GetType().IsPrimitive || x.v.GetType().IsEnum)
                    .ToDictionary(x => x.f, x => x.v);
            else
            {
                foreach (var kv in appStatics) kv.Key.SetValue(null, kv.Value);
                App.RootPg = new RootPage();
            }

            // Every address derived from BaseServerAddress, and the public page, point at the server.
            string oldBase = ConfigClass.BaseServerAddress;
            foreach (var p in typeof(ConfigClass).GetProperties(BindingFlags.Static | BindingFlags.Public))
                if (p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(null) is string v && v.StartsWith(oldBase))
                    p.SetValue(null, ServerBase + v.Substring(oldBase.Length));
            ConfigClass.PublicPageAddress = ServerBase + "/currency/public.html";

            app = new App();
            app.DescendantAdded += (s, e) => { Hook(e.Element); HookWeb(e.Element); QueueSync(); };
            app.DescendantRemoved += (s, e) => QueueSync();
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) QueueSync(); };
            app.ModalPushed += (s, e) => QueueSync();
            app.ModalPopped += (s, e) => QueueSync();
            HookAll(app);

            app.SendStart();
            // The Android head's launcher activity: its main looper runs on this thread.
            Android.OS.Looper.PrepareMainLooper();
            Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.App.Application.Context, typeof(ValsaTo.Droid.MainActivity)));
            SyncPages();
        }

        // ---- lifecycle -------------------------------------------------------------------

        void QueueSync()
        {
            if (syncQueued) return;
            syncQueued = true;
            Loop.Post(() => { syncQueued = false; SyncPages(); });
        }

        Page TopPage() => app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;

        /// <summary>Raises Appearing/Disappearing as pages come and go, and enables the shown pages' dialogs.</summary>
        void SyncPages()
        {
            if (app == null || Exited) return;
            var chain = new List<Page>();
            for (var p = TopPage(); p != null && !chain.Contains(p); p = (p as IPageContainer<Page>)?.CurrentPage) chain.Add(p);
            foreach (var p in chain.ToList())
            {
                p.IsPlatformEnabled = true;
                if (p is NavigationPage np) foreach (var s in np.Navigation.NavigationStack) s.IsPlatformEnabled = true;
            }
            var gone = shownPages.Where(p => !chain.Contains(p)).Reverse().ToList();
            var come = chain.Where(p => !shownPages.Contains(p)).ToList();
            shownPages = chain;
            foreach (var p in gone) Guard(p.SendDisappearing);
            foreach (var p in come) Guard(p.SendAppearing);
        }

        void HookAll(Element e)
        {
            Hook(e);
            foreach (var c in e.LogicalChildren.ToList()) HookAll(c);
        }

        static void Hook(Element e)
        {
            if (e is ScrollView sv) { sv.ScrollToRequested -= OnScrollToRequested; sv.ScrollToRequested += OnScrollToRequested; }
        }

        // The renderer scrolls and reports the end, which completes ScrollToAsync.
        static void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            var sv = (IScrollViewController)sender;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Position requests land at once, with no animation even when one was asked for.
                // Element requests always land at 0,0. A Xamarin.Forms renderer scrolls to the
                // element's own position, animated when asked, and reports the end after that.
                sv.SetScrolledPosition(e.Mode == ScrollToMode.Position ? e.ScrollX : 0, e.Mode == ScrollToMode.Position ? e.ScrollY : 0);
                sv.SendScrollFinished();
            });
        }

        // ---- web views ----------------------------------------------------------------------

        static readonly System.Net.Http.HttpClient web = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        bool webLoading;

        /// <summary>The web view's renderer: a page the app sets by address is loaded.</summary>
        void HookWeb(Element e)
        {
            if (!(e is WebView wv) || screen.WebPages.ContainsKey(wv)) return;
            screen.WebPages[wv] = null;
            wv.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == WebView.SourceProperty.PropertyName && !webLoading && wv.Source is UrlWebViewSource u) Loop.Post(() => Guard(() => Navigate(wv, u.Url)));
            };
            if (wv.Source is UrlWebViewSource src) Loop.Post(() => Guard(() => Navigate(wv, src.Url)));
        }

        /// <summary>
        /// Opens url in the web view as Android's does: Navigating (the app may cancel it), the page
        /// (loopback addresses only; no other host can be reached here), the new Source, Navigated.
        /// </summary>
        void Navigate(WebView wv, string url)
        {
            var nav = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, wv.Source, url);
            wv.SendNavigating(nav);
            if (nav.Cancel) return;
            string html = null;
            bool loaded = true;
            // Only loopback addresses are fetched. For any other address no request is made and
            // Html stays null, yet Navigated below still reports Success. Android's WebView loads
            // any reachable address and reports a failure when it cannot.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsLoopback)
                try { html = web.GetStringAsync(uri).Result; }
                catch (Exception e) { loaded = false; Notice("web: " + url + ": " + e.GetBaseException().Message); }
            else Notice("web: opened " + url);
            screen.WebPages[wv] = new WebPage { Url = url, Html = html };
            webLoading = true;
            wv.SetValueFromRenderer(WebView.SourceProperty, new UrlWebViewSource { Url = url });
            webLoading = false;
            wv.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, wv.Source, url, loaded ? WebNavigationResult.Success : WebNavigationResult.Failure));
        }

        // ---- device events -----------------------------------------------------------------

        void OnSmsSent(string phone, string code) => Loop.Post(() => sms.Received(phone, code));

        Task<string> ScanCard()
        {
            cardScan = new TaskCompletionSource<string>();
            return cardScan.Task;
        }

        internal void Notice(string text) { lock (notices) notices.Add(text); }

        void OnError(Exception e)
        {
            Errors.Add(e);
            var lines = e.ToString().Split('\n');
            Notice("error: " + string.Join("\n     ", lines.Take(4).Select(l => l.TrimEnd())));
        }

        void Guard(Action a)
        {
            try { a(); } catch (Exception e) when (!(e is UserError)) { OnError(e); }
        }

        /// <summary>A command that does not fit the screen (no such item, wrong kind).</summary>
        sealed class UserError : ArgumentException { public UserError(string m) : base(m) { } }

        internal void Exit(string how)
        {
            if (Exited) return;
            Notice("app finished (" + how + ")");
            Guard(app.SendSleep);
            Exited = true;
        }

        // ---- commands ----------------------------------------------------------------------

        /// <summary>The current screen (the open dialog, or the current page) with the notices since the last command.</summary>
        public string Screen() => OnUi(() => Render(false));

        public string Tap(string target) => Command(() => DoTap(Find(target)));
        public string Type(string target, string value) => Command(() => DoType(Find(target, true), value));
        public string Submit(string target) => Command(() => DoSubmit(Find(target, true)));
        public string Pick(string target, int index) => Command(() => DoPick(Find(target), index));
        public string Swipe(string target, string direction) => Command(() => DoSwipe(Find(target), direction));
        /// <summary>A long press, as the phone's effect for effects.LongPressedEffect detects it.</summary>
        public string LongPress(string target) => Command(() => DoLongPress(Find(target), target.Trim().Trim('"')));
        public string Answer(string button) => Tap(button);
        public string Back() => Command(DoBack);
        public string Wait(int ms) => Command(() => Loop.PumpFor(ms));
        /// <summary>A card held to the NFC reader, or shown to the open card scanner.</summary>
        public string Card(string number) => Command(() => DoCard(number));
        /// <summary>A QR code with this text shown to the open QR scanner.</summary>
        public string Scan(string text) => Command(() => DoScan(text));

        /// <summary>A push message from the bank, handed to the Android head's messaging service as Firebase does (off the UI thread).</summary>
        public string Push(string title, string body) => Command(() =>
        {
            var data = new Dictionary<string, string> { { "title", title }, { "body", body } };
            Task.Run(() => new ValsaTo.Droid.MyFirebaseMessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage("bank", data))).Wait();
            foreach (var n in Notifications.Posted) Notice("notification: " + n.ContentTitle + ": " + n.ContentText);
        });

        /// <summary>The user taps the newest notification in the shade.</summary>
        public string OpenNotification() => Command(() =>
        {
            if (Notifications.Posted.Count == 0) { Notice("no notification to open"); return; }
            Notifications.Open(Notifications.Posted.Count - 1);
        });

        static Android.App.NotificationManager Notifications =>
            (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);

        /// <summary>Runs one text command line (see Help); returns the screen.</summary>
        public string Run(string line)
        {
            var args = SplitArgs(line);
            if (args.Count == 0) return Screen();
            string Arg(int i) => i < args.Count ? args[i] : throw new UserError("missing argument: " + line);
            switch (args[0].ToLowerInvariant())
            {
                case "show": return Screen();
                case "tap": return Tap(Arg(1));
                case "type": return Type(Arg(1), string.Join(" ", args.Skip(2)));
                case "submit": return Submit(Arg(1));
                case "pick": return Pick(Arg(1), int.Parse(Arg(2)));
                case "swipe": return Swipe(Arg(1), Arg(2));
                case "longpress": return LongPress(Arg(1));
                case "back": return Back();
                case "wait": return Wait(args.Count > 1 ? int.Parse(args[1]) : 1000);
                case "card": return Card(Arg(1));
                case "scan": return Scan(string.Join(" ", args.Skip(1)).Replace("\\n", "\n"));   // \n: a line break in the code's text
                case "push": var parts = string.Join(" ", args.Skip(1)).Split('|'); return Push(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "");
                case "open": return OpenNotification();
                case "help": return Help;
                default: return "unknown command: " + args[0] + "\n" + Help;
            }
        }

        public const string Help =
            "commands: show | tap N|\"text\" | type N|\"text\" value | submit N (Enter) | pick N index | swipe N left|right|down (pull to refresh)\n" +
            "          longpress N|\"text\" | back | wait ms | card <number> (NFC / card scanner) | scan <text> (QR scanner; \\n = line break)\n" +
            "          push title | body (a push message) | open (tap the notification) | quit";

        string Command(Action action)
        {
            if (Exited) return "(the app has finished)";
            return OnUi(() =>
            {
                SyncPages();
                Guard(action);
                Loop.Settle(Blocked);
                SyncPages();
                return Render(true);
            }, settle: false);
        }

        T OnUi<T>(Func<T> f, bool settle = true)
        {
            if (stopping) throw new ObjectDisposedException(nameof(HostDriver));
            T result = default;
            Loop.Send(_ =>
            {
                if (settle) Loop.Settle(Blocked);
                result = f();
            }, null);
            return result;
        }

        void Settle() => OnUi(() => 0);

        bool Blocked() => dialogs.Count > 0 || (cardScan != null && !cardScan.Task.IsCompleted);

        string Render(bool clearNotices)
        {
            SyncPages();
            string body;
            if (Exited) { body = "(the app has finished)"; items = new List<ScreenItem>(); }
            else if (dialogs.Count > 0) body = RenderDialog(dialogs[0]);
            else if (cardScan != null && !cardScan.Task.IsCompleted) { body = "== card scanner (camera) ==\n    card <number>: the card it reads; back: close it"; items = new List<ScreenItem>(); }
            else body = screen.Render(TopPage(), out items);
            string head;
            lock (notices)
            {
                head = string.Concat(notices.Select(n => "! " + n + "\n"));
                if (clearNotices) notices.Clear();
            }
            return head + body;
        }

        string RenderDialog(object dialog)
        {
            var lines = new List<string>();
            items = new List<ScreenItem>();
            void Button(string text, object result)
            {
                if (text == null) return;
                var it = new ScreenItem { Number = items.Count + 1, Kind = "answer", Text = TextScreen.Clean(text), Target = result };
                items.Add(it);
                lines.Add(it.ToString());
            }
            switch (dialog)
            {
                case AlertArguments a:
                    lines.Add("== alert: " + TextScreen.Clean(a.Title) + " ==");
                    lines.Add("    " + TextScreen.Clean(a.Message));
                    Button(a.Accept, true);
                    Button(a.Cancel, false);
                    break;
                case ActionSheetArguments s:
                    lines.Add("== choose: " + TextScreen.Clean(s.Title) + " ==");
                    foreach (var b in s.Buttons ?? Enumerable.Empty<string>()) Button(b, b);
                    Button(s.Destruction, s.Destruction);
                    Button(s.Cancel, s.Cancel);
                    break;
                case PromptArguments p:
                    lines.Add("== prompt: " + TextScreen.Clean(p.Title) + " ==");
                    lines.Add("    " + TextScreen.Clean(p.Message));
                    if (!promptValues.ContainsKey(p)) promptValues[p] = p.InitialValue ?? "";
                    var entry = new ScreenItem { Number = 1, Kind = "entry", Text = promptValues[p] == "" ? "(" + TextScreen.Clean(p.Placeholder) + ")" : promptValues[p], Target = p };
                    items.Add(entry);
                    lines.Add(entry.ToString());
                    Button(p.Accept, "accept");
                    Button(p.Cancel, null);
                    break;
            }
            return string.Join("\n", lines);
        }

        /// <summary>By number, or by visible text: an exact match first, else a containing one; the last (topmost) wins.</summary>
        ScreenItem Find(string target, bool input = false)
        {
            target = target.Trim();
            if (target.Length > 1 && target[0] == '"' && target[target.Length - 1] == '"') target = target.Substring(1, target.Length - 2);
            else if (int.TryParse(target, out int n))
                return n >= 1 && n <= items.Count ? items[n - 1] : throw new UserError($"no item {n} on the screen");
            Render(false);
            bool IsInput(ScreenItem i) => i.Kind == "entry" || i.Kind == "editor" || i.Kind == "date" || i.Kind == "slider";
            string Plain(ScreenItem i) => System.Text.RegularExpressions.Regex.Replace(i.Text.StartsWith("* ") ? i.Text.Substring(2) : i.Text, "<[0-9a-f]{4}>", "").Trim().Trim('(', ')');
            var pool = items.Where(i => !input || IsInput(i) || i.Kind == "label").ToList();
            var hit = pool.LastOrDefault(i => i.IsActionable && string.Equals(Plain(i), target, StringComparison.OrdinalIgnoreCase))
                ?? pool.LastOrDefault(i => i.IsActionable && Plain(i).IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? pool.LastOrDefault(i => string.Equals(i.Text, target, StringComparison.OrdinalIgnoreCase))
                ?? pool.LastOrDefault(i => i.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
            if (hit == null) throw new UserError($"nothing on the screen reads \"{target}\"");
            // A label names the input that follows it.
            if (input && hit.Kind == "label") hit = items.Skip(hit.Number).FirstOrDefault(IsInput) ?? hit;
            return hit;
        }

        /// <summary>True (and said) when the item's view left the screen since it was listed, or a dialog covers it.</summary>
        bool Gone(ScreenItem it)
        {
            bool shown = false;
            if (it.Kind == "answer" || it.Target is PromptArguments) shown = dialogs.Count > 0;
            else if (dialogs.Count > 0) { Notice("a dialog is open: answer it first"); return true; }
            else
                for (Element e = it.Element; e != null; e = e.Parent)
                {
                    if (e is VisualElement v && !v.IsVisible) break;
                    if (e is Page page) { shown = shownPages.Contains(page); break; }
                }
            if (!shown) Notice($"{it.Number} is no longer on the screen");
            return !shown;
        }

        void DoTap(ScreenItem it)
        {
            if (Gone(it)) return;
            if (!it.Enabled) { Notice($"{it.Number} is disabled"); return; }
            switch (it.Kind)
            {
                case "answer": Complete(dialogs[0], it.Target); break;
                case "tap":
                    var view = (View)it.Element;
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    // Every recognizer that needs at most one tap fires. When there is none, the
                    // first recognizer fires on this single tap even if it requires two or more
                    // taps, whereas Xamarin.Forms fires a recognizer only after its required
                    // number of taps.
                    foreach (var t in taps.Where(t => t.NumberOfTapsRequired <= 1).DefaultIfEmpty(taps[0]).ToList()) t.SendTapped(view);
                    break;
                case "span": ((TapGestureRecognizer)it.Target).SendTapped((View)it.Element); break;
                case "button" when it.Target is WebForm form:
                    // The form is sent as GET, its fields (hidden ones included) as the query.
                    var query = string.Join("&", form.Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(form.Page.Typed.TryGetValue(f.Key, out var v) ? v : f.Value)));
                    Navigate((WebView)it.Element, new UriBuilder(form.Action) { Query = query }.Uri.AbsoluteUri);
                    break;
                case "button":
                    var b = (Button)it.Element;
                    ((IButtonController)b).SendPressed();
                    ((IButtonController)b).SendReleased();
                    ((IButtonController)b).SendClicked();
                    break;
                case "entry": case "editor":
                    if (it.Element != null) it.Element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    break;
                case "switch": var sw = (Switch)it.Element; sw.SetValueFromRenderer(Switch.IsToggledProperty, !sw.IsToggled); break;
                case "radio": it.Element.SetValueFromRenderer(RadioButton.IsCheckedProperty, true); break;
                case "row":
                    ((ListView)it.Element).NotifyRowTapped(it.Index, (Cell)it.Target);
                    break;
                case "item":
                    var sel = (SelectableItemsView)it.Element;
                    if (sel.SelectionMode == SelectionMode.Single) sel.SelectedItem = it.Target;
                    else if (sel.SelectionMode == SelectionMode.Multiple)
                    {
                        var now = sel.SelectedItems.ToList();
                        if (!now.Remove(it.Target)) now.Add(it.Target);
                        sel.UpdateSelectedItems(now);
                    }
                    break;
                case "carousel":
                    it.Element.SetValueFromRenderer(CarouselView.PositionProperty, it.Index);
                    it.Element.SetValueFromRenderer(CarouselView.CurrentItemProperty, it.Target);
                    break;
                case "link":
                    var wv = (WebView)it.Element;
                    var url = (string)it.Target;
                    // For a web view whose source is not an address (HTML given inline), a tapped
                    // link raises Navigating and Navigated with Success but loads no page. A real
                    // WebView would load the linked page.
                    if (wv.Source is UrlWebViewSource) { Navigate(wv, url); break; }
                    var nav = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, wv.Source, url);
                    wv.SendNavigating(nav);
                    if (!nav.Cancel)
                    {
                        Notice("web: opened " + url);
                        wv.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, wv.Source, url, WebNavigationResult.Success));
                    }
                    break;
                default: Notice($"{it.Number} does not react to a tap"); break;
            }
        }

        void DoType(ScreenItem it, string value)
        {
            if (Gone(it)) return;
            if (!it.Enabled) { Notice($"{it.Number} is disabled"); return; }
            if (it.Target is PromptArguments p) { promptValues[p] = value; return; }
            if (it.Target is WebInput wi) { wi.Page.Typed[wi.Name] = value; return; }
            switch (it.Element)
            {
                case InputView iv:
                    // Focus is set but never taken away, so an entry typed into earlier stays
                    // focused and no Unfocused event is raised. The text then arrives in one step
                    // as a single TextChanged, where a phone keyboard raises one per keystroke.
                    iv.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    if (value.Length > iv.MaxLength) value = value.Substring(0, iv.MaxLength);
                    iv.SetValueFromRenderer(InputView.TextProperty, value);
                    break;
                case DatePicker dp: dp.SetValueFromRenderer(DatePicker.DateProperty, DateTime.Parse(value)); break;
                case Slider sl: sl.SetValueFromRenderer(Slider.ValueProperty, double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)); break;
                default: throw new UserError($"{it.Number} takes no text");
            }
        }

        void DoSubmit(ScreenItem it)
        {
            switch (it.Element)
            {
                case Entry e: ((IEntryController)e).SendCompleted(); break;
                case Editor ed: ((IEditorController)ed).SendCompleted(); break;
                default:
                    if (it.Target is PromptArguments p) Complete(p, "accept");
                    else throw new UserError($"{it.Number} is not an entry");
                    break;
            }
        }

        void DoPick(ScreenItem it, int index)
        {
            if (!(it.Element is Picker p)) throw new UserError($"{it.Number} is not a picker");
            if (!it.Enabled) { Notice($"{it.Number} is disabled"); return; }
            p.SetValueFromRenderer(Picker.SelectedIndexProperty, index);
        }

        void DoSwipe(ScreenItem it, string direction)
        {
            var dir = (SwipeDirection)Enum.Parse(typeof(SwipeDirection), direction, true);
            // Down: pull to refresh, on the refresh view or list that holds the item.
            if (dir == SwipeDirection.Down)
                for (Element e = it.Element; e != null; e = e.Parent)
                {
                    if (e is RefreshView rv) { rv.SetValueFromRenderer(RefreshView.IsRefreshingProperty, true); return; }
                    if (e is ListView lv && lv.IsPullToRefreshEnabled) { lv.BeginRefresh(); return; }
                }
            if (it.Element is NordaLia.GestureScrollView gs)
            {
                if (dir == SwipeDirection.Left) gs.OnSwipeLeft(); else if (dir == SwipeDirection.Right) gs.OnSwipeRight();
                return;
            }
            for (Element e = it.Element; e != null; e = e.Parent)
                if (e is View v && v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any(s => s.Direction.HasFlag(dir)))
                {
                    foreach (var s in v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(s => s.Direction.HasFlag(dir)).ToList()) s.SendSwiped(v, dir);
                    return;
                }
            Notice($"nothing swipes {direction} at {it.Number}");
        }

        void DoBack()
        {
            if (dialogs.Count > 0) { Complete(dialogs[0], CancelResult(dialogs[0])); return; }
            if (cardScan != null && !cardScan.Task.IsCompleted) { cardScan.SetResult(null); return; }
            var top = TopPage();
            if (!top.SendBackButtonPressed()) Exit("back at the root page");
        }

        void DoCard(string number)
        {
            if (nfc.Read(number)) return;
            if (cardScan != null && !cardScan.Task.IsCompleted) { cardScan.SetResult(number); return; }
            Notice("no card reader is open");
        }

        void DoLongPress(ScreenItem it, string text)
        {
            if (Gone(it)) return;
            // The pressed view: the item's own, or the one inside it whose text was named.
            var pressed = new[] { it.Element }.Concat(Descendants(it.Element)).FirstOrDefault(e =>
                effects.LongPressedEffect.GetCommand(e) != null && (int.TryParse(text, out _) || ((e as Label)?.Text ?? "").Contains(text)));
            if (pressed == null) { Notice($"{it.Number} does not react to a long press"); return; }
            effects.LongPressedEffect.GetCommand(pressed).Execute(effects.LongPressedEffect.GetCommandParameter(pressed));
        }

        void DoScan(string text)
        {
            var scanners = Descendants(TopPage()).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().Where(s => s.IsScanning).ToList();
            if (scanners.Count == 0) { Notice("no QR scanner is open"); return; }
            var hints = new Dictionary<ZXing.EncodeHintType, object> { { ZXing.EncodeHintType.CHARACTER_SET, "UTF-8" } };
            var m = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 300, 300, hints);
            var pixels = new byte[m.Width * m.Height];
            for (int y = 0; y < m.Height; y++)
                for (int x = 0; x < m.Width; x++) pixels[y * m.Width + x] = m[x, y] ? (byte)0 : (byte)255;
            scanners[0].ProcessFrame(new ZXing.RGBLuminanceSource(pixels, m.Width, m.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8));
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            foreach (var c in e.LogicalChildren)
            {
                yield return c;
                foreach (var d in Descendants(c)) yield return d;
            }
        }

        static object CancelResult(object dialog) => dialog is AlertArguments ? (object)false : dialog is ActionSheetArguments s ? s.Cancel : null;

        void Complete(object dialog, object result)
        {
            dialogs.Remove(dialog);
            switch (dialog)
            {
                case AlertArguments a: a.SetResult((bool)result); break;
                case ActionSheetArguments s: s.SetResult((string)result); break;
                case PromptArguments p:
                    p.SetResult(result == null ? null : promptValues.TryGetValue(p, out var v) ? v : "");
                    promptValues.Remove(p);
                    break;
            }
        }

        static List<string> SplitArgs(string line)
        {
            var args = new List<string>();
            var m = System.Text.RegularExpressions.Regex.Matches(line.Trim(), "\"[^\"]*\"|\\S+");
            foreach (System.Text.RegularExpressions.Match x in m) args.Add(x.Value);
            // "type" keeps its value's quotes out.
            return args.Select((a, i) => i >= 2 && a.Length > 1 && a[0] == '"' && a[a.Length - 1] == '"' ? a.Substring(1, a.Length - 2) : a).ToList();
        }

        // ---- end -----------------------------------------------------------------------------

        public void Dispose()
        {
            if (current != this) return;
            if (uiThread != null && !stopping)
            {
                try
                {
                    Loop.Send(_ =>
                    {
                        MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                        MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                        MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
                        // The old pages' subscriptions must not hear the next app's messages.
                        typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(null, null);
                        Application.Current = null;
                    }, null);
                }
                catch { }
                stopping = true;
                uiThread.Join(2000);
            }
            stopping = true;
            foreach (var t in Loop.Timers.Keys) t.Dispose();
            if (server != null) server.SmsSent -= OnSmsSent;
            ownServer?.Stop();
            Plugin.PayCards.CrossPayCards.Current.ReadCardNumber = null;
            current = null;
        }
    }
}
