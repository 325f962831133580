using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using static IxsatraSDK.MotorInterface;
using static IxsatraSDK.MotorInterface.MacrosManager;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddMacros : ContentPage
    {
        private Action T_callback;
        private MacroItem editing;

        public bool shouldbeadded;

        /// <summary>
        /// Empty ID means a new macro with a fresh GUID; any other ID is looked up in the user's
        /// macros first, then in IxsatraMacros.
        /// </summary>
        public AddMacros(string ID, Action CallBack)
        {
            this.InitializeComponent();
            this.BindingContext = this;
            this.On<iOS>().SetUseSafeArea(true);
            this.T_callback = CallBack;


            if (ID == "") //Not given is a valid ID for a new MacroItem
            {
                this.editing = new MacroItem();
                this.editing.GUID = Guid.NewGuid().ToString();
                this.shouldbeadded = true;
            }
            else
            {
                // Only new macros are flagged shouldbeadded, so an edited one is changed in its
                // list without being added again.
                this.editing = Singleton.MacrosManagerObject.MyMacros.Find(obj => obj.GUID == ID);
                if (this.editing == null)
                {
                    this.editing = Singleton.MacrosManagerObject.IxsatraMacros.Find(obj => obj.GUID == ID);
                }

                if (this.editing == null)
                {
                    // Not awaited; the constructor returns before the alert closes, so the page is
                    // popped and the callback runs only after dismissal. ContinueWith runs off the UI
                    // thread, so both are sent back to the main thread.
                    this.DisplayAlert(Translator.Translate("Error"), Translator.Translate("Macro not found"), Translator.Translate("Cancel")).ContinueWith((arg) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Navigation.PopModalAsync();
                            CallBack();
                        });
                    });
                    // Returning skips filling the fields, since editing is null here.
                    return;
                }
            }

            this.textname.Text = this.editing.Name;
            this.texttodo.Text = this.editing.ToDo;
        }


        public string NameLabel
        {
            get { return Translator.Translate("Name"); }
        }

        public string CommandLabel
        {
            get { return Translator.Translate("Commands"); }
        }

        public string CancelLabel
        {
            get { return Translator.Translate("Cancel"); }
        }
        public string SaveLabel
        {
            get { return Translator.Translate("Save"); }
        }

        public void OnCancelClicked(object sender, EventArgs e)
        {
            this.Navigation.PopModalAsync();
            this.T_callback();
        }

        public void OnSaveClicked(object sender, EventArgs e)
        {
            // The edited macro's fields are copied from the controls after the pop is started; the
            // pop is not awaited.
            this.Navigation.PopModalAsync();

            this.editing.Name = this.textname.Text;
            this.editing.ToDo = this.texttodo.Text;
            // Found macros, including IxsatraMacros ones, are changed in place, so SaveMacros alone
            // persists them.
            if (shouldbeadded) Singleton.MacrosManagerObject.MyMacros.Add(editing);
            Singleton.MacrosManagerObject.SaveMacros();

            this.T_callback();
        }
    }
}
