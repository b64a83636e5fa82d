using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The host's part: builds what the game would have in a scene and runs its frames.
public static class Host
{
    // Every object made since the last enemy was built.
    public static readonly List<GameObject> Made = new List<GameObject>();

    public static GameObject Make(string name, Transform parent, Vector3 position = default)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = position;
        Made.Add(go);
        return go;
    }

    // A fresh enemy in a gore zone: torso (Body) > head (Head), right arm (Limb) and
    // left arm > forearm (Limb, both with joints) > hand (EndLimb).
    public static EnemyIdentifier Enemy()
    {
        Made.Clear();
        var zone = Make("gore zone", null).AddComponent<GoreZone>();
        zone.goreZone = Make("goreZone", zone.transform).transform;
        zone.gibZone = Make("gibZone", zone.transform).transform;
        var eid = Make("enemy", zone.transform).AddComponent<EnemyIdentifier>();
        eid.health = 10f;

        var torso = Part(eid, "torso", "Body", eid.transform);
        Part(eid, "head", "Head", torso);
        Part(eid, "right arm", "Limb", torso);
        Part(eid, "hand", "EndLimb", Part(eid, "forearm", "Limb", Part(eid, "left arm", "Limb", torso, true), true));
        return eid;
    }

    // A part of the enemy: it carries an EnemyIdentifierIdentifier pointing at it.
    public static Transform Part(EnemyIdentifier eid, string name, string tag, Transform parent, bool joint = false)
    {
        var go = Make(name, parent);
        go.tag = tag;
        go.AddComponent<EnemyIdentifierIdentifier>().eid = eid;
        if (joint) go.AddComponent<CharacterJoint>();
        return go.transform;
    }

    public static Transform Find(string name) => Made.First(go => go.name == name).transform;

    public static bool Deflated(string name) => Find(name).localScale.sqrMagnitude == 0f;

    public static IEnumerable<string> AllDeflated() => Made.Select(go => go.name).Where(Deflated);

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) MonoBehaviour.RunFrame();
    }
}
