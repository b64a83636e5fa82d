/*
 * Classifies body parts by Unity tag: Limb, Head and EndLimb are extremities, and Body together
 * with those counts as any body part.
 */
using UnityEngine;

namespace DeflateOnKill
{
    internal static class Tags
    {
        public static bool IsExtremity(GameObject go) =>
            go.CompareTag("Limb") || go.CompareTag("Head") || go.CompareTag("EndLimb");

        public static bool IsAnyBodyPart(GameObject go) =>
            go.CompareTag("Body") || IsExtremity(go);
    }
}
