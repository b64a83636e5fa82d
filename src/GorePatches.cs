/*
 * Deflates the gore produced by a dying enemy in two ways, and both do nothing for puppets or
 * unless Enabled and DeflateAllGore are on. GetGorePatch runs after each
 * BloodsplatterManager.GetGore overload that returns a GameObject, and it deflates the result when
 * an EnemyIdentifier argument passes Dying.Is. GoreWatchPatch runs after ProcessDeath and starts a
 * coroutine. For WatchSeconds, that coroutine polls the enemy's gore and gib containers and
 * deflates each new child near the death position, up to MaxPerEnemy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace DeflateOnKill
{
    // Catches every gore object the moment it is spawned while an enemy is dying.
    [HarmonyPatch]
    internal static class GetGorePatch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            // Matching by name and return type patches every GetGore overload that returns a
            // GameObject, whatever its parameters are.
            return AccessTools.GetDeclaredMethods(typeof(BloodsplatterManager))
                .Where(m => m.Name == "GetGore" && typeof(GameObject).IsAssignableFrom(m.ReturnType));
        }

        private static void Postfix(object[] __args, GameObject __result)
        {
            if (!Plugin.Enabled.Value || !Plugin.DeflateAllGore.Value || __result == null) return;

            EnemyIdentifier eid = null;
            foreach (var arg in __args)
            {
                // The first EnemyIdentifier among the arguments is taken as the owner, and calls
                // without one are ignored.
                if (arg is EnemyIdentifier candidate) { eid = candidate; break; }
            }
            if (eid == null || eid.puppet) return;
            if (!Dying.Is(eid)) return;

            Plugin.DeflateTarget(__result.transform, "gore spawn");
        }
    }

    // Sweeps the goreZone / gibZone of a dying enemy for anything parented under it afterwards.
    [HarmonyPatch(typeof(EnemyIdentifier), nameof(EnemyIdentifier.ProcessDeath))]
    internal static class GoreWatchPatch
    {
        private static void Postfix(EnemyIdentifier __instance)
        {
            if (!Plugin.Enabled.Value || !Plugin.DeflateAllGore.Value || __instance.puppet) return;
            Plugin.Instance.StartCoroutine(Watch(__instance));
        }

        private static IEnumerator Watch(EnemyIdentifier eid)
        {
            GoreZone zone = eid.GetGoreZone();
            if (zone == null) yield break;

            // The center is captured once at death, so it does not follow the corpse if the corpse
            // moves later.
            Vector3 center = eid.transform.position;
            float radiusSqr = Plugin.GoreRadius.Value * Plugin.GoreRadius.Value;

            List<Transform> roots = new List<Transform>();
            if (zone.goreZone != null) roots.Add(zone.goreZone);
            if (zone.gibZone != null) roots.Add(zone.gibZone);

            // Children already present at death are recorded here, so only gore added afterwards
            // is deflated.
            HashSet<int> known = new HashSet<int>();
            foreach (Transform root in roots)
                foreach (Transform child in root)
                    known.Add(child.GetInstanceID());

            float until = Time.time + Plugin.WatchSeconds.Value;
            int deflatedHere = 0;

            while (Time.time < until && deflatedHere < Plugin.MaxPerEnemy.Value)
            {
                foreach (Transform root in roots)
                {
                    if (root == null) continue;
                    foreach (Transform child in root)
                    {
                        // HashSet.Add returns false for an ID seen before, so each child is
                        // handled at most once per watcher.
                        if (!known.Add(child.GetInstanceID())) continue;
                        // The distance is compared squared to avoid a square root: with the
                        // default radius of 25, the limit is 625.
                        if ((child.position - center).sqrMagnitude > radiusSqr) continue;

                        Plugin.DeflateTarget(child, "gore watcher");
                        if (++deflatedHere >= Plugin.MaxPerEnemy.Value) break;
                    }
                    if (deflatedHere >= Plugin.MaxPerEnemy.Value) break;
                }
                // The containers are checked once per frame until time runs out or the cap is hit.
                yield return null;
            }
        }
    }
}
