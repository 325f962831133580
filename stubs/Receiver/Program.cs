// Stand-in for the GNSS receiver (a device): entry point; loads the settings, serves clients until
// Ctrl+C or SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Receiver;

public static class Program
{
    // Kept in fields so the registrations stay alive while Main sleeps.
    static PosixSignalRegistration sigInt, sigTerm;

    public static void Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "receiver.json");
        var settings = ReceiverSettings.Load(path);
        var server = new ReceiverServer(settings);
        server.Start();
        Console.WriteLine($"Receiver listening on {settings.Address}:{server.Port}");

        Action<PosixSignalContext> quit = ctx =>
        {
            ctx.Cancel = true;  // we exit ourselves, after closing the clients
            server.Dispose();
            Environment.Exit(0);
        };
        sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, quit);
        sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, quit);
        Thread.Sleep(Timeout.Infinite);
    }
}
