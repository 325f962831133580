/*
 * Lists two macro groups from the shared macros manager, MyMacros then IxsatraMacros. Tapping a
 * macro sends its text to the receiver and leaves the page. The edit and add actions open the same
 * modal AddMacros editor and pass it a callback that rebuilds the grouped list. Deleting a macro
 * rebinds the list and then saves the manager's macros.
 */
using static IxsatraSDK.MotorInterface;
using static IxsatraSDK.MotorInterface.MacrosManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using Xamarin.Forms.Xaml;
using static IxsatraSDK.MotorInterface.Singleton;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Macros : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// The setter raises PropertyChanged so bindings against this page, its own BindingContext,
        /// see the new groups.
        /// </summary>
        public List<MacrosList> Items { 
            get { return _mlist;}
            set
            {
                _mlist = value;

                OnPropertyChanged("Items");

            }
        }

        private List<MacrosList> _mlist = new List<MacrosList>();

        public Macros()
        {
            InitializeComponent();

            BindingContext = this;

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            Items = new List<MacrosList> { MacrosManagerObject.MyMacros, MacrosManagerObject.IxsatraMacros };

            MyListView.ItemsSource = Items;
        }


        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            MacroItem conf = (MacroItem)e.Item;

            // Line endings are normalised before encoding. For example, "a\nb" becomes "a\r\nb". A
            // text already holding "\r\n" first turns into "\r\r\n", which the second Replace
            // folds back to "\r\n". ISO-8859-1 gives one byte per character.
            Singleton.SendToReceiver(Encoding.GetEncoding("iso-8859-1").GetBytes(conf.ToDo.Replace("\n", "\r\n").Replace("\r\r", "\r")), true);

            ((ListView)sender).SelectedItem = null;

            // The page closes right after sending, and the pop is not awaited.
            Navigation.PopAsync();
        }

        public void OnMore(object sender, EventArgs e)
        {
            Action ListViewRefresh = () =>
            {
                Items = new List<MacrosList> { MacrosManagerObject.MyMacros, MacrosManagerObject.IxsatraMacros };

                // Resetting to null first makes the ListView rebind to the rebuilt groups.
                MyListView.ItemsSource = null;
                MyListView.ItemsSource = Items;

                MyListView.SelectedItem = null;

                return;
            };

            MenuItem menuItem = (MenuItem)sender;

            // The tapped macro's GUID is passed to the editor together with the refresh callback.
            Navigation.PushModalAsync(new AddMacros(((MacroItem)menuItem.CommandParameter).GUID, ListViewRefresh));
        }

        public void OnDelete(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;

            MacrosManagerObject.DeleteMacro(((MacroItem)menuItem.CommandParameter).GUID);

            // Remove the Item from Listview.
            MyListView.ItemsSource = null;
            // Items is rebound as it is, not rebuilt as in the add and edit callbacks.
            MyListView.ItemsSource = Items;

            MyListView.SelectedItem = null;

            MacrosManagerObject.SaveMacros();
        }

        public void OnAdd(object sender, EventArgs e)
        {
            Action ListViewRefresh = () =>
            {
                Items = new List<MacrosList> { MacrosManagerObject.MyMacros, MacrosManagerObject.IxsatraMacros };

                MyListView.ItemsSource = null;
                MyListView.ItemsSource = Items;

                MyListView.SelectedItem = null;

                return;
            };

            // Passes an empty id where OnMore passes a macro's GUID.
            Navigation.PushModalAsync(new AddMacros("", ListViewRefresh));
        }
    }
}
