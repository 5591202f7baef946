/*
 * Drives a grid cursor for a level editor. Each frame it reads buttons to cycle between
 * start-position, terrain and entity modes, to pick a tile, to move one cell and to place. The
 * selected tile is previewed by writing it straight into the terrain or entity tilemap at the
 * cursor cell. The real tile there is held in stashTile and written back whenever the cursor
 * leaves, the mode changes or the component is disabled. Entering another screen-sized block
 * updates the shared screen indices, raises initRoom and recentres the camera on that block.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using HitchLib;

public class EditController : MonoBehaviour
{
	public enum EditMode {PLAYER_PLACEMENT, TERRAIN_PLACEMENT, ENTITY_PLACEMENT};
	public enum TileLayer {TERRAIN, ENTITY};

	[Header("Referances")]
	public Tilemap terrain;
	public Tilemap entities;
    public PixelSnapVariable playerCam;
	public PlayerController player;
	public SpriteRenderer playerPlacer;
	public SpriteRenderer selectorGFX;
	public Text statusBar;

	[Header("Events")]
    public GameEvent initRoom;

	[Header("Variables")]
    public int worldWidth;
    public int worldHeight;
    public IntVariable screenWidth;
    public IntVariable screenHeight;
    public IntVariable screenX;
    public IntVariable screenY;

    [Header("Sound Effects")]
    public GameEvent playMoveSound;
    public GameEvent playModeSound;
    public GameEvent playChangeTileSound;
    public GameEvent playPlacePlayerSound;
    public GameEvent playPlaceTerrainSound;
    public GameEvent playPlaceEntitySound;
    public GameEvent playPlaceErrorSound;

    [Header("Tiles")]
    public TileBase[] terrainTiles;
    public TileBase[] entityTiles;

    /// <summary>
    /// Changes only through the Mode button, in the cycle PLAYER_PLACEMENT, TERRAIN_PLACEMENT,
    /// ENTITY_PLACEMENT, then back.
    /// </summary>
    private EditMode editMode = EditMode.PLAYER_PLACEMENT;
    private float keyCooldown = 0;
    /// <summary>
    /// Holds the real tile under the cursor while the preview covers it; one field serves both
    /// layers, so one layer must be unstashed before the other is stashed.
    /// </summary>
    private TileBase stashTile;
    /// <summary>
    /// Shared by both tile-cycling buttons in RepeatableButton; null when neither owns the repeat
    /// state.
    /// </summary>
    private string lastButton = null;
    private float keyRepeateCooldown = 0;

    private int terrainIndex = 0;
    private int entityIndex = 0;

	/// <summary>
	/// Starts in start-position mode, so the placer sprite shows and player control is off.
	/// </summary>
	void Awake()
	{
		playerPlacer.enabled = true;
		player.enabled = false;
	}

	/// <summary>
	/// Re-stashes the tile under the cursor so the preview Update writes can be undone; screen
	/// indices of -1 never match a computed one, so the first Update raises initRoom and moves the
	/// camera.
	/// </summary>
	void OnEnable()
	{
        Vector2Int pos = new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y));
		switch(editMode)
		{
			case EditMode.PLAYER_PLACEMENT:
				break;
			case EditMode.TERRAIN_PLACEMENT:
				StashTile(TileLayer.TERRAIN, pos);
				break;
			case EditMode.ENTITY_PLACEMENT:
				StashTile(TileLayer.ENTITY, pos);
				break;
		}

		screenX.value = -1;
		screenY.value = -1;
	}

	/// <summary>
	/// Writes the stashed tile back so no preview stays in the map while editing is off.
	/// </summary>
	void OnDisable()
	{
		Vector2Int pos = new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y));
		switch(editMode)
		{
			case EditMode.PLAYER_PLACEMENT:
				return;
			case EditMode.TERRAIN_PLACEMENT:
				UnstashTile(TileLayer.TERRAIN, pos);
				break;
			case EditMode.ENTITY_PLACEMENT:
				UnstashTile(TileLayer.ENTITY, pos);
				break;
		}
	}

    void Update()
	{
		if(MenuManager.getMenuOpen)
		{
			return;
		}

        Vector2Int pos = new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y));
        Vector2Int oldPos = pos;

		if(keyCooldown > 0)
		{
			keyCooldown -= Time.deltaTime;
		}

		if(Input.GetButtonDown("Mode"))
		{
			playModeSound.Raise();

			// Each branch restores the old layer's tile before stashing the new one, because both
			// share stashTile.
			switch(editMode)
			{
				case EditMode.PLAYER_PLACEMENT:
					editMode = EditMode.TERRAIN_PLACEMENT;
					StashTile(TileLayer.TERRAIN, pos);
					break;
				case EditMode.TERRAIN_PLACEMENT:
					UnstashTile(TileLayer.TERRAIN, pos);
					editMode = EditMode.ENTITY_PLACEMENT;
					StashTile(TileLayer.ENTITY, pos);
					break;
				case EditMode.ENTITY_PLACEMENT:
					UnstashTile(TileLayer.ENTITY, pos);
					editMode = EditMode.PLAYER_PLACEMENT;
					break;
			}

			playerPlacer.enabled = (editMode == EditMode.PLAYER_PLACEMENT);
		}

		if(RepeatableButton("PreviousTile")) {
			// Adding Length - 1 instead of subtracting 1 keeps the operand non-negative, since C#
			// % keeps the dividend's sign: with 5 tiles, index 0 becomes 4.
			if(editMode == EditMode.TERRAIN_PLACEMENT) { terrainIndex = (terrainIndex + terrainTiles.Length - 1) % terrainTiles.Length; playChangeTileSound.Raise(); }
			else if(editMode == EditMode.ENTITY_PLACEMENT) { entityIndex = (entityIndex + entityTiles.Length - 1) % entityTiles.Length; playChangeTileSound.Raise(); }
		}
		if(RepeatableButton("NextTile")) {
			if(editMode == EditMode.TERRAIN_PLACEMENT) { terrainIndex = (terrainIndex + 1) % terrainTiles.Length; playChangeTileSound.Raise(); }
			else if(editMode == EditMode.ENTITY_PLACEMENT) { entityIndex = (entityIndex + 1) % entityTiles.Length; playChangeTileSound.Raise(); }
		}

		if(Input.GetButtonDown("PlaceTile"))
		{
			if(editMode == EditMode.PLAYER_PLACEMENT)
			{
				player.transform.position = Vec2To3(pos);
				playPlacePlayerSound.Raise();
			}
			else if(editMode == EditMode.TERRAIN_PLACEMENT)
			{
				// The cell now holds the preview tile, so stashing it makes the preview the tile
				// restored when the cursor leaves, which commits the placement.
				StashTile(TileLayer.TERRAIN, pos);
				playPlaceTerrainSound.Raise();
			}
			else if(editMode == EditMode.ENTITY_PLACEMENT)
			{
				// Refuses the outer ring of each screen: with width 16, x = 16 (x % 16 == 0) and x
				// = 31 ((x + 1) % 16 == 0) fail while x = 17 passes; y works the same way.
				if (pos.x % screenWidth.value != 0 && pos.y % screenHeight.value != 0 && (pos.x+1) % screenWidth.value != 0 && (pos.y+1) % screenHeight.value != 0)
				{
					StashTile(TileLayer.ENTITY, pos);
					playPlaceEntitySound.Raise();
				}
				else
				{
					playPlaceErrorSound.Raise();
				}
			}
		}

		// A new press moves one cell and waits 0.25 s, then holding repeats every 0.075 s; Up wins
		// over Left, Down and Right when several are held.
		if(Input.GetButton("Up"))
		{
			if(Input.GetButtonDown("Up"))
			{
				playMoveSound.Raise();
				pos.y += 1;
				keyCooldown = 0.25f;
			}
			else if(keyCooldown <= 0)
			{
				playMoveSound.Raise();
				pos.y += 1;
				keyCooldown = 0.075f;
			}
		}
		else if(Input.GetButton("Left"))
		{
			if(Input.GetButtonDown("Left"))
			{
				playMoveSound.Raise();
				pos.x -= 1;
				keyCooldown = 0.25f;
			}
			else if(keyCooldown <= 0)
			{
				playMoveSound.Raise();
				pos.x -= 1;
				keyCooldown = 0.075f;
			}
		}
		else if(Input.GetButton("Down"))
		{
			if(Input.GetButtonDown("Down"))
			{
				playMoveSound.Raise();
				pos.y -= 1;
				keyCooldown = 0.25f;
			}
			else if(keyCooldown <= 0)
			{
				playMoveSound.Raise();
				pos.y -= 1;
				keyCooldown = 0.075f;
			}
		}
		else if(Input.GetButton("Right"))
		{
			if(Input.GetButtonDown("Right"))
			{
				playMoveSound.Raise();
				pos.x += 1;
				keyCooldown = 0.25f;
			}
			else if(keyCooldown <= 0)
			{
				playMoveSound.Raise();
				pos.x += 1;
				keyCooldown = 0.075f;
			}
		}
		else
		{
			keyCooldown = 0;
		}

		// Limits x to 0..worldWidth*screenWidth-1 and y to 0..worldHeight*screenHeight-1; a frame
		// moves at most one cell on one axis, so at most one bound can be crossed.
		if(pos.x < 0)
		{
			pos.x = 0;
		}
		else if(pos.x > worldWidth*screenWidth.value-1)
		{
			pos.x = worldWidth*screenWidth.value-1;
		}
		else if(pos.y < 0)
		{
			pos.y = 0;
		}
		else if(pos.y > worldHeight*screenHeight.value-1)
		{
			pos.y = worldHeight*screenHeight.value-1;
		}

		// Restores the real tile at the old cell and stashes the new cell's tile before the
		// preview is drawn over it below.
		if(oldPos != pos)
		{
			if(editMode == EditMode.TERRAIN_PLACEMENT)
			{
				UnstashTile(TileLayer.TERRAIN, oldPos);
				StashTile(TileLayer.TERRAIN, pos);
			}
			else if(editMode == EditMode.ENTITY_PLACEMENT)
			{
				UnstashTile(TileLayer.ENTITY, oldPos);
				StashTile(TileLayer.ENTITY, pos);
			}
		}

		// Show current selection
		if(editMode == EditMode.TERRAIN_PLACEMENT) terrain.SetTile(Vec2To3(pos), terrainTiles[terrainIndex]);
		else if(editMode == EditMode.ENTITY_PLACEMENT) entities.SetTile(Vec2To3(pos), entityTiles[entityIndex]);

		// Update GFX
		if(editMode == EditMode.PLAYER_PLACEMENT)
		{
			selectorGFX.color = new Color(1.0f, 1.0f, 1.0f, 0.33333f);
		}
		else if(editMode == EditMode.TERRAIN_PLACEMENT)
		{
			selectorGFX.color = new Color(0.5f, 1.0f, 0.5f, 0.33333f);
		}
		else if(editMode == EditMode.ENTITY_PLACEMENT)
		{
			if (pos.x % screenWidth.value != 0 && pos.y % screenHeight.value != 0 && (pos.x+1) % screenWidth.value != 0 && (pos.y+1) % screenHeight.value != 0)
			{
				selectorGFX.color = new Color(0.5f, 1.0f, 0.5f, 0.33333f);
			}
			else
			{
				// A more opaque red marks a cell where PlaceTile would be refused.
				selectorGFX.color = new Color(1.0f, 0.4f, 0.4f, 3.0f/4);
			}
		}

		// Update position
		transform.position = Vec2To3(pos);

		// Update room
		int newScreenX = pos.x/screenWidth.value;
		int newScreenY = pos.y/screenHeight.value;

		// Indices come from integer division of the clamped, non-negative cell: with width 16, x =
		// 35 gives screen 2 and the camera centres at x = 40 (2.5 * 16), z = -10.
		if(screenX.value != newScreenX || screenY.value != newScreenY)
		{
			screenX.value = newScreenX;
			screenY.value = newScreenY;

			initRoom.Raise();

            playerCam.value.position = new Vector3((newScreenX+0.5f)*screenWidth.value, (newScreenY+0.5f)*screenHeight.value, -10.0f);
		}

		// Update status bar
		switch(editMode)
		{
			case EditMode.PLAYER_PLACEMENT:
				statusBar.text = "MODE(e) | Start Location: (" + pos.x + ", " + pos.y + ")";
				break;
			case EditMode.TERRAIN_PLACEMENT:
				// The index is shown 1-based, and a null array entry reads as None.
				statusBar.text = "MODE(e) | Terrain(z,x): " + (terrainIndex+1) + "/" + terrainTiles.Length + ": " + (terrainTiles[terrainIndex] == null ? "None" : terrainTiles[terrainIndex].name);
				break;
			case EditMode.ENTITY_PLACEMENT:
				statusBar.text = "MODE(e) | Entity(z,x): " + (entityIndex+1) + "/" + entityTiles.Length + ": " + (entityTiles[entityIndex] == null ? "None" : entityTiles[entityIndex].name);
				break;
		}
    }

	/// <summary>
	/// Every tilemap read and write goes through this, so the z taken from y stays the same for
	/// preview, stash and restore of a cell.
	/// </summary>
	Vector3Int Vec2To3(Vector2Int vec)
	{
		return new Vector3Int(vec.x, vec.y, vec.y);
	}

	/// <summary>
	/// Overwrites stashTile without writing back any earlier value, so callers unstash first.
	/// </summary>
	void StashTile(TileLayer layer, Vector2Int pos)
	{
		if(layer == TileLayer.TERRAIN)
		{
			stashTile = terrain.GetTile(Vec2To3(pos));
		}
		else if(layer == TileLayer.ENTITY)
		{
			stashTile = entities.GetTile(Vec2To3(pos));
		}
	}

	void UnstashTile(TileLayer layer, Vector2Int pos)
	{
		if(layer == TileLayer.TERRAIN)
		{
			terrain.SetTile(Vec2To3(pos), stashTile);
			stashTile = null;
		}
		else if(layer == TileLayer.ENTITY)
		{
			entities.SetTile(Vec2To3(pos), stashTile);
			stashTile = null;
		}
	}

	/// <summary>
	/// Returns true on the first frame a button is held, again after 0.5 s, then every 0.025 s;
	/// holding the other button takes over lastButton and fires at once.
	/// </summary>
	bool RepeatableButton(string button)
	{
		if(Input.GetButton(button))
		{
			if(button != lastButton)
			{
				lastButton = button;
				keyRepeateCooldown = 0.5f;
				return true;
			}
			else
			{
				keyRepeateCooldown -= Time.deltaTime;

				if(keyRepeateCooldown < 0)
				{
					keyRepeateCooldown = 0.025f;
					return true;
				}
			}
		}
		else
		{
			// Clears only when this button owns the repeat state, so releasing one button leaves
			// the other's timer alone.
			if(lastButton == button)
			{
				lastButton = null;
			}
		}

		return false;
	}
}
