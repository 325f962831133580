/*
 * Shows horizontal, vertical and 3D accuracy from the shared MotorInterface position object, with
 * translated captions. The constructor subscribes to the singleton's RefreshEvent, and each
 * "Position" refresh raises PropertyChanged so bindings re-read the values. Dispose removes the
 * handler; until then the singleton holds a reference to this view.
 */
using Xamarin.Forms;
using IxsatraSDK;

namespace ZalvaLix.Widgets
{
    public partial class HorizontalAccuracy : ContentView
    {
        public void Dispose()
        {
            MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
        }

        public HorizontalAccuracy()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this view's own properties.
            BindingContext = this;

            MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;
        }

        private void Singleton_RefreshEvent(string Variable)
        {
            // Other refresh names are ignored, and the caption properties are never re-raised.
            if (Variable == "Position")
            {
                OnPropertyChanged("HRMS");
                OnPropertyChanged("VRMS");
                OnPropertyChanged("_3dAccuracy");
            }
        }

        public string AccuracyLabel => Translator.Translate("Accuracy");
        public string HRMSLabel => Translator.Translate("H RMS");
        public string VRMSLabel => Translator.Translate("V RMS");
        public string _3dAccuracyLabel => Translator.Translate("3D Accuracy");

        /// <summary>
        /// Each read formats the current value, so nothing is cached between refreshes.
        /// </summary>
        public string _3dAccuracy => MotorInterface.Singleton.PositionObject.FormatDistance(MotorInterface.Singleton.PositionObject._3DAccuracy);
        public string HRMS => MotorInterface.Singleton.PositionObject.FormatDistance(MotorInterface.Singleton.PositionObject.HRMS);
        public string VRMS => MotorInterface.Singleton.PositionObject.FormatDistance(MotorInterface.Singleton.PositionObject.VRMS);
    }
}
