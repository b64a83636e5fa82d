// Stand-in for the game's classes that the plug-in patches and reads: enemies, their parts,
// gore and gore zones. Each called method does the plain work its callers expect.
using System.Linq;
using UnityEngine;

public enum LimbDestroyType { None, Normal, Gib }

public class EnemyIdentifier : MonoBehaviour
{
    public bool dead;
    public float health;
    public bool puppet;
    public Zombie zombie;
    public Machine machine;
    public Statue statue;
    private EnemyIdentifierIdentifier[] limbs;

    public void ProcessDeath() => dead = true;

    // Tears the limb off its parent; false for None or for a limb that is not a part of this enemy.
    public bool DestroyLimb(Transform limb, LimbDestroyType type)
    {
        var id = limb.GetComponent<EnemyIdentifierIdentifier>();
        if (type == LimbDestroyType.None || id == null || id.eid != this) return false;
        limb.parent = null;
        return true;
    }

    // Every part of this enemy comes off it.
    public void Splatter()
    {
        limbs = GetComponentsInChildren<EnemyIdentifierIdentifier>(true).Where(id => id.eid == this).ToArray();
        foreach (var id in limbs)
            if (id.transform != transform) id.transform.parent = null;
    }

    public GoreZone GetGoreZone() => GetComponentInParent<GoreZone>();
}

public class EnemyIdentifierIdentifier : MonoBehaviour
{
    public EnemyIdentifier eid;
}

public class Zombie : MonoBehaviour
{
    public float health;
}

public class Machine : MonoBehaviour
{
    public float health;
}

public class Statue : MonoBehaviour
{
    public float health;
}

public class BloodsplatterManager : MonoBehaviour
{
    // A new gore object at the enemy's position, under its gore zone when it has one.
    public GameObject GetGore(string name, EnemyIdentifier eid)
    {
        var gore = new GameObject(name);
        gore.transform.position = eid.transform.position;
        var zone = eid.GetGoreZone();
        if (zone) gore.transform.parent = zone.goreZone;
        return gore;
    }
}

public class GoreZone : MonoBehaviour
{
    public Transform goreZone;
    public Transform gibZone;
}
