// Stand-in for the phone's screen and touch: the phone program. The process's main thread is the
// app's main thread; another thread reads commands from standard input, one a line, and runs them.
using System;
using System.Threading;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Screen.PreparePhone();
            var screen = new Screen(Console.Out);
            Screen.LaunchApp();
            var reader = new Thread(() =>
            {
                string line;
                while (!screen.HasQuit && (line = Console.ReadLine()) != null)
                    screen.Execute(line);
                // The end of the input quits as the quit command does.
                MainThread.Quit();
            }) { IsBackground = true, Name = "stdin" };
            reader.Start();
            MainThread.Run();
            Console.Out.Flush();
            // The app's own threads (connections, timers) must not keep the phone running.
            Environment.Exit(0);
            return 0;
        }
    }
}
