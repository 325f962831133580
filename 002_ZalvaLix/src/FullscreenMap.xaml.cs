/*
 * A Xamarin.Forms page that loads its compiled XAML, keeps its content inside the iOS safe area,
 * and disposes _poswidget whenever the page disappears.
 */
using ZalvaLix.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZalvaLix {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullscreenMap : ContentPage {
        protected override void OnDisappearing() {
            base.OnDisappearing();
            // OnDisappearing also fires when another page is pushed over this one, so _poswidget
            // is disposed then too, not only when the page closes.
            _poswidget.Dispose();
        }

        public FullscreenMap() {
            InitializeComponent();

            this.On<iOS>().SetUseSafeArea(true);
        }
    }
}
