/*
 * Shows translated labels with the course over ground and speed taken from the shared motor
 * interface singleton, binding the view to itself and re-raising change notifications for both
 * values whenever the singleton reports a "Position" refresh.
 */
using Xamarin.Forms;
using IxsatraSDK;

namespace ZalvaLix.Widgets
{
    public partial class Course : ContentView
    {

        /// <summary>
        /// Must be called to unsubscribe, since the singleton's event holds a reference to this
        /// view.
        /// </summary>
        public void Dispose()
        {
            MotorInterface.Singleton.RefreshEvent -= Singleton_RefreshEvent;
        }


        public Course()
        {
            InitializeComponent();
            BindingContext = this;

            MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;

        }

        void Singleton_RefreshEvent(string Variable)
        {
            // Refreshes under any other name are ignored.
            if (Variable == "Position")
            {
                OnPropertyChanged("Courses");
                OnPropertyChanged("Speed");
            }
        }

        public string CourseLabel { get { return Translator.Translate("Course over ground"); } }
        public string SpeedLabel { get { return Translator.Translate("Speed"); } }
        public string Courses { get { return MotorInterface.Singleton.PositionObject.CourseOverGround + "°"; } }
        public string Speed { get { return MotorInterface.Singleton.PositionObject.FormatSpeed(MotorInterface.Singleton.PositionObject.Speed); } }
    }
}
