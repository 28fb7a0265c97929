// Stand-in of the phone's Xamarin.Forms platform: the duties of Forms.Init and of the platform's renderers, for an
// app shown on the text screen. It sets up Xamarin.Forms once per process (platform services on the main loop,
// device info, system resources, RuntimePlatform = Android), starts an app on the main loop, platform-enables the
// pages it shows (so alerts arrive), sends Appearing/Disappearing, lays out pages (master/detail included), moves
// the focus, and receives alerts and action sheets ("Xamarin.SendAlert", "Xamarin.ShowActionSheet").
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    /// <summary>
    /// The phone's Xamarin.Forms platform.
    /// </summary>
    public static class Platform
    {
        private static readonly object dialogSubscriber = new object();
        private static readonly Rectangle screen = new Rectangle(0, 0, 360, 640);

        public static MainLoop Loop { get; private set; }

        public static PlatformServices Services { get; private set; }

        /// <summary>
        /// The screen of the app started last.
        /// </summary>
        public static TextScreen Screen { get; private set; }

        /// <summary>
        /// Alerts and action sheets on screen, the newest last.
        /// </summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>
        /// The element that has the focus (the one the keyboard types into), or null.
        /// </summary>
        public static VisualElement Focused { get; private set; }

        /// <summary>
        /// Sets up Xamarin.Forms on this machine, as Forms.Init does on a phone; later calls do nothing.
        /// </summary>
        public static void Init()
        {
            if (Loop != null)
            {
                return;
            }
            Loop = new MainLoop();
            Services = new PlatformServices(Loop);
            Services.UriOpened += uri => Screen?.Note("opened: " + uri);
            Loop.UnhandledException += e => Screen?.Note("!! " + e);
            Device.PlatformServices = Services;
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Color.SetAccent(Color.FromHex("#FF4081"));
            Log.Listeners.Add(new DelegateLogListener((category, message) => Console.Error.WriteLine($"[{category}] {message}")));
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(dialogSubscriber, Page.AlertSignalName, (page, args) => Show(page, Dialog.Alert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(dialogSubscriber, Page.ActionSheetSignalName, (page, args) => Show(page, Dialog.ActionSheet(args)));
        }

        /// <summary>
        /// Puts the dialog on screen, unless its page belongs to an app started before the one on screen.
        /// </summary>
        private static void Show(Page page, Dialog dialog)
        {
            Element root = page;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            if (!(root is Application) || root == Screen?.App)
            {
                Dialogs.Add(dialog);
            }
        }

        /// <summary>
        /// Creates the app on the main loop, makes it Application.Current, shows its MainPage and returns the text
        /// screen once the app is idle. Each call starts a fresh app on the one platform.
        /// </summary>
        public static TextScreen Start(Func<Application> createApp)
        {
            Init();
            Screen = new TextScreen();
            Loop.Invoke(() =>
            {
                Dialogs.Clear();
                Focused = null;
                Screen.App = createApp();
                Application.Current = Screen.App;
                Attach(Screen.App);
            });
            Screen.WaitIdle();
            return Screen;
        }

        /// <summary>
        /// What the platform does when it shows the app: renders (platform-enables) and lays out its pages and tells
        /// them they appear, also for pages shown later.
        /// </summary>
        private static void Attach(Application app)
        {
            app.DescendantAdded += (sender, e) => EnablePlatform(e.Element);
            app.ModalPushing += (sender, e) => EnablePlatform(e.Modal);
            app.ModalPushed += (sender, e) =>
            {
                var stack = app.MainPage.Navigation.ModalStack;
                SendDisappearing(stack.Count > 1 ? stack[stack.Count - 2] : app.MainPage);
                Layout(e.Modal);
                SendAppearing(e.Modal);
            };
            app.ModalPopped += (sender, e) =>
            {
                SendDisappearing(e.Modal);
                SendAppearing(app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage);
            };
            Show(app.MainPage);
        }

        private static void Show(Page page)
        {
            EnablePlatform(page);
            Layout(page);
            SendAppearing(page);
            if (page is MasterDetailPage masterDetail)
            {
                masterDetail.PropertyChanging += (sender, e) =>
                {
                    if (e.PropertyName == nameof(MasterDetailPage.Detail) && masterDetail.Detail != null)
                    {
                        SendDisappearing(masterDetail.Detail);
                    }
                };
                masterDetail.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(MasterDetailPage.Detail) && masterDetail.Detail != null)
                    {
                        EnablePlatform(masterDetail.Detail);
                        Layout(masterDetail);
                        SendAppearing(masterDetail.Detail);
                    }
                };
            }
        }

        /// <summary>
        /// Marks the element and its descendants as rendered, as a renderer does; a rendered element takes focus
        /// requests.
        /// </summary>
        public static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.FocusChangeRequested += (sender, e) =>
                {
                    SetFocus(visual, e.Focus);
                    e.Result = true;
                };
                visual.IsPlatformEnabled = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                EnablePlatform(child);
            }
        }

        /// <summary>
        /// Gives the element the focus (taking it from the element that had it) or takes it away.
        /// </summary>
        public static void SetFocus(VisualElement element, bool focus)
        {
            if (focus && Focused != null && Focused != element)
            {
                SetFocus(Focused, false);
            }
            Focused = focus ? element : (Focused == element ? null : Focused);
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focus);
        }

        /// <summary>
        /// Page.SendAppearing reaches the current page of a navigation page by itself but not master and detail.
        /// </summary>
        private static void SendAppearing(Page page)
        {
            ((IPageController)page).SendAppearing();
            if (page is MasterDetailPage masterDetail)
            {
                SendAppearing(masterDetail.Master);
                SendAppearing(masterDetail.Detail);
            }
        }

        private static void SendDisappearing(Page page)
        {
            ((IPageController)page).SendDisappearing();
            if (page is MasterDetailPage masterDetail)
            {
                SendDisappearing(masterDetail.Master);
                SendDisappearing(masterDetail.Detail);
            }
        }

        /// <summary>
        /// Lays the page out on the screen; a master/detail page gets the bounds its renderer would give.
        /// </summary>
        private static void Layout(Page page)
        {
            if (page is MasterDetailPage masterDetail)
            {
                var controller = (IMasterDetailPageController)masterDetail;
                controller.MasterBounds = new Rectangle(0, 0, screen.Width * 0.8, screen.Height);
                controller.DetailBounds = screen;
            }
            page.Layout(screen);
        }
    }

    /// <summary>
    /// An alert or action sheet waiting for an answer.
    /// </summary>
    public sealed class Dialog
    {
        public string Kind { get; private set; }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public List<string> Buttons { get; } = new List<string>();

        private Action<string> answer;

        public static Dialog Alert(AlertArguments args)
        {
            var dialog = new Dialog { Kind = "alert", Title = args.Title, Message = args.Message };
            if (args.Accept != null)
            {
                dialog.Buttons.Add(args.Accept);
            }
            dialog.Buttons.Add(args.Cancel);
            dialog.answer = button => args.SetResult(args.Accept != null && button == args.Accept);
            return dialog;
        }

        public static Dialog ActionSheet(ActionSheetArguments args)
        {
            var dialog = new Dialog { Kind = "action sheet", Title = args.Title };
            dialog.Buttons.AddRange((args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null));
            dialog.Buttons.AddRange(new[] { args.Destruction, args.Cancel }.Where(b => b != null));
            dialog.answer = button => args.SetResult(button);
            return dialog;
        }

        /// <summary>
        /// Presses the button with this text (any case); returns false when the dialog has no such button.
        /// </summary>
        public bool Answer(string text)
        {
            var button = Buttons.FirstOrDefault(b => string.Equals(b, text.Trim(), StringComparison.OrdinalIgnoreCase));
            if (button == null)
            {
                return false;
            }
            answer(button);
            return true;
        }
    }
}
