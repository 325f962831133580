/*
 * Lets the user type a license code and send it to the receiver through the shared motor
 * interface, or cancel back to the previous page. The constructor makes the page its own binding
 * context, so the XAML can bind to the translated label properties.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using IxsatraSDK;
using System.Text;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class Licenses : ContentPage
    {

        public void OnCancelClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        public void OnActivateClicked(object sender, EventArgs e)
        {
            // Null and empty text both count as missing, but whitespace-only text passes.
            if (inputbox.Text != null && inputbox.Text != "")
            {
                // Wraps the code as a "$JK," command ending in CR LF, so ABC becomes "$JK,ABC\r\n"
                // before UTF-8 encoding.
                string license = "$JK," + inputbox.Text + "\r\n";
                MotorInterface.Singleton.SendToReceiver(Encoding.UTF8.GetBytes(license), true);
                // The alert is not awaited, so the page pops right after it is requested.
                DisplayAlert(Translator.Translate("License Sent"), Translator.Translate("Your license code was set."), Translator.Translate("Ok"));
                Navigation.PopAsync();
            }
            else
            {
                DisplayAlert(Translator.Translate("License code empty"), Translator.Translate("License code field cannot be empty."), Translator.Translate("Ok"));
            }
        }

        public String LicenseLabel
        {
            get
            {
                return Translator.Translate("License");
            }
        }

        public String EnterLicenseLabel
        {
            get
            {
                return Translator.Translate("Enter License");
            }
        }

        public String CancelLabel
        {
            get
            {
                return Translator.Translate("Cancel");
            }
        }

        public String ActivateLabel
        {
            get
            {
                return Translator.Translate("Activate");
            }
        }

        public Licenses()
        {
            InitializeComponent();
            BindingContext = this;
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
