using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using FenveRa;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The plug-in's prefab list is static and its patch global: one plug-in, started as the start
// command starts it, serves these tests one after another.
[CollectionDefinition("plug-in", DisableParallelization = true)]
public class PluginCollection : ICollectionFixture<PluginFixture>
{
}

/// <summary>
/// Built once for the collection, so by the first test the bundle prefabs are already in Launch's
/// static list and the prefix is in place.
/// </summary>
public class PluginFixture
{
    public readonly Launch plugin = Host.StartPlugin();
}

[Collection("plug-in")]
public class PluginTests
{
    private readonly PluginFixture fixture;

    public PluginTests(PluginFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Reads a private static field of Launch by reflection; a wrong name makes GetField return
    /// null, which gives a NullReferenceException here.
    /// </summary>
    private static object Field(string name)
    {
        return typeof(Launch).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    /// <summary>
    /// Transform.Find searches only direct children, so child must be one level below the prefab;
    /// deeper paths chain Find, as the wood lookup does.
    /// </summary>
    private static Renderer Renderer(List<GameObject> prefabs, string name, string child)
    {
        return prefabs.Find(x => x.name == name).transform.Find(child).GetComponent<Renderer>();
    }

    /// <summary>
    /// Flattens a requirement to item, amount, per-level amount and recover, e.g. "BoneFragments 50
    /// 0 True", so requirement arrays compare in order with Assert.Equal.
    /// </summary>
    private static string Describe(Piece.Requirement req)
    {
        return $"{req.m_resItem.gameObject.name} {req.m_amount} {req.m_amountPerLevel} {req.m_recover}";
    }

    [Fact]
    public void StartLoadsTheBundlePrefabsActiveAndPatchesTheSceneStart()
    {
        var prefabs = (List<GameObject>)Field("prefabs");

        // The loaded list matches prefabNames one for one and in order.
        Assert.Equal((string[])Field("prefabNames"), prefabs.Select(x => x.name));
        Assert.All(prefabs, x => Assert.True(x.activeSelf));
        var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(ZNetScene), "Awake"));
        Assert.Contains(patches.Prefixes, x => x.owner == Launch.PluginGUID);
        Assert.Equal(Launch.PluginGUID, typeof(Launch).GetCustomAttribute<BepInPlugin>().GUID);
    }

    [Fact]
    public void SceneStartAddsThePiecesToThePrefabsEachTimeAndToTheMenuOnce()
    {
        var prefabs = Host.Prefabs();
        var count = prefabs.Count;
        var menu = Host.Menu(prefabs).m_pieces;

        Host.StartScene(prefabs);
        var pieces = prefabs.Skip(count).ToList();
        var menuCount = menu.Count;
        // A second start on the same list appends the 34 pieces again, giving count + 2 × 34 =
        // count + 68, while the menu keeps its size and holds each piece name once.
        Host.StartScene(prefabs);

        Assert.Equal(34, pieces.Count);
        Assert.Equal(count + 68, prefabs.Count);
        Assert.Equal(menuCount, menu.Count);
        Assert.All(pieces, piece => Assert.Single(menu, x => x.name == piece.name));
    }

    [Fact]
    public void SceneStartGivesEachPieceItsStationAndRequirements()
    {
        var prefabs = Host.Prefabs();
        Host.StartScene(prefabs);
        Piece PieceOf(string name) => prefabs.Find(x => x.name == name).GetComponent<Piece>();
        CraftingStation StationOf(string name) => prefabs.Find(x => x.name == name).GetComponent<CraftingStation>();

        // Assert.Same checks identity: each station is the very CraftingStation component of the
        // station prefab in this list, and StatueOdin's Ruby requirement is the Ruby prefab's
        // ItemDrop.
        Assert.Same(StationOf("piece_workbench"), PieceOf("bone_pile").m_craftingStation);
        Assert.Same(StationOf("forge"), PieceOf("lamp").m_craftingStation);
        Assert.Same(StationOf("piece_stonecutter"), PieceOf("StatueOdin").m_craftingStation);
        Assert.Equal(new[] { "BoneFragments 50 0 True" }, PieceOf("bone_pile").m_resources.Select(Describe));
        Assert.Equal(new[] { "TrophySurtling 1 2 True", "Iron 2 0 True", "FineWood 2 0 True", "Resin 10 0 True" },
            PieceOf("lamp").m_resources.Select(Describe));
        Assert.Same(prefabs.Find(x => x.name == "Ruby").GetComponent<ItemDrop>(), PieceOf("StatueOdin").m_resources[1].m_resItem);
    }

    [Fact]
    public void SceneStartMakesTheGoblinPrefabsPiecesOfTheMenu()
    {
        var prefabs = Host.Prefabs();
        // With goblin_banner gone, 9 of Host's 10 goblin prefabs remain; the start still
        // completes, and no menu entry takes that name.
        prefabs.RemoveAll(x => x.name == "goblin_banner");
        Host.StartScene(prefabs);
        var menu = Host.Menu(prefabs).m_pieces;
        var icon = prefabs.Find(x => x.name == "forge").GetComponent<Piece>().m_icon;
        var goblins = prefabs.FindAll(x => x.name.StartsWith("goblin_"));

        Assert.Equal(9, goblins.Count);
        Assert.All(goblins, goblin =>
        {
            var piece = goblin.GetComponent<Piece>();
            Assert.Equal(goblin.name, piece.m_name);
            Assert.Same(icon, piece.m_icon);
            Assert.True(piece.m_canBeRemoved);
            Assert.Equal(Piece.PieceCategory.Building, piece.m_category);
            Assert.Single(menu, x => x == goblin);
        });
        Assert.DoesNotContain(menu, x => x.name == "goblin_banner");
    }

