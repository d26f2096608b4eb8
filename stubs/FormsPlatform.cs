// Stand-in for the Xamarin.Forms platform: what a phone's renderer does for an app, done on a console.
// It starts the app, makes its pages and views platform-enabled, sends appearing and disappearing as
// the navigation changes, answers focus requests, shows alerts on a TextWriter and reads the answers
// from a TextReader, and offers the host's sleep, resume and back buttons. It draws nothing.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs
{
    public static class FormsPlatform
    {
        static readonly Services PlatformServices = new Services();
        static readonly object AlertSubscriber = new object();
        static TextReader _input;
        static TextWriter _output;
        static VisualElement _focused;
        static ManualResetEventSlim _quit;

        public static Application App { get; private set; }

        public static bool HasQuit => _quit.IsSet;

        /// <summary> Makes the app with createApp and starts it, showing its MainPage </summary>
        public static T Start<T>(Func<T> createApp, TextReader input, TextWriter output) where T : Application
        {
            _input = input;
            _output = output;
            _focused = null;
            _quit = new ManualResetEventSlim();
            Device.PlatformServices = PlatformServices;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(PlatformServices);
            MessagingCenter.Unsubscribe<Page, AlertArguments>(AlertSubscriber, "Xamarin.SendAlert");
            MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, "Xamarin.SendAlert", ShowAlert);

            var app = createApp();
            App = app;
            app.DescendantAdded += (sender, e) => Enable(e.Element);
            app.SendStart();
            Enable(app.MainPage);
            Appear(app.MainPage);
            return app;
        }

        /// <summary> Blocks until the app has quit </summary>
        public static void WaitForQuit() => _quit.Wait();

        public static void Sleep() => App.SendSleep();

        public static void Resume() => App.SendResume();

        /// <summary> The host's back button; true when the app handled it </summary>
        public static bool Back() => App.MainPage.SendBackButtonPressed();

        /// <summary> Does what a renderer does when it gets an element: the element and all below it </summary>
        static void Enable(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
                visual.FocusChangeRequested += OnFocusChangeRequested;
                if (visual is NavigationPage navigation)
                {
                    // The top page changes by push and pop only: inserting never does, and removing
                    // the top page pops it.
                    var shown = navigation.CurrentPage;
                    EventHandler<NavigationEventArgs> onNavigated = (sender, e) =>
                    {
                        if (navigation.CurrentPage == shown) return;
                        shown.SendDisappearing();
                        shown = navigation.CurrentPage;
                        Appear(shown);
                    };
                    navigation.Pushed += onNavigated;
                    navigation.Popped += onNavigated;
                    navigation.PoppedToRoot += onNavigated;
                }
            }

            foreach (var child in ((IElementController)element)?.LogicalChildren ?? Enumerable.Empty<Element>())
                Enable(child);
        }

        /// <summary> Shows the page: writes the title of the page on screen, then sends appearing </summary>
        static void Appear(Page page)
        {
            if (page == null) return;
            _output.WriteLine($"[{((page as IPageContainer<Page>)?.CurrentPage ?? page).Title}]");
            page.SendAppearing();
        }

        /// <summary> One element is focused at a time </summary>
        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus && _focused != null && _focused != element)
                ((IElementController)_focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);

            _focused = e.Focus ? element : null;
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        }

        /// <summary> Writes the alert with numbered buttons and reads the answer: "1" is the accept button </summary>
        static void ShowAlert(Page page, AlertArguments alert)
        {
            _output.WriteLine($"<{alert.Title}> {alert.Message}");
            var buttons = new[] { alert.Accept, alert.Cancel }.Where(button => button != null).ToArray();
            for (var i = 0; i < buttons.Length; i++)
                _output.WriteLine($"  {i + 1}. {buttons[i]}");
            _output.Write("> ");

            var answer = _input.ReadLine();
            // A terminal has echoed the answer already.
            if (_input != Console.In || Console.IsInputRedirected) _output.WriteLine(answer);
            alert.SetResult(alert.Accept != null && answer?.Trim() == "1");
        }

        class Services : IPlatformServices, ISystemResourcesProvider
        {
            public bool IsInvokeRequired => false;

            public void BeginInvokeOnMainThread(Action action) => action();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public void QuitApplication()
            {
                _output.WriteLine("(the app has quit)");
                _quit.Set();
            }

            public IResourceDictionary GetSystemResources() => new ResourceDictionary();

            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            /// <summary> None of the named platforms: every list caching strategy is kept </summary>
            public string RuntimePlatform => null;
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        }
    }
}
