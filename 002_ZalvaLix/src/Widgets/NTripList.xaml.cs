/*
 * Shows the NTRIP server list held by the shared singleton manager in a list view and passes user
 * actions on to that manager. Tapping a row selects that server, one context action deletes a
 * server, and another opens an AddMacros page with a callback. The bound list raises no change
 * notifications, so each path that may alter it rebinds the view by clearing and reassigning
 * ItemsSource, which also clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IxsatraSDK;
using static IxsatraSDK.MotorInterface;
using static IxsatraSDK.MotorInterface.NTRipManager;
using static IxsatraSDK.MotorInterface.MacrosManager;
using Plugin.LocalNotifications;

namespace ZalvaLix.Widgets
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class NTripList : ContentView, System.ComponentModel.INotifyPropertyChanged
    {
		
        /// <summary>
        /// Holds the list reference the manager exposed when this view was built, so changes the
        /// manager makes to that list appear here after a rebind.
        /// </summary>
        List<NTripServer> Items = Singleton.NtripManagerObject.serverList;
        public NTripList()
        {
            InitializeComponent();
            this.BindingContext = this;
            MyListView.ItemsSource = Items;
			
			// Other code raises this event with a key; only "NTRipReloadList" rebinds the list,
			// and every other key is ignored.
			Singleton.RefreshEvent += ((string Variable) =>
			{              
                switch (Variable)
                {
                    case "NTRipReloadList":
                        MyListView.ItemsSource = null;
                        MyListView.ItemsSource = Items;
                        MyListView.SelectedItem = null;
                        break;
                }
                           
			});          

        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps with no item are ignored, so the cast below only sees a tapped row's item.
            if (e.Item == null)
                return;
            
            Singleton.NtripManagerObject.Select((NTripServer)e.Item);

        }
		

        public void OnMore(object sender, EventArgs e)
        {
            Action act = () =>
            {
                var tmpCustomMacros = new List<MacrosList>();
                tmpCustomMacros.Add(Singleton.MacrosManagerObject.MyMacros);
                tmpCustomMacros.Add(Singleton.MacrosManagerObject.IxsatraMacros);
                                

                MyListView.ItemsSource = null;
                MyListView.ItemsSource = Items;
                MyListView.SelectedItem = null;
            };

            var menuItemTmp = (MenuItem)sender;
                        
            // act is handed to the modal page; running it rebinds this list.
            this.Navigation.PushModalAsync(new AddMacros(((MacroItem)menuItemTmp.CommandParameter).GUID, act));
        }

        public void OnDelete(object sender, EventArgs e)
        {
            var menuItemTmp = (MenuItem)sender;            
            Singleton.NtripManagerObject.Delete((NTripServer)menuItemTmp.CommandParameter);

            MyListView.ItemsSource = null;
            MyListView.ItemsSource = Items;
            MyListView.SelectedItem = null;
        }



    }
}
