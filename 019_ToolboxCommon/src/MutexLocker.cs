using System;
using System.Threading;

namespace ToolboxCommon
{
    /// <summary>
    /// Holds the named (cross-process) mutex from construction until Dispose.
    /// </summary>
    public sealed class MutexLocker : IDisposable
    {
        private readonly Mutex _mutex;

        public MutexLocker(string name)
        {
            _mutex = new Mutex(false, name);
            try
            {
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The mutex is owned now; its previous owner died without releasing it.
            }
        }

        public void Dispose()
        {
            _mutex.ReleaseMutex();
            _mutex.Dispose();
        }
    }
}
