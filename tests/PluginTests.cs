/*
 * Checks the plug-in end to end. Each test makes an enemy through Host and triggers a torn or
 * gibbed limb, a death, a splatter or gore spawning. It then steps frames with Host.Frames and
 * compares Host.AllDeflated, in order, with the expected part names. Tests that turn a Plugin
 * setting off or change it restore it in a finally block, because the entries are static and later
 * tests read them.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using DeflateOnKill;
using UnityEngine;
using Xunit;

// The plug-in is loaded once, as the host does; its state is static, so these run one at a time.
public class PluginTests
{
    /// <summary>
    /// The one manager all gore is spawned through, made in the static constructor right after the
    /// plug-in.
    /// </summary>
    private static readonly BloodsplatterManager Splatters;

    static PluginTests()
    {
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Splatters = new GameObject("BloodsplatterManager").AddComponent<BloodsplatterManager>();
    }

    private static void Kill(EnemyIdentifier eid)
    {
        eid.health = 0f;
        // Health is zeroed before the blood is spawned so that Dying.Is already holds, and the
        // blood counts as gore made while dying.
        Host.Made.Add(Splatters.GetGore("blood", eid));
        eid.ProcessDeath();
        Host.Make("gib near", eid.GetGoreZone().gibZone);
    }

    [Fact]
    public void TornLimbIsDeflatedAtOnceAndItsParentAtTheEndOfTheFrame()
    {
        Assert.True(Host.Enemy().DestroyLimb(Host.Find("right arm"), LimbDestroyType.Normal));
        // Straight after DestroyLimb only the torn limb has shrunk. The torso joins the list only
        // after a frame passes, when the end-of-frame work runs.
        Assert.Equal(new[] { "right arm" }, Host.AllDeflated());
        Host.Frames(1);
        Assert.Equal(new[] { "torso", "right arm" }, Host.AllDeflated());
    }

    [Fact]
    public void GibbedLimbDeflatesEachJointPieceAndItsParent()
    {
        Host.Enemy().DestroyLimb(Host.Find("left arm"), LimbDestroyType.Gib);
        Host.Frames(1);
        // Gibbing also deflates the forearm, the joint piece under the left arm, besides the arm
        // and its parent.
        Assert.Equal(new[] { "torso", "left arm", "forearm" }, Host.AllDeflated());
    }

    [Fact]
    public void DeathDeflatesAttachedChainsThroughTheirRootAndTheRootTorsoOnTheNextFrame()
    {
        var eid = Host.Enemy();
        eid.ProcessDeath();
        // ProcessDeath deflates nothing at once; the root torso and the attached chains all follow
        // one frame later.
        Assert.Empty(Host.AllDeflated());
        Host.Frames(1);
        Assert.Equal(new[] { "torso", "head", "right arm", "left arm" }, Host.AllDeflated());
    }

    [Fact]
    public void SplatterDeflatesEveryPartTakenOffButNotOneStillUnderTheEnemy()
    {
        var eid = Host.Enemy();
        // Making the enemy's own object a tagged Body part that is still under the enemy gives
        // Splatter one part it must skip, and it is absent from the expected list.
        eid.gameObject.tag = "Body";
        eid.gameObject.AddComponent<EnemyIdentifierIdentifier>().eid = eid;
        eid.Splatter();
        Assert.Equal(new[] { "torso", "head", "right arm", "left arm", "forearm", "hand" }, Host.AllDeflated());
    }

    [Fact]
    public void GoreSpawnedWhileDyingIsDeflatedButNotWhileAlive()
    {
        var eid = Host.Enemy();
        Host.Made.Add(Splatters.GetGore("alive", eid));
        eid.health = 0f;
        Host.Made.Add(Splatters.GetGore("dying", eid));
        // Only gore spawned after health reaches zero counts, so "alive", made at full health,
        // stays inflated.
        Assert.Equal(new[] { "dying" }, Host.AllDeflated());
    }

    [Fact]
    public void WatcherDeflatesNewGoreWithinTheRadiusForWatchSeconds()
    {
        var eid = Host.Enemy();
        var zone = eid.GetGoreZone();
        Host.Make("before death", zone.goreZone);
        eid.ProcessDeath();
        Host.Make("near", zone.gibZone, new Vector3(3f, 0f, 0f));
        Host.Make("far", zone.goreZone, new Vector3(100f, 0f, 0f));
        // Each frame adds 1/60 second, so this steps just past the watch window. For example, a
        // WatchSeconds of 3 gives 181 frames, and "too late" is made after the window has closed.
        Host.Frames((int)(Plugin.WatchSeconds.Value * 60f) + 1);
        Host.Make("too late", zone.gibZone);
        Host.Frames(1);
        // Except removes the parts that death itself deflates. What remains must be only "near":
        // "before death" predates the watch and "far" lies outside the radius.
        Assert.Equal(new[] { "near" }, Host.AllDeflated().Except(new[] { "torso", "head", "right arm", "left arm" }));
    }

    [Fact]
    public void EachSwitchTurnsItsJobOff()
    {
        // Turns the given switches off, runs the job, steps one frame and checks that the part
        // kept its size. The finally block turns the switches back on even when the assert fails.
        void Off(Action<EnemyIdentifier> job, string part, params ConfigEntry<bool>[] switches)
        {
            foreach (var entry in switches) entry.Value = false;
            try
            {
                job(Host.Enemy());
                Host.Frames(1);
                Assert.False(Host.Deflated(part));
            }
            finally
            {
                foreach (var entry in switches) entry.Value = true;
            }
        }

        void Tear(EnemyIdentifier eid) => eid.DestroyLimb(Host.Find("right arm"), LimbDestroyType.Normal);
        Off(Tear, "right arm", Plugin.Enabled);
        Off(Tear, "torso", Plugin.DeflateParents);
        Off(Kill, "head", Plugin.DeflateAttached);
        // The torso stays inflated only when both switches are off, so both are cleared together.
        Off(Kill, "torso", Plugin.DeflateParents, Plugin.DeflateRootTorso);
        Off(eid => eid.Splatter(), "head", Plugin.DeflateOnSplatter);
        Off(Kill, "blood", Plugin.DeflateAllGore);
        Off(Kill, "gib near", Plugin.DeflateAllGore);
    }

    [Fact]
    public void PuppetIsLeftAlone()
    {
        var eid = Host.Enemy();
        // A puppet enemy must be skipped by every path: torn limb, kill, gore and splatter.
        eid.puppet = true;
        eid.DestroyLimb(Host.Find("right arm"), LimbDestroyType.Normal);
        Kill(eid);
        Host.Frames(1);
        eid.Splatter();
        Assert.Empty(Host.AllDeflated());
    }

    [Fact]
    public void FailedDestroyLimbDeflatesNothing()
    {
        Host.Enemy();
        var foreignArm = Host.Find("right arm");
        var eid = Host.Enemy();
        // None is not a destroy type that removes a limb, and an arm taken from an earlier enemy
        // does not belong to this one, so both calls return false.
        Assert.False(eid.DestroyLimb(Host.Find("left arm"), LimbDestroyType.None));
        Assert.False(eid.DestroyLimb(foreignArm, LimbDestroyType.Normal));
        Host.Frames(1);
        Assert.Empty(Host.AllDeflated());
        // The foreign arm still has a scale of 1, which proves nothing shrank it.
        Assert.Equal(1f, foreignArm.localScale.x);
    }

    [Fact]
    public void DyingCoversEachHealthAndTheDeadFlag()
    {
        var eid = Host.Enemy();
        Assert.False(Dying.Is(null));
        Assert.False(Dying.Is(eid));
        eid.dead = true;
        Assert.True(Dying.Is(eid));
        eid.dead = false;
        eid.health = 0f;
        Assert.True(Dying.Is(eid));
        eid.health = 1f;
        // A freshly added zombie, machine or statue makes Is true until its own health is set to
        // 1. Is turns false only once every health is above zero.
        eid.zombie = eid.gameObject.AddComponent<Zombie>();
        Assert.True(Dying.Is(eid));
        eid.zombie.health = 1f;
        eid.machine = eid.gameObject.AddComponent<Machine>();
        Assert.True(Dying.Is(eid));
        eid.machine.health = 1f;
        eid.statue = eid.gameObject.AddComponent<Statue>();
        Assert.True(Dying.Is(eid));
        eid.statue.health = 1f;
        Assert.False(Dying.Is(eid));
    }

    [Fact]
    public void NearestPartStopsAtTheEnemyAndIsNullForADetachedPiece()
    {
        var eid = Host.Enemy();
        Host.Find("gore zone").gameObject.AddComponent<EnemyIdentifierIdentifier>().eid = eid;
        Assert.Equal(Host.Find("forearm"), Parts.NearestPart(eid, Host.Find("forearm")));
        // The enemy's own transform gives null, and so does a piece made with no parent.
        Assert.Null(Parts.NearestPart(eid, eid.transform));
        Assert.Null(Parts.NearestPart(eid, Host.Make("piece", null).transform));
    }

    [Fact]
    public void FindRootTorsoPrefersTheShallowestPartThenABody()
    {
        var eid = Host.Enemy();
        var torso = Host.Find("torso");
        var tail = Host.Part(eid, "tail", "Limb", eid.transform);
        torso.parent = eid.transform;
        // A torso hung straight under the enemy is the shallowest candidate. Once it is moved
        // under the tail, the tail sits at depth one and wins.
        Assert.Equal(torso, Parts.FindRootTorso(eid));
        torso.parent = tail;
        Assert.Equal(tail, Parts.FindRootTorso(eid));
    }

    [Fact]
    public void WatcherStopsAtMaxPerEnemy()
    {
        var eid = Host.Enemy();
        Plugin.MaxPerEnemy.Value = 1;
        try
        {
            eid.ProcessDeath();
            Host.Make("gib 1", eid.GetGoreZone().gibZone);
            Host.Make("gib 2", eid.GetGoreZone().gibZone);
            Host.Frames(1);
        }
        finally
        {
            // Put back to 80, the value the other tests run with.
            Plugin.MaxPerEnemy.Value = 80;
        }
        // With the cap at 1, only one of the two gibs is deflated.
        Assert.Single(Host.AllDeflated(), name => name.StartsWith("gib"));
    }

    [Fact]
    public void TransformQueuedTwiceIsDeflatedOnceWithItsFirstReason()
    {
        Host.Enemy();
        var log = new StringWriter();
        var stdout = Console.Out;
        // Console output is captured so that the verbose log line can be checked exactly.
        Console.SetOut(log);
        Plugin.Verbose.Value = true;
        try
        {
            DeferredDeflate.Queue(Host.Find("torso"), "first");
            DeferredDeflate.Queue(Host.Find("torso"), "second");
            Host.Frames(1);
        }
        finally
        {
            Plugin.Verbose.Value = false;
            Console.SetOut(stdout);
        }
        // A single line carrying the first reason shows that the second Queue of the same torso
        // was dropped.
        Assert.Equal("[Info   :Deflate On Kill] Deflated torso (first)" + Environment.NewLine, log.ToString());
    }
}
