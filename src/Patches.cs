/*
 * Deflates body parts at three points of an enemy's destruction, and all three are skipped for
 * puppets or when Enabled is off. Around DestroyLimb, the prefix records the nearest owning part
 * above the limb and, for a gib, each CharacterJoint piece under it. If DestroyLimb returned true,
 * the postfix deflates the limb or the recorded pieces and queues that parent for an end-of-frame
 * deflate. After ProcessDeath, a coroutine waits a frame, then detaches or deflates the outermost
 * attached extremities and queues the root torso. After Splatter, each recorded body part that has
 * left the enemy's hierarchy is deflated.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace DeflateOnKill
{
    // DestroyLimb: the pieces of a gibbed limb are collected through their CharacterJoint
    // before the limb is torn apart, then deflated afterwards.
    [HarmonyPatch(typeof(EnemyIdentifier), nameof(EnemyIdentifier.DestroyLimb))]
    internal static class DestroyLimbPatch
    {
        /// <summary>
        /// Carries what the prefix gathered over to the postfix through Harmony's __state.
        /// </summary>
        internal class State
        {
            public List<Transform> Pieces;
            public Transform Parent;
        }

        private static void Prefix(EnemyIdentifier __instance, Transform limb, LimbDestroyType type, out State __state)
        {
            // A null state makes the postfix return without doing anything.
            __state = null;
            if (limb == null || type == LimbDestroyType.None) return;

            // This is resolved in the prefix, so it reflects the hierarchy as it was before
            // DestroyLimb ran.
            __state = new State { Parent = Parts.NearestPart(__instance, limb.parent) };
            if (type == LimbDestroyType.Gib)
            {
                __state.Pieces = new List<Transform>();
                foreach (var joint in limb.GetComponentsInChildren<CharacterJoint>())
                    __state.Pieces.Add(joint.transform);
            }
        }

        private static void Postfix(EnemyIdentifier __instance, Transform limb, LimbDestroyType type,
            bool __result, State __state)
        {
            if (!Plugin.Enabled.Value || !__result || __state == null || __instance.puppet) return;

            if (type == LimbDestroyType.Normal)
            {
                Plugin.DeflateTarget(limb, "detached limb");
            }
            else if (type == LimbDestroyType.Gib && __state.Pieces != null)
            {
                foreach (var piece in __state.Pieces) Plugin.DeflateTarget(piece, "limb gib");
            }

            // The parent is queued rather than deflated at once, and it is skipped when it is the
            // limb itself.
            if (Plugin.DeflateParents.Value && __state.Parent != null && __state.Parent != limb)
                DeferredDeflate.Queue(__state.Parent, "limb parent");
        }
    }

    // Death: deflate the limbs still attached to the corpse and its root torso.
    [HarmonyPatch(typeof(EnemyIdentifier), nameof(EnemyIdentifier.ProcessDeath))]
    internal static class ProcessDeathPatch
    {
        private static void Postfix(EnemyIdentifier __instance)
        {
            if (!Plugin.Enabled.Value || __instance.puppet) return;
            if (!Plugin.DeflateAttached.Value && !Plugin.DeflateRootTorso.Value) return;

            Plugin.Instance.StartCoroutine(HandleCorpse(__instance));
        }

        private static IEnumerator HandleCorpse(EnemyIdentifier eid)
        {
            // The coroutine waits one frame after ProcessDeath, and the enemy may be destroyed by
            // then, which is why it checks for null.
            yield return null;
            if (eid == null) yield break;

            if (Plugin.DeflateAttached.Value) DeflateAttachedLimbs(eid);

            if (Plugin.DeflateRootTorso.Value)
            {
                var torso = Parts.FindRootTorso(eid);
                // Queue ignores a null torso, which happens when no owned part is found.
                DeferredDeflate.Queue(torso, "root torso");
            }
        }

        private static void DeflateAttachedLimbs(EnemyIdentifier eid)
        {
            var extremities = new HashSet<Transform>();
            foreach (var id in eid.GetComponentsInChildren<EnemyIdentifierIdentifier>(true))
            {
                if (id.eid != eid || id.transform == eid.transform) continue;
                if (Tags.IsExtremity(id.gameObject)) extremities.Add(id.transform);
            }

            // Only extremities with no extremity ancestor are kept. For example, if a Limb holds
            // an EndLimb, only the Limb is handled.
            var roots = new List<Transform>();
            foreach (var t in extremities)
            {
                bool nested = false;
                for (var p = t.parent; p != null && p != eid.transform; p = p.parent)
                {
                    if (extremities.Contains(p)) { nested = true; break; }
                }
                if (!nested) roots.Add(t);
            }

            foreach (var limb in roots)
            {
                if (limb == null) continue;
                // Each kept limb is first detached through DestroyLimb, which also triggers
                // DestroyLimbPatch; if that call returns false, the limb is deflated in place.
                if (!eid.DestroyLimb(limb, LimbDestroyType.Normal))
                    Plugin.DeflateTarget(limb, "attached limb");
            }
        }
    }

    [HarmonyPatch(typeof(EnemyIdentifier), nameof(EnemyIdentifier.Splatter))]
    internal static class SplatterPatch
    {
        private static void Postfix(EnemyIdentifier __instance)
        {
            if (!Plugin.Enabled.Value || !Plugin.DeflateOnSplatter.Value || __instance.puppet) return;

            // The limbs field is read by reflection through Traverse.
            var limbs = Traverse.Create(__instance).Field("limbs").GetValue<EnemyIdentifierIdentifier[]>();
            if (limbs == null) return;

            foreach (var id in limbs)
            {
                // Parts still under the enemy's transform are skipped, so only pieces that left
                // the hierarchy are deflated.
                if (id == null || id.transform.IsChildOf(__instance.transform)) continue;
                if (Tags.IsAnyBodyPart(id.gameObject))
                    Plugin.DeflateTarget(id.transform, "splatter gib");
            }
        }
    }
}
