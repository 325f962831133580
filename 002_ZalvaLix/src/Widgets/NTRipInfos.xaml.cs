/*
 * Shows and edits the fields of the NTRIP manager's current entry. The view is its own binding
 * context, so its label properties supply translated captions. A subscription to the motor
 * interface's refresh event loads the entry's fields into the text boxes when "NTRipSelect" is
 * raised. Each text-changed handler writes one field back into the same current entry.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IxsatraSDK;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NTRipInfos : ContentView
    {
        public NTRipInfos()
        {
            InitializeComponent();
            // Bindings in the markup resolve against the label properties below, each of which
            // calls the translator again on every read.
            BindingContext = this;

            // Added once for each constructed view on the shared singleton, and never removed
            // here.
            MotorInterface.Singleton.RefreshEvent += delegate (string Variable)
            {
                // Any other variable name raised on the event is ignored.
                if (Variable == "NTRipSelect")
                {
                    textip.Text = MotorInterface.Singleton.NtripManagerObject.Current.IP;
                    textport.Text = MotorInterface.Singleton.NtripManagerObject.Current.Port;
                    textname.Text = MotorInterface.Singleton.NtripManagerObject.Current.Name;
                    textusername.Text = MotorInterface.Singleton.NtripManagerObject.Current.Username;
                    textpassword.Text = MotorInterface.Singleton.NtripManagerObject.Current.Password;
                }
            };
        }

        public string NTripLabel
        {
            get => Translator.Translate("NTRIP");
        }
        public string IPLabel
        {
            get => Translator.Translate("IP/Hostname");
        }
        public string PortLabel
        {
            get => Translator.Translate("Port");
        }
        public string UsernameLabel
        {
            get => Translator.Translate("Username");
        }
        public string PasswordLabel
        {
            get => Translator.Translate("Password");
        }

        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            MotorInterface.Singleton.NtripManagerObject.Current.Name = e.NewTextValue;
        }

        private void IP_TextChanged(object sender, TextChangedEventArgs e)
        {
            MotorInterface.Singleton.NtripManagerObject.Current.IP = e.NewTextValue;
        }

        private void Port_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The port stays a string, and the text is stored without parsing or range checks.
            MotorInterface.Singleton.NtripManagerObject.Current.Port = e.NewTextValue;
        }

        private void Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            MotorInterface.Singleton.NtripManagerObject.Current.Password = e.NewTextValue;
        }

        private void Username_TextChanged(object sender, TextChangedEventArgs e)
        {
            MotorInterface.Singleton.NtripManagerObject.Current.Username = e.NewTextValue;
        }

        public string NameLabel
        {
            get => Translator.Translate("Name");
        }
    }
}
