/*
 * Shows the NTRIP mount points held by the shared manager in a list, and tapping one starts the
 * current client's NTRIP stream on that mount point, then closes the modal page.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NTRipMPS : ContentPage, System.ComponentModel.INotifyPropertyChanged
	{
        /// <summary>
        /// Read once when the page is built, so the list shows the mount-point list object present
        /// at that moment.
        /// </summary>
        List<IxsatraSDK.MotorInterface.NTRipManager.MountPoint> Items = IxsatraSDK.MotorInterface.Singleton.NtripManagerObject.CurrentMountPoints;
        
        public NTRipMPS()
		{
			InitializeComponent();
            BindingContext = this;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            
            MyListView.ItemsSource = Items;
            
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with no item does nothing and leaves the page open.
            if (e.Item == null) return;

            IxsatraSDK.MotorInterface.NTRipManager.MountPoint mp = (IxsatraSDK.MotorInterface.NTRipManager.MountPoint)e.Item;

            // The stream is started by the mount point's name, before the page is popped.
            IxsatraSDK.MotorInterface.Singleton.NtripManagerObject.CurrentClient.StartNTRIP(mp.Mountpoint);
            
            Navigation.PopModalAsync();
        }
    }
}
