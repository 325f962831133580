using IxsatraSDK.MotorInterface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SatsSelector : ContentView
    {
        public SatsSelector()
        {
            InitializeComponent();
        }
    }
}
