/*
 * Shows four time display choices (local or UTC, 12-hour or 24-hour) in a list. When one is
 * tapped, it writes the matching UTC flag and format string into the shared settings object, saves
 * the settings and returns to the previous page. The handler works by list position, so the order
 * of the strings here must match the switch cases.
 */
using IxsatraSDK;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LocalTimeSettings : ContentPage
	{
        public ObservableCollection<string> Items { get; set; }

		public LocalTimeSettings ()
		{
			InitializeComponent ();

            this.BackgroundColor = Color.Transparent;

            var items = new ObservableCollection<string>
                        {
                            "Local (12:00:00 am)","Local (24:00:00)","UTC (12:00:00 am)","UTC (24:00:00)"
                        };

            Items = items;
            // The strings are for display only; the tap handler looks at the tapped index, never
            // the text.
            MyListView.ItemsSource = Items;
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
                if (e.Item == null)
                    return;

                // Indexes 0 and 2 use "hh:mm:ss tt" (12-hour with AM/PM), and 1 and 3 use
                // "HH:mm:ss" (24-hour). Indexes 0 and 1 are local time, and 2 and 3 are UTC. Any
                // other index saves nothing.
                switch (e.ItemIndex)
                {
                    case 0:
                        MotorInterface.Singleton.SettingsObject.TimeIsUTC = false;
                        MotorInterface.Singleton.SettingsObject.TimeFormat = "hh:mm:ss tt";
                        MotorInterface.Singleton.SettingsObject.SaveSettings();
                        break;
                    case 1:
                        MotorInterface.Singleton.SettingsObject.TimeIsUTC = false;
                        MotorInterface.Singleton.SettingsObject.TimeFormat = "HH:mm:ss";
                        MotorInterface.Singleton.SettingsObject.SaveSettings();
                        break;
                    case 2:
                        MotorInterface.Singleton.SettingsObject.TimeIsUTC = true;
                        MotorInterface.Singleton.SettingsObject.TimeFormat = "hh:mm:ss tt";
                        MotorInterface.Singleton.SettingsObject.SaveSettings();
                        break;
                    case 3:
                        MotorInterface.Singleton.SettingsObject.TimeIsUTC = true;
                        MotorInterface.Singleton.SettingsObject.TimeFormat = "HH:mm:ss";
                        MotorInterface.Singleton.SettingsObject.SaveSettings();
                        break;
                }

                ((ListView)sender).SelectedItem = null;
                // Every tap on an item leaves the page, even one that saved nothing.
                Navigation.PopAsync();
        }
    }
}
