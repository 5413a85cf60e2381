// Stands in for the Android main looper: one thread runs posted work, timers and async continuations in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Xamarin.Forms.Platform.Console
{
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread = Thread.CurrentThread;

        // The thread that creates the loop is the main thread.
        public MainLoop()
        {
            SetSynchronizationContext(this);
        }

        public event Action Idle;

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                queue.Add(() => d(state));
            }
            catch (InvalidOperationException)
            {
                // The loop has quit; work posted after that is dropped, as when the app's process ends.
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(__ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }, null));
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        // Runs posted work on the main thread until Quit, then Idle whenever the queue is empty; an exception is printed and the loop goes on.
        public void Run()
        {
            foreach (var work in queue.GetConsumingEnumerable())
            {
                Do(work);
                if (queue.Count == 0 && Idle != null)
                {
                    Do(Idle);
                }
            }
        }

        static void Do(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine(e);
            }
        }

        public void Quit() => queue.CompleteAdding();
    }
}
