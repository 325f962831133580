/*
 * Mirrors the shared recorder state held by the motor interface singleton into play/pause and
 * record/stop controls and two status labels, and writes user taps back into that state. The
 * constructor renders once and then subscribes to the singleton's refresh event, so later changes
 * re-render the view. Refresh queues all control updates onto the main thread. Record opens a
 * modal page rather than starting a recording, stop clears the recording flag and sends a fixed
 * command block, and the scripts button pushes another page.
 */
namespace ZalvaLix.Widgets
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TerminalControls : ContentView
    {
		public TerminalControls()
		{
			InitializeComponent ();
            thirdlabel.Text = Translator.Translate("Macros");
            Refresh();
            // Subscribing after the first Refresh means the view already shows the current state
            // before any event arrives.
            IxsatraSDK.MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;
        }

        private void Singleton_RefreshEvent(string Variable)
        {
            if (Variable == "RecorderState")
            {
                Refresh();
                return;
            }

            // Time-string ticks are ignored unless recording, so the size and elapsed-time readout
            // only advances during a recording.
            if (Variable == "CurrentTimeString")
            {
                if (IxsatraSDK.MotorInterface.Singleton.RecorderStateObject.Recording)
                {
                    Refresh();
                }
            }
        }

        public void Refresh()
        {
            // The event may be raised off the UI thread, so every control write is queued onto the
            // main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var state = IxsatraSDK.MotorInterface.Singleton.RecorderStateObject;

                if (state.Paused)
                {
                    firstlabel.Text = Translator.Translate("Play");
                    PlayIcon.IsVisible = true;
                    PlayIcon.IsEnabled = true;
                    PauseIcon.IsVisible = false;
                    PauseIcon.IsEnabled = false;
                }
                else
                {
                    firstlabel.Text = Translator.Translate("Pause");
                    PlayIcon.IsVisible = false;
                    PlayIcon.IsEnabled = false;
                    PauseIcon.IsVisible = true;
                    PauseIcon.IsEnabled = true;
                }

                if (state.Recording)
                {
                    this.statuslabel.Text = Translator.Translate("Recording...");
                    // Size is rounded to one decimal of KB, so 2560 bytes gives 2.5 and shows
                    // "2.5KBs". Elapsed time uses only the minutes and seconds components, so
                    // 1h05m03s shows "05:03".
                    this.status2label.Text = "" + (Math.Round(state.SizeOfRecordingInBytes / 1024.0 * 10) / 10).ToString() + "KBs " + (DateTime.Now.Subtract(state.StartRecording).Minutes.ToString("00") + ":" + (DateTime.Now.Subtract(state.StartRecording).Seconds.ToString("00")));
                }
                else
                if (state.Paused)
                {
                    // Recording is checked first, so a paused recording still shows "Recording..."
                    // here.
                    this.statuslabel.Text = Translator.Translate("Paused...");
                    this.status2label.Text = "";
                }
                else
                {
                    this.statuslabel.Text = Translator.Translate("Playing...");
                    this.status2label.Text = "";
                }

                if (state.Recording)
                {
                    secondlabel.Text = Translator.Translate("Stop");
                    RecordIcon.IsVisible = false;
                    RecordIcon.IsEnabled = false;
                    StopIcon.IsVisible = true;
                    StopIcon.IsEnabled = true;
                }
                else
                {
                    secondlabel.Text = Translator.Translate("Record");
                    RecordIcon.IsVisible = true;
                    RecordIcon.IsEnabled = true;
                    StopIcon.IsVisible = false;
                    StopIcon.IsEnabled = false;
                }
            }
            );
        }

        public void OnPlayClicked(Object sender, EventArgs e)
        {
            IxsatraSDK.MotorInterface.Singleton.RecorderStateObject.Paused = false;
        }
        public void OnPauseClicked(Object sender, EventArgs e)
        {
            IxsatraSDK.MotorInterface.Singleton.RecorderStateObject.Paused = true;
        }
        public void OnRecordClicked(Object sender, EventArgs e)
        {
            // The modal page is pushed without awaiting, and nothing here sets the recording flag.
            Navigation.PushModalAsync(new RecordingInfos());
        }

        public void OnStopClicked(Object sender, EventArgs e)
        {
            // Each command line in the block ends with CR LF, and the block is sent as UTF-8
            // bytes.
            IxsatraSDK.MotorInterface.Singleton.RecorderStateObject.Recording = false;
            string recordStop = "$JBIN,16,0\r\n$JBIN,34,0\r\n$JBIN,35,0\r\n$JBIN,36,0\r\n$JBIN,44,0\r\n$JBIN,45,0\r\n$JBIN,65,0\r\n$JBIN,66,0\r\n$JBIN,76,0\r\n$JBIN,94,0\r\n$JBIN,95,0\r\n$JBIN,96,0\r\n";
            IxsatraSDK.MotorInterface.Singleton.SendToReceiver(System.Text.Encoding.UTF8.GetBytes(recordStop), true);
        }

        public void OnScriptsClicked(Object sender, EventArgs e)
        {
            // Unlike record, this pushes onto the navigation stack rather than showing a modal
            // page.
            Navigation.PushAsync(new Macros());
        }
    }
}
