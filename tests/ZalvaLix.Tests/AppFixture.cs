using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IxsatraSDK;
using PhoneStandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalvaLix.Tests
{
    /// <summary>
    /// The app as a user has it: started by the phone stand-in, with the receiver and the caster
    /// stand-ins listening on this machine and the receiver paired with the phone.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public const string ReceiverName = "Survey Receiver";
        public readonly Receiver.ReceiverServer Receiver;
        public readonly Caster.CasterServer Caster;
        public readonly Phone.Screen Screen;
        public readonly string Data = Path.Combine(Path.GetTempPath(), "zalvalix-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// What the phone printed: dialogs, the browser, the share sheet, the tray, the location
        /// service.
        /// </summary>
        public readonly StringBuilder Console = new StringBuilder();
        public readonly string FirstScreen;
        // Every byte the terminal was handed: received, and sent with show.
        readonly StringBuilder datas = new StringBuilder();

        class Tee : TextWriter
        {
            readonly TextWriter inner;
            readonly StringBuilder log;
            public Tee(TextWriter inner, StringBuilder log) { this.inner = inner; this.log = log; }
            public override Encoding Encoding => inner.Encoding;
            public override void Write(char value) { lock (log) log.Append(value); inner.Write(value); }
            public override void Write(string value) { lock (log) log.Append(value); inner.Write(value); }
        }

        public AppFixture()
        {
            var receiver = global::Receiver.ReceiverSettings.Load(Path.Combine(AppContext.BaseDirectory, "receiver.json"));
            receiver.Port = 0;
            Receiver = new Receiver.ReceiverServer(receiver);
            Receiver.Start();
            var caster = global::Caster.CasterSettings.Load(Path.Combine(AppContext.BaseDirectory, "caster.json"));
            caster.Port = 0;
            Caster = new Caster.CasterServer(caster);
            Caster.Start();

            PhoneSettings.Current = new PhoneSettings
            {
                DataFolder = Data,
                Latitude = 46.8123,
                Longitude = -71.2145,
                Altitude = 60,
                Accuracy = 4.5,
                Paired = { new PhoneSettings.PairedDevice { Name = ReceiverName, Address = "127.0.0.1:" + Receiver.Port } }
            };
            System.Console.SetOut(new Tee(System.Console.Out, Console));
            Screen = Phone.Screen.Start();
            FirstScreen = Screen.Execute("screen");
            MotorInterface.Singleton.NewDatasEvent += bytes =>
            {
                lock (datas)
                    datas.Append(Encoding.GetEncoding("ISO-8859-1").GetString(bytes));
            };
            // The splash stays 5 s before the tabs.
            WaitFor("screen", "Satellites", 15);
            Connect(ReceiverName);
        }

        public string Printed
        {
            get { lock (Console) return Console.ToString(); }
        }

        /// <summary>
        /// Back to the Location tab with no dialog open, as a user starts a task.
        /// </summary>
        public void Home()
        {
            object dialog;
            while ((dialog = Pending()) != null)
                Screen.Execute("answer " + (dialog is AlertArguments alert ? alert.Cancel ?? alert.Accept : ((ActionSheetArguments)dialog).Cancel));
            while (!Screen.Execute("back").StartsWith("!"))
            {
            }
            Screen.Execute("tab Location");
        }

        /// <summary>
        /// Chooses the source in the device bar, unless it is already the one.
        /// </summary>
        public void Connect(string name)
        {
            if (MotorInterface.Singleton.ConnectedReceiverObject.ConnectedReceiverString == name)
                return;
            Home();
            Run("tap DevicesConnection", "tap " + name);
            WaitFor("screen", name);
            // A new source starts without a fix; the pages show the next one it gives.
            var clock = Stopwatch.StartNew();
            while (double.IsNaN(MotorInterface.Singleton.PositionObject.Latitude) || MotorInterface.Singleton.SatellitesObject.SatsVisible(MotorInterface.Satellites.SV.SVType.Unknown, 0) == 0 && name == ReceiverName)
            {
                if (clock.Elapsed.TotalSeconds > 10)
                    throw new Xunit.Sdk.XunitException("no fix from " + name);
                Thread.Sleep(250);
            }
            Thread.Sleep(1100);
        }

        public static object Pending()
        {
            lock (Dialogs.Pending)
                return Dialogs.Pending.FirstOrDefault();
        }

        public int DatasLength
        {
            get { lock (datas) return datas.Length; }
        }

        public string DatasSince(int mark)
        {
            lock (datas)
                return datas.ToString(mark, datas.Length - mark);
        }

        public string PrintedSince(int mark)
        {
            return Printed.Substring(mark);
        }

        public string Run(params string[] commands)
        {
            string output = "";
            foreach (string command in commands)
                output += Screen.Execute(command) + "\n";
            return output;
        }

        /// <summary>
        /// Runs the command until its output holds the text, as a user looks again.
        /// </summary>
        public string WaitFor(string command, string text, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            string output;
            while (!(output = Screen.Execute(command)).Contains(text))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    throw new Xunit.Sdk.XunitException("\"" + text + "\" never showed after \"" + command + "\":\n" + output);
                Thread.Sleep(250);
            }
            return output;
        }

        public void Dispose()
        {
            Receiver.Dispose();
            Caster.Dispose();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
