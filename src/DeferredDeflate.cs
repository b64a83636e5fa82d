/*
 * Batches deflate requests so they run once at the end of the current frame. Each transform is
 * queued at most once per batch, and a single coroutine on the plugin instance flushes the batch
 * through Plugin.DeflateTarget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DeflateOnKill
{
    internal static class DeferredDeflate
    {
        private static readonly Dictionary<Transform, string> pending = new Dictionary<Transform, string>();
        private static bool scheduled;

        public static void Queue(Transform t, string reason)
        {
            if (t == null) return;
            // A transform queued twice before the flush keeps its first reason and is deflated
            // only once.
            if (!pending.ContainsKey(t)) pending[t] = reason;
            if (scheduled) return;

            scheduled = true;
            // Plugin.Instance must already be set by Awake, because the coroutine runs on it.
            Plugin.Instance.StartCoroutine(Flush());
        }

        private static IEnumerator Flush()
        {
            // Wait for the end of the frame
            yield return new WaitForEndOfFrame();
            // The flag is reset before the batch runs, so a Queue call made during the loop starts
            // a fresh flush.
            scheduled = false;

            // The batch is copied and the dictionary cleared, so new entries go to the next batch
            // instead of changing the one being iterated.
            var batch = new List<KeyValuePair<Transform, string>>(pending);
            pending.Clear();
            foreach (var entry in batch) Plugin.DeflateTarget(entry.Key, entry.Value);
        }
    }
}
