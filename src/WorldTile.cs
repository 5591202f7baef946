/*
 * Unity tile asset whose collision, slime behavior and material are set per asset in the
 * inspector, with no per-cell state. The lifecycle hooks do nothing, and the player may move onto
 * the tile only when its entity collision is OPEN.
 */
using UnityEngine;
using UnityEngine.Tilemaps;


// Class for basic tile behavior
[CreateAssetMenu (menuName = "Tiles/Basic Tile")]
public class WorldTile : Tile, IWorldTile {
    public EntityCollision entityCollision;
    public SlimeCollision slimeCollision;
    public TileMaterial tileMaterial;

    /// <summary>
    /// The position is ignored; every cell of this asset answers with the same field values.
    /// </summary>
    public EntityCollision GetEntityCollision(Vector2Int tilePos) {
        return entityCollision;
    }

    public SlimeCollision GetSlimeCollision(Vector2Int tilePos) {
        return slimeCollision;
    }

    public TileMaterial GetMaterial(Vector2Int tilePos) {
        return tileMaterial;
    }

    public void InitTile(Tilemap tilemap, Vector2Int tilePos) {
        // Do nothing
    }
    public void SaveTile(Tilemap tilemap, Vector2Int tilePos) {
        // Do nothing
    }
    public void ResetTile(Tilemap tilemap, Vector2Int tilePos) {
        // Do nothing
    }

    public void TickTile(Tilemap tilemap, Vector2Int tilePos, int updatePass) {
        // Do nothing
    }

    public InteractionResult TryInteraction(Tilemap tilemap, Vector2Int playerPos, Vector2Int tilePos) {
        if (GetEntityCollision(tilePos) == EntityCollision.OPEN) {
            return InteractionResult.MOVE;
        } else return InteractionResult.FAILURE;
    }
    public void DoorCollide(Tilemap tilemap, Vector2Int tilePos) {
        // Do nothing
    }

    public void PlayerCollide(Tilemap tilemap, Vector2Int tilePos) {
        // Do nothing
    }
}
