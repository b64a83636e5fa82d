using UnityEngine;

namespace DeflateOnKill
{
    internal static class Parts
    {
        // The nearest piece of `from` that still belongs to this enemy, or null if the
        // chain leaves it (detached).
        public static Transform NearestPart(EnemyIdentifier eid, Transform from)
        {
            // The walk starts at `from` itself and moves up one parent at a time.
            for (Transform t = from; t != null; t = t.parent)
            {
                var id = t.GetComponent<EnemyIdentifierIdentifier>();
                if (id != null && id.eid == eid) return t;
                // The walk stops after checking the enemy root, so it never climbs into unrelated
                // parents above it.
                if (t == eid.transform) break;
            }
            return null;
        }

        // The part closest to the root that still belongs to this enemy, preferring a
        // Body piece when depths are equal.
        public static Transform FindRootTorso(EnemyIdentifier eid)
        {
            Transform best = null;
            int bestDepth = int.MaxValue;
            bool bestIsBody = false;

            // Inactive parts are included. Returns null if no part belongs to this enemy.
            foreach (var id in eid.GetComponentsInChildren<EnemyIdentifierIdentifier>(true))
            {
                if (id.eid != eid) continue;

                int depth = 0;
                // Depth counts parents up to the enemy root, so the root itself has depth 0.
                for (Transform t = id.transform; t != null && t != eid.transform; t = t.parent) depth++;

                bool isBody = id.gameObject.CompareTag("Body");
                // On equal depth, only a Body replaces a non-Body. Otherwise the first part found
                // stays.
                if (depth < bestDepth || (depth == bestDepth && isBody && !bestIsBody))
                {
                    best = id.transform;
                    bestDepth = depth;
                    bestIsBody = isBody;
                }
            }
            return best;
        }
    }
}
