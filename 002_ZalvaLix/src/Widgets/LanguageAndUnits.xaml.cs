/*
 * Shows a settings page with three entries (language, position display and distance/speed), each
 * with its current value. Tapping an entry opens an action sheet of translated choices. The chosen
 * label is mapped back to its untranslated value, stored in the shared settings object and saved.
 * The list is then rebuilt so every label and value reflects the new setting.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page_iPhoneX = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using static IxsatraSDK.MotorInterface;
using System.Linq;

namespace ZalvaLix.Widgets
{
    public partial class LanguageAndUnits : ContentPage
    {
        /// <summary>
        /// One row of the list; SetValue is the untranslated key that Handle_ItemTapped switches
        /// on, Name is the shown label, and AvailableChoices holds untranslated values.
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
        /// The setter raises a change notification for "Items", so bindings on this page (its own
        /// BindingContext) see each rebuilt list.
        /// </summary>
        public List<menuitem> Items
        {
            get { return _mlist; }
            set
            {
                 _mlist = value;
                OnPropertyChanged("Items");
            }
        }
        public LanguageAndUnits()
        {
            InitializeComponent();
            Page_iPhoneX.SetUseSafeArea(On<iOS>(), true);
            BindingContext = this;
 
            CreateItems();

            MyListView.ItemsSource = Items;
        }

        /// <summary>
        /// Rebuilds the list from the current settings and translations; it is called again after
        /// each change so labels follow a new language.
        /// </summary>
        public void CreateItems()
        {
            Items  = new List<menuitem>
            {
                new menuitem() { SetValue="Language", Name=Translator.Translate("Language"), CurrentChoice=IxsatraSDK.MotorInterface.Singleton.SettingsObject.Language, AvailableChoices=new List<string>() { "English", "Français", "Español" } },
                new menuitem() { SetValue="PositionType", Name=Translator.Translate("Position Display"), CurrentChoice=Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.PositionFormat), AvailableChoices=new List<string>() { "-XX.XXXXXX", "XX.XXXXXX N", "DMS" }  },
                new menuitem() { SetValue="DistanceType", Name=Translator.Translate("Distance/Speed"), CurrentChoice=Translator.Translate(IxsatraSDK.MotorInterface.Singleton.SettingsObject.MesureFormat), AvailableChoices=new List<string>() { "Metric", "Imperial" } }
            };
            
        }
        async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            menuitem selecteditem = (menuitem)e.Item;

            // Maps each translated label back to its stored value, e.g. a translated "Metric"
            // label back to "Metric"; two choices with the same translation would make Add throw.
            Dictionary<string, string> Correspondance = new Dictionary<string, string>();
            for(int counter=0;counter< selecteditem.AvailableChoices.Count; counter++)
            {
                Correspondance.Add(Translator.Translate(selecteditem.AvailableChoices[counter]), selecteditem.AvailableChoices[counter]);
            }
            

            string answer = await DisplayActionSheet("Please select", Translator.Translate("Cancel"), null, Correspondance.Keys.ToArray<string>()); ;
            // A cancelled sheet yields null or the cancel label, neither of which is a key, so
            // nothing is changed.
            if (answer == null || !Correspondance.ContainsKey(answer))
                return;

            string choicemade = Correspondance[answer];

            switch (selecteditem.SetValue)
            {
                case ("PositionType"):
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.PositionFormat = choicemade;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;
                case ("DistanceType"):
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.MesureFormat = choicemade;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    break;

                case ("Language"):
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.Language = choicemade;
                    IxsatraSDK.MotorInterface.Singleton.SettingsObject.SaveSettings();
                    // A language change also reloads the app's page, when the app instance exists,
                    // so the rest of the interface picks up the new language.
                    if (App.currentapp!=null)
                        App.currentapp.LoadPage();
                    break;
            }
            IxsatraSDK.MotorInterface.Singleton.RaiseRefresh("Position");


            CreateItems();
            // Clearing the source first makes the list view drop its old rows before binding the
            // rebuilt list.
            MyListView.ItemsSource = null;
            MyListView.ItemsSource = Items;
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Translated on each read, so it follows the current language.
        /// </summary>
        public string SettingLabel
        {
            get { return Translator.Translate("Languages and Units"); }
        }
        
    }
}
