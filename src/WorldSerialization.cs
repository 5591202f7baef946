/*
 * Saves, loads and publishes the level as a Base64 string of bit-packed data. Awake turns
 * terrainTiles and entityTiles into tile-to-index maps; Serialize walks every cell of both
 * tilemaps row by row, writing the player's start position and then, per cell, a terrain index
 * followed by an entity index through WriteBits, and Deserialize reads the same stream back with
 * ReadBits. The save, load and publish events reach DoSave, DoLoad and DoPublish through
 * MethodEvent wrappers. StashWorld and UnstashWorld keep an in-memory copy of the same cells and
 * player position.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine.Networking;
using TMPro;

// Save data format:
// [8 bits]: Starting position X
// [8 bits]: Starting position Y
// [terrainBits] x screen_width x screen_height x world_width x world_height: Terrain data
// [entityBits] x screen_width x screen_height x world_width x world_height: Entity data

public class WorldSerialization : MonoBehaviour
{
    /// <summary>
    /// Wraps an Action as a game event listener; one instance per event is kept in a field, so
    /// OnDisable unregisters the same object OnEnable registered.
    /// </summary>
    class MethodEvent : IGameEventListener
    {
        private readonly Action method;

        public MethodEvent(Action method)
        {
            this.method = method;
        }

        public void OnEventRaised()
        {
            method();
        }
    }

    public GameEvent saveEvent, loadEvent, publishEvent;
    public Transform player;
    public Tilemap terrain, entities;
    /// <summary>
    /// A tile's position in these arrays is the id stored in save data, so reordering entries
    /// changes how existing level strings decode. Each id must fit in terrainBits or entityBits
    /// bits.
    /// </summary>
    public TileBase[] terrainTiles, entityTiles;
    public int terrainBits, entityBits;
    public IntVariable screenWidth, screenHeight;
    public int worldWidth, worldHeight;

    public TextMeshProUGUI levelName;
    public TextMeshProUGUI alertTitle, alertMessage;
    public MenuController mainMenu, alertMenu;
    public RoomAnalytics roomAnalytics;

    public MenuManager menuManager;
    public PlayModeManager playModeManager;
    public int playModeMenuIndex;

    public EditController editController;

    private MethodEvent saveMethod, loadMethod, publishMethod;

    private Dictionary<TileBase, int> terrainToIndex = new Dictionary<TileBase, int>();
    private Dictionary<TileBase, int> entityToIndex = new Dictionary<TileBase, int>();
    /// <summary>
    /// Id written for a cell with no entity: the index of a null entry in entityTiles, or 0 if
    /// there is none.
    /// </summary>
    private int nullEntity;

    private int stashPlayerX, stashPlayerY;
    private TileBase[] stashTerrain, stashEntities;

    /// <summary>
    /// Set only when Awake loads a published level; while non-null, DoSave copies this string
    /// instead of serializing the tilemaps.
    /// </summary>
    private string fixedLevel = null;

    /// <summary>
    /// Awake runs before OnEnable, so the listener wrappers exist by the time they are registered.
    /// </summary>
    void Awake()
    {
        saveMethod = new MethodEvent(DoSave);
        loadMethod = new MethodEvent(DoLoad);
        publishMethod = new MethodEvent(DoPublish);

        // Dictionary.Add throws on a duplicate or null key, so every terrain entry must be a
        // distinct, assigned tile.
        for (int i = 0; i < terrainTiles.Length; ++i)
        {
            terrainToIndex.Add(terrainTiles[i], i);
        }

        // Null entries cannot be dictionary keys, so they set nullEntity instead; with several
        // null entries the last one is used.
        for (int i = 0; i < entityTiles.Length; ++i)
        {
            if (entityTiles[i] == null)
            {
                nullEntity = i;
            }
            else
            {
                entityToIndex.Add(entityTiles[i], i);
            }
        }

        roomAnalytics.roomName = "level_editor";

        // A level picked from the published list skips the editor. On success it opens in play
        // mode, the alert's first option leads to mainMenu, and the play mode manager is disabled.
        // The static is cleared either way so it is not picked up again. On success fixedLevel
        // keeps the string for DoSave.
        if (PublishedLevelSelector.currentLevelData != null)
        {
            if (Deserialize(PublishedLevelSelector.currentLevelData))
            {
                fixedLevel = PublishedLevelSelector.currentLevelData;
                menuManager.defaultMenu = playModeMenuIndex;
                alertMenu.options[0].showMenu = mainMenu;
                alertMenu.options[0].closeMenu = false;
                playModeManager.StartTest();

                playModeManager.enabled = false;
                roomAnalytics.roomName = "";
            }
            
            PublishedLevelSelector.currentLevelData = null;
        }

        roomAnalytics.enabled = true;
    }

    void OnEnable()
    {
        saveEvent.RegisterListener(saveMethod);
        loadEvent.RegisterListener(loadMethod);
        publishEvent.RegisterListener(publishMethod);
    }

    void OnDisable()
    {
        saveEvent.UnregisterListener(saveMethod);
        loadEvent.UnregisterListener(loadMethod);
        publishEvent.UnregisterListener(publishMethod);
    }

    private void DoPublish()
    {
        StartCoroutine(COR_DoPublish());
    }

    /// <summary>
    /// The alert's first option is disabled and greyed out while this runs, and restored both after
    /// the request and when serialization fails.
    /// </summary>
    private IEnumerator COR_DoPublish()
    {
        alertMenu.options[0].disabled = true;
        alertMenu.options[0].buttonText.color = menuManager.disabledHighlightColor;
        alertTitle.text = "Publish Level";
        alertMessage.text = "Publishing, please wait...";

        string levelData = "";
        if (Serialize(ref levelData))
        {
            string name = levelName.text;
            WWWForm postData = new WWWForm();
            postData.AddField("analytics_session", RoomAnalytics.uuid);
            postData.AddField("publish_title", name);
            postData.AddField("publish_data", levelData);
            // The outcome is read afterwards from the static RoomAnalytics.API_SUCCESS, not from a
            // return value.
            yield return roomAnalytics.API_SendMessage(postData);

            if (RoomAnalytics.API_SUCCESS)
            {
                alertMessage.text = "The level has been published.";
            }
            else
            {
                alertMessage.text = "The level could not be published right now.";
            }
            
            alertMenu.options[0].disabled = false;
            alertMenu.options[0].buttonText.color = menuManager.highlightColor;
        }
        else
        {
            alertMenu.options[0].disabled = false;
            alertMenu.options[0].buttonText.color = menuManager.highlightColor;
            alertMessage.text = "There was an error saving the level for publishing.";
        }
    }

    private void DoSave()
    {
        string levelData = "";
        if (fixedLevel != null)
        {
            alertMessage.text = "The level has been saved to your clipboard.";
            GUIUtility.systemCopyBuffer = fixedLevel;
        }
        else if (Serialize(ref levelData))
        {
            alertMessage.text = "The level has been saved to your clipboard.";
            GUIUtility.systemCopyBuffer = levelData;
        }
        else
        {
            alertMessage.text = "There was an error saving the level.";
        }
    }

    /// <summary>
    /// Deserialize sets the level only after the whole string has decoded, so a failed load leaves
    /// the current level in place.
    /// </summary>
    private void DoLoad()
    {
        string levelData = GUIUtility.systemCopyBuffer;

        if (Deserialize(levelData))
        {
            alertMessage.text = "The level has been loaded from your clipboard.";
        }
        else
        {
            alertMessage.text = "There was an error loading the level from your clipboard.";
        }
    }

    /// <summary>
    /// Copies the rounded player position and every cell of both tilemaps, row j = 0 first, into
    /// arrays for UnstashWorld; a second call replaces the snapshot.
    /// </summary>
    public void StashWorld()
    {
        stashPlayerX = Mathf.RoundToInt(player.position.x);
        stashPlayerY = Mathf.RoundToInt(player.position.y);

        stashTerrain = new TileBase[screenWidth * screenHeight * worldWidth * worldHeight];
        stashEntities = new TileBase[screenWidth * screenHeight * worldWidth * worldHeight];

        int index = 0;
        for (int j = 0; j < screenHeight * worldHeight; ++j)
        {
            for (int i = 0; i < screenWidth * worldWidth; ++i)
            {
                stashTerrain[index] = terrain.GetTile(new Vector3Int(i, j, j));
                stashEntities[index] = entities.GetTile(new Vector3Int(i, j, j));
                ++index;
            }
        }
    }
    /// <summary>
    /// Requires a prior StashWorld: cells are written back in the order they were stashed, then the
    /// arrays are dropped, so each snapshot restores once.
    /// </summary>
    public void UnstashWorld()
    {
        player.position = new Vector3(stashPlayerX, stashPlayerY, stashPlayerY);

        int index = 0;
        for (int j = 0; j < screenHeight * worldHeight; ++j)
        {
            for (int i = 0; i < screenWidth * worldWidth; ++i)
            {
                terrain.SetTile(new Vector3Int(i, j, j), stashTerrain[index]);
                entities.SetTile(new Vector3Int(i, j, j), stashEntities[index]);
                ++index;
            }
        }

        stashTerrain = null;
        stashEntities = null;
    }

    /// <summary>
    /// editController is disabled while serializing and put back to its earlier state on every
    /// exit, including the early return and the catch.
    /// </summary>
    public bool Serialize(ref string levelData)
    {
        bool prevState = editController.enabled;
        editController.enabled = false;

        try
        {
            int index = 0;
            // All cell bits rounded up to whole bytes, plus 2 bytes for the start position: one
            // cell with terrainBits 4 and entityBits 3 gives (7 + 7) / 8 + 2 = 3 bytes.
            byte[] buffer = new byte[(terrainBits * screenWidth * screenHeight * worldWidth * worldHeight + entityBits * screenWidth * screenHeight * worldWidth * worldHeight + 7) / 8 + 2];
            // Each start coordinate takes one byte, so only positions 0 to 255 round-trip.
            byte startingX = (byte)Mathf.RoundToInt(player.position.x);
            byte startingY = (byte)Mathf.RoundToInt(player.position.y);

            WriteBits(ref buffer, ref index, startingX, 8);
            WriteBits(ref buffer, ref index, startingY, 8);

            for (int j = 0; j < screenHeight * worldHeight; ++j)
            {
                for (int i = 0; i < screenWidth * worldWidth; ++i)
                {
                    var tileBase = terrain.GetTile(new Vector3Int(i, j, j));
                    // A cell without terrain fails the whole save, while a cell without an entity
                    // is written as nullEntity.
                    if (tileBase == null)
                    {
                        editController.enabled = prevState;
                        return false;
                    }

                    // A tile absent from terrainTiles or entityTiles makes the lookup throw; the
                    // catch logs it and returns false.
                    WriteBits(ref buffer, ref index, terrainToIndex[tileBase], terrainBits);

                    tileBase = entities.GetTile(new Vector3Int(i, j, j));
                    if (tileBase == null)
                    {
                        WriteBits(ref buffer, ref index, nullEntity, entityBits);
                    }
                    else
                    {
                        WriteBits(ref buffer, ref index, entityToIndex[tileBase], entityBits);
                    }
                }
            }

            levelData = Convert.ToBase64String(buffer);
            editController.enabled = prevState;
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        editController.enabled = prevState;
        return false;
    }

    /// <summary>
    /// ORs the low numBits of data into buffer, most significant bit first, starting at bit index,
    /// then advances index; the buffer must start zeroed and data must fit in numBits. Example:
    /// index 5, numBits 6, data 45 (101101): dstShift 3 puts 101 in the low 3 bits of byte 0 and
    /// keeps 101 in data; the next pass, dstShift -5, puts 101 in the top 3 bits of byte 1; index
    /// ends at 11.
    /// </summary>
    private void WriteBits(ref byte[] buffer, ref int index, int data, int numBits)
    {
        int currentCell = index / 8;
        int remainingDstBits = index % 8;
        int totalBits = numBits;

        do
        {
            int dstShift = numBits - 8 + remainingDstBits;
            buffer[currentCell] |= (byte)(dstShift > 0 ? data >> dstShift : data << -dstShift);
            data &= (1 << dstShift) - 1;
            numBits -= 8 - remainingDstBits;
            remainingDstBits = 0;
            ++currentCell;
        }
        while (numBits > 0);

        index += totalBits;
    }

    /// <summary>
    /// Reads numBits bits from bit index, most significant first, as WriteBits laid them out, and
    /// advances index. The first step takes what is left of the current byte; each loop pass adds
    /// the top bits of the next byte. Reading past the buffer throws, so a short string fails
    /// Deserialize. Example: index 5, numBits 6 over the WriteBits example reads 101, shifts left
    /// 3, then ORs 101 to give 45.
    /// </summary>
    private int ReadBits(byte[] buffer, ref int index, int numBits)
    {
        int currentCell = index / 8;
        int remainingSrcBits = index % 8;
        int data = 0;
        int totalBits = numBits;

        int srcShift = 8 - remainingSrcBits;
        int missing = srcShift - numBits;

        if (missing < 0)
        {
            missing = 0;
        }

        // The first mask drops bits before index, the second drops bits after the field; for index
        // 0 and numBits 3, missing is 5 and the top 3 bits come back.
        data |= ((buffer[currentCell] & ((1 << srcShift) - 1)) & ~((1 << missing) - 1)) >> missing;

        numBits -= 8 - remainingSrcBits;

        if (numBits < 0)
        {
            numBits = 0;
        }

        int leftShiftBy = numBits;

        if (leftShiftBy > 8)
        {
            leftShiftBy = 8;
        }

        data <<= leftShiftBy;

        // srcShift clamps at 0 to take a whole byte while more than 8 bits remain, and leftShiftBy
        // caps at 8 to make room for just the next byte.
        while (numBits > 0)
        {
            ++currentCell;
            srcShift = 8 - numBits;

            if (srcShift < 0)
            {
                srcShift = 0;
            }

            data |= (buffer[currentCell] & ~((1 << srcShift) - 1)) >> srcShift;
            numBits -= 8;

            if (numBits < 0)
            {
                numBits = 0;
            }

            leftShiftBy = numBits;

            if (leftShiftBy > 8)
            {
                leftShiftBy = 8;
            }

            data <<= leftShiftBy;
        }

        index += totalBits;
        return data;
    }

    /// <summary>
    /// An id past the end of terrainTiles is logged and replaced by entry 0 instead of failing the
    /// load.
    /// </summary>
    public TileBase GetTerrain(int id)
    {
        if (id < terrainTiles.Length)
        {
            return terrainTiles[id];
        }
        else
        {
            Debug.Log("INVALID TERRAIN: " + id);
            return terrainTiles[0];
        }
    }

    /// <summary>
    /// Out-of-range ids fall back to entityTiles[0], which may be the null no-entity entry.
    /// </summary>
    public TileBase GetEntity(int id)
    {
        if (id < entityTiles.Length)
        {
            return entityTiles[id];
        }
        else
        {
            Debug.Log("INVALID ENTITY: " + id);
            return entityTiles[0];
        }
    }

    /// <summary>
    /// Decodes into new arrays first and only then sets the player and both tilemaps, so a string
    /// that throws or yields a null terrain tile changes nothing. A string longer than needed is
    /// accepted and its extra bits ignored.
    /// </summary>
    public bool Deserialize(string levelData)
    {
        bool prevState = editController.enabled;
        editController.enabled = false;

        try
        {
            int index = 0;
            byte[] buffer = Convert.FromBase64String(levelData);      
            int startingX = ReadBits(buffer, ref index, 8);
            int startingY = ReadBits(buffer, ref index, 8);
            int i = 0;
            
            TileBase[] newTerrain = new TileBase[screenWidth * screenHeight * worldWidth * worldHeight];
            TileBase[] newEntities = new TileBase[screenWidth * screenHeight * worldWidth * worldHeight];

            // The flat index j walks cells in the row-major order Serialize used, reading each
            // cell's terrain id, then its entity id.
            for (int j = 0; j < newTerrain.Length; ++j)
            {
                i = ReadBits(buffer, ref index, terrainBits);
                var tileBase = GetTerrain(i);
                if (tileBase == null)
                {
                    editController.enabled = prevState;
                    return false;
                }
                else
                {
                    newTerrain[j] = tileBase;
                }

                i = ReadBits(buffer, ref index, entityBits);
                tileBase = GetEntity(i);
                newEntities[j] = tileBase; // Don't fail on invalid/null tiles.
            }

            index = 0;
            player.position = new Vector3(startingX, startingY, startingY);

            for (int j = 0; j < screenHeight * worldHeight; ++j)
            {
                for (int i2 = 0; i2 < screenWidth * worldWidth; ++i2)
                {
                    terrain.SetTile(new Vector3Int(i2, j, j), newTerrain[index]);
                    entities.SetTile(new Vector3Int(i2, j, j), newEntities[index]);
                    ++index;
                }
            }

            editController.enabled = prevState;
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        editController.enabled = prevState;
        return false;
    }

    /// <summary>
    /// Parses the two hex digits starting at character 2 * index into b. It returns false in every
    /// case; short or non-hex input makes Substring or byte.Parse throw.
    /// </summary>
    private bool ToByte(ref byte b, string data, int index)
    {
        string portion = data.Substring(2 * index, 2);
        b = byte.Parse(portion, System.Globalization.NumberStyles.AllowHexSpecifier | System.Globalization.NumberStyles.HexNumber);
        return false;
    }
}
