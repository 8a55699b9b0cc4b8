// Stand-in for the phone: it does for the app what the Xamarin.Forms platform of a phone does (the
// main thread, the modal stack, popups, alerts, OnAppearing of the shown page, the back button, the
// sign-in screen) and shows the screen as text, driven by typed commands.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ME.Host
{
    /// <summary>
    /// The phone that runs the app. Each command runs on the app's main thread, then the phone waits
    /// until the app is idle and answers the shown screen.
    /// </summary>
    public sealed class Phone : INavigation
    {
        readonly MainLoop loop = new MainLoop();
        readonly Func<Application> createApp;
        readonly string propertiesPath;
        readonly List<Page> modals = new List<Page>();
        readonly List<Page> appearedPopups = new List<Page>();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly StringBuilder notes = new StringBuilder();
        Application app;
        Page shown;
        OAuth2Authenticator signIn;

        /// <param name="propertiesPath">The file that keeps Application.Properties between starts.</param>
        public Phone(string propertiesPath, Func<Application> createApp)
        {
            this.propertiesPath = propertiesPath;
            this.createApp = createApp;
        }

        /// <summary>How long a command may keep the app busy.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        public Application App => app;

        /// <summary>The open popup, else the page on top.</summary>
        public Page ShownPage => (Page)PopupNavigation.PopupStack.LastOrDefault() ?? Leaf(TopPage);

        Page TopPage => modals.LastOrDefault() ?? app.MainPage;

        /// <summary>Starts the app, as the phone does when its icon is tapped, and answers the first screen.</summary>
        public string Start()
        {
            Device.PlatformServices = new PlatformServices(loop);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(propertiesPath));
            MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (page, alert) => alerts.Add(alert));
            OAuthLoginPresenter.PlatformLogin = authenticator => signIn = authenticator;
            loop.AfterWork = Sync;
            loop.Crashed = e => notes.AppendLine("CRASH: " + e);
            return Run(() =>
            {
                PopupNavigation.PopAllAsync();
                app = createApp();
                app.NavigationProxy.Inner = this;
                // A new main page starts a new screen stack, as on Android.
                app.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                        modals.Clear();
                };
                app.SendStart();
            }, null);
        }

        /// <summary>Runs one typed command and answers the screen that it leaves.</summary>
        public string Do(string command)
        {
            string[] words = command.Trim().Split(new[] { ' ' }, 2);
            string verb = words[0].ToLowerInvariant(), rest = words.Length > 1 ? words[1].Trim() : "";
            string error = null;
            if (alerts.Count > 0 && verb != "answer")
                error = "An alert is open: answer it first";
            else if (signIn != null && verb != "signin" && verb != "cancel")
                error = "The sign-in screen is open: signin EMAIL or cancel";
            if (error != null)
                return error + Environment.NewLine + Screen();
            return Run(() => error = Execute(verb, rest), () => error);
        }

        /// <summary>Saves Application.Properties, as the phone does when the app goes away.</summary>
        public void Quit() => Run(async () => await app.SavePropertiesAsync(), null);

        string Run(Action action, Func<string> error)
        {
            bool idle = loop.Run(action, () => loop.Operations <= alerts.Count + (signIn == null ? 0 : 1), Timeout);
            string text = error?.Invoke();
            return (idle ? "" : $"(still busy after {Timeout.TotalSeconds} s){Environment.NewLine}")
                + (text == null ? "" : text + Environment.NewLine) + Screen();
        }

        string Execute(string verb, string rest)
        {
            // A name may have spaces (a placeholder, a button's text): the longest that starts the rest wins.
            string name = Views(ShownPage).SelectMany(Names)
                .Where(n => !string.IsNullOrEmpty(n) && (Same(rest, n) || rest.StartsWith(n.Trim() + " ", StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(n => n.Trim().Length).FirstOrDefault()?.Trim() ?? rest.Split(' ')[0];
            string text = rest.Length > name.Length ? rest.Substring(name.Length + 1) : "";
            switch (verb)
            {
                case "show":
                    return null;
                case "type":
                    return WithView(name, view =>
                    {
                        if (!(view is InputView input))
                            return name + " is not an entry";
                        // Sets the whole text in one change, so TextChanged fires once and the
                        // entry gets no Focused or Unfocused events, whereas a phone keyboard
                        // changes the text one character at a time.
                        input.Text = text;
                        return null;
                    });
                case "tap":
                    return WithView(name, Tap);
                case "pick":
                    return WithView(name, view =>
                    {
                        if (!(view is Picker picker) || !picker.Items.Contains(text))
                            return $"{name} has no item {text}";
                        picker.SelectedIndex = picker.Items.IndexOf(text);
                        return null;
                    });
                case "menu":
                    ToolbarItem item = ToolbarItems(ShownPage).FirstOrDefault(t => Same(t.Text, rest));
                    if (item == null)
                        return "No menu item " + rest;
                    ((IMenuItemController)item).Activate();
                    return null;
                case "back":
                    Back();
                    return null;
                case "answer":
                    return Answer(rest);
                case "signin":
                case "cancel":
                    if (signIn == null)
                        return "No sign-in screen is open";
                    OAuth2Authenticator authenticator = signIn;
                    signIn = null;
                    if (verb == "signin")
                        authenticator.SignIn(rest);
                    else
                        authenticator.Cancel();
                    return null;
                default:
                    return "Unknown command " + verb + " (type, tap, pick, menu, back, answer, signin, cancel, show, quit)";
            }
        }

        string WithView(string name, Func<View, string> action)
        {
            View view = Views(ShownPage).FirstOrDefault(v => Names(v).Any(n => Same(n, name))).View;
            if (view == null)
                return "No view " + name + " on this screen";
            if (!IsEnabled(view))
                return name + " is disabled";
            return action(view);
        }

        static string Tap(View view)
        {
            if (view is Button button)
            {
                button.SendClicked();
                return null;
            }
            // A tap lands on the nearest view that listens for taps: the view or a layout around it.
            for (Element e = view; e is View v; e = e.Parent)
            {
                // Only the first TapGestureRecognizer is used, and its NumberOfTapsRequired is not
                // checked, so a single tap fires a recognizer that on a phone would need a double
                // tap.
                TapGestureRecognizer tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped(v);
                    return null;
                }
            }
            return "Nothing happens on a tap there";
        }

        string Answer(string button)
        {
            if (alerts.Count == 0)
                return "No alert is open";
            AlertArguments alert = alerts[0];
            if (!Same(button, alert.Accept) && !Same(button, alert.Cancel))
                return "The alert has no button " + button;
            alerts.RemoveAt(0);
            alert.SetResult(Same(button, alert.Accept));
            return null;
        }

        void Back()
        {
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAllAsync();
                return;
            }
            if (TopPage.SendBackButtonPressed())
                return;
            // With no modal page left to pop, the phone only writes a note: the app's OnSleep is
            // not called, whereas Android puts the app to sleep when it goes to the background.
            if (modals.Count > 0)
                app.NavigationProxy.PopModalAsync();
            else
                notes.AppendLine("(the app went to the background)");
        }

        /// <summary>
        /// Catches the platform up with the app: popups and the page on top appear, pages that left
        /// disappear, and every shown page may show alerts.
        /// </summary>
        void Sync()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool changed = false;
                foreach (Page popup in PopupNavigation.PopupStack.Except(appearedPopups).ToList())
                {
                    appearedPopups.Add(popup);
                    popup.IsPlatformEnabled = true;
                    popup.SendAppearing();
                    changed = true;
                }
                foreach (Page popup in appearedPopups.Except(PopupNavigation.PopupStack).ToList())
                {
                    appearedPopups.Remove(popup);
                    popup.SendDisappearing();
                    changed = true;
                }
                Page leaf = Leaf(TopPage);
                if (leaf != shown)
                {
                    Page previous = shown;
                    shown = leaf;
                    previous?.SendDisappearing();
                    for (Element e = leaf; e is Page page; e = e.Parent)
                        page.IsPlatformEnabled = true;
                    TopPage.IsPlatformEnabled = true;
                    leaf.SendAppearing();
                    changed = true;
                }
                if (!changed)
                    return;
            }
        }

        static Page Leaf(Page page) =>
            page is IPageContainer<Page> container && container.CurrentPage != null ? Leaf(container.CurrentPage) : page;

        /// <summary>The page's toolbar items, with those of the NavigationPage that holds it.</summary>
        static IEnumerable<ToolbarItem> ToolbarItems(Page page) =>
            page.ToolbarItems.Concat(page.Parent is NavigationPage navigation ? navigation.ToolbarItems : Enumerable.Empty<ToolbarItem>());

        // ---- the screen as text ----

        /// <summary>The shown screen: its title, each visible view, the toolbar, then any alert or sign-in screen.</summary>
        public string Screen()
        {
            var text = new StringBuilder(notes.ToString());
            notes.Clear();
            Page page = ShownPage;
            string title = Title(page);
            if (page != Leaf(TopPage))
                title += " (popup over " + Title(Leaf(TopPage)) + ")";
            text.AppendLine("== " + title + " ==");
            foreach ((View view, string name) in Views(page))
            {
                string line = Describe(view, name);
                if (line != null)
                    text.AppendLine("  " + line);
            }
            List<ToolbarItem> items = ToolbarItems(page).ToList();
            if (items.Count > 0)
                text.AppendLine("  toolbar: " + string.Join(" | ", items.Select(i => i.Text)));
            if (alerts.Count > 0)
            {
                AlertArguments alert = alerts[0];
                text.AppendLine("ALERT: " + (string.IsNullOrEmpty(alert.Title) ? "" : alert.Title + ": ") + alert.Message
                    + (alert.Accept == null ? "" : " [" + alert.Accept + "]") + " [" + alert.Cancel + "]");
            }
            if (signIn != null)
                text.AppendLine("SIGN-IN: " + signIn.AuthorizeUrl);
            return text.ToString();
        }

        static string Title(Page page) => string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title;

        /// <summary>The visible views of the page in order, with their names.</summary>
        static IEnumerable<(View View, string Name)> Views(Page page)
        {
            // x:Name gives the page a generated field of that name.
            var names = new Dictionary<object, string>();
            for (Type type = page.GetType(); type != typeof(Page) && type != null; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.GetCustomAttribute<GeneratedCodeAttribute>() != null && field.GetValue(page) is View named)
                        names[named] = field.Name;
            return Walk(page, names);
        }

        static IEnumerable<(View, string)> Walk(Element element, Dictionary<object, string> names)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                if (!(child is View view) || !view.IsVisible)
                    continue;
                names.TryGetValue(view, out string name);
                // A view built in code is known by its layout's name and its place there.
                if (name == null && view is Entry && view.Parent is Layout<View> layout && names.TryGetValue(layout, out string layoutName))
                    name = layoutName + "." + (layout.Children.IndexOf(view) + 1);
                yield return (view, name);
                foreach (var inner in Walk(view, names))
                    yield return inner;
            }
        }

        /// <summary>What a person sees of the view, or null for layout and decoration.</summary>
        static string Describe(View view, string name)
        {
            string text;
            switch (view)
            {
                case Label label:
                    text = Quote(label.Text ?? label.FormattedText?.ToString());
                    break;
                case Button button:
                    // A button without text shows its image.
                    text = string.IsNullOrEmpty(button.Text) && button.ImageSource is FileImageSource buttonImage
                        ? "image " + Quote(buttonImage.File) : Quote(button.Text);
                    break;
                case Entry entry:
                    text = Quote(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text);
                    // A transparent placeholder is not seen.
                    if (string.IsNullOrEmpty(entry.Text) && !string.IsNullOrEmpty(entry.Placeholder) && (entry.PlaceholderColor.IsDefault || entry.PlaceholderColor.A > 0))
                        text += " placeholder " + Quote(entry.Placeholder);
                    break;
                case Picker picker:
                    text = picker.SelectedItem != null ? Quote(picker.SelectedItem.ToString()) : "title " + Quote(picker.Title);
                    break;
                case ActivityIndicator _:
                    text = "";
                    break;
                default:
                    // Images and layouts show only when they are named and can be tapped.
                    if (name == null || !view.GestureRecognizers.Any())
                        return null;
                    text = view is Image image && image.Source is FileImageSource file ? Quote(file.File) : "";
                    break;
            }
            return ((name == null ? "" : name + " ") + view.GetType().Name + " " + text).TrimEnd()
                + (IsEnabled(view) ? "" : " disabled");
        }

        /// <summary>The names a command may use for the view: its name, and the text that it shows.</summary>
        static IEnumerable<string> Names((View View, string Name) v) => Names(v.View).Append(v.Name);

        static IEnumerable<string> Names(View view)
        {
            switch (view)
            {
                case Label label:
                    yield return label.Text;
                    break;
                case Button button:
                    yield return button.Text;
                    break;
                case Entry entry:
                    yield return entry.Placeholder;
                    break;
            }
        }

        static bool IsEnabled(Element element)
        {
            for (Element e = element; e != null; e = e.Parent)
                if (e is VisualElement visual && !visual.IsEnabled)
                    return false;
            return true;
        }

        static string Quote(string text) => "\"" + text + "\"";

        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        // ---- the modal stack: the platform's part of INavigation ----

        public IReadOnlyList<Page> ModalStack => modals;

        public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            // The animated flag is ignored and the returned task is already complete; the page
            // appears only later, when Sync runs after the current piece of work.
            modals.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            Page page = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            return Task.FromResult(page);
        }

        static InvalidOperationException NotGlobal(string what) =>
            new InvalidOperationException(what + " is not supported globally on Android, please use a NavigationPage.");

        public Task PushAsync(Page page) => throw NotGlobal("PushAsync");

        public Task PushAsync(Page page, bool animated) => throw NotGlobal("PushAsync");

        public Task<Page> PopAsync() => throw NotGlobal("PopAsync");

        public Task<Page> PopAsync(bool animated) => throw NotGlobal("PopAsync");

        public Task PopToRootAsync() => throw NotGlobal("PopToRootAsync");

        public Task PopToRootAsync(bool animated) => throw NotGlobal("PopToRootAsync");

        public void InsertPageBefore(Page page, Page before) => throw NotGlobal("InsertPageBefore");

        public void RemovePage(Page page) => throw NotGlobal("RemovePage");
    }
}
