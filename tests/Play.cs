/*
 * Helpers for the job and rule tests. Load clears the host, restores every public static
 * UpgradeData field of GameStatsManager to the value captured on the first Load, seeds Unity's
 * random generator, builds the scene and advances one step through Program.Hold. The other members
 * forward input to Program, find scene objects by name, and reach non-public fields by reflection.
 * The assembly attribute runs the tests one at a time, because they all share the static managers
 * and the single host.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the example's scene into a fresh engine and plays it as the start does.
static class Play
{
    public static void Load(int seed = 1)
    {
        Host.Clear();
        foreach (FieldInfo f in typeof(GameStatsManager).GetFields(BindingFlags.Static | BindingFlags.Public))
        {
            if (f.FieldType != typeof(GameStatsManager.UpgradeData)) continue;
            // The first Load stores a copy of each field's value before any test changes it; each
            // Load then assigns a fresh copy, so changes a test makes to the object don't reach
            // the stored one.
            if (!Upgrades.ContainsKey(f)) Upgrades[f] = Copy(f.GetValue(null));
            f.SetValue(null, Copy(Upgrades[f])); // upgrades back to their start
        }
        UnityEngine.Random.InitState(seed);
        GameScene.Build();
        Program.Hold("-", 1);
    }

    private static readonly Dictionary<FieldInfo, object> Upgrades = new Dictionary<FieldInfo, object>();

    private static object Copy(object o)
    {
        // MemberwiseClone is protected on object, so it is invoked by reflection; the copy is
        // shallow.
        return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
    }

    // Starts a run from the shop and lets the player land.
    public static void Run()
    {
        Program.Click("Start");
        Keys("-", 40);
    }

    public static void Keys(string keys, int frames) { Program.Hold(keys, frames); }

    public static PlayerControl Player { get { return GameManager.Instance.player; } }

    public static Vector3 At(Component c) { return c.transform.position; }

    public static T Get<T>(object target, string field)
    {
        // Walks from the runtime type up through its base types using DeclaredOnly, so fields
        // declared on a base class are found too; returns default(T) when no type has the field,
        // and the cast throws if the value isn't a T.
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        return default;
    }

    public static string Text(string name)
    {
        return GameScene.Root.GetComponentsInChildren<Text>().First(t => t.name == name).text;
    }

    public static bool Visible(string group)
    {
        // First throws when no group has that name; a group counts as visible only above half
        // opacity.
        return GameScene.Root.GetComponentsInChildren<CanvasGroup>().First(g => g.name == group).alpha > 0.5f;
    }

    public static bool Interactable(string button)
    {
        return GameScene.Root.GetComponentsInChildren<Button>().First(b => b.name == button).interactable;
    }

    public static bool Played(string clip)
    {
        return AudioManager.Instance.GetComponent<AudioSource>().played.Any(c => c.name == clip);
    }

    public static GameObject Spawn(GameObject prefab, float x, float y)
    {
        // Spawned objects are parented under EntityContainer, so Entities<T> finds them.
        return Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity, GameManager.Instance.EntityContainer.transform);
    }

    public static T[] Entities<T>() { return GameManager.Instance.EntityContainer.GetComponentsInChildren<T>(); }

    public static Tile TileAt(float x, float y)
    {
        // Searches every Tile under the parent of whichever WorldChunk is found and matches within
        // 0.1 units of (x, y, 0); returns null if no tile matches, and throws if no chunk exists.
        return Object.FindObjectOfType<WorldChunk>().transform.parent.GetComponentsInChildren<Tile>()
            .FirstOrDefault(t => Vector3.Distance(At(t), new Vector3(x, y, 0)) < 0.1f);
    }
}
