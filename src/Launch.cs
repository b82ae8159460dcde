/*
 * A BepInEx plugin that loads one or more embedded asset bundles, takes a fixed list of prefabs
 * out of each, and then applies its Harmony patches. The static prefabs list is shared state: it
 * is filled during Awake and read later by the ZNetScene.Awake prefix. That prefix runs before the
 * game's own method. While itemsLoaded is false, it builds recipes through PieceRecipes and copies
 * shaders from existing game pieces onto the new prefabs. It also adds them to the Hammer's build
 * table and turns a set of existing prefabs into buildable pieces. On every run it appends the
 * loaded prefabs to the scene's prefab list.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;


namespace FenveRa
{
    /// <summary>
    /// BepInEx reads the plugin identity from these constants. The GUID also keys the Harmony
    /// instance and the UnpatchAll call, so changing it changes which patches are removed on
    /// destroy.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Launch : BaseUnityPlugin
    {
        // plugin info
        public const string PluginGUID = "brivovel.beldevio.FenveRa";
        public const string PluginName = "FenveRa";
        public const string PluginVersion = "1.0.1";

        // load all bundles and prefabs
        private static AssetBundle assetBundle;
        /// <summary>
        /// Filled by LoadPrefabs in bundle order, one entry per name in prefabNames for each
        /// bundle. With the single bundle listed this gives 34 prefabs.
        /// </summary>
        static List<GameObject> prefabs = new List<GameObject>();
        /// <summary>
        /// Read by the ZNetScene.Awake prefix. While it is false, each call of that prefix repeats
        /// the recipe, shader and build-menu setup.
        /// </summary>
        public static bool itemsLoaded = false;
        private void Awake()
        {
            // Bundles are loaded before PatchAll, so the prefabs list is already full by the time
            // any patched ZNetScene.Awake can run.
            init();
        }
        private void init()
        {
            LoadAllAssetBundles();
            harmony.PatchAll();
        }
        private void OnDestroy()
        {
            // Passing the GUID removes only the patches registered under this plugin's Harmony id.
            harmony.UnpatchAll(PluginGUID);
        }

        // initializes harmony
        private readonly Harmony harmony = new Harmony(PluginGUID);

        /// <summary>
        /// Each name is matched against the end of an embedded manifest resource name, not loaded
        /// from disk.
        /// </summary>
        private static readonly string[] bundleNames =
        {
            "fenvera"
        };

        // prefabs names
        private static readonly string[] prefabNames =
        {
            "bone_pile",
            "core_wood_bed",
            "core_wood_wall_3",
            "core_wood_wall_5",
            "guck_pile",
            "HangingJute",
            "lamp",
            "mead_jug",
            "ooze_pile",
            "rug_fenring",
            "rug_vigvisir",
            "rug_troll",
            "side_wall_decor",
            "StatueOdin",
            "StatueRaven",
            "StatueThor",
            "StatueWood",
            "wood_iron_log_beam4",
            "wood_iron_log_pole4",
            "wood_pole4",
            "bwoodiron_beam_26",
            "bwoodiron_beam_45",
            "vigvisir_floor",
            "piece_bannerLong",
            "piece_banner_b_purple",
            "piece_banner_b_torn",
            "piece_banner_b_yellow",
            "rune_floor",
            "chitin_wall_spikes",
            "bridge_end",
            "bridge_floor",
            "decr_wall_half",
            "wood_pillar4",
            "wood_pillar2"
        };

        // load all bundles
        public static void LoadAllAssetBundles()
        {
            // The static assetBundle field is overwritten on each pass, so after the loop it holds
            // only the last bundle loaded.
            foreach (var name in bundleNames)
            {
                assetBundle = GetAssetBundleFromResources(name);
                LoadPrefabs(assetBundle);
            }
        }

        // load assetbundles from Resources
        public static AssetBundle GetAssetBundleFromResources(string filename)
        {
            var execAssembly = Assembly.GetExecutingAssembly();

            // Single throws if no resource name ends with the filename, or if more than one does.
            // The match is case-sensitive.
            var resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(filename));

            using (var stream = execAssembly.GetManifestResourceStream(resourceName))
            {
                return AssetBundle.LoadFromStream(stream);
            }
        }

        // load all prefabs from bundles
        private static void LoadPrefabs(AssetBundle assetBundle)
        {
            foreach (var name in prefabNames)
            {
                // The asset path is a fixed folder plus the name plus ".prefab": "lamp" becomes
                // "Assets/CustomItems/FenveRa/Pieces/lamp.prefab". If that asset is absent,
                // LoadAsset returns null and the next line throws, which stops loading the
                // remaining names.
                var item = assetBundle.LoadAsset<GameObject>("Assets/CustomItems/FenveRa/Pieces/" + name + ".prefab");
                item.SetActive(true);
                prefabs.Add(item);
            }

        }

        // check if prefab exists in a list
        public static bool doesPrefabExist(GameObject prefab, List<GameObject> list)
        {
            // Matches by name only. A different object with the same name counts as present, so
            // adding a duplicate-named prefab is skipped.
            return list.Find(x => x.name == prefab.name) != null;
        }
        public static bool doesPrefabExistInBuild(GameObject prefab, List<GameObject> list)
        {
            return list.Find(x => x.name == prefab.name) != null;
        }

        // ------------------------------------- BANNER SHADERS ------------------------------------------
        // fix shader on the specified object from a given piece
        public static void editPieceShader(GameObject piece, GameObject original, bool isSpecific = false)
        {
            // get original shader from another piece
            Transform transform = original.transform.Find("New");
            // Requires original to have a child "New" that itself has a child "high" with a
            // Renderer; otherwise this throws.
            Renderer renderer = transform.Find("high").GetComponent<Renderer>();
            // Reading Renderer.material gives that renderer its own material instance, so the
            // edits below change only these objects and not a shared material asset.
            Shader shader = renderer.material.shader;
            if (!isSpecific)
            {
                // check all objects of the banner
                var objects = piece.transform.GetComponentsInChildren<Renderer>(true);
                // Swaps only the shader. Each renderer's main texture is read first and assigned
                // again after the swap so the piece keeps its own texture under the new shader.
                // Passing true includes inactive children.
                foreach (Renderer obj in objects)
                {
                    var texture = obj.material.mainTexture;
                    obj.material.shader = shader;
                    obj.material.mainTexture = texture;
                }
            }
            else
            {
                // check all objects of the banner
                var objects = piece.transform.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer obj in objects)
                {
                    var texture = obj.material.mainTexture;
                    // The isSpecific path copies every property of the source material, including
                    // colors and other textures, onto the piece. Only the main texture is restored
                    // afterwards.
                    obj.material.CopyPropertiesFromMaterial(renderer.material);
                    obj.material.mainTexture = texture;
                }
            }

        }
        // fix shader on the specified object from a given piece (for long banner only)
        public static void editLongBannerShader(GameObject original, GameObject banner)
        {
            // get original shader from another piece
            Transform transform = original.transform.Find("default");
            // The source piece must have a direct child named "default" carrying a Renderer.
            Renderer renderer = transform.GetComponent<Renderer>();
            Shader shader = renderer.material.shader;
            // check all objects of the banner
            Transform obj = banner.transform.Find("new");
            // Looks under the child "new" and, without the includeInactive flag, updates only
            // renderers on active objects, unlike editPieceShader.
            var objects = obj.GetComponentsInChildren<Renderer>();
            foreach (Renderer segment in objects)
            {
                var texture = segment.material.mainTexture;
                // The bump map is saved and restored along with the main texture, so both survive
                // the shader change.
                var bumpmap = segment.material.GetTexture("_BumpMap");
                segment.material.shader = shader;
                segment.material.mainTexture = texture;
                segment.material.SetTexture("_BumpMap", bumpmap);
            }
        }
        // fix shader on the specified object from a given piece (same banner only)
        public static void editBannerShader(GameObject original, GameObject banner)
        {
            // get original shader from another piece
            Transform transform = original.transform.Find("default");
            Renderer renderer = transform.GetComponent<Renderer>();
            Shader shader = renderer.material.shader;
            // check all objects of the banner
            Transform banner_obj = banner.transform.Find("default");
            // Only the one renderer on the banner's "default" child is edited; its other children
            // are left alone.
            Renderer rend = banner_obj.GetComponent<Renderer>();

            var texture = rend.material.mainTexture;
            var bumpmap = rend.material.GetTexture("_BumpMap");
            rend.material.shader = shader;
            rend.material.mainTexture = texture;
            rend.material.SetTexture("_BumpMap", bumpmap);
            // With an alpha-cutoff shader, pixels whose alpha is below 0.5 are discarded, so a
            // texel with alpha 0.3 is not drawn.
            rend.material.SetFloat("_Cutoff", 0.5f);
        }

        // add pieces to the given build menu
        public static void addGoblinPieces(string[] names, ZNetScene zNetScene, PieceTable pieceTable)
        {
            // The forge's Piece is used only as the icon source. If no prefab is named "forge",
            // the next line throws.
            var prefab = zNetScene.m_prefabs.Find(x => x.name == "forge");
            var template = prefab.GetComponent<Piece>();
            foreach (string name in names)
            {
                var mod = zNetScene.m_prefabs.Find(x => x.name == name);
                // A name with no matching prefab is skipped without a message.
                if (mod != null)
                {
                    // AddComponent attaches a new Piece on every call, whether or not the prefab
                    // already has one. The piece name is the raw prefab name.
                    var piece = mod.AddComponent<Piece>();
                    piece.m_name = name;
                    piece.m_icon = template.m_icon;

                    piece.m_canBeRemoved = true;
                    piece.m_category = Piece.PieceCategory.Building;

                    // The name check keeps the build table from holding the same piece twice when
                    // this runs on a later scene load.
                    if (!doesPrefabExistInBuild(mod, pieceTable.m_pieces))
                    {
                        pieceTable.m_pieces.Add(mod);
                    }
                }
            }
        }

        // awake
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static class ZNetScene_Awake_Patch
        {
            /// <summary>
            /// As a prefix this runs before the game's ZNetScene.Awake, so the prefabs appended
            /// below are already in m_prefabs when the original method runs.
            /// </summary>
            public static void Prefix(ZNetScene __instance)
            {
                if (__instance == null)
                {
                    return;
                }
                // The Hammer's shared item data holds the PieceTable behind its build menu. If
                // "Hammer" is absent, the following lines throw.
                var hammer = __instance.m_prefabs.Find(x => x.name == "Hammer");
                var component = hammer.GetComponent<ItemDrop>();
                var pieces = component.m_itemData.m_shared.m_buildPieces;

                // BANNER POINTER LIST ARRAYS
                var bannerPointers = new string[]
       {
                    "piece_banner_b_purple",
                    "piece_banner_b_torn",
                    "piece_banner_b_yellow",
                    "HangingJute"
       };
                // These lists are matched against loaded prefab names, so a listed name that is
                // not among them matches nothing. A name in several lists gets each matching edit
                // in the order the checks appear below.
                var piecePointers = new string[]
       {
                    "wood_iron_log_pole4",
                    "wood_pole4",
                    "wood_iron_log_beam4",
                    "core_wood_wall_2",
                    "core_wood_wall_4",
                    "core_wood_bed",
                    "side_wall_decor",
                    "vigvisir_floor",
                    "ladder_iron_8m",
                    "ladder_wood_2m",
                    "ladder_wood_4m",
                    "core_wood_bed",
                    "mead_jug",
                    "decr_wall_half",
                    "wood_pillar4",
                    "wood_pillar2",
                    "chitin_wall_spikes"
       };
                // These beams take the full material copy (isSpecific) rather than a shader swap.
                var specificPiecePointers = new string[]
                {
                    "bwoodiron_beam_26",
                    "bwoodiron_beam_45"
                };
                // These names refer to prefabs already in the scene's list, not to loaded ones;
                // addGoblinPieces makes them buildable.
                var goblinPiecePointers = new string[]
                {
                    "goblin_fence",
                    "goblin_pole",
                    "goblin_pole_small",
                    "goblin_roof_45d",
                    "goblin_roof_45d_corner",
                    "goblin_roof_cap",
                    "goblin_woodwall_1m",
                    "goblin_woodwall_2m",
                    "goblin_woodwall_2m_ribs",
                    "goblin_banner"
                };

                if (!itemsLoaded)
                {
                    var wood = __instance.m_prefabs.Find(x => x.name == "woodiron_beam");
                    var banner = __instance.m_prefabs.Find(x => x.name == "piece_banner02");
                    // A missing wood piece only logs a warning here. It throws later in
                    // editPieceShader once a matching piece is processed. The banner source is not
                    // checked.
                    if (wood == null)
                    {
                        Debug.LogWarning("wood piece not found!");
                    }

                    var recipes = new PieceRecipes();
                    // Sets the station, enabled flag and requirements on each loaded prefab's
                    // Piece component before the shader and build-table steps below.
                    recipes.createRecipes(__instance.m_prefabs, prefabs);

                    foreach (var piece in prefabs)
                    {
                        if (bannerPointers.Contains(piece.name))
                        {
                            editBannerShader(banner, piece);
                        }
                        if (piecePointers.Contains(piece.name))
                        {
                            editPieceShader(piece, wood);
                        }
                        if (specificPiecePointers.Contains(piece.name))
                        {
                            editPieceShader(piece, wood, true);
                        }
                        if (piece.name == "piece_bannerLong")
                        {
                            editLongBannerShader(banner, piece);
                        }
                        // The name check keeps repeated runs from adding the same piece to the
                        // Hammer table again.
                        if (!doesPrefabExistInBuild(piece, pieces.m_pieces))
                        {
                            pieces.m_pieces.Add(piece);
                        }
                    }
                    addGoblinPieces(goblinPiecePointers, __instance, pieces);
                }

                // This loop sits outside the itemsLoaded check and does no name check, so each
                // call appends all loaded prefabs to m_prefabs. Two calls with 34 prefabs add 68
                // entries.
                foreach (var piece in prefabs)
                {
                    __instance.m_prefabs.Add(piece);
                }
            }
        }
    }
}
