/*
 * Sends text typed into a terminal box to the receiver through the shared motor interface
 * singleton, as ISO-8859-1 bytes ending in CRLF. Typing exactly "Raw" sends a fixed block of
 * preset commands instead.
 */
using System;
using System.Text;
using IxsatraSDK;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TerminalSender : ContentView
    {
        public TerminalSender()
        {
            InitializeComponent();
        }

        public void OnEnterClicked(object sender, EventArgs e)
        {
            // The match is exact and case-sensitive. The early return below leaves "Raw" in the
            // box.
            if (inputbox.Text == "Raw") {
                string BaudRate = "$JOFF,PORTA\r\n" +
                "$JBIN,16,1\r\n" +
                "$JBIN,34,1\r\n" +
                "$JBIN,35,1\r\n" +
                "$JBIN,36,1\r\n" +
                "$JBIN,44,1\r\n" +
                "$JBIN,45,1\r\n" +
                "$JBIN,65,1\r\n" +
                "$JBIN,66,1\r\n" +
                "$JBIN,76,1\r\n" +
                "$JBIN,94,1\r\n" +
                "$JBIN,95,1\r\n" +
                "$JBIN,96,1\r\n";
                byte[] strToSend = Encoding.GetEncoding("ISO-8859-1").GetBytes(BaudRate);
                MotorInterface.Singleton.SendToReceiver(strToSend, true);
                return;
            }
            // An empty or null box still sends a bare CRLF. The box is cleared only after sending.
            byte[] msg = Encoding.GetEncoding("ISO-8859-1").GetBytes(inputbox.Text + "\r\n");
            MotorInterface.Singleton.SendToReceiver(msg, true);
            inputbox.Text = "";
        }
    }
}
