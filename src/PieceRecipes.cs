/*
 * Gives each newly loaded build piece its crafting station and resource cost. createRecipes stores
 * the scene's prefab list, collects the Hammer build pieces that carry a CraftingStation, and then
 * handles each new piece in turn. For each one it clears the station, enables the piece, and asks
 * createResources for requirements. createResources picks a station and resources by the piece's
 * GameObject name, and createReq resolves each resource name to an ItemDrop in the stored list.
 * The helpers rely on fields set by createRecipes, so they work only after it has started.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FenveRa
{
    /// <summary>
    /// Holds the lists from one createRecipes call. A new instance is made for each call from the
    /// ZNetScene.Awake prefix.
    /// </summary>
    public class PieceRecipes
    {
        // pieces list
        private List<GameObject> pieces;
        /// <summary>
        /// The full scene prefab list, searched by exact name to find the ItemDrop of each
        /// resource.
        /// </summary>
        private List<GameObject> items;
        /// <summary>
        /// Hammer build pieces that have a CraftingStation; getTable searches only this list.
        /// </summary>
        private List<GameObject> tables;

        // the recipe list
        public List<Recipe> recipes;

        // add new items (called when the Awake way is run)
        public void createRecipes(List<GameObject> items, List<GameObject> newPieces)
        {
            // set local stuff
            this.items = items;
            // If no prefab is named "Hammer", or it lacks an ItemDrop, this throws before any
            // piece is processed.
            this.pieces = items.Find(x => x.name == "Hammer")
                .GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces;

            // prepare variables
            var recipes = new List<Recipe>();
            // A station such as "forge" is found only if it is itself a Hammer build piece.
            // Otherwise getTable returns null for it.
            this.tables = this.pieces.FindAll(x => x.GetComponent<CraftingStation>() != null);

            foreach (var piece in newPieces)
            {
                var p = piece.GetComponent<Piece>();
                // The station is cleared before createResources, so a piece whose name has no case
                // ends with no station at all.
                p.m_craftingStation = null;
                p.m_enabled = true;
                // A name with no switch case gets an empty array, so that piece lists no
                // resources.
                p.m_resources = createResources(p);

            }
        }
        // get a crafting station
        private CraftingStation getTable(string name)
        {
            // Returns null when no collected station has this exact name, which leaves the piece
            // with no station requirement.
            var table = tables.Find(x => x.name == name);
            if (table != null)
            {
                return table.GetComponent<CraftingStation>();
            }
            return null;
        }
        // creates the recipe resources depending on what item you are creating
        private Piece.Requirement[] createResources(Piece item)
        {
            var res = new List<Piece.Requirement>();
            // Logs every piece name at warning level, once per piece per createRecipes call.
            Debug.LogWarning("Loading Recipe: " + item.gameObject.name);
            // Matching is exact and case-sensitive on the GameObject name: "StatueOdin" matches,
            // but "statueodin" would fall through and get no station or resources.
            switch (item.gameObject.name)
            {
                // The second argument is the amount and the third is stored as m_amountPerLevel.
                // Here the bone pile costs 50 BoneFragments with a per-level value of 0.
                case "bone_pile":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("BoneFragments", 50, 0));
                    break;
                case "core_wood_bed":
                    // The bed gives a four-entry array in this order: RoundLog 6, Wood 3,
                    // TrollHide 4, Dandelion 4, each with per-level 2.
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("RoundLog", 6, 2));
                    res.Add(createReq("Wood", 3, 2));
                    res.Add(createReq("TrollHide", 4, 2));
                    res.Add(createReq("Dandelion", 4, 2));
                    break;
                case "core_wood_wall_3":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("RoundLog", 3, 2));
                    break;
                case "core_wood_wall_5":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("RoundLog", 6, 2));
                    break;
                case "guck_pile":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("Guck", 50, 2));
                    break;
                case "HangingJute":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("JuteRed", 1, 2));
                    res.Add(createReq("Iron", 1, 2));
                    break;
                case "iron_fence":
                    item.m_craftingStation = getTable("forge");
                    res.Add(createReq("Iron", 2, 0));
                    break;
                case "ladder_iron_8m":
                    item.m_craftingStation = getTable("forge");
                    res.Add(createReq("RoundLog", 3, 2));
                    res.Add(createReq("Iron", 2, 0));
                    break;
                case "ladder_wood_2m":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("Wood", 3, 2));
                    break;
                case "ladder_wood_4m":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("Wood", 4, 2));
                    res.Add(createReq("BronzeNails", 4, 0));
                    break;
                case "lamp":
                    // The lamp needs the forge and four resources: one TrophySurtling, 2 Iron, 2
                    // FineWood and 10 Resin.
                    item.m_craftingStation = getTable("forge");
                    res.Add(createReq("TrophySurtling", 1, 2));
                    res.Add(createReq("Iron", 2, 0));
                    res.Add(createReq("FineWood", 2, 0));
                    res.Add(createReq("Resin", 10, 0));
                    break;
                case "mead_jug":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("MeadTasty", 10, 2));
                    break;
                case "ooze_pile":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("Ooze", 50, 2));
                    break;
                case "rug_fenring":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("WolfHairBundle", 4, 2));
                    res.Add(createReq("WolfPelt", 1, 2));
                    res.Add(createReq("LeatherScraps", 4, 2));
                    break;
                case "rug_vigvisir":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("JuteRed", 4, 2));
                    res.Add(createReq("Coal", 4, 2));
                    res.Add(createReq("Bloodbag", 4, 2));
                    break;
                case "side_wall_decor":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("FineWood", 4, 2));
                    break;
                case "StatueOdin":
                    // Stone statues look up "piece_stonecutter", which resolves only if that
                    // station is among the Hammer build pieces.
                    item.m_craftingStation = getTable("piece_stonecutter");
                    res.Add(createReq("Stone", 20, 2));
                    res.Add(createReq("Ruby", 4, 0));
                    break;
                case "StatueRaven":
                    item.m_craftingStation = getTable("piece_stonecutter");
                    res.Add(createReq("Stone", 20, 2));
                    break;
                case "StatueThor":
                    item.m_craftingStation = getTable("piece_stonecutter");
                    // StatueThor is the costliest statue here, at 40 Stone plus 40 GreydwarfEye.
                    res.Add(createReq("Stone", 40, 2));
                    res.Add(createReq("GreydwarfEye", 40, 0));
                    break;
                case "StatueWood":
                    item.m_craftingStation = getTable("forge");
                    res.Add(createReq("RoundLog", 10, 0));
                    res.Add(createReq("Ruby", 2, 0));
                    break;
                case "wood_iron_log_beam4":
                    item.m_craftingStation = getTable("forge");
                    res.Add(createReq("RoundLog", 2, 0));
                    res.Add(createReq("Iron", 1, 0));
                    break;
                case "wood_iron_log_pole4":
                    item.m_craftingStation = getTable("forge");
                    res.Add(createReq("RoundLog", 1, 0));
                    res.Add(createReq("Iron", 1, 0));
                    break;
                case "wood_pole4":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("Wood", 3, 0));
                    break;
                // Both angled beams share one cost, 2 Wood and 1 Iron at the forge, and receive
                // the full material copy in Launch.
                case "bwoodiron_beam_26":
                    item.m_craftingStation = getTable("forge");
                    res.Add(createReq("Wood", 2, 0));
                    res.Add(createReq("Iron", 1, 0));
                    break;
                case "bwoodiron_beam_45":
                    item.m_craftingStation = getTable("forge");
                    res.Add(createReq("Wood", 2, 0));
                    res.Add(createReq("Iron", 1, 0));
                    break;
                case "vigvisir_floor":
                    item.m_craftingStation = getTable("piece_stonecutter");
                    res.Add(createReq("Stone", 8, 2));
                    res.Add(createReq("Coal", 2, 2));
                    break;
                case "rug_troll":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("TrollHide", 6, 0));
                    res.Add(createReq("LeatherScraps", 6, 0));
                    break;
                case "piece_bannerLong":
                    // The long banner needs four resources: 4 FineWood, 4 Coal, 6 LinenThread and
                    // 6 LeatherScraps.
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("FineWood", 4, 0));
                    res.Add(createReq("Coal", 4, 0));
                    res.Add(createReq("LinenThread", 6, 0));
                    res.Add(createReq("LeatherScraps", 6, 0));
                    break;
                case "piece_banner_b_purple":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("FineWood", 2, 0));
                    res.Add(createReq("LeatherScraps", 6, 0));
                    res.Add(createReq("Raspberry", 2, 0));
                    res.Add(createReq("Blueberries", 2, 0));
                    break;
                case "piece_banner_b_torn":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("FineWood", 2, 0));
                    res.Add(createReq("JuteRed", 3, 0));
                    res.Add(createReq("LeatherScraps", 3, 0));
                    break;
                case "piece_banner_b_yellow":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("FineWood", 2, 0));
                    res.Add(createReq("Cloudberry", 4, 0));
                    res.Add(createReq("LeatherScraps", 6, 0));
                    break;
                case "rune_floor":
                    item.m_craftingStation = getTable("piece_stonecutter");
                    res.Add(createReq("Stone", 10, 2));
                    res.Add(createReq("Crystal", 2, 2));
                    break;
                case "chitin_wall_spikes":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("Wood", 4, 2));
                    res.Add(createReq("Chitin", 4, 0));
                    res.Add(createReq("SharpeningStone", 1, 0));
                    break;
                case "bridge_end":
                    // Both bridge pieces cost the same, 3 FineWood and 1 Bloodbag.
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("FineWood", 3, 0));
                    res.Add(createReq("Bloodbag", 1, 0));
                    break;
                case "bridge_floor":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("FineWood", 3, 0));
                    res.Add(createReq("Bloodbag", 1, 0));
                    break;
                case "decowall":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("FineWood", 4, 0));
                    res.Add(createReq("Flint", 2, 2));
                    break;
                case "decr_wall_half":
                    // The pillars and half wall each add 2 Flint on top of their wood cost.
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("FineWood", 2, 0));
                    res.Add(createReq("Flint", 2, 2));
                    break;
                case "wood_pillar4":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("Wood", 6, 2));
                    res.Add(createReq("Flint", 2, 2));
                    break;
                case "wood_pillar2":
                    item.m_craftingStation = getTable("piece_workbench");
                    res.Add(createReq("Wood", 3, 2));
                    res.Add(createReq("Flint", 2, 2));
                    break;
            }
            // The array keeps the order of the Add calls above.
            return res.ToArray();
        }
        // create a requirement
        private Piece.Requirement createReq(string name, int amount, int amountPerLevel)
        {
            var req = new Piece.Requirement();
            // m_recover is set on every requirement built here.
            req.m_recover = true;

            // get the item
            // Throws if no prefab has this exact name or if it lacks an ItemDrop, so every
            // resource name in the switch must match a game item prefab.
            ItemDrop item = this.items.Find(x => x.name == name).GetComponent<ItemDrop>();

            // The resolved ItemDrop is stored as the resource, and the amounts are copied
            // unchanged from the arguments.
            req.m_resItem = item;
            req.m_amount = amount;
            req.m_amountPerLevel = amountPerLevel;
            return req;
        }
    }
}
