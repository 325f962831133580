/*
 * Shows the current position as text in a view whose bindings point at itself. The constructor
 * subscribes to the shared motor interface's refresh event. When that event reports "Position",
 * the view raises change notifications so bound controls re-read the value getters, which query
 * the singleton's position object on every read. Label properties are translated on read and are
 * never re-notified. Dispose detaches the handler.
 */
using IxsatraSDK;

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Position : ContentView
    {
        /// <summary>
        /// The singleton's event holds a reference to this view until this runs, so callers should
        /// invoke it when the view is discarded.
        /// </summary>
        public void Dispose()
        {
            MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
        }
        
        public Position()
        {
            InitializeComponent();

            // Makes XAML bindings resolve against the properties below.
            BindingContext = this;

            MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;
        }

        private void Singleton_RefreshEvent(string Variable)
        {
            // Refreshes for any other variable name are ignored.
            if(Variable=="Position")
            {
                Console.WriteLine(DateTime.Now);

                OnPropertyChanged("Latitude");
                OnPropertyChanged("Longitude");
                OnPropertyChanged("Height");
                OnPropertyChanged("Geoid");
            }
        }

        public string LatitudeLabel { get { return Translator.Translate("Latitude"); } }
        public string Latitude { get { return MotorInterface.Singleton.PositionObject.FormatLatToFormat(MotorInterface.Singleton.PositionObject.Latitude, false); } }

        public string LongitudeLabel { get { return Translator.Translate("Longitude"); } }
        public string Longitude { get { return MotorInterface.Singleton.PositionObject.FormatLonToFormat(MotorInterface.Singleton.PositionObject.Longitude, false); } }

        public string GeoidLabel { get { return Translator.Translate("Ellipsoid Height"); } }
        public string Geoid { get { return MotorInterface.Singleton.PositionObject.FormatDistance(MotorInterface.Singleton.PositionObject.GEOID); } }

        public string HeightLabel { get { return Translator.Translate("Height MSL"); } }
        public string Height { get { return MotorInterface.Singleton.PositionObject.FormatDistance(MotorInterface.Singleton.PositionObject.Altitude); } }
         
    }
}
