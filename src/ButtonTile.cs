/*
 * Unity tile asset for a floor button, pressed by the player or by listed entities, that drives a
 * shared BoolVariable through three tick passes. The prepass clears the state and the validate
 * pass sets it if this button is pressed. For ALL_TRIGGERED buttons, the invalidate pass clears it
 * again if this one is not pressed. So any pressed button turns the state on, while the all type
 * needs every button pressed. Each pass must run over all buttons before the next begins.
 */
using System.Collections.Generic;
using HitchLib;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(menuName = "Tiles/Button Tile")]
public class ButtonTile : Tile, IWorldTile {
	public TilemapVariable entities;

	public ButtonType buttonType;
	public enum ButtonType {ANY_TRIGGERED, ALL_TRIGGERED};
	public IntVariable screenWidth;
	public IntVariable screenHeight;
	public GameEvent playButtonSound;
	/// <summary>
	/// Shared by every button that references the same variable, which is how their combined result
	/// is formed.
	/// </summary>
	public BoolVariable buttonState;

	public List<TileBase> triggerEntities;
	public bool triggerOnPlayer;

	public Sprite activeSprite;

	public EntityCollision GetEntityCollision(Vector2Int tilePos) {
		return EntityCollision.OPEN;
	}
	public SlimeCollision GetSlimeCollision(Vector2Int tilePos) {
		return SlimeCollision.FILLABLE;
	}
	public TileMaterial GetMaterial(Vector2Int tilePos) {
		return TileMaterial.NORMAL;
	}
	public void RemoveTileState(Tilemap tilemap, Vector2Int tilePos) {
		
	}
	public void InitTile(Tilemap tilemap, Vector2Int tilePos) {
		// for drawing the sprite on load
		if (activeSprite != null) {
			tilemap.RefreshTile(Vec2To3(tilePos));
		}
	}
	public void SaveTile(Tilemap tilemap, Vector2Int tilePos) {
		// Do nothing
	}
	public void ResetTile(Tilemap tilemap, Vector2Int tilePos) {
		// Do nothing
	}
	public void TickTile(Tilemap tilemap, Vector2Int tilePos, int updatePass) {
		if (updatePass == EntityController.BUTTON_PREPASS) {
			buttonState.value = false;
		}
		else if (updatePass == EntityController.BUTTON_VALIDATE) { // on entry of button
			if (ButtonActive(tilePos)) {
				buttonState.value = true;
			}
		}
		else if (buttonType == ButtonType.ALL_TRIGGERED && updatePass == EntityController.BUTTON_INVALIDATE) { // on exit
			if (!ButtonActive(tilePos)) {
				buttonState.value = false;
			}
		}
		// After the invalidate pass the tile redraws, so GetTileData picks the active or normal
		// sprite.
		if (updatePass == EntityController.BUTTON_INVALIDATE && activeSprite != null) { // On exit force redraw on no state
			tilemap.RefreshTile(Vec2To3(tilePos));
		}
	}
	/// <summary>
	/// Buttons never block; the player always moves onto them.
	/// </summary>
	public InteractionResult TryInteraction(Tilemap tilemap, Vector2Int playerPos, Vector2Int tilePos) {
		return InteractionResult.MOVE;
	}
	public void DoorCollide(Tilemap tilemap, Vector2Int tilePos) {
		// do nothing
	}
	public void PlayerCollide(Tilemap tilemap, Vector2Int tilePos) {
		// Do nothing
	}
	public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) {
		base.GetTileData(position, tilemap, ref tileData);
		if (activeSprite != null && ButtonActive(Vec3To2(position))) {
			tileData.sprite = activeSprite;
		}
		else {
			tileData.sprite = sprite;
		}
	}

	/// <summary>
	/// Pressed if the player stands here (when triggerOnPlayer is set) or if the entity tile here
	/// is one of triggerEntities, compared by tile asset.
	/// </summary>
	private bool ButtonActive(Vector2Int position) {
		if (triggerOnPlayer && PlayerController.getPlayerPos == position) {
			return true;
		}
		return triggerEntities.Contains(entities.value.GetTile(Vec2To3(position)));
	}

	private int GetIndex(Vector2Int position) {
        if (position.x > 0 && position.y > 0) {
            return (position.x % screenWidth + screenWidth * (position.y % screenHeight));
        }
        else return -1;
    }
	
	private Vector3Int Vec2To3(Vector2Int vec) {
		return new Vector3Int(vec.x, vec.y, vec.y);
	}

	private Vector2Int Vec3To2(Vector3Int vec) {
		return new Vector2Int(vec.x, vec.y);
	}
}
