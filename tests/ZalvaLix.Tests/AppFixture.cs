using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PhoneStandIn;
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
        public const string ReceiverName = "SXblue Receiver";
        public readonly Receiver.ReceiverServer Receiver;
        public readonly Caster.CasterServer Caster;
        public readonly Phone.Screen Screen;
        public readonly string Data = Path.Combine(Path.GetTempPath(), "zalvalix-tests-" + Guid.NewGuid().ToString("N"));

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
            Screen = Phone.Screen.Start();
            // The splash stays 5 s before the tabs.
            WaitFor("screen", "Satellites", 15);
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
