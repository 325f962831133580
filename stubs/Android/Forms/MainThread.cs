// Stand-in for the Xamarin.Forms Android platform: the phone's main (UI) thread, a queue of actions
// run one at a time by whichever thread calls Run, as Android's main looper does.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public static class MainThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static volatile Thread thread;
        static volatile bool quitting;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Post(Action action) => queue.Add(action);

        /// <summary>
        /// The loop; returns after Quit. Awaits inside the actions come back to this thread.
        /// </summary>
        public static void Run()
        {
            quitting = false;
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            while (!quitting)
            {
                Try(queue.Take());
                // No renderer tells pages they appear, so each change of the page shown is looked
                // for after every action.
                Try(FormsAppCompatActivity.UpdateShownPages);
            }
            thread = null;
        }

        static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // An exception in the app's code is reported and the phone goes on.
                Console.WriteLine("! main thread: " + e);
            }
        }

        /// <summary>
        /// Runs on the main thread and waits for the result; exceptions reach the caller.
        /// </summary>
        public static T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
                return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    T result = function();
                    // Pages shown by the call appear before the caller goes on, so what it
                    // prints next sees them.
                    Try(FormsAppCompatActivity.UpdateShownPages);
                    done.SetResult(result);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            // Checked now and then so a caller is not left waiting after the loop stops.
            while (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(100))
                if (quitting && thread == null)
                    throw new InvalidOperationException("The main thread has stopped");
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        public static void Quit()
        {
            quitting = true;
            // Wakes the loop if it is waiting for work.
            queue.Add(() => { });
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
