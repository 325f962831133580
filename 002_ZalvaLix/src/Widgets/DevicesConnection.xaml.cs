using Xamarin.Forms;

namespace ZalvaLix.Widgets
{
	/// <summary>
	/// A bar that shows the connection status of the instrument.
	/// </summary>
	public partial class DevicesConnection : ContentView
    {
        public void Dispose()
        {
            // The singleton's event keeps this view referenced; unsubscribing lets it be collected
            // and stops label updates.
            IxsatraSDK.MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
        }
        public DevicesConnection ()
		{
            InitializeComponent();

            // Points the label's ConnectedDeviceLabel binding at this view itself.
            BindingContext = this;
            // /!\ Register this event: when connection status changes -> change of label
            IxsatraSDK.MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent; //Register the refresh event
        }

        // /!\ When connection status changes: change the label on top of the activity
        private void Singleton_RefreshEvent(string Variable)
        {
            switch (Variable)
            {
                case "ConnectedReceiverString":
                    // Makes the label's binding re-read the getter; other variable names are
                    // ignored.
                    OnPropertyChanged("ConnectedDeviceLabel");
                    break;
            }
        }

        // /!\ Label that contains the connection status of the instrument
        public string ConnectedDeviceLabel
        {
            get
            {
                return Translator.Translate(IxsatraSDK.MotorInterface.Singleton.ConnectedReceiverObject.ConnectedReceiverString);
            }
        }

        // when the gray bar is clicked -> open the Devices Connection page
        private void OnDropClicked(object sender, System.EventArgs e)
        {
            // Requires this view to sit in a page hosted by a NavigationPage.
            Navigation.PushAsync(new DevicesConnectionSettings());
        }
    }
}
