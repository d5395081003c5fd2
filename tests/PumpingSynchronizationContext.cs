using System;
using System.Collections.Concurrent;
using System.Threading;

namespace EduTools.Tests
{
    /// <summary>
    /// Runs posted callbacks on the thread that pumps it, as the window's dispatcher does, and hands back what
    /// one throws.
    /// </summary>
    public class PumpingSynchronizationContext : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _callbacks = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback d, object state)
        {
            _callbacks.Add(() => d(state));
        }

        /// <summary>
        /// Runs the posted callbacks until done holds, or returns the exception that one throws.
        /// </summary>
        public Exception RunUntil(Func<bool> done)
        {
            while (!done())
            {
                Action callback;
                if (!_callbacks.TryTake(out callback, TimeSpan.FromSeconds(10)))
                {
                    throw new TimeoutException("The update neither finished nor failed.");
                }
                try
                {
                    callback();
                }
                catch (Exception exception)
                {
                    return exception;
                }
            }
            return null;
        }
    }
}
