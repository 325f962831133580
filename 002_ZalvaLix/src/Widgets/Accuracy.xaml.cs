/*
 * Shows HRMS, VRMS and 3D accuracy values from the shared MotorInterface position object, each
 * with a translated caption. The view binds to itself and subscribes to the singleton's
 * RefreshEvent in the constructor. When a "Position" refresh arrives, it raises change
 * notifications for the three values so the bindings read them again. Dispose removes that
 * subscription.
 */
using IxsatraSDK;
using Xamarin.Forms;
using ZalvaLix;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Accuracy : ContentView
    {
        /// <summary>
        /// The owner must call this when the view is dropped, since the singleton's event otherwise
        /// keeps a reference to this view.
        /// </summary>
        public void Dispose()
        {
            MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
        }

        public Accuracy()
        {
            InitializeComponent();

            // Using the view as its own binding context lets XAML bind directly to the label and
            // value properties below.
            BindingContext = this;

            MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;
        }

        /// <summary>
        /// Only the "Position" key triggers updates, and any other key is ignored. The label
        /// properties are never re-raised.
        /// </summary>
        private void Singleton_RefreshEvent(string Variable)
        {
            if (Variable == "Position")
            {
                OnPropertyChanged("HRMS");
                OnPropertyChanged("VRMS");
                OnPropertyChanged("_3dAccuracy");
            }
        }
        
        public string AccuracyLabel
        {
            get
            {
                return Translator.Translate("Accuracy");
            }
        }
        public string HRMSLabel
        {
            get
            {
                return Translator.Translate("H RMS");
            }
        }
        public string VRMSLabel
        {
            get
            {
                return Translator.Translate("V RMS");
            }
        }
        public string _3dAccuracyLabel
        {
            get
            {
                return Translator.Translate("3D Accuracy");
            }
        }

        public string _3dAccuracy
        {
            get
            {
                // The check reads VRMS, not the 3D value, so a VRMS of 0 or less shows "NaN" here
                // even when 3D accuracy has a value.
                if (MotorInterface.Singleton.PositionObject.VRMS <= 0)
                {
                    return "NaN";
                }

                return MotorInterface.Singleton.PositionObject.FormatDistance(MotorInterface.Singleton.PositionObject._3DAccuracy);
            }
        }
        public string HRMS
        {
            get
            {
                // Unlike VRMS and 3D accuracy, this value has no guard, so a zero or negative HRMS
                // is formatted as a number.
                return MotorInterface.Singleton.PositionObject.FormatDistance(MotorInterface.Singleton.PositionObject.HRMS);
            }
        }
        public string VRMS
        {
            get
            {
                if (MotorInterface.Singleton.PositionObject.VRMS <= 0)
                {
                    return "NaN";
                }

                return MotorInterface.Singleton.PositionObject.FormatDistance(MotorInterface.Singleton.PositionObject.VRMS);
            }
        }
    }
}
