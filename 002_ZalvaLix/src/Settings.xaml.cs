/*
 * Shows a settings menu of translated entries and opens the matching page when one is tapped. The
 * constructor builds a list of name and action pairs and hands it to the list view. The tap
 * handler casts the tapped row back to its entry and runs its action. Every action first refreshes
 * AboutManagerObject on the MotorInterface singleton, then pushes its page onto the navigation
 * stack.
 */
namespace ZalvaLix
{
    using System;
    using ZalvaLix.Widgets;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Xamarin.Forms.Xaml;
    using IxsatraSDK;
    using System.Collections.Generic;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// One menu row: Name is the text shown, and ToLoad runs when the row is tapped.
        /// </summary>
        public class menuitem
        {
            public string Name { get; set; }
            public Action ToLoad { get; set; }
        }

        public List<menuitem> _mlist;

        public List<menuitem> Items
        {
            get { return _mlist; }
            // Raises a change notice so bindings to Items reread the list when it is replaced.
            set { _mlist = value; OnPropertyChanged("Items");  }
        }

        public Settings ()
		{
			InitializeComponent();


			// The page is its own binding source, so bindings on the page resolve against its own
			// properties.
			BindingContext = this;

			this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            Items = new List<menuitem>
            {
                new menuitem {Name = Translator.Translate("Alerts"), ToLoad = () =>
                {
                    MotorInterface.Singleton.AboutManagerObject.Refresh();
                    Navigation.PushAsync(new ZalvaLix.Widgets.Alerts());
                } },
                new menuitem {Name = Translator.Translate("NTRIP"), ToLoad = () =>
                {
                    MotorInterface.Singleton.AboutManagerObject.Refresh();
                    Navigation.PushAsync(new NTrip());
                } },
                new menuitem {Name = Translator.Translate("Languages and units"), ToLoad = () =>
                {
                    MotorInterface.Singleton.AboutManagerObject.Refresh();
                    Navigation.PushAsync(new ZalvaLix.Widgets.LanguageAndUnits());
                } },
                new menuitem {Name = Translator.Translate("Receiver Settings"), ToLoad = () =>
                {
                    MotorInterface.Singleton.AboutManagerObject.Refresh();
                    Navigation.PushAsync(new ZalvaLix.Widgets.ReceiverSettings());
                } },
                new menuitem {Name = Translator.Translate("License"), ToLoad = () =>
                {
                    MotorInterface.Singleton.AboutManagerObject.Refresh();
                    Navigation.PushAsync(new ZalvaLix.Widgets.Licenses());
                }},
                new menuitem {Name = Translator.Translate("About"), ToLoad = () => {
                    MotorInterface.Singleton.AboutManagerObject.Refresh();
                    Navigation.PushAsync(new ZalvaLix.Widgets.About2());
                } },
            };

            // This is set only after Items is built, because Items is null until then.
            MyListView.ItemsSource = Items;

        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            if (e.Item == null)
            {
                return;
            }




            // This assumes the tapped row is a menuitem; any other item type throws
            // InvalidCastException.
            var s = (menuitem)e.Item;

            // After the action runs, the selection is cleared so the row is not left highlighted.
            s.ToLoad();


            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }

		/// <summary>
		/// Translated on each read, so the text follows the language in use at that moment.
		/// </summary>
		public string SettingLabel { get { return Translator.Translate("Settings"); } }
    }
}
