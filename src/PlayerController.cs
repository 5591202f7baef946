/*
 * Drives a grid-based player. Update buffers one directional or reset key, asks the entity tile
 * and then the terrain tile at the target cell how to respond, and starts a coroutine that
 * animates a move, attack or pause. While a coroutine runs it sets isMoving, which holds back new
 * moves, and it ends by calling MoveEnd so the landed-on tiles can react. A death event only sets
 * a flag, and the next Update shows effects for the static deathType. Moving onto a new screen
 * pans the camera, re-initialises and saves the room, and makes that cell the respawn point.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;
using System.Collections;

public class PlayerController : MonoBehaviour {

	/// <summary>
	/// Read from the static deathType by Update and by RoomAnalytics.PlayerDeath; Update resets it
	/// to UNKNOWN after showing the effects.
	/// </summary>
	public enum DeathType { UNKNOWN, BOMB, BLUE_SLIME, GREEN_SLIME, RED_SLIME, DOOR };

	private class MethodEvent : IGameEventListener {
		private readonly System.Action method;
		public MethodEvent(System.Action method) {
			this.method = method;
		}
		public void OnEventRaised() {
			method();
		}
	}

	/// <summary>
	/// The single pending input; NONE means nothing is waiting to be acted on.
	/// </summary>
	private enum KeyType { NONE, RESET, UP, LEFT, RIGHT, DOWN };

	[Header("Referances")]
	public Tilemap terrain;
	public Tilemap entities;
	public PixelSnapVariable playerCam;
	public EntityController entityController;
	public SpriteRenderer deathSlime;
	public SpriteRenderer gfx;
	public SpriteRenderer shadow;

	[Header("Variables")]
	public BoolVariable playerHasControl;
	public IntVariable screenX;
	public IntVariable screenY;
	public IntVariable screenWidth;
	public IntVariable screenHeight;

	[Header("Game Events")]
	public GameEvent deathEvent;
	public GameEvent initEvent;
	public GameEvent saveEvent;
	public GameEvent resetEvent;
	public GameEvent playerResetEvent;
	public GameEvent tickEvent;

	[Header("Sound Effects")]
	public GameEvent playSong;
	public GameEvent playMoveSound;
	public GameEvent playMoveWaterSound;
	public GameEvent playJumpWaterSound;
	public GameEvent playFailSound;
	public GameEvent playDeathSound;
	public GameEvent playAttackSound;

	[Header("Sprites")]
	public Sprite heroGroundUp;
	public Sprite heroGroundLeft;
	public Sprite heroGroundRight;
	public Sprite heroGroundDown;
	public Sprite heroWaterUp;
	public Sprite heroWaterLeft;
	public Sprite heroWaterRight;
	public Sprite heroWaterDown;
	public Sprite heroDeathBlue;
	public Sprite heroDeathGreen;
	public Sprite heroDeathRed;

	public Gradient playerBits;
	public Gradient bombSmoke;
	public Gradient blueSlimeDeath;
	public Gradient greenSlimeDeath;
	public Gradient redSlimeDeath;

	private MethodEvent deathMethod;
	private MethodEvent playerResetMethod;

	private KeyType keyPress = KeyType.NONE;
	/// <summary>
	/// Respawn cell: set from the start position, and set to the arrival cell whenever a move
	/// crosses into a new screen.
	/// </summary>
	private Vector2Int savePos;
	/// <summary>
	/// 0 is down, 1 left, 2 right and 3 up, and UpdateGFX maps these values to sprites.
	/// </summary>
	private int facing = 0;
	private bool inWater = false;
	private bool isDying = false;
	private bool isMoving = false;

	/// <summary>
	/// A key stays pending for this long after its button is released, so a release just before a
	/// move ends still triggers the next step.
	/// </summary>
	private static readonly float KEY_COOLDOWN = 0.05f;
	private static readonly float MOVE_TIME = 0.25f;
	private static readonly float SCREEN_CHANGE_TIME = 0.5f;

	private float keyCooldown = 0;
	/// <summary>
	/// After a death, all input is ignored until every direction button is up, so a held key does
	/// not walk the respawned player.
	/// </summary>
	private bool keyRelease = false;

	/// <summary>
	/// Static grid cell of the player, shared with other code; during a move it already holds the
	/// destination.
	/// </summary>
	public static Vector2Int getPlayerPos;
	public static DeathType deathType = DeathType.UNKNOWN;

	private void Awake() {
		deathMethod = new MethodEvent(PlayerDeath);
		playerResetMethod = new MethodEvent(PlayerReset);
	}

	private void OnEnable() {
		playerHasControl.value = true;
		savePos = new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y));
		Vector2Int pos = new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y));
		getPlayerPos = pos;
		transform.position = Vec2To3(pos);
		// The screen index comes from integer division. For example, x 23 with width 10 gives
		// screen 2, and the camera centre is (2 + 0.5) * 10 = 25. Negative coordinates truncate
		// toward zero, so -3 also gives screen 0.
		screenX.value = pos.x / screenWidth.value;
		screenY.value = pos.y / screenHeight.value;
		playerCam.value.position = new Vector3((screenX.value + 0.5f) * screenWidth.value,
			(screenY.value + 0.5f) * screenHeight.value, -10.0f);
		deathEvent.RegisterListener(deathMethod);
		playerResetEvent.RegisterListener(playerResetMethod);
	}

	private void OnDisable() {
		deathEvent.UnregisterListener(deathMethod);
		playerResetEvent.UnregisterListener(playerResetMethod);
	}

	private void Update() {
		// While a menu is open, nothing is read or animated.
		if(MenuManager.getMenuOpen) {

		} else if(isDying) {
			playDeathSound.Raise();
			isDying = false;
			keyRelease = true;
			keyPress = KeyType.NONE;
			gfx.enabled = false;
			shadow.enabled = false;
			switch(deathType) {
				case DeathType.BLUE_SLIME:
					ParticleController.Emit(getPlayerPos, 75, blueSlimeDeath);
					deathSlime.sprite = heroDeathBlue;
					deathSlime.enabled = true;
					break;
				case DeathType.GREEN_SLIME:
					ParticleController.Emit(getPlayerPos, 75, greenSlimeDeath);
					deathSlime.sprite = heroDeathGreen;
					deathSlime.enabled = true;
					break;
				case DeathType.RED_SLIME:
					ParticleController.Emit(getPlayerPos, 75, redSlimeDeath);
					deathSlime.sprite = heroDeathRed;
					deathSlime.enabled = true;
					break;
				case DeathType.BOMB:
					ParticleController.Emit(getPlayerPos, 150, bombSmoke);
					break;
				case DeathType.DOOR:
					ParticleController.Emit(getPlayerPos, 100, playerBits);
					break;
				default:
					ParticleController.Emit(getPlayerPos, 50, playerBits);
					break;
			}
			deathType = DeathType.UNKNOWN;
		} else {
			if(!playerHasControl.value) { return; }
			if(keyRelease) {
				if(!Input.GetButton("Up") && !Input.GetButton("Left") && !Input.GetButton("Right") && !Input.GetButton("Down")) {
					keyRelease = false;
				}
			} else {
				// Reset is read only on the frame the button is pressed. A direction held in the
				// same frame overrides it, because the direction checks come after.
				if(Input.GetButtonDown("Reset")) {
					keyPress = KeyType.RESET;
					keyCooldown = KEY_COOLDOWN;
				}
				// Only one direction is kept per frame, by priority Up, Left, Right, Down.
				if(Input.GetButton("Up")) {
					keyPress = KeyType.UP;
					keyCooldown = KEY_COOLDOWN;
				} else if(Input.GetButton("Left")) {
					keyPress = KeyType.LEFT;
					keyCooldown = KEY_COOLDOWN;
				} else if(Input.GetButton("Right")) {
					keyPress = KeyType.RIGHT;
					keyCooldown = KEY_COOLDOWN;
				} else if(Input.GetButton("Down")) {
					keyPress = KeyType.DOWN;
					keyCooldown = KEY_COOLDOWN;
				}
			}
			// Holding a button refreshes the cooldown every frame. Once it is released, the last
			// key stays pending for up to KEY_COOLDOWN seconds and is then cleared.
			if(keyCooldown <= 0) {
				keyPress = KeyType.NONE;
			} else {
				keyCooldown -= Time.deltaTime;
			}
			// Input gathered during an animation is kept, but it is not acted on until isMoving
			// clears.
			if(isMoving) { return; }
			if(keyPress != KeyType.NONE) {
				Vector2Int oldPos = new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y));
				Vector2Int pos = oldPos;
				bool validInput = false;
				switch(keyPress) {
					case KeyType.RESET:
						// Reset teleports the player to savePos at once. It starts no coroutine,
						// calls no MoveEnd and leaves facing unchanged.
						resetEvent.Raise();
						pos = savePos;
						transform.position = Vec2To3(pos);
						getPlayerPos = pos;
						break;
					case KeyType.UP:
						pos.y += 1;
						validInput = true;
						facing = 3;
						break;
					case KeyType.LEFT:
						pos.x += -1;
						validInput = true;
						facing = 1;
						break;
					case KeyType.RIGHT:
						pos.x += 1;
						validInput = true;
						facing = 2;
						break;
					case KeyType.DOWN:
						pos.y += -1;
						validInput = true;
						facing = 0;
						break;
				}
				if(validInput) {
					UpdateGFX();
					// The entity tile at the target is asked first. Only a PASS from it, or the
					// absence of an entity, falls through to the terrain tile, and a missing
					// terrain tile blocks the move.
					InteractionResult interactionResult = InteractionResult.PASS;
					IWorldTile terrainTile = terrain.GetTile(Vec2To3(pos)) as IWorldTile;
					IWorldTile entityTile = entities.GetTile(Vec2To3(pos)) as IWorldTile;
					if(entityTile != null) {
						interactionResult = entityTile.TryInteraction(entities, oldPos, pos);
					}
					if(interactionResult == InteractionResult.PASS) {
						if(terrainTile != null) {
							interactionResult = terrainTile.TryInteraction(terrain, oldPos, pos);
						} else {
							interactionResult = InteractionResult.FAILURE;
						}
					}
					if(interactionResult == InteractionResult.MOVE) {
						bool oldMaterialWater = false;
						IWorldTile oldTerrainTile = terrain.GetTile(Vec2To3(oldPos)) as IWorldTile;
						if(oldTerrainTile != null && oldTerrainTile.GetMaterial(oldPos) == TileMaterial.WATER) { oldMaterialWater = true; }
						// hop is false only when moving from water to water, so the sprite bobs on
						// land and when jumping into water.
						if(terrainTile != null && terrainTile.GetMaterial(pos) == TileMaterial.WATER) {
							if(oldMaterialWater) {
								playMoveWaterSound.Raise();
							} else {
								playJumpWaterSound.Raise();
							}
							StartCoroutine(PlayerMove(pos, MoveEnd, !oldMaterialWater));
						} else {
							if(oldMaterialWater) {
								playJumpWaterSound.Raise();
							} else {
								playMoveSound.Raise();
							}
							// Leaving water switches to the ground sprites before the slide.
							// Entering water waits for MoveEnd to set the water sprites.
							SetInWater(false);
							StartCoroutine(PlayerMove(pos, MoveEnd, true));
						}
						getPlayerPos = pos;
					} else { 
						if(interactionResult == InteractionResult.FAILURE) {
							playFailSound.Raise();
						}
						if(interactionResult == InteractionResult.ATTACK) {
							playAttackSound.Raise();
							StartCoroutine(PlayerAttack(oldPos, pos, MoveEnd));
						} else if(interactionResult == InteractionResult.FAILURE) {
							StartCoroutine(PausePlayer(0.15f));
						} else {
							// For any other result, the player plays a move onto its own cell,
							// which ends with MoveEnd on the current cell.
							StartCoroutine(PlayerMove(oldPos, MoveEnd, terrainTile == null || !(terrainTile.GetMaterial(pos) == TileMaterial.WATER)));
						}
						getPlayerPos = oldPos;
					}
				}
			}
		}
	}

	/// <summary>
	/// Lunges the body halfway toward the target and back while the sprite bounces 0.1 up, then
	/// calls endAction on the player's own cell. For example, from (2,3) toward (3,3) the midpoint
	/// is (2.5,3).
	/// </summary>
	private IEnumerator PlayerAttack(Vector2Int playerPos, Vector2Int targetPos, System.Action<Vector2Int> endAction) {
		isMoving = true;
		float moveTime = MOVE_TIME;
		Vector3 targetHit = new Vector3(0.5f * (playerPos.x + targetPos.x), 0.5f * (playerPos.y + targetPos.y), 0.0f);
		targetHit.z = targetHit.y;
		Vector3 gfxPos = gfx.transform.localPosition;
		StartCoroutine(Tweening.TransTranslate(transform, null, targetHit, 0.5f * moveTime));
		yield return Tweening.TransTranslate(gfx.transform, null, gfxPos + new Vector3(0.0f, 0.1f, 0.0f), 0.5f * moveTime, Easing.EASE_QUAD_OUT);
		StartCoroutine(Tweening.TransTranslate(transform, null, Vec2To3(playerPos), 0.5f * moveTime));
		playSong.Raise();
		yield return Tweening.TransTranslate(gfx.transform, null, gfxPos, 0.5f * moveTime, Easing.EASE_QUAD_IN);
		isMoving = false;
		endAction(playerPos);
	}

	/// <summary>
	/// A failed move only blocks input for the given time; it raises no tick and does not call
	/// MoveEnd.
	/// </summary>
	private IEnumerator PausePlayer(float time) {
		isMoving = true;
		yield return new WaitForSeconds(time);
		isMoving = false;
	}

	/// <summary>
	/// Slides the body to playerPos over MOVE_TIME, or over SCREEN_CHANGE_TIME while the camera
	/// pans to a new screen. The sprite hops 0.25 up, or without hop the coroutine just waits, and
	/// playSong is raised at the halfway point.
	/// </summary>
	private IEnumerator PlayerMove(Vector2Int playerPos, System.Action<Vector2Int> endAction, bool hop) {
		isMoving = true;
		float moveTime = MOVE_TIME;
		int newScreenX = playerPos.x / screenWidth.value;
		int newScreenY = playerPos.y / screenHeight.value;
		if(screenX.value != newScreenX || screenY.value != newScreenY) {
			moveTime = SCREEN_CHANGE_TIME;
			StartCoroutine(Tweening.Generic<Vector3>((t) => playerCam.value.position = t,
				playerCam.value.position,
				new Vector3((newScreenX + 0.5f) * screenWidth.value, (newScreenY + 0.5f) * screenHeight.value, -10.0f),
				moveTime,
				Easing.EASE_QUAD_OUT
			));
		}
		StartCoroutine(Tweening.TransTranslate(transform, null, Vec2To3(playerPos), moveTime));
		Vector3 gfxPos = gfx.transform.localPosition;
		if(hop) {
			yield return Tweening.TransTranslate(gfx.transform, null, gfxPos + new Vector3(0.0f, 0.25f, 0.0f), 0.5f * moveTime, Easing.EASE_QUAD_OUT);
			playSong.Raise();
			yield return Tweening.TransTranslate(gfx.transform, null, gfxPos, 0.5f * moveTime, Easing.EASE_QUAD_IN);
		} else {
			yield return new WaitForSeconds(0.5f * moveTime);
			playSong.Raise();
			yield return new WaitForSeconds(0.5f * moveTime);
		}
		isMoving = false;
		// On a screen change, the room is reset, re-initialised for the new screen and saved, and
		// the arrival cell becomes the respawn point. endAction is not called on this path, so no
		// tick or tile collision runs for the arrival cell.
		if(screenX.value != newScreenX || screenY.value != newScreenY) {
			resetEvent.Raise();
			screenX.value = newScreenX;
			screenY.value = newScreenY;
			initEvent.Raise();
			saveEvent.Raise();
			savePos = playerPos;
		} else {
			endAction(playerPos);
		}
	}

	private void SetInWater(bool inWater) {
		this.inWater = inWater;
		UpdateGFX();
	}

	/// <summary>
	/// Picks the sprite from facing and inWater, and shows the shadow only on land. A facing
	/// outside 0 to 3 leaves the sprite unchanged.
	/// </summary>
	private void UpdateGFX() {
		if(inWater) {
			shadow.enabled = false;
			if(facing == 0) {
				gfx.sprite = heroWaterDown;
			} else if(facing == 1) {
				gfx.sprite = heroWaterLeft;
			} else if(facing == 2) {
				gfx.sprite = heroWaterRight;
			} else if(facing == 3) {
				gfx.sprite = heroWaterUp;
			}
		} else {
			shadow.enabled = true;
			if(facing == 0) {
				gfx.sprite = heroGroundDown;
			} else if(facing == 1) {
				gfx.sprite = heroGroundLeft;
			} else if(facing == 2) {
				gfx.sprite = heroGroundRight;
			} else if(facing == 3) {
				gfx.sprite = heroGroundUp;
			}
		}
	}

	/// <summary>
	/// Grid cell as a tile coordinate, with y copied into z; the same value is also used to place
	/// the transform.
	/// </summary>
	private Vector3Int Vec2To3(Vector2Int vec) {
		return new Vector3Int(vec.x, vec.y, vec.y);
	}

	/// <summary>
	/// Raises the tick first, then lets the terrain tile and then the entity tile under playerPos
	/// react. The water state follows the terrain material, and a cell with no terrain tile leaves
	/// it unchanged.
	/// </summary>
	private void MoveEnd(Vector2Int playerPos) {
		tickEvent.Raise();
		IWorldTile terrainTile = terrain.GetTile(Vec2To3(playerPos)) as IWorldTile;
		if(terrainTile != null) {
			terrainTile.PlayerCollide(terrain, playerPos);
			SetInWater(terrainTile.GetMaterial(playerPos) == TileMaterial.WATER);
		}
		IWorldTile entityTile = entities.GetTile(Vec2To3(playerPos)) as IWorldTile;
		if(entityTile != null) {
			entityTile.PlayerCollide(entities, playerPos);
		}
	}

	/// <summary>
	/// Only flags the death; the effects run in the next Update in which no menu is open.
	/// </summary>
	private void PlayerDeath() {
		isDying = true;
	}

	/// <summary>
	/// Undoes the death visuals and returns the player to savePos.
	/// </summary>
	private void PlayerReset() {
		gfx.enabled = true;
		shadow.enabled = true;
		deathSlime.enabled = false;
		transform.position = Vec2To3(savePos);
		getPlayerPos = savePos;
	}
}
