using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

/// <summary>
/// A collectable key. A non-null slimeTile marks a slimed variant, and the tile lifecycle calls are
/// forwarded to it; the four KeyTile fields let any variant swap to another.
/// </summary>
[CreateAssetMenu(menuName="Tiles/Key Tile")]
public class KeyTile : Tile, IWorldTile, ISlimeable
{
    public GameEvent playGetSound;
    public IntVariable keyCount;
    public IntVariable screenWidth;
    public IntVariable screenHeight;
    public TilemapVariable terrainMap;

    public SlimeTile slimeTile;
    public KeyTile noSlimeKey, blueSlimeKey, greenSlimeKey, redSlimeKey;

    /// <summary>
    /// Keys always block entities and slime, whatever their slime state.
    /// </summary>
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
        if (slimeTile != null)
        {
            slimeTile.InitTile(tilemap, tilePos);
        }
    }

    public void SaveTile(Tilemap tilemap, Vector2Int tilePos)
    {
        if (slimeTile != null)
        {
            slimeTile.SaveTile(tilemap, tilePos);
        }
    }

    public void ResetTile(Tilemap tilemap, Vector2Int tilePos)
    {
        if (slimeTile != null)
        {
            slimeTile.ResetTile(tilemap, tilePos);
        }
    }

    public void TickTile(Tilemap tilemap, Vector2Int tilePos, int updatePass)
    {
        if (slimeTile != null)
        {
            slimeTile.TickTile(tilemap, tilePos, updatePass);
        }
    }

    /// <summary>
    /// A slimed key is not collected here: the slime interaction runs, the cell becomes noSlimeKey
    /// and ATTACK is returned. A plain key plays the sound, adds one to keyCount, is removed, and
    /// MOVE is returned.
    /// </summary>
    public InteractionResult TryInteraction(Tilemap tilemap, Vector2Int playerPos, Vector2Int tilePos)
    {
        if (slimeTile != null)
        {
            slimeTile.TryInteraction(tilemap, playerPos, tilePos);

            // Revert to no slime key.
            tilemap.SetTile(Vec2To3(tilePos), noSlimeKey);

            return InteractionResult.ATTACK;
        }
        else
        {
            playGetSound.Raise();
            keyCount.value += 1;
            
            // Remove the key.
            tilemap.SetTile(Vec2To3(tilePos), null);
            return InteractionResult.MOVE;
        }
    }

    private static readonly Vector2Int LEFT = new Vector2Int(-1, 0);
    private static readonly Vector2Int RIGHT = new Vector2Int(1, 0);
    private static readonly Vector2Int TOP = new Vector2Int(0, 1);
    private static readonly Vector2Int BOTTOM = new Vector2Int(0, -1);

    /// <summary>
    /// Pushes the key out of a closing door's cell. Candidates are tried in a fixed order: the four
    /// neighbours (top, right, bottom, left), then the eight cells two steps away, clockwise from
    /// straight up. The first one TryMove accepts receives the key and this cell is cleared. If
    /// none is accepted, the key stays. A move never crosses a room edge. With screenHeight 9, y =
    /// 8 gives (8 + 1) % 9 == 0, so upward moves are skipped; y = 9 gives 9 % 9 == 0, so downward
    /// moves are skipped. Two-step targets do not require the cell in between to be free.
    /// </summary>
    public void DoorCollide(Tilemap tilemap, Vector2Int tilePos)
    {
        // Try to not get stuck on the wrong side of a door, if possible.
        if ((tilePos.y + 1) % screenHeight > 0 && TryMove(tilemap, tilePos + TOP)) // Next square is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if ((tilePos.x + 1) % screenWidth > 0 && TryMove(tilemap, tilePos + RIGHT)) // Next square is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if (tilePos.y % screenHeight > 0 && TryMove(tilemap, tilePos + BOTTOM)) // Next square is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if (tilePos.x % screenWidth > 0 && TryMove(tilemap, tilePos + LEFT)) // Next square is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if ((tilePos.y + 1) % screenHeight > 0 && (tilePos.y + 2) % screenHeight > 0 && TryMove(tilemap, tilePos + TOP + TOP)) // Next 2 squares is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if ((tilePos.y + 1) % screenHeight > 0 && (tilePos.x + 1) % screenWidth > 0 && TryMove(tilemap, tilePos + TOP + RIGHT)) // Next 2 squares is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if ((tilePos.x + 1) % screenWidth > 0 && (tilePos.x + 2) % screenWidth > 0 && TryMove(tilemap, tilePos + RIGHT + RIGHT)) // Next 2 squares is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if (tilePos.y % screenHeight > 0 && (tilePos.x + 1) % screenWidth > 0 && TryMove(tilemap, tilePos + BOTTOM + RIGHT)) // Next 2 squares is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if (tilePos.y % screenHeight > 0 && (tilePos.y - 1) % screenHeight > 0 && TryMove(tilemap, tilePos + BOTTOM + BOTTOM)) // Next 2 squares is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if (tilePos.y % screenHeight > 0 && tilePos.x % screenWidth > 0 && TryMove(tilemap, tilePos + BOTTOM + LEFT)) // Next 2 squares is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if (tilePos.x % screenWidth > 0 && (tilePos.x - 1) % screenWidth > 0 && TryMove(tilemap, tilePos + LEFT + LEFT)) // Next 2 squares is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if ((tilePos.y + 1) % screenHeight > 0 && tilePos.x % screenWidth > 0 && TryMove(tilemap, tilePos + TOP + LEFT)) // Next 2 squares is not in a different room.
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
    }

    public void PlayerCollide(Tilemap tilemap, Vector2Int tilePos)
    {
    }

    /// <summary>
    /// Any colour other than blue, green or red maps to the plain key.
    /// </summary>
    public TileBase GetSlimeTile(SlimeColor slime)
    {
        if (slime == SlimeColor.BLUE)
        {
            return blueSlimeKey;
        }
        else if (slime == SlimeColor.GREEN)
        {
            return greenSlimeKey;
        }
        else if (slime == SlimeColor.RED)
        {
            return redSlimeKey;
        }
        return noSlimeKey;
    }

    /// <summary>
    /// The target must be empty on this key's tilemap and have IWorldTile terrain with OPEN entity
    /// collision. If that terrain is a door, the door must be open. On success the target gets
    /// noSlimeKey, so a pushed key loses its slime. The caller clears the old cell.
    /// </summary>
    private bool TryMove(Tilemap tilemap, Vector2Int targetPos)
    {
        Vector3Int tile3 = Vec2To3(targetPos);

        if (tilemap.GetTile(tile3) != null)
        {
            return false;
        }

        IWorldTile tile = terrainMap.value.GetTile(tile3) as IWorldTile;

        if (tile == null || tile.GetEntityCollision(targetPos) != EntityCollision.OPEN)
        {
            return false;
        }

        if (tile is DoorTile && !((DoorTile)tile).DoorOpen(targetPos))
        {
            return false;
        }

        tilemap.SetTile(tile3, noSlimeKey);

        return true;
    }

    /// <summary>
    /// Tile positions use z equal to y, the same convention WorldSerialization uses for every cell.
    /// </summary>
    private Vector3Int Vec2To3(Vector2Int vec)
    {
        // z == y
        return new Vector3Int(vec.x, vec.y, vec.y);
    }
}
