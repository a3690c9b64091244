/*
 * Hands out one shared lock object per URI, so callers can lock on it while working on that URI's
 * cache entry; every dictionary access goes through SyncRoot, so threads can call these methods at
 * the same time.
 */
using System;
using System.Collections.Generic;

namespace BestHTTP.Caching
{
    internal sealed class HTTPCacheFileLock
    {
        #region Static Implementation

#region Private Static Fields

        private static System.Collections.Generic.Dictionary<Uri, object> FileLocks = new System.Collections.Generic.Dictionary<Uri, object>();
        private static object SyncRoot = new object();

#endregion

#region Internal Static Functions

        internal static object Acquire(Uri uri)
        {
            lock (SyncRoot)
            {
                object syncObj;

                // The first call for a URI creates and stores the object, and later calls return
                // that same object until Remove or Clear drops it, after which a new one is made.
                if (!FileLocks.TryGetValue(uri, out syncObj))
                    FileLocks.Add(uri, syncObj = new object());

                return syncObj;
            }
        }

        internal static void Remove(Uri uri)
        {
            lock (SyncRoot)
                if (FileLocks.ContainsKey(uri))
                    FileLocks.Remove(uri);
        }
        internal static void Clear()
        {
            lock (SyncRoot)
                FileLocks.Clear();
        }

#endregion

#endregion
    }
}
