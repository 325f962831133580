/*
 * Shows the current time and its source, reading both strings from the shared MotorInterface
 * singleton's CurrentTimeObject. The constructor subscribes to the singleton's RefreshEvent, and
 * Dispose must be called to unsubscribe, or the singleton keeps this view alive.
 */
using System;
using IxsatraSDK;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    public partial class LocalTime : ContentView
    {

        public void Dispose()
        {

            MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
        }

        public LocalTime()
        {
            InitializeComponent();
            // Binding to itself lets the XAML bind straight to TimeLabelCaption and TimeLabel.
            BindingContext = this;

            MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;
        }

        void Singleton_RefreshEvent(string Variable)
        {

            // Each variable name refreshes only its own label; any other name is ignored.
            if (Variable == "CurrentTimeSourceString")
            {
                OnPropertyChanged("TimeLabelCaption");
            }
            else if (Variable == "CurrentTimeString")
            {
                OnPropertyChanged("TimeLabel");
            }
        }

        public string TimeLabelCaption
        {
            get
            {
                return Translator.Translate("Time") + " - " + MotorInterface.Singleton.CurrentTimeObject.CurrentTimeSourceString;
            }
        }

        public string TimeLabel
        {
            get
            {
                return MotorInterface.Singleton.CurrentTimeObject.CurrentTimeString;
            }
        }

        void OnDropClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new LocalTimeSettings());
        }

    }

}
