/*
 * Each scene gets a new enemy from Host, then triggers a torn limb, a gibbed limb, a kill with
 * blood and two gibs, or a splatter. It steps frames so deferred work runs, then prints what
 * Host.AllDeflated reports.
 */
using System;
using DeflateOnKill;
using UnityEngine;

// Loads the plug-in as the loader does, then plays the game's part in four scenes.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
var splatters = new GameObject("BloodsplatterManager").AddComponent<BloodsplatterManager>();

void Show(string scene) => Console.WriteLine($"{scene}: deflated {string.Join(", ", Host.AllDeflated())}");

var eid = Host.Enemy();
eid.DestroyLimb(Host.Find("right arm"), LimbDestroyType.Normal);
// One frame must pass before printing, because the torn limb's parent is deflated only when a
// frame ends.
Host.Frames(1);
Show("limb torn off");

eid = Host.Enemy();
eid.DestroyLimb(Host.Find("left arm"), LimbDestroyType.Gib);
Host.Frames(1);
Show("limb gibbed");

eid = Host.Enemy();
eid.health = 0f;
Host.Made.Add(splatters.GetGore("blood", eid));
eid.ProcessDeath();
Host.Frames(1);
var zone = eid.GetGoreZone();
Host.Make("gib near", zone.gibZone, new Vector3(3f, 0f, 0f));
Host.Frames(1);
Host.Make("gib far", zone.goreZone, new Vector3(100f, 0f, 0f));
Host.Frames(1);
Show("kill");

eid = Host.Enemy();
eid.Splatter();
Host.Frames(1);
Show("splatter");
