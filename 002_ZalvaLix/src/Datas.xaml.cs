/*
 * Builds a XAML-defined page and keeps its content inside the iOS safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZalvaLix
{
    public partial class Datas : ContentPage
    {
        public Datas()
        {
            InitializeComponent();
            // Applies on iOS only.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
