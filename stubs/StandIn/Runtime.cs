// Stand-in for the Unity player loop: the frame loop, the queue of work handed back to the main thread,
// and the registry of scene builders that the Host program fills. Not a Unity API; only Host and tests call it.
using System;
using System.Collections.Generic;

namespace StandIn
{
    public static partial class Runtime
    {
        private static readonly Queue<Action> s_posted = new Queue<Action>();

        /// <summary>Runs the action on the main thread at the start of the next frame (thread-safe).</summary>
        public static void Post(Action action)
        {
            lock (s_posted) s_posted.Enqueue(action);
        }

        private static readonly List<System.Threading.Tasks.Task> s_inFlight = new List<System.Threading.Tasks.Task>();

        /// <summary>Keeps a web request in flight; the next frame waits for it.</summary>
        public static void Track(System.Threading.Tasks.Task task)
        {
            lock (s_inFlight) s_inFlight.Add(task);
        }

        /// <summary>Waits (up to 30 s) for the requests in flight, so that game time never outruns the network.</summary>
        internal static void WaitForNetwork()
        {
            System.Threading.Tasks.Task[] tasks;
            lock (s_inFlight)
            {
                tasks = s_inFlight.ToArray();
                s_inFlight.Clear();
            }
            if (tasks.Length > 0) System.Threading.Tasks.Task.WaitAll(tasks, TimeSpan.FromSeconds(30));
        }

        internal static void RunPosted()
        {
            while (true)
            {
                Action next;
                lock (s_posted)
                {
                    if (s_posted.Count == 0) return;
                    next = s_posted.Dequeue();
                }
                next();
            }
        }
    }
}
