using UnityEngine;

namespace DeflateOnKill
{
    internal static class Dying
    {
        /// <summary>
        /// Null is never dying. Otherwise the enemy is dying if flagged dead or if its own, zombie,
        /// machine or statue health is at or below zero.
        /// </summary>
        public static bool Is(EnemyIdentifier e)
        {
            if (e == null) return false;
            if (e.dead || e.health <= 0f) return true;
            return (e.zombie && e.zombie.health <= 0f)
                || (e.machine && e.machine.health <= 0f)
                || (e.statue && e.statue.health <= 0f);
        }
    }
}
