/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its XAML.
 */
using Xamarin.Forms;

namespace ZalvaLix {
    public partial class Splash : ContentPage {
        
        public Splash() {
            // Builds the XAML-declared content; without this call the page is blank.
            this.InitializeComponent();
        }
    }
}
