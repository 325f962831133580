/*
 * Builds a list page that shows a snapshot of the current position fix, accuracy figures,
 * satellite counts and receiver name, and on Android adds two rows that switch location mocking
 * and orthometric-height mocking. The constructor binds the page to itself, fills Items through
 * CreateItems and hands that list to MyListView. Tapping a row that has a SetValue key and a
 * choice list opens an action sheet, and the picked text is mapped back to its stored choice and
 * applied to the platform positioning singleton. After each applied choice the whole list is
 * rebuilt and reassigned, because rows hold values read only when CreateItems ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZalvaLix.Widgets
{
    public partial class Extras : ContentPage
    {
        /// <summary>
        /// Backing list for Items; each CreateItems call replaces it with a new list and fills that
        /// one.
        /// </summary>
        public List<menuitem> _mlist;

        public List<menuitem> Items
        {
            get
            {
                return _mlist;
            }
            set
            {
                _mlist = value;
                // Raises the change under the literal name "Items" for bindings, while MyListView
                // itself is fed by direct ItemsSource assignment.
                OnPropertyChanged("Items");
            }
        }

        public Extras()
        {
            InitializeComponent();
            // Pads the page content into the iOS safe area so the list is not drawn under the
            // status bar or screen edges.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // Binding to the page itself lets XAML bindings read SettingLabel, Items and the mock
            // properties declared here.
            BindingContext = this;
            CreateItems();
            MyListView.ItemsSource = Items;
        }

        public String MockString
        {
            get
            {
                // Three states: "Not Allowed" when the device does not permit mock locations,
                // otherwise Enabled or Disabled from the singleton's isMocked flag, all
                // translated.
                if (!Zaltatia.IO.GPS.PlateformInternalPositionning.Singleton.MockLocationAllowed)
                    return Translator.Translate("Not Allowed");
                else
                    return Zaltatia.IO.GPS.PlateformInternalPositionning.Singleton.isMocked ? Translator.Translate("Enabled") : Translator.Translate("Disabled");
            }
        }

        /// <summary>
        /// Same pattern as MockString, but the Enabled or Disabled state comes from the
        /// OrthometricHeight flag.
        /// </summary>
        public String MockOrthometricHeightString
        {
            get
            {
                if (!Zaltatia.IO.GPS.PlateformInternalPositionning.Singleton.MockLocationAllowed)
                    return Translator.Translate("Not Allowed");
                else
                    return Zaltatia.IO.GPS.PlateformInternalPositionning.Singleton.OrthometricHeight ? Translator.Translate("Enabled") : Translator.Translate("Disabled");
            }
        }

        public List<String> MockChoices
        {
            get
            {
                // Returning null rather than an empty list is what Handle_ItemTapped checks to
                // treat the mock rows as read-only when mocking is not allowed.
                if (!Zaltatia.IO.GPS.PlateformInternalPositionning.Singleton.MockLocationAllowed)
                    return null;
                else
                    return new List<string> { Translator.Translate("Enabled"), Translator.Translate("Disabled") };
            }
        }

        public void CreateItems()
        {
            // A fresh list on each call, so every value below is a snapshot taken now and nothing
            // updates until CreateItems runs again.
            Items = new List<menuitem>();

            // The two mock rows exist only on Android and are the only rows with a SetValue, so on
            // other platforms every tap just clears the selection.
            if (Device.RuntimePlatform == "Android")
            {
                Items.AddRange(new[]
                {
                    new menuitem
                    {
                        // This key must match a case label in the switch of Handle_ItemTapped, or
                        // a picked choice changes nothing.
                        SetValue = "MockLocation",
                        Name = Translator.Translate("Mock Location"),
                        CurrentChoice = MockString,
                        AvailableChoices = MockChoices
                    },
                    new menuitem
                    {
                        SetValue = "MockOrthometricHeight",
                        Name = Translator.Translate("Mock Orthometric Height"),
                        CurrentChoice = MockOrthometricHeightString,
                        AvailableChoices = MockChoices
                    }                
                });
            }

            Items.AddRange(new[]
            {
                new menuitem
                {
                    // Rows from here on set only Name and CurrentChoice, leaving SetValue and
                    // AvailableChoices null, so they are display-only; entries 0, 5, 10 and 13 of
                    // LastGGA are shown as stored, without parsing.
                    Name = Translator.Translate("utcTime"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.LastGGA[0]
                },
                new menuitem
                {
                    Name = Translator.Translate("lat"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.FormatLatToFormat(IxsatraSDK.MotorInterface.Singleton.PositionObject.Latitude,true)
                },
                new menuitem
                {
                    Name = Translator.Translate("lon"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.FormatLonToFormat(IxsatraSDK.MotorInterface.Singleton.PositionObject.Longitude,true)
                },
                new menuitem
                {
                    Name = Translator.Translate("pdop"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.PDOP.ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("hdop"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.HDOP.ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("vdop"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.VDOP.ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("diffAge"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.DiffAge.ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("fixType"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.LastGGA[5]
                },
                new menuitem
                {
                    Name = Translator.Translate("diffID"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.LastGGA[13]
                },
                new menuitem
                {
                    Name = Translator.Translate("hrms"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.HRMS.ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("vrms"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.VRMS.ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("3drms"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject._3DAccuracy.ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("mslHeight"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.Altitude.ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("geoidHeight"),
                    // GEOID is the ellipsoidal height; the separation is the GGA's own field.
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.LastGGA[10]
                },
                new menuitem
                {
                    Name = Translator.Translate("ellHeight"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.PositionObject.GEOID.ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("numSatUsed"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.SatellitesObject.SatsTracked(IxsatraSDK.MotorInterface.Satellites.SV.SVType.Unknown, 0).ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("totalSatInView"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.SatellitesObject.SatsVisible(IxsatraSDK.MotorInterface.Satellites.SV.SVType.Unknown, 0).ToString()
                },
                new menuitem
                {
                    Name = Translator.Translate("receiverModel"),
                    CurrentChoice = IxsatraSDK.MotorInterface.Singleton.ConnectedReceiverObject.ConnectedReceiverString
                },
                new menuitem
                {
                    Name = Translator.Translate("mockProvider"),
                    CurrentChoice = "SXblue Toolbox"
                }
            });
        }

        /// <summary>
        /// Row model for MyListView: Name is the label, CurrentChoice the shown value, and SetValue
        /// together with AvailableChoices make a row editable.
        /// </summary>
        public class menuitem
        {
            public String SetValue { get; set; }
            public String Name { get; set; }
            public String CurrentChoice { get; set; }

            /// <summary>
            /// Null means the row offers no choices; the handler tests for null, not for an empty
            /// list.
            /// </summary>
            public List<String> AvailableChoices { get; set; }
        }

        private async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            var item = (menuitem)e.Item;

            // Display-only rows stop here, and clearing SelectedItem removes the highlight so the
            // same row can be tapped again.
            if (item.SetValue == null || item.SetValue == "" || item.AvailableChoices == null)
            {
                ((Xamarin.Forms.ListView)sender).SelectedItem = null;
                return;
            }

            // Maps each translated choice text, used as the button label, back to its stored
            // choice: choice c gives key Translate(c) with value c. Dictionary.Add throws if two
            // choices translate to the same text.
            Dictionary<String, String> Correspondance = new Dictionary<String, String>();
            for (int x = 0; x < item.AvailableChoices.Count; x++)
                Correspondance.Add(Translator.Translate(item.AvailableChoices[x]), item.AvailableChoices[x]);

            var pressed = await DisplayActionSheet("Please select", Translator.Translate("Cancel"), null, Correspondance.Keys.ToArray());
            String result;
            // Null or a text outside the map, such as the Cancel label, ends the tap with no
            // change, and this path leaves the row selected.
            if (pressed == null || !Correspondance.ContainsKey(pressed))
                return;
            else
                result = Correspondance[pressed];

            switch (item.SetValue)
            {
                case "MockOrthometricHeight":
                    // result is the stored choice, which MockChoices built already translated, so
                    // it is compared with the translated "Enabled"; any other value turns the flag
                    // off.
                    if(result == Translator.Translate("Enabled"))
                        Zaltatia.IO.GPS.PlateformInternalPositionning.Singleton.OrthometricHeight = true;
                    else
                        Zaltatia.IO.GPS.PlateformInternalPositionning.Singleton.OrthometricHeight = false;
                    break;
                case "MockLocation":
                    // Enabled starts mocking and any other choice stops it; the refreshed
                    // MockString then reads isMocked.
                    if (result == Translator.Translate("Enabled"))                        
                        Zaltatia.IO.GPS.PlateformInternalPositionning.Singleton.StartMock();
                    else
                        Zaltatia.IO.GPS.PlateformInternalPositionning.Singleton.StopMock();
                    break;
            }
            // Rebuilds the rows so the new mock state shows in CurrentChoice.
            CreateItems();
            // Clearing ItemsSource before assigning the new list makes MyListView drop its old
            // rows and rebind.
            MyListView.ItemsSource = null;
            MyListView.ItemsSource = Items;
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }
        public string SettingLabel
        {
            get
            {
                // Translated page title, reachable by bindings through the page's own
                // BindingContext.
                return Translator.Translate("Extras");
            }
        }
    }
}
