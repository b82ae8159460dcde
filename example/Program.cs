using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using FenveRa;
using UnityEngine;

// The host's part, and no more: BepInEx starts the plug-in, the game builds its prefabs and starts
// its ZNetScene. Tests call it too, so that they and the start share one scene.
public static class Host
{
    // every resource item that PieceRecipes names
    private static readonly string[] items =
    {
        "BoneFragments", "RoundLog", "Wood", "TrollHide", "Dandelion", "Guck", "JuteRed", "Iron", "BronzeNails",
        "TrophySurtling", "FineWood", "Resin", "MeadTasty", "Ooze", "WolfHairBundle", "WolfPelt", "LeatherScraps",
        "Coal", "Bloodbag", "Stone", "Ruby", "GreydwarfEye", "LinenThread", "Raspberry", "Blueberries",
        "Cloudberry", "Crystal", "Chitin", "SharpeningStone", "Flint"
    };

    private static readonly string[] goblinPieces =
    {
        "goblin_fence", "goblin_pole", "goblin_pole_small", "goblin_roof_45d", "goblin_roof_45d_corner",
        "goblin_roof_cap", "goblin_woodwall_1m", "goblin_woodwall_2m", "goblin_woodwall_2m_ribs", "goblin_banner"
    };

    // As BepInEx does: a GameObject with the plug-in added to it, so that its Awake runs.
    public static Launch StartPlugin()
    {
        var plugin = new GameObject("BepInEx_Manager").AddComponent<Launch>();
        var info = typeof(Launch).GetCustomAttribute<BepInPlugin>();
        Console.WriteLine($"Loaded plug-in {info.Name} {info.Version}");
        return plugin;
    }

    // The game's prefabs that the plug-in looks up.
    public static List<GameObject> Prefabs()
    {
        var prefabs = new List<GameObject>();
        var hammer = Prefab(prefabs, "Hammer");
        var menu = hammer.AddComponent<PieceTable>();
        hammer.AddComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = menu;
        foreach (var name in new[] { "piece_workbench", "forge", "piece_stonecutter" })
        {
            var station = Prefab(prefabs, name);
            station.AddComponent<Piece>().m_icon = new Sprite { name = name + "_icon" };
            station.AddComponent<CraftingStation>();
            menu.m_pieces.Add(station);
        }
        var wood = Renderer(Child(Child(Prefab(prefabs, "woodiron_beam"), "New"), "high"), "Game/Piece", "woodiron_beam");
        wood.SetFloat("_Glossiness", 0.2f);
        var banner = Renderer(Child(Prefab(prefabs, "piece_banner02"), "default"), "Game/Cloth", "banner02");
        banner.SetFloat("_Cutoff", 0.1f);
        foreach (var name in items)
        {
            Prefab(prefabs, name).AddComponent<ItemDrop>();
        }
        foreach (var name in goblinPieces)
        {
            Prefab(prefabs, name);
        }
        return prefabs;
    }

    // As the game does: a ZNetScene on an inactive GameObject, its prefabs set, then activated so
    // that its Awake, and the plug-in's patch before it, runs.
    public static ZNetScene StartScene(List<GameObject> prefabs)
    {
        var gameObject = new GameObject("_NetScene");
        gameObject.SetActive(false);
        var scene = gameObject.AddComponent<ZNetScene>();
        scene.m_prefabs = prefabs;
        gameObject.SetActive(true);
        return scene;
    }

    public static PieceTable Menu(List<GameObject> prefabs)
    {
        return prefabs.Find(x => x.name == "Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
    }

    private static GameObject Prefab(List<GameObject> prefabs, string name)
    {
        var prefab = new GameObject(name);
        prefabs.Add(prefab);
        return prefab;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    // A game shader with its own texture and normal map.
    private static Material Renderer(GameObject gameObject, string shader, string texture)
    {
        var material = new Material(new Shader(shader)) { mainTexture = new Texture { name = texture } };
        material.SetTexture("_BumpMap", new Texture { name = texture + "_normal" });
        gameObject.AddComponent<Renderer>().material = material;
        return material;
    }
}

public static class Program
{
    public static void Main()
    {
        var plugin = Host.StartPlugin();
        var prefabs = Host.Prefabs();
        var count = prefabs.Count;
        var scene = Host.StartScene(prefabs);
        Console.WriteLine($"Scene start added {scene.m_prefabs.Count - count} prefabs");

        Console.WriteLine("Hammer's build menu:");
        foreach (var prefab in Host.Menu(prefabs).m_pieces)
        {
            var piece = prefab.GetComponent<Piece>();
            var station = piece.m_craftingStation == null ? "none" : piece.m_craftingStation.gameObject.name;
            var costs = piece.m_resources.Select(x => $"{x.m_resItem.gameObject.name} {x.m_amount} (+{x.m_amountPerLevel}/level)");
            Console.WriteLine($"  {prefab.name}, station {station}, cost: {string.Join(", ", costs)}");
            foreach (var renderer in prefab.transform.GetComponentsInChildren<Renderer>(true))
            {
                Console.WriteLine($"    renderer {renderer.gameObject.name}: shader {renderer.material.shader.name}, texture {renderer.material.mainTexture.name}, normal map {renderer.material.GetTexture("_BumpMap")?.name ?? "none"}");
            }
        }

        // As the game does when it quits.
        UnityEngine.Object.Destroy(plugin);
        var later = Host.Prefabs();
        count = later.Count;
        Console.WriteLine($"After unload, a scene start added {Host.StartScene(later).m_prefabs.Count - count} prefabs");
    }
}
