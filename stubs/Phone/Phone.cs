// The phone stand-in: it does the phone's part for a Xamarin.Forms app with no phone and no
// renderers. It installs the platform services, creates the app on its main thread and starts it,
// shows the current screen as text and takes the typed commands a user's fingers would give.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public partial class Phone : IDisposable
    {
        public const string Commands = "show | tap <what> | type <what> <text> | toggle <what> | pick <what> <item> | back | menu [<item>] | go <route> | push [silent] <message> | pull | sleep | resume | theme light|dark | wait <seconds> | quit";

        // How long the main thread must stay quiet before the screen is read, and the longest wait.
        public static TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(300);
        public static TimeSpan Longest { get; set; } = TimeSpan.FromSeconds(15);

        private readonly MainLoop _loop = new MainLoop();
        private readonly PlatformServices _services;
        private readonly List<object> _dialogs = new List<object>();
        private readonly List<string> _notes = new List<string>();
        private ScreenText _screen = new ScreenText();

        private Phone()
        {
            var platform = System.Environment.GetEnvironmentVariable("TELTEREX_PLATFORM");
            var ios = string.Equals(platform, "iOS", StringComparison.OrdinalIgnoreCase);
            _services = new PlatformServices(_loop, ios ? Device.iOS : Device.Android);
            _loop.Crashed += Crash;
            Device.PlatformServices = _services;
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Show(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => Show(sheet));
        }

        public Application App { get; private set; }

        // What escaped the app's code on its main thread; each would have crashed the app.
        public List<Exception> Crashes { get; } = new List<Exception>();

        // The screen as it is now, once the main thread is quiet.
        public string Screen => Run("show");

        // Starts the phone: on its main thread, the platform head's work (beforeApp), the app,
        // SendStart and the first page appearing.
        public static Phone Start(Action beforeApp, Func<Application> createApp)
        {
            var phone = new Phone();
            phone._loop.Invoke(() =>
            {
                // A new start of the app shows no popup of an earlier run (the popup stack is
                // static and would outlive an app created earlier in the same process).
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync(false);
                }
                beforeApp?.Invoke();
                var app = createApp();
                phone.App = app;
                app.SendStart();
                app.MainPage?.SendAppearing();
                // The platform shows each new main page in place of the old one.
                app.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                    {
                        app.MainPage?.SendDisappearing();
                    }
                };
                app.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                    {
                        app.MainPage?.SendAppearing();
                    }
                };
            });
            phone.Read();
            return phone;
        }

        // Runs one typed command and returns what it says, then the screen.
        public string Run(string command)
        {
            var parts = (command ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0].ToLowerInvariant() : "show";
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            string said;
            try
            {
                said = verb == "wait" ? Wait(rest) : _loop.Invoke(() => Do(verb, rest));
            }
            catch (CommandException e)
            {
                said = $"{verb}: {e.Message}";
            }
            catch (Exception e)
            {
                Crash(e);
                said = null;
            }
            if (verb == "quit")
            {
                Dispose();
                return said ?? "";
            }
            var screen = Read();
            lock (_notes)
            {
                if (said != null)
                {
                    _notes.Insert(0, said);
                }
                if (_notes.Count > 0)
                {
                    screen = string.Join(System.Environment.NewLine, _notes.Select(n => "! " + n)) + System.Environment.NewLine + screen;
                    _notes.Clear();
                }
            }
            return screen;
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            _loop.Dispose();
        }

        private string Do(string verb, string rest)
        {
            switch (verb)
            {
                case "show":
                case "quit":
                    return null;
                case "tap":
                    var target = Find(rest);
                    if (target.Tap == null)
                    {
                        return target.Element is Switch || target.Element is CheckBox ? Toggle(target) : $"[{target.Number}] is a field: type or pick in it";
                    }
                    target.Tap();
                    return null;
                case "type":
                    return Type(rest);
                case "toggle":
                    return Toggle(Find(rest));
                case "pick":
                    return Pick(rest);
                case "back":
                    return Back();
                case "menu":
                    return Menu(rest);
                case "go":
                    return Go(rest);
                case "push":
                    var silent = rest.StartsWith("silent ", StringComparison.OrdinalIgnoreCase);
                    MessagingCenter.Send<object, string>(App, silent ? "SilentNotificationReceived" : "NotificationReceived", silent ? rest.Substring(7).Trim() : rest);
                    return null;
                case "pull":
                    return Pull();
                case "sleep":
                    App.SendSleep();
                    return null;
                case "resume":
                    App.SendResume();
                    return null;
                case "theme":
                    if (!Enum.TryParse<OSAppTheme>(rest, true, out var theme) || theme == OSAppTheme.Unspecified)
                    {
                        return "theme light or theme dark";
                    }
                    _services.RequestedTheme = theme;
                    App.TriggerThemeChanged(new AppThemeChangedEventArgs(theme));
                    return null;
                default:
                    return "commands: " + Commands;
            }
        }

        // A target of the last screen by its number, else by its text: the same text first, then
        // the first that starts with it, then the first that holds it.
        private Target Find(string what, IEnumerable<Target> among = null)
        {
            var targets = (among ?? _screen.Targets).ToList();
            if (what.Length == 0)
            {
                throw new CommandException("say which: its number or its text");
            }
            var target = int.TryParse(what, out var number)
                ? targets.FirstOrDefault(t => t.Number == number) ?? throw new CommandException($"there is no [{number}] on the screen")
                : targets.FirstOrDefault(t => string.Equals(t.Text, what, StringComparison.OrdinalIgnoreCase))
                    ?? targets.FirstOrDefault(t => t.Text != null && t.Text.StartsWith(what, StringComparison.OrdinalIgnoreCase))
                    ?? targets.FirstOrDefault(t => t.Text != null && t.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? throw new CommandException($"there is no \"{what}\" on the screen");
            if (target.Element is VisualElement element && !element.IsEnabled)
            {
                throw new CommandException($"[{target.Number}] is disabled");
            }
            return target;
        }

        // "type <what> <text>": <what> is a number or the field's text; the longest text that names
        // a field wins, so "type E-post anna@example.com" works as well as "type 2 anna@example.com".
        private string Type(string rest)
        {
            var fields = _screen.Targets.Where(t => t.Element is InputView || t.Element is DatePicker || t.Element is TimePicker).ToList();
            Target target = null;
            var text = "";
            var space = rest.IndexOf(' ');
            if (space > 0 && int.TryParse(rest.Substring(0, space), out _))
            {
                target = Find(rest.Substring(0, space), fields);
                text = rest.Substring(space + 1);
            }
            else
            {
                foreach (var field in fields.Where(f => f.Text.Length > 0).OrderByDescending(f => f.Text.Length))
                {
                    var name = Named(rest, field);
                    if (name != null)
                    {
                        target = field;
                        text = rest.Length > name.Length ? rest.Substring(name.Length + 1) : "";
                        break;
                    }
                }
            }
            if (target == null)
            {
                throw new CommandException("type <field number or name> <text>");
            }
            if (!((VisualElement)target.Element).IsEnabled)
            {
                throw new CommandException($"[{target.Number}] is disabled");
            }
            switch (target.Element)
            {
                case InputView input:
                    input.Text = text;
                    break;
                case DatePicker date:
                    date.Date = When(text).Date;
                    break;
                case TimePicker time:
                    time.Time = When(text).TimeOfDay;
                    break;
            }
            return null;
        }

        // A date such as 2024-05-01 or a time such as 14:30.
        private static DateTime When(string text)
        {
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var when))
            {
                throw new CommandException($"\"{text}\" is not a date such as 2024-05-01 or a time such as 14:30");
            }
            return when;
        }

        // The name of the field that the command text starts with: its text, or its text without
        // the " *" or ":" of a label such as "Namn *"; null when it starts with neither.
        private static string Named(string rest, Target field)
        {
            foreach (var name in new[] { field.Text, field.Text.TrimEnd(' ', '*', ':') })
            {
                if (name.Length > 0 && (rest.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase) || string.Equals(rest, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return name;
                }
            }
            return null;
        }

        // A finger flips it as a renderer does (SetValueFromRenderer), which keeps a one-way binding.
        private static string Toggle(Target target)
        {
            switch (target.Element)
            {
                case Switch toggle:
                    ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    return null;
                case CheckBox checkBox:
                    ((IElementController)checkBox).SetValueFromRenderer(CheckBox.IsCheckedProperty, !checkBox.IsChecked);
                    return null;
                case SwitchCell cell:
                    cell.On = !cell.On;
                    return null;
            }
            return $"[{target.Number}] is not a switch or a check box";
        }

        // "pick <picker> <item>": the picker by number or title, the item by its text.
        private string Pick(string rest)
        {
            foreach (var target in _screen.Targets.Where(t => t.Element is Picker))
            {
                var picker = (Picker)target.Element;
                var name = rest.StartsWith(target.Number + " ") ? target.Number.ToString() : Named(rest, target);
                if (name != null && rest.Length > name.Length)
                {
                    var item = rest.Substring(name.Length + 1).Trim();
                    var index = picker.Items.ToList().FindIndex(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                    {
                        return $"{target.Text} has no \"{item}\"; it has: {string.Join(", ", picker.Items)}";
                    }
                    picker.SelectedIndex = index;
                    return null;
                }
            }
            return "pick <picker number or title> <item>";
        }

        // The phone's back button: it answers an alert with its cancel button, closes the menu,
        // closes the top popup, else goes back in the app.
        private string Back()
        {
            lock (_dialogs)
            {
                var dialog = _dialogs.LastOrDefault();
                if (dialog != null)
                {
                    _dialogs.Remove(dialog);
                    (dialog as AlertArguments)?.SetResult(false);
                    (dialog as ActionSheetArguments)?.SetResult(((ActionSheetArguments)dialog).Cancel);
                    return null;
                }
            }
            if (App.MainPage is Shell shell && shell.FlyoutIsPresented)
            {
                shell.FlyoutIsPresented = false;
                return null;
            }
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Watch(PopupNavigation.Instance.PopAsync(), "back");
                return null;
            }
            if (App.MainPage != null && !App.MainPage.SendBackButtonPressed())
            {
                return "nothing to go back to";
            }
            return null;
        }

        // "pull": the finger pulls the page's list down, and the list refreshes as its renderer
        // makes it do.
        private string Pull()
        {
            var list = Lists(CurrentPage(App.MainPage)).FirstOrDefault(l => l.IsVisible && l.IsEnabled && l.IsPullToRefreshEnabled);
            if (list == null)
            {
                return "there is no list here that refreshes when pulled";
            }
            ((IListViewController)list).SendRefreshing();
            return null;
        }

        private static IEnumerable<ListView> Lists(Element element)
        {
            return element == null ? Enumerable.Empty<ListView>()
                : element is ListView list ? new[] { list }
                : element.LogicalChildren.SelectMany(Lists);
        }

        // "menu" opens the Shell's flyout; "menu <item>" also taps that item in it.
        private string Menu(string rest)
        {
            if (!(App.MainPage is Shell shell))
            {
                return "this app has no menu";
            }
            if (FlyoutBehavior(shell) == Xamarin.Forms.FlyoutBehavior.Disabled)
            {
                var items = ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g)
                    .Select(e => e is BaseShellItem item ? item.Title : (e as MenuItem)?.Text);
                return "this page keeps the menu closed; it holds: " + string.Join(", ", items);
            }
            shell.FlyoutIsPresented = true;
            if (rest.Length > 0)
            {
                var screen = new ScreenText();
                Flyout(screen, shell);
                Find(rest, screen.Targets).Tap();
            }
            return null;
        }

        // The Shell's menu button, which its bar shows instead of a back button while the menu may
        // open: the flyout icon and what a screen reader says of it. The "menu" command taps it.
        private string MenuButton()
        {
            if (!(App.MainPage is Shell shell) || shell.Navigation.NavigationStack.Count > 1 || FlyoutBehavior(shell) == Xamarin.Forms.FlyoutBehavior.Disabled)
            {
                return null;
            }
            var icon = shell.FlyoutIcon;
            var spoken = icon == null ? "" : string.Join(": ", new[] { AutomationProperties.GetName(icon), AutomationProperties.GetHelpText(icon) }.Where(t => !string.IsNullOrEmpty(t)));
            return "menu: " + ScreenText.Clean((icon as FontImageSource)?.Glyph ?? "(icon)") + (spoken.Length > 0 ? " (" + spoken + ")" : "");
        }

        // The flyout behaviour set nearest the current page, as the Shell applies it.
        private static FlyoutBehavior FlyoutBehavior(Shell shell)
        {
            var section = shell.CurrentItem?.CurrentItem;
            foreach (var element in new BindableObject[] { shell.CurrentPage, section?.CurrentItem, section, shell.CurrentItem })
            {
                if (element != null && element.IsSet(Shell.FlyoutBehaviorProperty))
                {
                    return Shell.GetFlyoutBehavior(element);
                }
            }
            return shell.FlyoutBehavior;
        }

        private string Go(string route)
        {
            if (!(App.MainPage is Shell shell))
            {
                return "this app has no Shell to go in";
            }
            Watch(shell.GoToAsync(route), "go " + route);
            return null;
        }

        private string Wait(string seconds)
        {
            if (!double.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out var time) || time < 0)
            {
                return "wait <seconds>";
            }
            Thread.Sleep(TimeSpan.FromSeconds(time));
            return null;
        }

        // Reports the failure of work a command started but cannot wait for on the main thread.
        private void Watch(Task task, string what)
        {
            task.ContinueWith(t => Note($"{what}: {t.Exception.GetBaseException().Message}"), TaskContinuationOptions.OnlyOnFaulted);
        }

        private void Crash(Exception e)
        {
            Crashes.Add(e);
            Console.Error.WriteLine("[phone] the app crashed: " + e);
            Note("the app crashed: " + e.GetBaseException().Message);
        }

        private void Note(string note)
        {
            lock (_notes)
            {
                _notes.Add(note);
            }
        }

        private void Show(object dialog)
        {
            lock (_dialogs)
            {
                _dialogs.Add(dialog);
            }
        }

        // Waits for the main thread to be quiet (and for a loading dialog to go), then reads the
        // screen. Reading it can start work (a page made and appearing, a list row appearing loads
        // more), so then it waits and reads again.
        private string Read()
        {
            var end = DateTime.UtcNow + Longest;
            for (var round = 0; round < 5; round++)
            {
                _loop.WaitIdle(Settle, end - DateTime.UtcNow);
                while ((UserDialogs.Instance.LoadingText != null || Working()) && DateTime.UtcNow < end)
                {
                    Thread.Sleep(50);
                    _loop.WaitIdle(Settle, end - DateTime.UtcNow);
                }
                var before = _loop.Runs;
                _screen = _loop.Invoke(Draw);
                _loop.WaitIdle(Settle, end - DateTime.UtcNow);
                if ((_loop.Runs == before + 1 && UserDialogs.Instance.LoadingText == null && !Working()) || DateTime.UtcNow >= end)
                {
                    break;
                }
            }
            return _screen.Text;
        }

        // The app is still at work on a start, a tap or a page, unless it waits for the user to
        // answer an alert.
        private bool Working()
        {
            lock (_dialogs)
            {
                return _loop.Operations > 0 && _dialogs.Count == 0;
            }
        }

        private ScreenText Draw()
        {
            var screen = new ScreenText();
            var loading = UserDialogs.Instance.LoadingText;
            if (loading != null)
            {
                screen.Line("(loading" + (loading.Length > 0 ? ": " + ScreenText.Clean(loading) : "") + ")");
            }
            // A Shell renderer makes the page of the current content when it shows it.
            var content = (App.MainPage as Shell)?.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null)
            {
                ((IShellContentController)content).GetOrCreateContent();
            }
            var page = CurrentPage(App.MainPage);
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            // The platform draws these pages; a page shows its waiting alerts once it is drawn.
            foreach (var shown in new[] { App.MainPage, page, popup })
            {
                if (shown != null)
                {
                    shown.IsPlatformEnabled = true;
                }
            }
            object dialog;
            lock (_dialogs)
            {
                dialog = _dialogs.LastOrDefault();
            }
            if (dialog != null)
            {
                Dialog(screen, dialog);
            }
            else if (App.MainPage is Shell shell && shell.FlyoutIsPresented)
            {
                Flyout(screen, shell);
            }
            else if (popup != null)
            {
                var under = ScreenText.Clean(page?.Title);
                screen.Line("(popup over " + (under.Length > 0 ? under : (App.MainPage as Shell)?.CurrentState?.Location?.OriginalString) + ")");
                screen.Page(popup);
                if (popup.CloseWhenBackgroundIsClicked)
                {
                    screen.Line(ScreenText.Mark(screen.Add("outside", null, () => popup.SendBackgroundClick()), "(outside the popup)"));
                }
            }
            else if (page != null)
            {
                screen.Page(page, (App.MainPage as Shell)?.CurrentState?.Location?.OriginalString, MenuButton());
                if (App.MainPage is Shell current && current.CurrentItem != null && Shell.GetTabBarIsVisible(page))
                {
                    var item = current.CurrentItem;
                    screen.Tabs(item.Items, item.CurrentItem, s => item.CurrentItem = s);
                    var section = item.CurrentItem;
                    if (section != null)
                    {
                        screen.Tabs(section.Items, section.CurrentItem, c => section.CurrentItem = c);
                    }
                }
            }
            return screen;
        }

        // The page the user sees: the top modal page, else the current page of the Shell or of a
        // navigation, tabbed or flyout page.
        private static Page CurrentPage(Page page)
        {
            while (true)
            {
                var modal = page?.Navigation.ModalStack.LastOrDefault();
                var next = modal ?? (page is Shell shell ? shell.CurrentPage
                    : page is IPageContainer<Page> container ? container.CurrentPage
                    : page is FlyoutPage flyout ? flyout.Detail
                    : null);
                if (next == null || next == page)
                {
                    return page;
                }
                page = next;
            }
        }

        private void Dialog(ScreenText screen, object dialog)
        {
            if (dialog is AlertArguments alert)
            {
                screen.Line("# " + ScreenText.Clean(alert.Title));
                screen.Line(ScreenText.Clean(alert.Message));
                if (alert.Accept != null)
                {
                    screen.Line(ScreenText.Mark(screen.Add(alert.Accept, null, () => Answer(alert, () => alert.SetResult(true))), alert.Accept));
                }
                screen.Line(ScreenText.Mark(screen.Add(alert.Cancel, null, () => Answer(alert, () => alert.SetResult(false))), alert.Cancel));
                return;
            }
            var sheet = (ActionSheetArguments)dialog;
            screen.Line("# " + ScreenText.Clean(sheet.Title));
            var buttons = (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null);
            foreach (var button in buttons)
            {
                screen.Line(ScreenText.Mark(screen.Add(button, null, () => Answer(sheet, () => sheet.SetResult(button))), button));
            }
        }

        private void Answer(object dialog, Action setResult)
        {
            lock (_dialogs)
            {
                _dialogs.Remove(dialog);
            }
            setResult();
        }

        // The Shell's flyout: its header, its items and menu items, its footer.
        private static void Flyout(ScreenText screen, Shell shell)
        {
            var controller = (IShellController)shell;
            screen.Line("# Menu");
            if (controller.FlyoutHeader != null)
            {
                screen.Show(controller.FlyoutHeader);
            }
            foreach (var element in controller.GenerateFlyoutGrouping().SelectMany(g => g))
            {
                var title = ScreenText.Clean(element is BaseShellItem item ? item.Title : (element as MenuItem)?.Text);
                var current = element == shell.CurrentItem || element == shell.CurrentItem?.CurrentItem;
                screen.Line(ScreenText.Mark(screen.Add(title, element, () => controller.OnFlyoutItemSelected(element)), title + (current ? " *" : "")));
            }
            if (controller.FlyoutFooter != null)
            {
                screen.Show(controller.FlyoutFooter);
            }
        }
    }

    // A command that cannot be done as typed (no such thing on the screen, ...).
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message)
        {
        }
    }
}
