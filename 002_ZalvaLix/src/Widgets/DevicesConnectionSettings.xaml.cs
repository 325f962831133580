/*
 * Shows the receiver's available devices as a tappable list and connects to the chosen one. The
 * constructor reads the device names once, translates them for display, and binds them to the list
 * view. A tap maps the row index back to the untranslated name at that index, connects, clears the
 * selection and leaves the page.
 */
namespace ZalvaLix.Widgets {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using ZalvaLix.Widgets;
    using IxsatraSDK;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Maps;
    using Xamarin.Forms.Xaml;

    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class DevicesConnectionSettings : ContentPage {
        
        /// <summary>
        /// Display names, in the same order as AvailableDevices.
        /// </summary>
        private ObservableCollection<string> itemsField;
        
        public DevicesConnectionSettings() {
            this.InitializeComponent();
            this.itemsField = new ObservableCollection<string>();
            // Read once here, so the list does not refresh while the page is open.
            List<string> availableDevices = MotorInterface.Singleton.ConnectedReceiverObject.AvailableDevices;
            for (int i = 0; (i < availableDevices.Count); i = (i + 1)) {
                // Row i shows the translation of device i; the tap handler relies on this matching
                // order.
                this.Items.Add(ZalvaLix.Translator.Translate(availableDevices[i]));
            }
            this.MyListView.ItemsSource = this.Items;
        }
        
        public ObservableCollection<string> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        private async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e) {
            if ((e.Item == null)) {
                return;
            }
            // The first row always uses the fixed name, whatever AvailableDevices[0] holds.
            if ((e.ItemIndex == 0)) {
                MotorInterface.Singleton.ConnectedReceiverObject.ConnectToDevice("Internal GNSS");
            }
            else {
                // Other entries pass the device name at the same index, not the translated text.
                MotorInterface.Singleton.ConnectedReceiverObject.ConnectToDevice(MotorInterface.Singleton.ConnectedReceiverObject.AvailableDevices[e.ItemIndex]);
            }
            ((ListView)(sender)).SelectedItem = null;
            // Returns to the previous page once the connection has been requested.
            this.Navigation.PopAsync();
        }
    }
}
