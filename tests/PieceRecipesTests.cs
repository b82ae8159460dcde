/*
 * Calls PieceRecipes.createRecipes directly, with no scene start, on Host's prefabs and on pieces
 * made here: a piece it has no recipe for, a piece whose station is off the hammer menu, and a
 * missing resource item.
 */
using System;
using System.Collections.Generic;
using FenveRa;
using UnityEngine;
using Xunit;

public class PieceRecipesTests
{
    private static Piece NewPiece(string name)
    {
        return new GameObject(name).AddComponent<Piece>();
    }

    [Fact]
    public void PiecesWithNoCaseOrNoStationInTheMenuGetNoStation()
    {
        var prefabs = Host.Prefabs();
        var forge = prefabs.Find(x => x.name == "forge");
        // With forge off the menu, lamp, whose recipe names forge, gets no station but still gets
        // its four requirements, and unknown_piece's preset station is cleared.
        Host.Menu(prefabs).m_pieces.Remove(forge);
        var unknown = NewPiece("unknown_piece");
        unknown.m_craftingStation = forge.GetComponent<CraftingStation>();
        var lamp = NewPiece("lamp");

        new PieceRecipes().createRecipes(prefabs, new List<GameObject> { unknown.gameObject, lamp.gameObject });

        Assert.Null(unknown.m_craftingStation);
        Assert.Empty(unknown.m_resources);
        Assert.True(unknown.m_enabled);
        Assert.Null(lamp.m_craftingStation);
        Assert.Equal(4, lamp.m_resources.Length);
    }

    [Fact]
    public void AResourceItemMissingFromTheSceneThrows()
    {
        var prefabs = Host.Prefabs();
        prefabs.RemoveAll(x => x.name == "BoneFragments");

        Assert.Throws<NullReferenceException>(() =>
            new PieceRecipes().createRecipes(prefabs, new List<GameObject> { NewPiece("bone_pile").gameObject }));
    }
}
