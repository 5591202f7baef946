using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

/// <summary>
/// Slime on the entity map. A bud turns into full slime on the next tick; full slime grows one
/// step a tick into the free fillable cells of its room, covers slimeable entities, and kills the
/// hero it reaches. Slimed entities forward their tile calls here, so they grow too.
/// </summary>
[CreateAssetMenu(menuName = "Tiles/Slime Tile")]
public class SlimeTile : Tile, IWorldTile
{
    private static readonly Vector2Int[] NEIGHBOURS = {
        new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(0, -1), new Vector2Int(-1, 0)
    };

    public bool isBud;
    public SlimeColor slimeColor;
    public SlimeTile fullSlime;
    public SlimeTile budSlime;

    public IntVariable screenWidth;
    public IntVariable screenHeight;
    public TilemapVariable terrainMap;
    public GameEvent deathEvent;
    public GameEvent playSlimeSound;
    public GameEvent playBreakSound;
    public Gradient breakColors;

    /// <summary>
    /// Cells slimed during this tick; they wait for the next tick before they grow.
    /// </summary>
    private static readonly HashSet<Vector2Int> slimedThisTick = new HashSet<Vector2Int>();

    public EntityCollision GetEntityCollision(Vector2Int tilePos)
    {
        return isBud ? EntityCollision.OPEN : EntityCollision.SOLID;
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
        // Do nothing
    }

    public void SaveTile(Tilemap tilemap, Vector2Int tilePos)
    {
        // Do nothing
    }

    public void ResetTile(Tilemap tilemap, Vector2Int tilePos)
    {
        // Do nothing
    }

    public void TickTile(Tilemap tilemap, Vector2Int tilePos, int updatePass)
    {
        if (updatePass == EntityController.BUTTON_PREPASS)
        {
            slimedThisTick.Clear();
        }
        if (updatePass != EntityController.SLIME_PASS || slimedThisTick.Contains(tilePos))
        {
            return;
        }
        if (isBud)
        {
            tilemap.SetTile(Vec2To3(tilePos), fullSlime);
            slimedThisTick.Add(tilePos);
            return;
        }
        foreach (Vector2Int step in NEIGHBOURS)
        {
            Vector2Int target = tilePos + step;
            if (target.x / screenWidth != tilePos.x / screenWidth || target.y / screenHeight != tilePos.y / screenHeight)
            {
                continue;
            }
            TileBase entity = tilemap.GetTile(Vec2To3(target));
            if (entity == null)
            {
                IWorldTile terrainTile = terrainMap.value.GetTile(Vec2To3(target)) as IWorldTile;
                if (terrainTile == null || terrainTile.GetSlimeCollision(target) != SlimeCollision.FILLABLE)
                {
                    continue;
                }
                tilemap.SetTile(Vec2To3(target), budSlime);
                slimedThisTick.Add(target);
                playSlimeSound.Raise();
                if (PlayerController.getPlayerPos == target)
                {
                    PlayerController.deathType = DeathType();
                    deathEvent.Raise();
                }
            }
            else if (entity is ISlimeable slimeable && !IsSlimed(slimeable, entity))
            {
                tilemap.SetTile(Vec2To3(target), slimeable.GetSlimeTile(slimeColor));
                slimedThisTick.Add(target);
                playSlimeSound.Raise();
            }
        }
    }

    /// <summary>
    /// Bumping slime breaks it.
    /// </summary>
    public InteractionResult TryInteraction(Tilemap tilemap, Vector2Int playerPos, Vector2Int tilePos)
    {
        tilemap.SetTile(Vec2To3(tilePos), null);
        ParticleController.Emit(tilePos, 20, breakColors);
        playBreakSound.Raise();
        return InteractionResult.ATTACK;
    }

    /// <summary>
    /// A closing door crushes the slime in it.
    /// </summary>
    public void DoorCollide(Tilemap tilemap, Vector2Int tilePos)
    {
        tilemap.SetTile(Vec2To3(tilePos), null);
        ParticleController.Emit(tilePos, 20, breakColors);
    }

    public void PlayerCollide(Tilemap tilemap, Vector2Int tilePos)
    {
        // Do nothing
    }

    private bool IsSlimed(ISlimeable slimeable, TileBase entity)
    {
        return entity == slimeable.GetSlimeTile(SlimeColor.BLUE) || entity == slimeable.GetSlimeTile(SlimeColor.GREEN) || entity == slimeable.GetSlimeTile(SlimeColor.RED);
    }

    private PlayerController.DeathType DeathType()
    {
        if (slimeColor == SlimeColor.BLUE)
        {
            return PlayerController.DeathType.BLUE_SLIME;
        }
        if (slimeColor == SlimeColor.GREEN)
        {
            return PlayerController.DeathType.GREEN_SLIME;
        }
        return PlayerController.DeathType.RED_SLIME;
    }

    private Vector3Int Vec2To3(Vector2Int vec)
    {
        return new Vector3Int(vec.x, vec.y, vec.y);
    }
}
