using System;
using System.Threading;

namespace ToolboxCommon {
    public static class WaitHandleExtension {
        public static bool safeLock(this WaitHandle handle, bool nonBlocking = false) {
            int timeout = nonBlocking ? 0 : -1;
            try {
                // For a Mutex, catching AbandonedMutexException is enough, because the thread
                // already owns the mutex once it is thrown. No second WaitOne is made, so a
                // single safeRelease undoes the ownership.
                return handle.WaitOne(timeout, nonBlocking);
            }
            catch (AbandonedMutexException) {
                return true;
            }
        }

        /// <summary>
        /// Returns false and logs if the release fails, for example a mutex this thread does not
        /// own or a semaphore already at its maximum.
        /// </summary>
        public static bool safeRelease(this WaitHandle handle) {
            try {
                (handle as Mutex).ifNotNull(mutexSelf => mutexSelf.ReleaseMutex());
                (handle as Semaphore).ifNotNull(semSelf => semSelf.Release());
                return true;
            }
            catch (Exception e) {
                Logging.PTLog("Failed to release WaitHandle ({0}): {1}", handle.GetType().Name, e);
                return false;
            }
        }
    }
}
