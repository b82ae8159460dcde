// Stand-in for the game's own types, which can't be had here: plain fields, as the plug-in uses them.
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public List<GameObject> m_prefabs = new List<GameObject>();

    // The game registers its prefabs here; the plug-in's patch runs before it.
    private void Awake()
    {
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
    }

    public class SharedData
    {
        public PieceTable m_buildPieces;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour
{
}

public class Recipe : Object
{
}

public class Piece : MonoBehaviour
{
    public string m_name;
    public Sprite m_icon;
    public bool m_canBeRemoved;
    public PieceCategory m_category;
    public CraftingStation m_craftingStation;
    public bool m_enabled;
    public Requirement[] m_resources = new Requirement[0];

    public enum PieceCategory
    {
        Misc,
        Building
    }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public int m_amountPerLevel;
        public bool m_recover;
    }
}