    [Fact]
    public void SceneStartMendsTheShaders()
    {
        var prefabs = Host.Prefabs();
        var bannerNormal = new Texture();
        var bundle = (List<GameObject>)Field("prefabs");
        // Set on the bundle's copy before the start; it must show up on the scene's banner
        // afterwards.
        Renderer(bundle, "piece_banner_b_purple", "default").material.SetTexture("_BumpMap", bannerNormal);
        Host.StartScene(prefabs);
        var wood = prefabs.Find(x => x.name == "woodiron_beam").transform.Find("New").Find("high").GetComponent<Renderer>().material;

        var banner = Renderer(prefabs, "piece_banner_b_purple", "default").material;
        // The banner takes banner02's shader but keeps its own texture, its normal map and a
        // _Cutoff of 0.5 rather than banner02's 0.1.
        Assert.Same(Renderer(prefabs, "piece_banner02", "default").material.shader, banner.shader);
        Assert.Equal("piece_banner_b_purple/default", banner.mainTexture.name);
        Assert.Same(bannerNormal, banner.GetTexture("_BumpMap"));
        Assert.Equal(0.5f, banner.GetFloat("_Cutoff"));
        // wood_pole4 gets only woodiron_beam's shader; bwoodiron_beam_26 also gets its normal map
        // and _Glossiness of 0.2, and both keep their own main texture.
        var pole = prefabs.Find(x => x.name == "wood_pole4").GetComponent<Renderer>().material;
        Assert.Same(wood.shader, pole.shader);
        Assert.Equal("wood_pole4", pole.mainTexture.name);
        var beam = prefabs.Find(x => x.name == "bwoodiron_beam_26").GetComponent<Renderer>().material;
        Assert.Same(wood.GetTexture("_BumpMap"), beam.GetTexture("_BumpMap"));
        Assert.Equal(wood.GetFloat("_Glossiness"), beam.GetFloat("_Glossiness"));
        Assert.Equal("bwoodiron_beam_26", beam.mainTexture.name);
        var longBanner = prefabs.Find(x => x.name == "piece_bannerLong").transform.Find("new").GetComponentsInChildren<Renderer>();
        Assert.Equal(2, longBanner.Length);
        Assert.All(longBanner, x => Assert.Same(banner.shader, x.material.shader));
    }

    /// <summary>
    /// The child is made inactive before the Renderer is added, so GetComponentsInChildren reaches
    /// it only with includeInactive set.
    /// </summary>
    private static Material HiddenRenderer(GameObject parent)
    {
        var child = new GameObject("hidden");
        child.transform.parent = parent.transform;
        child.SetActive(false);
        return child.AddComponent<Renderer>().material = new Material(new Shader("Standard"));
    }

    [Fact]
    public void PieceShaderReachesInactiveRenderersAndLongBannerShaderDoesNot()
    {
        var prefabs = Host.Prefabs();
        var piece = new GameObject("piece");
        var pieceMaterial = HiddenRenderer(piece);
        var longBanner = new GameObject("piece_bannerLong");
        var bannerMaterial = HiddenRenderer(new GameObject("new") { transform = { parent = longBanner.transform } });

        // The two take their prefabs in opposite order, target then wood source but banner source
        // then target; the hidden renderer under piece changes, the one under new does not.
        Launch.editPieceShader(piece, prefabs.Find(x => x.name == "woodiron_beam"));
        Launch.editLongBannerShader(prefabs.Find(x => x.name == "piece_banner02"), longBanner);

        Assert.Equal("Game/Piece", pieceMaterial.shader.name);
        Assert.Equal("Standard", bannerMaterial.shader.name);
    }

    [Fact]
    public void AMissingWoodPieceIsLoggedAsAWarning()
    {
        var prefabs = Host.Prefabs();
        prefabs.RemoveAll(x => x.name == "woodiron_beam");
        // Debug.LogWarning writes "Warning: " plus the message to the console, so Console.Out is
        // captured, and it is put back in finally since the start is expected to throw.
        var output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Assert.ThrowsAny<Exception>(() => Host.StartScene(prefabs));
        }
        finally
        {
            Console.SetOut(output);
        }

        Assert.Contains("Warning: wood piece not found!", log.ToString());
    }

    [Fact]
    public void AfterUnloadASceneStartAddsNoPiece()
    {
        var prefabs = Host.Prefabs();
        var count = prefabs.Count;
        // Destroying the plug-in sends it OnDestroy; after that the start adds no prefab and the
        // menu keeps only Host's three stations. PatchAll under the plug-in's id then restores the
        // prefix for the tests that follow.
        UnityEngine.Object.Destroy(fixture.plugin);
        try
        {
            Host.StartScene(prefabs);
        }
        finally
        {
            new Harmony(Launch.PluginGUID).PatchAll(typeof(Launch).Assembly);
        }

        Assert.Equal(count, prefabs.Count);
        Assert.Equal(3, Host.Menu(prefabs).m_pieces.Count);
    }
}
