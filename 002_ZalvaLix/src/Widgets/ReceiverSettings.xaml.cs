/*
 * Shows a page of receiver settings, one row per setting, each holding a translated label, the
 * current value read from the SDK settings object and the values that setting may take. Tapping a
 * row opens an action sheet of translated choices. The picked label is mapped back to its
 * untranslated value, written to the matching setting and saved, and then the receiver is set up
 * again. The rows are then rebuilt from the settings object and handed to the list view again so
 * they show the stored values. The constructor calls InitializeComponent before anything touches
 * MyListView.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiverSettings : ContentPage
    {
        /// <summary>
        /// One row of the list. SetValue is the key the tap handler's switch matches to choose
        /// which setting to write. Name and CurrentChoice are translated for display, while
        /// AvailableChoices keeps the untranslated values that get stored.
        /// </summary>
        public class menuitem
        {
            public string SetValue { get; set; }
            public string Name { get; set; }
            public string CurrentChoice { get; set; }
            public List<string> AvailableChoices { get; set; }
        }


        public List<menuitem> _mlist;
        /// <summary>
        /// The setter raises a change notification for "Items", but the list view is also given the
        /// list directly through ItemsSource, both in the constructor and after each change.
        /// </summary>
        public List<menuitem> Items
        {
            get { return _mlist; }
            set
            {
                _mlist = value; OnPropertyChanged("Items");
            }
        }
        public ReceiverSettings()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // Points bindings at the page itself, so members such as Items and SettingLabel can be
            // bound by name.
            BindingContext = this;

            // Items must be built before the next line, or the list view would be given a null
            // source.
            CreateItems();

            MyListView.ItemsSource = Items;

        }

        /// <summary>
        /// Builds a new list on every call, reading each current value from the settings object at
        /// that moment. This lets the tap handler call it after saving to pick up the new values.
        /// CurrentChoice shows the translated form of the stored value, for example a stored
        /// "Enabled" is shown translated.
        /// </summary>
        public void CreateItems()
        {
            Items = new List<menuitem>
                {
                    new menuitem { SetValue="GPS", Name= Translator.Translate("GPS"), CurrentChoice= Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.GPSEnabled), AvailableChoices =  new List< string > { "Enabled", "Disabled" } },
                    new menuitem { SetValue="Glonass", Name= Translator.Translate("Glonass"), CurrentChoice=  Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.GlonassEnabled), AvailableChoices = new List< string > { "Enabled", "Disabled" } },
                    new menuitem { SetValue="Beidou", Name= Translator.Translate("Beidou"), CurrentChoice=  Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.BeidouEnabled), AvailableChoices = new List< string > { "Enabled", "Disabled" } },
                    new menuitem { SetValue="Galileo", Name= Translator.Translate("Galileo"), CurrentChoice=  Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.GalileoEnabled), AvailableChoices = new List< string > { "Enabled", "Disabled" } },
                    new menuitem { SetValue="QZSS", Name= Translator.Translate("QZSS"), CurrentChoice=  Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.QZSSEnabled), AvailableChoices = new List< string > { "Enabled", "Disabled" } },
                    new menuitem { SetValue="DiffSource", Name= Translator.Translate("Diff Source"), CurrentChoice=  Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.DiffSource), AvailableChoices = new List< string > { "None", "SBAS", "RTK","LBAND" } },
                    new menuitem { SetValue="ForestMode", Name= Translator.Translate("Forest Mode"), CurrentChoice=  Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.ForestMode), AvailableChoices = new List< string > { "Enabled", "Disabled" } },
                    new menuitem { SetValue="DiffAge", Name= Translator.Translate("Max Diff Age"), CurrentChoice=  Translator.Translate( IxsatraSDK.MotorInterface.Singleton.SettingsObject.MaskDiffAge), AvailableChoices = new List< string > {"1s", "15s", "30s", "60s", "300s", "600s", "1800s", "3600s" } },
                    new menuitem { SetValue="MaskAngle", Name= Translator.Translate("Mask Angle"), CurrentChoice=  Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.MaskAngle), AvailableChoices = new List< string > { "0 degree", "5 degrees", "10 degrees", "15 degrees" } }

                };
        }


        async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {

            // A tap can arrive without an item, and there is nothing to change then.
            if (e.Item == null)
                return;
            menuitem tapped = (menuitem)e.Item;

            var Correspondance = new Dictionary<string, string>();

            // Keys are translated labels and values are untranslated choices, so "10 degrees" is
            // stored again as "10 degrees" whatever language is shown. If two choices translated
            // to the same label, Add would throw on the duplicate key.
            for (int x = 0; x < tapped.AvailableChoices.Count; x++)
            {
                Correspondance.Add(Translator.Translate(tapped.AvailableChoices[x]), tapped.AvailableChoices[x]);
            }

            // The sheet shows translated labels; the map turns the picked label back into the
            // untranslated value the settings object stores. Cancel gives a string that is not a
            // key and dismissing the sheet gives null, so the method returns without saving or
            // reconfiguring.
            var res = await DisplayActionSheet("Please select", Translator.Translate("Cancel"), null, Correspondance.Keys.ToArray());

            var value = res;

            if (value == null || !Correspondance.ContainsKey(value))
                return;

            string UntranslatedChoice = Correspondance[value];

            // Each case label must equal a SetValue string from CreateItems. A row whose key has
            // no case saves nothing, but the code after the switch still runs.
            switch (tapped.SetValue)
            {
                case "GPS":
                    // Each case writes one property and then saves at once, so the stored settings
                    // already hold the new value before SetUpReceiver runs.
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.GPSEnabled = UntranslatedChoice;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
                case "Glonass":
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.GlonassEnabled = UntranslatedChoice;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
                case "Beidou":
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.BeidouEnabled= UntranslatedChoice;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
                case "Galileo":
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.GalileoEnabled = UntranslatedChoice;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
                case "QZSS":
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.QZSSEnabled = UntranslatedChoice;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
                case "DiffSource":
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.DiffSource = UntranslatedChoice;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
                case "ForestMode":
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.ForestMode = UntranslatedChoice;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
                case "MaskAngle":
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.MaskAngle = UntranslatedChoice;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
                case "DiffAge":
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.MaskDiffAge = UntranslatedChoice;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
            }

            // Runs after any accepted choice, so the receiver takes the settings that were just
            // saved.
            IxsatraSDK.MotorInterface.Singleton.SettingsObject.SetUpReceiver();

            // Rebuilding rereads the settings object, so the tapped row's CurrentChoice now shows
            // the new value.
            CreateItems();
            // Setting the source to null first makes the list view drop its old rows before it
            // takes the new list.
            MyListView.ItemsSource = null;
            MyListView.ItemsSource = Items;

            ((Xamarin.Forms.ListView)sender).SelectedItem = null;


        }

        /// <summary>
        /// Translated again on every read, so it follows the current translation.
        /// </summary>
        public String SettingLabel
        {
            get { return Translator.Translate("Receiver settings"); }
        }
    }





}
