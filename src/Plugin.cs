/*
 * Entry point that holds the state the whole mod shares: the logger, the instance used to start
 * coroutines, and the settings every patch reads. Awake sets these fields and then applies all the
 * Harmony patches, so the fields are ready before any patch runs. DeflateTarget is the one path
 * through which the patches and the deferred queue pass objects to LibrarbyAPI.Deflate, and it
 * logs each success when Verbose is on.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Librarby;
using UnityEngine;

namespace DeflateOnKill
{
    /// <summary>
    /// Librarby is a hard dependency, so BepInEx will not load this plugin without it.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("com.peldaria.librarby", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.peldaria.deflateonkill";
        public const string PluginName = "Deflate On Kill";
        public const string PluginVersion = "0.2.0";

        internal static ManualLogSource Log;
        /// <summary>
        /// This is static so that patches and DeferredDeflate can start coroutines on this
        /// MonoBehaviour.
        /// </summary>
        internal static Plugin Instance;

        internal static ConfigEntry<bool> Enabled;

        internal static ConfigEntry<bool> DeflateAttached;
        internal static ConfigEntry<bool> DeflateOnSplatter;
        internal static ConfigEntry<bool> DeflateParents;
        internal static ConfigEntry<bool> DeflateRootTorso;

        internal static ConfigEntry<bool> DeflateAllGore;
        /// <summary>
        /// Only the post-death watcher uses this value, comparing it against squared distance.
        /// </summary>
        internal static ConfigEntry<float> GoreRadius;
        internal static ConfigEntry<float> WatchSeconds;
        /// <summary>
        /// This cap limits only the post-death watcher, not the gore-spawn patch or the limb
        /// patches.
        /// </summary>
        internal static ConfigEntry<int> MaxPerEnemy;

        internal static ConfigEntry<bool> Verbose;

        private void Awake()
        {
            Log = Logger;
            Instance = this;

            // Patches read .Value on every call, so a changed setting applies to the next event.
            Enabled = Config.Bind("General", "enabled", true,
                "Deflate the gibs, limbs and gore particles of enemies.");
            DeflateAttached = Config.Bind("General", "deflate_attached_limbs", true,
                "On death, also deflate limbs still attached to the corpse (only the part closest to the torso).");
            DeflateOnSplatter = Config.Bind("General", "deflate_splatter_gibs", true,
                "Deflate every piece when an enemy is splattered.");
            DeflateParents = Config.Bind("General", "deflate_limb_parents", true,
                "When a limb detaches, also deflate the body part it was attached to.");
            DeflateRootTorso = Config.Bind("General", "deflate_root_torso", true,
                "On death, also deflate the root torso (the top-most body part of the enemy).");

            DeflateAllGore = Config.Bind("Gore", "deflate_all_gore", true,
                "Deflate every gore object (gibs, blood particles) that spawns because an enemy is dying.");
            GoreRadius = Config.Bind("Gore", "radius", 25f,
                "Only objects that appear within this distance of the death position are caught by the post-death watcher.");
            WatchSeconds = Config.Bind("Gore", "watch_seconds", 2f,
                "How long after death the watcher keeps looking for newly spawned gore.");
            MaxPerEnemy = Config.Bind("Gore", "max_per_enemy", 80,
                "Safety cap on how many objects the post-death watcher deflates per enemy (each one is a physics object).");

            Verbose = Config.Bind("Debug", "verbose", false,
                "Log every deflate this plugin triggers.");

            Log.LogInfo("Deflate On Kill loaded!");
            var harmony = new Harmony(PluginGuid);
            // PatchAll applies each [HarmonyPatch] class in this assembly, including the gore
            // patch that picks its targets through TargetMethods.
            harmony.PatchAll();
        }

        internal static void DeflateTarget(Transform t, string reason)
        {
            // Unity's overloaded null check also rejects transforms that were destroyed after they
            // were queued.
            if (t == null) return;
            // The reason is used only for the log line, and a false return from Deflate writes
            // nothing to the log.
            if (LibrarbyAPI.Deflate(t.gameObject) && Verbose.Value)
                Log.LogInfo($"Deflated {t.name} ({reason})");
        }
    }
}
