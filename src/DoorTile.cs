using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

/// <summary>
/// Terrain that is open while its buttons' shared state is on and solid otherwise. When it closes,
/// the entity in it is pushed out and a hero in it dies.
/// </summary>
[CreateAssetMenu(menuName = "Tiles/Door Tile")]
public class DoorTile : Tile, IWorldTile
{
    public BoolVariable buttonState;
    public TilemapVariable entityMap;
    public GameEvent deathEvent;

    public Sprite openSprite;

    public bool DoorOpen(Vector2Int tilePos)
    {
        return buttonState.value;
    }

    public EntityCollision GetEntityCollision(Vector2Int tilePos)
    {
        return DoorOpen(tilePos) ? EntityCollision.OPEN : EntityCollision.SOLID;
    }

    public SlimeCollision GetSlimeCollision(Vector2Int tilePos)
    {
        return DoorOpen(tilePos) ? SlimeCollision.FILLABLE : SlimeCollision.BLOCKING;
    }

    public TileMaterial GetMaterial(Vector2Int tilePos)
    {
        return TileMaterial.NORMAL;
    }

    public void InitTile(Tilemap tilemap, Vector2Int tilePos)
    {
        tilemap.RefreshTile(Vec2To3(tilePos));
    }

    public void SaveTile(Tilemap tilemap, Vector2Int tilePos)
    {
        // Do nothing
    }

    public void ResetTile(Tilemap tilemap, Vector2Int tilePos)
    {
        tilemap.RefreshTile(Vec2To3(tilePos));
    }

    /// <summary>
    /// Runs after the button passes have settled the shared state for this tick.
    /// </summary>
    public void TickTile(Tilemap tilemap, Vector2Int tilePos, int updatePass)
    {
        if (updatePass != EntityController.DOOR_PASS)
        {
            return;
        }
        tilemap.RefreshTile(Vec2To3(tilePos));
        if (DoorOpen(tilePos))
        {
            return;
        }
        if (entityMap.value.GetTile(Vec2To3(tilePos)) is IWorldTile entity)
        {
            entity.DoorCollide(entityMap.value, tilePos);
        }
        if (PlayerController.getPlayerPos == tilePos)
        {
            PlayerController.deathType = PlayerController.DeathType.DOOR;
            deathEvent.Raise();
        }
    }

    public InteractionResult TryInteraction(Tilemap tilemap, Vector2Int playerPos, Vector2Int tilePos)
    {
        return DoorOpen(tilePos) ? InteractionResult.MOVE : InteractionResult.FAILURE;
    }

    public void DoorCollide(Tilemap tilemap, Vector2Int tilePos)
    {
        // Do nothing
    }

    public void PlayerCollide(Tilemap tilemap, Vector2Int tilePos)
    {
        // Do nothing
    }

    public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
    {
        base.GetTileData(position, tilemap, ref tileData);
        if (DoorOpen(new Vector2Int(position.x, position.y)))
        {
            tileData.sprite = openSprite;
        }
    }

    private Vector3Int Vec2To3(Vector2Int vec)
    {
        return new Vector3Int(vec.x, vec.y, vec.y);
    }
}
