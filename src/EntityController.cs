using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

/// <summary>
/// Drives the tiles of the current room on both maps: init on entry, save and reset of the room,
/// the update passes of each tick, tick animations, and the death cycle.
/// </summary>
public class EntityController : MonoBehaviour
{
    private class MethodEvent : IGameEventListener
    {
        private readonly System.Action method;
        public MethodEvent(System.Action method)
        {
            this.method = method;
        }
        public void OnEventRaised()
        {
            method();
        }
    }

    /// <summary>
    /// Update passes, run in this order on every tick.
    /// </summary>
    public const int BUTTON_PREPASS = 0;
    public const int BUTTON_VALIDATE = 1;
    public const int BUTTON_INVALIDATE = 2;
    public const int DOOR_PASS = 3;
    public const int BOMB_PASS = 4;
    public const int SLIME_PASS = 5;
    private const int PASS_COUNT = 6;

    public Tilemap terrain;
    public Tilemap entities;
    public BoolVariable playerHasControl;
    public IntVariable screenX;
    public IntVariable screenY;
    public IntVariable screenWidth;
    public IntVariable screenHeight;

    public GameEvent initEvent;
    public GameEvent saveEvent;
    public GameEvent resetEvent;
    public GameEvent tickEvent;
    public GameEvent deathEvent;
    public GameEvent playerResetEvent;

    public float deathPause = 1.0f;

    private MethodEvent initMethod, saveMethod, resetMethod, tickMethod, deathMethod;
    private TileBase[] savedEntities;
    private bool dying = false;

    void Awake()
    {
        initMethod = new MethodEvent(InitRoom);
        saveMethod = new MethodEvent(SaveRoom);
        resetMethod = new MethodEvent(ResetRoom);
        tickMethod = new MethodEvent(Tick);
        deathMethod = new MethodEvent(PlayerDeath);
    }

    void OnEnable()
    {
        initEvent.RegisterListener(initMethod);
        saveEvent.RegisterListener(saveMethod);
        resetEvent.RegisterListener(resetMethod);
        tickEvent.RegisterListener(tickMethod);
        deathEvent.RegisterListener(deathMethod);
    }

    void OnDisable()
    {
        initEvent.UnregisterListener(initMethod);
        saveEvent.UnregisterListener(saveMethod);
        resetEvent.UnregisterListener(resetMethod);
        tickEvent.UnregisterListener(tickMethod);
        deathEvent.UnregisterListener(deathMethod);
    }

    /// <summary>
    /// The room play starts in is initialised and saved, as a room entered later is.
    /// </summary>
    void Start()
    {
        InitRoom();
        SaveRoom();
    }

    /// <summary>
    /// Cells of the current room in index order: bottom row first, left to right.
    /// </summary>
    private IEnumerable<Vector2Int> RoomCells()
    {
        for (int y = 0; y < screenHeight; y++)
        {
            for (int x = 0; x < screenWidth; x++)
            {
                yield return new Vector2Int(screenX * screenWidth + x, screenY * screenHeight + y);
            }
        }
    }

    private void ForEachTile(System.Action<IWorldTile, Tilemap, Vector2Int> action)
    {
        foreach (Vector2Int pos in RoomCells())
        {
            if (terrain.GetTile(Vec2To3(pos)) is IWorldTile terrainTile)
            {
                action(terrainTile, terrain, pos);
            }
            if (entities.GetTile(Vec2To3(pos)) is IWorldTile entityTile)
            {
                action(entityTile, entities, pos);
            }
        }
    }

    private void InitRoom()
    {
        ForEachTile((tile, map, pos) => tile.InitTile(map, pos));
    }

    private void SaveRoom()
    {
        List<TileBase> snapshot = new List<TileBase>();
        foreach (Vector2Int pos in RoomCells())
        {
            snapshot.Add(entities.GetTile(Vec2To3(pos)));
        }
        savedEntities = snapshot.ToArray();
        ForEachTile((tile, map, pos) => tile.SaveTile(map, pos));
    }

    /// <summary>
    /// Puts the room's entities back as they were saved, then lets every tile reset its state.
    /// </summary>
    private void ResetRoom()
    {
        if (savedEntities == null)
        {
            return;
        }
        int index = 0;
        foreach (Vector2Int pos in RoomCells())
        {
            entities.SetTile(Vec2To3(pos), savedEntities[index++]);
        }
        ForEachTile((tile, map, pos) => tile.ResetTile(map, pos));
        foreach (Vector2Int pos in RoomCells())
        {
            entities.RefreshTile(Vec2To3(pos));
        }
    }

    private void Tick()
    {
        for (int pass = 0; pass < PASS_COUNT; pass++)
        {
            ForEachTile((tile, map, pos) => tile.TickTile(map, pos, pass));
        }
        HashSet<ITileTickAnimation> animations = new HashSet<ITileTickAnimation>();
        ForEachTile((tile, map, pos) =>
        {
            if (tile is ITileTickAnimation animation && animations.Add(animation))
            {
                StartCoroutine(animation.FrameAnimation());
            }
        });
    }

    private void PlayerDeath()
    {
        if (!dying)
        {
            StartCoroutine(DeathCycle());
        }
    }

    /// <summary>
    /// Control off, a pause for the death to show, the room and the hero back, control on.
    /// </summary>
    private IEnumerator DeathCycle()
    {
        dying = true;
        playerHasControl.value = false;
        yield return new WaitForSeconds(deathPause);
        resetEvent.Raise();
        playerResetEvent.Raise();
        playerHasControl.value = true;
        dying = false;
    }

    private Vector3Int Vec2To3(Vector2Int vec)
    {
        return new Vector3Int(vec.x, vec.y, vec.y);
    }
}
