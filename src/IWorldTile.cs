using System.Collections;
using UnityEngine;
using UnityEngine.Tilemaps;

public enum EntityCollision { OPEN, SOLID };
public enum SlimeCollision { FILLABLE, BLOCKING };
public enum TileMaterial { NORMAL, WATER };
/// <summary>
/// What a bump does: PASS lets the terrain decide, MOVE walks in, FAILURE refuses, ATTACK lunges
/// and USE bounces back in place.
/// </summary>
public enum InteractionResult { PASS, MOVE, FAILURE, ATTACK, USE };
public enum SlimeColor { BLUE, GREEN, RED };

/// <summary>
/// A tile of the terrain or entity map; EntityController and PlayerController drive it.
/// </summary>
public interface IWorldTile {
    EntityCollision GetEntityCollision(Vector2Int tilePos);
    SlimeCollision GetSlimeCollision(Vector2Int tilePos);
    TileMaterial GetMaterial(Vector2Int tilePos);
    void InitTile(Tilemap tilemap, Vector2Int tilePos);
    void SaveTile(Tilemap tilemap, Vector2Int tilePos);
    void ResetTile(Tilemap tilemap, Vector2Int tilePos);
    void TickTile(Tilemap tilemap, Vector2Int tilePos, int updatePass);
    InteractionResult TryInteraction(Tilemap tilemap, Vector2Int playerPos, Vector2Int tilePos);
    void DoorCollide(Tilemap tilemap, Vector2Int tilePos);
    void PlayerCollide(Tilemap tilemap, Vector2Int tilePos);
}

/// <summary>
/// An entity that slime can cover: gives its variant for a colour.
/// </summary>
public interface ISlimeable {
    TileBase GetSlimeTile(SlimeColor slime);
}

/// <summary>
/// A tile asset that plays an animation once after every tick while it is on screen.
/// </summary>
public interface ITileTickAnimation {
    IEnumerator FrameAnimation();
}
