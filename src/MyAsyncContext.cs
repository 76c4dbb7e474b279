/*
 * Cancellation flag shared across threads. One thread calls Cancel, a worker polls IsCancelling
 * between steps, and Reset clears the flag before reuse; every access goes through the same lock.
 */
namespace DataManager
{
    public sealed class MyAsyncContext
    {
        private readonly object _sync = new object();

        private bool _isCancelling;

        public bool IsCancelling { get { lock (_sync) { return _isCancelling; } } }

        public void Cancel()
        {
            lock (_sync)
            {
                _isCancelling = true;
            }
        }

        public void Reset()
        {
            lock(_sync)
            {
                _isCancelling = false;
            }
        }

    }
}
