/*
 * A Xamarin.Forms page that loads its XAML layout and keeps content within the iOS safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZalvaLix
{
    public partial class NTrip : ContentPage
    {
        public NTrip()
        {
            InitializeComponent();
            // Other platforms ignore this iOS-specific setting.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}
