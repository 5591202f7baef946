/*
 * A pushable block tile on the entity tilemap. A slimed block (one with a slimeTile) hands the
 * interaction to its slime and reverts to the plain block. Any other block tries to move one cell
 * further in the push direction without leaving the current screen. DoorCollide shoves the block
 * aside into the first open nearby cell. Every move writes the plain block at the target before
 * clearing the source cell. A target counts as open only when the entity cell is empty or holds a
 * slime bud, and the terrain cell has an open, non-water world tile.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

[CreateAssetMenu(menuName = "Tiles/Push-Block Tile")]
public class PushBlockTile : Tile, IWorldTile, ISlimeable
{
    public IntVariable screenWidth;
    public IntVariable screenHeight;
    public TilemapVariable terrainMap;
    public TilemapVariable entityMap;
    public GameEvent playPushSound;

    public Gradient trailColors;

    public SlimeTile slimeTile;

    public PushBlockTile noSlimeBlock;
    public PushBlockTile blueSlimeBlock;
    public PushBlockTile greenSlimeBlock;
    public PushBlockTile redSlimeBlock;

    private static readonly Vector2Int LEFT = new Vector2Int(-1, 0);
    private static readonly Vector2Int RIGHT = new Vector2Int(1, 0);
    private static readonly Vector2Int TOP = new Vector2Int(0, 1);
    private static readonly Vector2Int BOTTOM = new Vector2Int(0, -1);

    /// <summary>
    /// The block is solid to entities, blocks slime and uses the normal material at every position.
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

    /// <summary>
    /// Init and tick are forwarded to the attached slime tile, if any; save and reset keep no state
    /// of their own.
    /// </summary>
    public void InitTile(Tilemap tilemap, Vector2Int tilePos)
    {
        if(slimeTile != null)
        {
            slimeTile.InitTile(tilemap, tilePos);
        }
    }

    public void SaveTile(Tilemap tilemap, Vector2Int tilePos)
    {}

    public void ResetTile(Tilemap tilemap, Vector2Int tilePos)
    {}

    public void TickTile(Tilemap tilemap, Vector2Int tilePos, int updatePass)
    {
        if(slimeTile != null)
        {
            slimeTile.TickTile(tilemap, tilePos, updatePass);
        }
    }

    public InteractionResult TryInteraction(Tilemap tilemap, Vector2Int playerPos, Vector2Int tilePos)
    {
        if(slimeTile != null)
        {
            slimeTile.TryInteraction(tilemap, playerPos, tilePos);
            // The slime runs its own interaction, then this cell is overwritten with the
            // slime-free block, and no push happens on this turn.
            tilemap.SetTile(Vec2To3(tilePos), noSlimeBlock);
            return InteractionResult.ATTACK;
        }
        Vector2Int dir = tilePos - playerPos;
        // A zero offset skips the move but still emits particles and plays the push sound below.
        if(dir.x != 0 || dir.y != 0)
        {
            Vector2Int targetPos = tilePos + dir;
            // Integer division gives each coordinate's screen index, and the move needs both axes
            // to match. For example, with width 16, x 15 to 16 goes from screen 0 to screen 1 and
            // is refused.
            if(targetPos.x / screenWidth == tilePos.x / screenWidth && targetPos.y / screenHeight == tilePos.y / screenHeight)
            {
                // TryMove has already placed the block at the target, so only the source cell
                // needs clearing. If the move fails, the map is left unchanged.
                if(TryMove(tilemap, targetPos))
                {
                    tilemap.SetTile(Vec2To3(tilePos), null);
                    ParticleController.Emit(targetPos, 10, trailColors);
                }
            }
        }
        ParticleController.Emit(tilePos, 5, trailColors);
        playPushSound.Raise();
        return InteractionResult.USE;
    }

    /// <summary>
    /// Tries the four neighbours (up, right, down, left), then the eight cells two steps away in
    /// clockwise order starting two up, and takes the first open one; if none is open, the block
    /// stays. The modulo guards keep each target on the same screen; for example, with height 12,
    /// at y 11 the test (11+1)%12 = 0 fails, so every upward target is skipped.
    /// </summary>
    public void DoorCollide(Tilemap tilemap, Vector2Int tilePos)
    {
        if((tilePos.y + 1) % screenHeight > 0 && TryMove(tilemap, tilePos + TOP))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if((tilePos.x + 1) % screenWidth > 0 && TryMove(tilemap, tilePos + RIGHT))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if(tilePos.y % screenHeight > 0 && TryMove(tilemap, tilePos + BOTTOM))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if(tilePos.x % screenWidth > 0 && TryMove(tilemap, tilePos + LEFT))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if((tilePos.y + 1) % screenHeight > 0 && (tilePos.y + 2) % screenHeight > 0 && TryMove(tilemap, tilePos + TOP + TOP))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if((tilePos.y + 1) % screenHeight > 0 && (tilePos.x + 1) % screenWidth > 0 && TryMove(tilemap, tilePos + TOP + RIGHT))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if((tilePos.x + 1) % screenWidth > 0 && (tilePos.x + 2) % screenWidth > 0 && TryMove(tilemap, tilePos + RIGHT + RIGHT))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if(tilePos.y % screenHeight > 0 && (tilePos.x + 1) % screenWidth > 0 && TryMove(tilemap, tilePos + BOTTOM + RIGHT))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if(tilePos.y % screenHeight > 0 && (tilePos.y - 1) % screenHeight > 0 && TryMove(tilemap, tilePos + BOTTOM + BOTTOM))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if(tilePos.y % screenHeight > 0 && tilePos.x % screenWidth > 0 && TryMove(tilemap, tilePos + BOTTOM + LEFT))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if(tilePos.x % screenWidth > 0 && (tilePos.x - 1) % screenWidth > 0 && TryMove(tilemap, tilePos + LEFT + LEFT))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        else if((tilePos.y + 1) % screenHeight > 0 && tilePos.x % screenWidth > 0 && TryMove(tilemap, tilePos + TOP + LEFT))
        {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
    }

    public void PlayerCollide(Tilemap tilemap, Vector2Int tilePos)
    {
        
    }

    /// <summary>
    /// Maps a slime colour to the matching block variant; any other colour gives the plain block.
    /// </summary>
    public TileBase GetSlimeTile(SlimeColor slime)
    {
        if(slime == SlimeColor.BLUE)
        {
            return blueSlimeBlock;
        }
        else if(slime == SlimeColor.GREEN)
        {
            return greenSlimeBlock;
        }
        else if(slime == SlimeColor.RED)
        {
            return redSlimeBlock;
        }
        else return noSlimeBlock;
    }

    /// <summary>
    /// The moved block is always the plain variant. The result tells the caller whether to clear
    /// the source cell.
    /// </summary>
    private bool TryMove(Tilemap tilemap, Vector2Int targetPos)
    {
        if(GetOpen(tilemap, targetPos))
        {
            tilemap.SetTile(Vec2To3(targetPos), noSlimeBlock);
            return true;
        }
        return false;
    }

    private bool GetOpen(Tilemap tilemap, Vector2Int targetPos)
    {
        Vector3Int tile3 = Vec2To3(targetPos);
        IWorldTile targetTile = tilemap.GetTile(tile3) as IWorldTile;
        // A slime bud on the entity layer does not block a move; the block overwrites it.
        if(targetTile == null || (targetTile is SlimeTile && ((SlimeTile)targetTile).isBud))
        {
            targetTile = terrainMap.value.GetTile(tile3) as IWorldTile;
            // A terrain tile is required: an empty terrain cell, or one that isn't an IWorldTile,
            // does not count as open.
            if(targetTile != null && targetTile.GetEntityCollision(targetPos) == EntityCollision.OPEN && targetTile.GetMaterial(targetPos) != TileMaterial.WATER)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Tiles in these maps sit at z equal to y, the layout TileMapFixer builds, so every read and
    /// write here goes through this conversion.
    /// </summary>
    private Vector3Int Vec2To3(Vector2Int vec)
    {
        return new Vector3Int(vec.x, vec.y, vec.y);
    }

    private Vector2Int Vec3To2(Vector3Int vec)
    {
        return new Vector2Int(vec.x, vec.y);
    }
}
