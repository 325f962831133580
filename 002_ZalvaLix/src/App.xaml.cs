/*
 * Shows a splash page, then after five seconds swaps in a navigation page of four tabs (Location,
 * Satellites, Data, Settings). A repeating timer drives MotorInterface.Singleton.CallOnClock once
 * a second while the app runs on Android or is in the foreground, and backs off to a five-second
 * check otherwise. OnSleep and OnResume keep the static IsForeGround flag current, and that flag
 * decides whether the timer calls the clock. On resume outside Android, an external receiver
 * connection is dropped to the internal one and then reopened. Tabs past the first two are blocked
 * while the internal GNSS is the connected receiver.
 */
namespace ZalvaLix
{
    using System;
    using System.Diagnostics.Tracing;
    using System.Security.Cryptography.X509Certificates;
    using System.Timers;
    using ZalvaLix.Widgets;
    using IxsatraSDK;
    using Microcharts;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class App : Application
    {
        public App()
        {
            // The static instance is set before the splash page and the timers so it is already
            // filled in when either timer first fires.
            currentapp = this;
            MainPage = new Splash();
            Translator.Populate();

            // A one-shot timer: AutoReset is false, so LoadPage runs once, five seconds after
            // start, while the splash page shows.
            Timer t2 = new Timer(5000);
            t2.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                LoadPage();
            };
            t2.AutoReset = false;
            t2.Start();

            Timer trefresh = new Timer(1000);
            trefresh.AutoReset = true;
            trefresh.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                // Android keeps ticking in the background. Elsewhere a sleeping app stops calling
                // the clock and only rechecks every five seconds, then drops back to one second
                // once IsForeGround is true again.
                if ((Device.RuntimePlatform == "Android") || IsForeGround)
                {
                    trefresh.Interval = 1000;
                    MotorInterface.Singleton.CallOnClock();
                }
                else
                {
                    trefresh.Interval = 5000;
                }

            };
            trefresh.Start();

            // These are assigned after both timers start, which is safe only because neither timer
            // fires earlier than one second.
            MotorInterface.Singleton.InternalGPS = new Zaltatia.IO.GPS.PlateformInternalPositionning();
            MotorInterface.Singleton.Lister = new Zaltatia.IO.Port.PlateformSerialPortLister();
        }

        public void LoadPage()
        {
            // Timer callbacks run on a worker thread, so building the pages and replacing MainPage
            // is sent to the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                orientationtab xamlTab = new orientationtab();
                xamlTab.BackgroundColor = new Color(0, 0, 0, 0);
                xamlTab.Children.Clear();

                LocationMenu locationStPage = new LocationMenu()
                {
                    Title = Translator.Translate("Location"),
                    Icon = "icon_location.png"
                };
                Map.mm = locationStPage;
                xamlTab.Children.Add(locationStPage);

                xamlTab.Children.Add(new Satellites()
                {
                    Title = Translator.Translate("Satellites"),
                    Icon = "icon_sats.png"
                });

                xamlTab.Children.Add(new Datas()
                {
                    Title = Translator.Translate("Data"),
                    Icon = "icon_terminal.png"
                });

                xamlTab.Children.Add(new Settings()
                {
                    Title = Translator.Translate("Settings"),
                    Icon = "icon_setup.png"
                });

                // Replacing MainPage here removes the splash page; the tabs sit inside a
                // NavigationPage whose own bar is hidden below.
                MainPage = new NavigationPage(xamlTab);
                (Application.Current.MainPage as NavigationPage).BackgroundImage = "background.jpg";
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.EnableTranslucentNavigationBar((Application.Current.MainPage as NavigationPage).On<Xamarin.Forms.PlatformConfiguration.iOS>());

                NavigationPage.SetHasNavigationBar(xamlTab, false);
                xamlTab.CurrentPageChanged += (object sender, EventArgs e) =>
                {
                    // Children[0] and Children[1] are the Location and Satellites tabs. Choosing
                    // Data or Settings while the receiver string is "Internal GNSS" shows an alert
                    // and then returns to Location.
                    if ((xamlTab.CurrentPage != ((MultiPage<Page>)xamlTab).Children[0] && xamlTab.CurrentPage != ((MultiPage<Page>)xamlTab).Children[1]) && (MotorInterface.Singleton.ConnectedReceiverObject.ConnectedReceiverString == "Internal GNSS"))
                    {
                        MainPage.DisplayAlert(Translator.Translate("Not Allowed"), Translator.Translate("This page is only available for Ixsatra SXblue receivers"), Translator.Translate("Ok")).ContinueWith((arg) =>
                        {
                            // The ContinueWith continuation may run off the UI thread, so changing
                            // the tab is posted back to it.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                xamlTab.CurrentPage = ((MultiPage<Page>)xamlTab).Children[0];
                            });
                        });
                    }
                };
            });
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // With this false, the refresh timer stops calling the clock on platforms other than
            // Android.
            IsForeGround = false;
        }

        protected override void OnResume()
        {
            // Skipped when the receiver is internal or none is set (empty string). Otherwise the
            // saved name is reconnected after a brief switch to the internal GNSS.
            if ((Device.RuntimePlatform != "Android") && MotorInterface.Singleton.ConnectedReceiverObject.ConnectedReceiverString != "Internal GNSS" && MotorInterface.Singleton.ConnectedReceiverObject.ConnectedReceiverString != "")
            {
                string Connectedstring = MotorInterface.Singleton.ConnectedReceiverObject.ConnectedReceiverString;
                MotorInterface.Singleton.ConnectedReceiverObject.ConnectToDevice("Internal GNSS");
                MotorInterface.Singleton.ConnectedReceiverObject.ConnectToDevice(Connectedstring);
            }
            IsForeGround = true;
        }

        public static App currentapp = null;
        public static bool test = false;
        public static bool IsForeGround = true;
    }
}
