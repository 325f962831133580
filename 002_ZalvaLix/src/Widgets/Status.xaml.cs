/*
 * Drives a status panel that blinks transmit and receive LEDs and exposes formatted
 * position-quality values for binding. The constructor subscribes to the motor interface
 * singleton's refresh event and binds the view to itself. RXToggle and TXToggle events record
 * activity times, each CurrentTimeString event toggles or clears the LED states and swaps images
 * on the main thread, and Position events raise change notifications so bound getters re-read the
 * singleton's position object. Dispose must be called to unsubscribe.
 */
using System;
using ZalvaLix;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Status : ContentView
    {
        /// <summary>
        /// These flags track which image each LED currently shows, so a source is replaced only
        /// when the wanted state differs from it.
        /// </summary>
        bool tximage = true;
        bool rximage = true;
        bool txstatus;
        bool rxstatus = false;
        DateTime lastrx = DateTime.MinValue;
        DateTime lasttx = DateTime.MinValue;

        public void Dispose()
        {
            IxsatraSDK.MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
        }
        public Status()
        {
            InitializeComponent();
            this.BindingContext = this;
            IxsatraSDK.MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;

            ledtx.Source = ImageSource.FromResource("ledoff.png");
            ledrx.Source = ImageSource.FromResource("ledoff.png");

            // Both LEDs were just set to the off image, so the shown-state flags are cleared to
            // match.
            rximage = false;
            tximage = false;
        }

        private void Singleton_RefreshEvent(string Variable)
        {
            if (Variable == "CurrentTimeString")
            {
                // Within five seconds of the last receive toggle the state flips on every tick,
                // which makes the LED blink; otherwise it is held off. With lastrx still at
                // MinValue the elapsed time is huge, so the LED stays off until the first
                // RXToggle.
                if (DateTime.Now.Subtract(lastrx).TotalSeconds < 5)
                {
                    rxstatus = !rxstatus;
                }
                else
                {
                    rxstatus = false;
                }
                if (DateTime.Now.Subtract(lasttx).TotalSeconds < 5)
                {
                    txstatus = !txstatus;
                }
                else
                {
                    txstatus = false;
                }                                
                // Image sources are set inside a main-thread callback, so the UI is updated on the
                // main thread whichever thread raised the event.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (txstatus != tximage)
                    {
                        tximage = txstatus;
                        ledtx.Source = ImageSource.FromResource(tximage ? "ledon.png" : "ledoff.png");
                    }
                    if (rxstatus != rximage)
                    {
                        rximage = rxstatus;
                        ledrx.Source = ImageSource.FromResource(rximage ? "ledon.png" : "ledoff.png");
                    }
                });
            }
            else if (Variable == "Position")
            {
                // Raising these names makes bindings call the getters below, which read fresh
                // values from the position object.
                OnPropertyChanged("DiffAge");
                OnPropertyChanged("HDOP");
                OnPropertyChanged("VDOP");
                OnPropertyChanged("PDOP");
                OnPropertyChanged("FixType");
            }
            else if (Variable == "RXToggle")
            {
                lastrx = DateTime.Now;
            }
            else if (Variable == "TXToggle")
            {
                lasttx = DateTime.Now;
            }
        }

        public string FixTypeLabel
        {
            get
            {
                return Translator.Translate("Fix Type");
            }
        }

        public string DiffAgeLabel
        {
            get
            {
                return Translator.Translate("Diff Age");
            }
        }

        public string FixType
        {
            get
            {
                string fixtype = IxsatraSDK.MotorInterface.Singleton.PositionObject.PositionType;
                return Translator.Translate(fixtype);
            }
        }

        public string DiffAge
        {
            get
            {
                double diffage = IxsatraSDK.MotorInterface.Singleton.PositionObject.DiffAge;
                // Ages above 999 show as NA; other ages are rounded and zero-padded to three
                // digits, so 7.4 becomes "007".
                if (diffage > 999)
                    return "NA";
                else
                    return diffage.ToString("000");
            }
        }
        public string HDOP
        {
            get
            {
                // Formatted to one decimal place, so 1.24 becomes "1.2".
                return IxsatraSDK.MotorInterface.Singleton.PositionObject.HDOP.ToString("0.0");
            }
        }
        public string VDOP
        {
            get
            {
                return IxsatraSDK.MotorInterface.Singleton.PositionObject.VDOP.ToString("0.0");
            }
        }
        public string PDOP
        {
            get
            {
                return IxsatraSDK.MotorInterface.Singleton.PositionObject.PDOP.ToString("0.0");
            }
        }

    }
}
