// Stand-in for the phone's main (UI) thread: a single-threaded loop that runs what is posted to it in order.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Race2.Platform
{
    public class MainLoop : SynchronizationContext
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        private bool quit;

        /// <summary>
        /// The thread that runs the loop, or -1 before it runs.
        /// </summary>
        public int ThreadId { get; private set; } = -1;

        /// <summary>
        /// The exception that ended the loop, as a crash ends an app.
        /// </summary>
        public Exception Error { get; private set; }

        public bool HasQuit
        {
            get { lock (queue) { return quit; } }
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            lock (queue)
            {
                queue.Enqueue(() => callback(state));
                Monitor.Pulse(queue);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void Quit()
        {
            lock (queue)
            {
                quit = true;
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// Runs the posted work on the calling thread until Quit or an unhandled exception.
        /// </summary>
        public void Run()
        {
            ThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
            while (true)
            {
                Action action;
                lock (queue)
                {
                    while (queue.Count == 0 && !quit)
                    {
                        Monitor.Wait(queue);
                    }
                    if (quit)
                    {
                        return;
                    }
                    action = queue.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Error = e;
                    Console.Error.WriteLine(e);
                    Quit();
                }
            }
        }
    }
}
