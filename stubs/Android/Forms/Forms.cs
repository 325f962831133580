// Stand-in for the Xamarin.Forms Android platform: Forms.Init installs the platform services
// (main thread, timers, sizes, hashes, opening links), the system resources and the dialogs that
// pages open. With no screen, each dialog is printed when it opens and waits in Dialogs.Pending
// until the phone program answers it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            // The platform is set up once per process, as on Android, even if the activity is
            // created again.
            if (IsInitialized)
                return;
            IsInitialized = true;
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs.Pending, Page.AlertSignalName, (page, args) => Dialogs.Open(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs.Pending, Page.ActionSheetSignalName, (page, args) => Dialogs.Open(args));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The dialogs open on the phone (AlertArguments or ActionSheetArguments), oldest first.
    /// </summary>
    public static class Dialogs
    {
        public static readonly List<object> Pending = new List<object>();

        internal static void Open(object dialog)
        {
            lock (Pending)
                Pending.Add(dialog);
            Console.WriteLine(Describe(dialog));
        }

        /// <summary>
        /// One line as printed: "[alert] Title: Message [Accept] [Cancel]" or
        /// "[sheet] Title: choice | choice [Cancel]".
        /// </summary>
        public static string Describe(object dialog)
        {
            if (dialog is AlertArguments a)
                return "[alert] " + a.Title + ": " + a.Message + Bracket(a.Accept) + Bracket(a.Cancel);
            var s = (ActionSheetArguments)dialog;
            return "[sheet] " + s.Title + ": " + string.Join(" | ", Choices(s)) + Bracket(s.Cancel);
        }

        /// <summary>
        /// The buttons of an action sheet other than Cancel, the destructive one first as Android lays them out.
        /// </summary>
        public static IEnumerable<string> Choices(ActionSheetArguments sheet)
        {
            var choices = new List<string>();
            if (sheet.Destruction != null)
                choices.Add(sheet.Destruction);
            if (sheet.Buttons != null)
                choices.AddRange(sheet.Buttons.Where(b => b != null));
            return choices;
        }

        static string Bracket(string text) => text == null ? "" : " [" + text + "]";
    }

    class PhonePlatformServices : IPlatformServices
    {
        // Timers stay referenced here while they run, or the collector could stop them.
        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !MainThread.IsMainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Android's sizes in scaled pixels, in the order of NamedSize: Default, Micro, Small,
            // Medium, Large, Body, Header, Title, Subtitle, Caption.
            return new double[] { 14, 10, 14, 17, 22, 16, 96, 24, 16, 12 }[(int)size];
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("The phone stand-in does not download " + uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The phone stand-in has no isolated storage");

        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // Re-armed only after each run, so slow callbacks never overlap, as on Android's looper.
            Timer timer = null;
            timer = new Timer(_ => MainThread.Post(() =>
            {
                bool again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    if (again)
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        lock (timers)
                            timers.Remove(timer);
                }
            }));
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => MainThread.Quit();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
    }

    class PhoneTicker : Ticker
    {
        Timer timer;

        // About 60 frames a second while animations run, each frame on the main thread.
        protected override void EnableTimer() => timer = timer ?? new Timer(_ => MainThread.Post(() => SendSignals(-1)), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        // A common 1080 x 2280 phone at 420 dpi.
        public override Size PixelScreenSize => new Size(1080, 2280);
        public override Size ScaledScreenSize => new Size(1080 / 2.625, 2280 / 2.625);
        public override double ScalingFactor => 2.625;
    }

    class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
