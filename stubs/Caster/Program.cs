// Stand-in for an NTRIP caster (a server): settings loaded from caster.json and the
// console entry point that runs the caster until Ctrl+C or SIGTERM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;

namespace Caster
{
    public class CasterSettings
    {
        public string Address { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 2101;
        public string Username { get; set; } = "user";
        public string Password { get; set; } = "pass";
        public List<MountPointSettings> MountPoints { get; set; } = new List<MountPointSettings>();

        public static CasterSettings Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<CasterSettings>(File.ReadAllText(path), options);
        }
    }

    public class MountPointSettings
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Format { get; set; } = "RTCM 3.2";
        public string Country { get; set; } = "CAN";
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int StationId { get; set; }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "caster.json");
            var stop = new ManualResetEventSlim();
            // Cancelling the default handling lets Main return normally (exit code 0)
            // instead of the runtime killing the process mid-write.
            Action<PosixSignalContext> onSignal = ctx => { ctx.Cancel = true; stop.Set(); };
            using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
            using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);

            var settings = CasterSettings.Load(path);
            using var server = new CasterServer(settings);
            server.Start();
            Console.WriteLine($"Caster listening on {settings.Address}:{server.Port}");
            stop.Wait();
            Console.WriteLine("Caster stopping");
            return 0;
        }
    }
}
