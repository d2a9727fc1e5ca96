using System;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    /// <summary>
    /// Used for wrapping profiling calls to Unity (used to promote thread safe function calls)
    /// </summary>
    public class UnityProfiling
    {
        /// <summary>
        /// Fired when a all needs to go through a messaging queue to get into the unity main thread.
        /// </summary>
        public event Action<Action,string> RunTaskInMainThreadRequested;

        /// <summary>
        /// Runs the given action inside of unity's thread (used for unity profiling API calls). If no
        /// redirection support has been detected, the action is run in the original calling thread.
        /// </summary>
        /// <param name="action">The action.</param>
        internal void RunTaskInMainThread(Action action, string name = null)
        {
            // With no subscriber, the action runs synchronously on the calling thread. Otherwise
            // the subscriber owns when and where it runs, and the call returns without waiting.
            if (RunTaskInMainThreadRequested == null)
            {
                action();
            }
            else
            {
                RunTaskInMainThreadRequested(action, name);
            }
        }
    }
}
