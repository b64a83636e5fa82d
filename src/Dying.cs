/*
 * Reports whether an enemy counts as dying: it is flagged dead, or its own health or the health of
 * its zombie, machine or statue component is zero or below.
 */
using UnityEngine;

namespace DeflateOnKill
{
    internal static class Dying
    {
        public static bool Is(EnemyIdentifier eid)
        {
            if (eid == null) return false;
            if (eid.dead || eid.health <= 0f) return true;
            return (eid.zombie && eid.zombie.health <= 0f)
                || (eid.machine && eid.machine.health <= 0f)
                || (eid.statue && eid.statue.health <= 0f);
        }
    }
}
