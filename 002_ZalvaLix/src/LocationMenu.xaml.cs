/*
 * Page that sends the SDK's alert callback to its own alert dialog on the main thread when it is
 * built, and on each size allocation sets outerStack to horizontal when the page is wider than
 * tall and to vertical otherwise.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix
{
    public partial class LocationMenu : ContentPage
    {
        public StackOrientation outerStack = StackOrientation.Vertical;
        private double backwidth;

        public LocationMenu()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            // The callback returns true as soon as the alert is queued, before the user dismisses
            // it.
            IxsatraSDK.MotorInterface.Singleton.ShowAlert = (arg1, arg2) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    this.DisplayAlert(arg1, arg2, "Ok");
                });
                return true;
            };
        }

        public void ShowPopUp()
        {

        }


        double backheight;
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);

            if (width != backwidth || backheight != Height) {
                backwidth = width;
                backheight = height;
                // For example, 800 by 600 gives Horizontal, while 600 by 800 or a square gives
                // Vertical.
                if (width > height)
                    outerStack = StackOrientation.Horizontal;
                else
                    outerStack = StackOrientation.Vertical;
            }
        }
    }
}
