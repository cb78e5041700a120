/*
 * Provides an awaitable lock: LockAsync waits on a one-slot semaphore and yields a Releaser whose
 * Dispose frees the slot, so callers await it inside a using block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PosSmartDevices.SqlLite
{
    public class AsyncLock
    {
        private readonly SemaphoreSlim m_semaphore;
        private readonly Task<Releaser> m_releaser;

        public AsyncLock()
        {
            m_semaphore = new SemaphoreSlim(1, 1);
            m_releaser = Task.FromResult(new Releaser(this));
        }

        public Task<Releaser> LockAsync()
        {
            var wait = m_semaphore.WaitAsync();
            // A wait that finished synchronously reuses the cached completed task; otherwise a
            // continuation builds the Releaser once the slot is acquired.
            return wait.IsCompleted ?
                m_releaser :
                wait.ContinueWith((_, state) => new Releaser((AsyncLock)state),
                    this, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public struct Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease) { m_toRelease = toRelease; }

            public void Dispose()
            {
                // A default Releaser has no owner, so disposing it releases nothing.
                if (m_toRelease != null)
                    m_toRelease.m_semaphore.Release();
            }
        }
    }

   
}
