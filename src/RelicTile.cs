/*
 * A pickup the hero takes by bumping into it. The tile counts it, records the cell and clears it
 * from the map. The static gemsGot list outlives room resets, so InitTile and ResetTile clear a
 * recorded cell again. Without this, EntityController.ResetRoom would bring back a relic that was
 * collected after the room was saved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

/// <summary>
/// A relic collected like a key. Collected cells are kept in gemsGot, and a relic whose cell is
/// there is gone whenever its room inits or resets.
/// </summary>
[CreateAssetMenu(menuName = "Tiles/Relic Tile")]
public class RelicTile : Tile, IWorldTile
{
    /// <summary>
    /// Static, so it is shared by every relic asset. It is keyed only by cell, so any relic later
    /// placed on a recorded cell is also removed.
    /// </summary>
    public static List<Vector2Int> gemsGot = new List<Vector2Int>();

    public GameEvent playGetSound;
    public IntVariable relicCount;

    public EntityCollision GetEntityCollision(Vector2Int tilePos)
    {
        return EntityCollision.SOLID;
    }

    public SlimeCollision GetSlimeCollision(Vector2Int tilePos)
    {
        return SlimeCollision.BLOCKING;
    }

    public TileMaterial GetMaterial(Vector2Int tilePos)
    {
        return TileMaterial.NORMAL;
    }

    public void InitTile(Tilemap tilemap, Vector2Int tilePos)
    {
        RemoveIfGot(tilemap, tilePos);
    }

    public void SaveTile(Tilemap tilemap, Vector2Int tilePos)
    {
        // Do nothing
    }

    public void ResetTile(Tilemap tilemap, Vector2Int tilePos)
    {
        // ResetRoom has already put the saved entities back, so this clears a relic collected
        // since the save.
        RemoveIfGot(tilemap, tilePos);
    }

    public void TickTile(Tilemap tilemap, Vector2Int tilePos, int updatePass)
    {
        // Do nothing
    }

    public InteractionResult TryInteraction(Tilemap tilemap, Vector2Int playerPos, Vector2Int tilePos)
    {
        playGetSound.Raise();
        relicCount.value += 1;
        // Recording the cell before it is cleared keeps the relic from coming back on the next
        // reset.
        gemsGot.Add(tilePos);
        tilemap.SetTile(Vec2To3(tilePos), null);
        // The cell is now empty, so MOVE lets the hero step into it at once.
        return InteractionResult.MOVE;
    }

    public void DoorCollide(Tilemap tilemap, Vector2Int tilePos)
    {
        // Do nothing
    }

    public void PlayerCollide(Tilemap tilemap, Vector2Int tilePos)
    {
        // Do nothing
    }

    private void RemoveIfGot(Tilemap tilemap, Vector2Int tilePos)
    {
        if (gemsGot.Contains(tilePos))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
    }

    private Vector3Int Vec2To3(Vector2Int vec)
    {
        // Like EntityController, this sets z to y, so both address the same tile cells.
        return new Vector3Int(vec.x, vec.y, vec.y);
    }
}
