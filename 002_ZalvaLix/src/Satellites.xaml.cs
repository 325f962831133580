/*
 * Loads a XAML-defined page whose content iOS pads away from notches and bars.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;


namespace ZalvaLix
{
    public partial class Satellites : ContentPage
    {
        public Satellites()
        {
            InitializeComponent();
            // Other platforms ignore this setting.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
