/*
 * Builds, in code, the objects each scene would hold, and records the ones Program and the tests
 * read in static fields. Register ties each build index to a builder; Start unloads every loaded
 * scene, loads the shared scene and then the chosen one additively, and runs a frame of zero
 * seconds. Each builder creates objects through Add and wires them to shared Assets variables, and
 * to events fetched by name, so components built in different places meet through those shared
 * objects. Static fields keep their last values across loads, which is why the Title and Game
 * builders start by clearing the fields their scene does not build and Program checks objects for
 * liveness before printing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using TMPro;
using HitchLib;

/// <summary>
/// The host's part: builds the objects each scene would hold, by build index
/// (0 title, 1 game, 2 editor, 3 shared).
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The first three indexes match the order of Program's scene-name array.
    /// </summary>
    public const int TITLE = 0, GAME = 1, EDITOR = 2, SHARED = 3;

    /// <summary>The default world of the game scene, top row first (legend in the README).</summary>
    public static readonly string[] defaultWorld = {
        "################################",
        "#..............##..............#",
        "#.~~~.....k....##..r...........#",
        "#.~~~..........##..............#",
        "#..@...B...._..|........*......#",
        "#..............##..............#",
        "#......o.......##..............#",
        "#..............##..............#",
        "################################",
    };

    /// <summary>World rows for the next game scene load; null for the default.</summary>
    public static string[] gameWorld;

    /// <summary>What the last built world scene holds, for the print and the tests.</summary>
    public static Tilemap terrain, entities;
    /// <summary>
    /// Set by the builders. Game and Title clear only some of these fields, so a field can still
    /// point at an object from an earlier scene.
    /// </summary>
    public static PlayerController hero;
    public static EditController editor;
    public static EntityController entityController;
    public static WorldSerialization serialization;
    public static PlayModeManager playMode;
    public static MenuManager menuManager;
    public static PublishedLevelSelector selector;
    public static RoomAnalytics analytics;
    /// <summary>
    /// Created once. Its fields are overwritten by whichever builder makes each text.
    /// </summary>
    public static SceneTexts texts = new SceneTexts();
    public static Tilemap background;

    /// <summary>
    /// The UI objects Program prints from, gathered in one place.
    /// </summary>
    public class SceneTexts
    {
        public TextMeshProUGUI levelName, alertTitle, alertMessage;
        public Text status, score;
        public ConditionalIcon relics, keys;
        public TextMeshProUGUI prevTitle, prevRating, selectedTitle, selectedRating, nextTitle, nextRating;
        public CanvasGroup mainFader, prevFader, nextFader;
    }

    public static void Register()
    {
        SceneManager.Register(TITLE, Title);
        // gameWorld is read each time the game scene is built, not at registration, so setting it
        // later still applies; null falls back to the default world.
        SceneManager.Register(GAME, () => Game(gameWorld ?? defaultWorld));
        SceneManager.Register(EDITOR, Editor);
        SceneManager.Register(SHARED, Shared);
    }

    /// <summary>Starts as the Unity editor would with the shared scene and one other open.</summary>
    public static void Start(int scene)
    {
        // Going from last to first leaves the indexes still to visit unchanged if an unload
        // removes a scene at once.
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(i));
        }
        SceneManager.LoadScene(SHARED, LoadSceneMode.Additive);
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        Engine.RunFrame(0);
    }

    /// <summary>
    /// Init runs after the component is attached, with the object already under its parent if one
    /// was given.
    /// </summary>
    public static T Add<T>(string name, Action<T> init = null, Transform parent = null) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        T c = go.AddComponent<T>();
        init?.Invoke(c);
        return c;
    }

    static TextMeshProUGUI TMP(string name, Transform parent = null) => Add<TextMeshProUGUI>(name, null, parent);

    /// <summary>
    /// Reads version.txt beside the executable, trimmed, on every call; a missing file throws.
    /// </summary>
    static TextAsset VersionFile() => new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "version.txt")).Trim());

    static void Shared()
    {
        PixelSnap cam = Add<PixelSnap>("camera");
        // Publishes the camera into Assets.camera, which Program.Room reads to find the current
        // room.
        cam.gameObject.AddComponent<PixelSnapStash>().variable = Assets.camera;
        ParticleSystem particles = Add<ParticleSystem>("particles");
        particles.gameObject.AddComponent<ParticleController>();
        AudioSource audio = Add<AudioSource>("sound");
        List<SoundSystem.SoundEffect> effects = new List<SoundSystem.SoundEffect>();
        // One effect per name in Assets.sounds, pairing the named event with a real clip and a
        // "secret_" clip. Only burn, slime, explode and kick are pooled.
        foreach (string sound in Assets.sounds)
        {
            effects.Add(new SoundSystem.SoundEffect
            {
                gameEvent = Assets.Event(sound),
                realSound = Assets.Clip(sound),
                secretSound = Assets.Clip("secret_" + sound),
                poolEffect = sound == "burn" || sound == "slime" || sound == "explode" || sound == "kick"
            });
        }
        audio.gameObject.AddComponent<SoundSystem>().soundEffects = effects.ToArray();
    }

    /// <summary>
    /// Both maps are published into the shared tilemap holders. The fixer, given the world size, is
    /// added only when fix is true: the game passes true and the editor false.
    /// </summary>
    static void Maps(int width, int height, bool fix)
    {
        terrain = Add<Tilemap>("terrain");
        entities = Add<Tilemap>("entities");
        foreach (var (map, variable) in new[] { (terrain, Assets.terrainMap), (entities, Assets.entityMap) })
        {
            map.gameObject.AddComponent<TilemapStash>().variable = variable;
            if (fix)
            {
                TileMapFixer fixer = map.gameObject.AddComponent<TileMapFixer>();
                fixer.worldMaxX = width;
                fixer.worldMaxY = height;
            }
        }
    }

    /// <summary>
    /// The hero is placed at z equal to its y, the same layer Program.Cell looks up. It reads
    /// terrain, entities and entityController as they are when called, so Maps and Controller must
    /// run first.
    /// </summary>
    static PlayerController Hero(Vector2Int start)
    {
        GameObject go = new GameObject("hero");
        go.transform.position = new Vector3(start.x, start.y, start.y);
        SpriteRenderer Part(string name) => Add<SpriteRenderer>(name, null, go.transform);
        PlayerController p = go.AddComponent<PlayerController>();
        p.terrain = terrain;
        p.entities = entities;
        p.playerCam = Assets.camera;
        p.entityController = entityController;
        p.gfx = Part("gfx");
        p.shadow = Part("shadow");
        p.deathSlime = Part("deathSlime");
        p.deathSlime.enabled = false;
        p.playerHasControl = Assets.playerHasControl;
        p.screenX = Assets.screenX;
        p.screenY = Assets.screenY;
        p.screenWidth = Assets.screenWidth;
        p.screenHeight = Assets.screenHeight;
        p.deathEvent = Assets.Event("death");
        p.initEvent = Assets.Event("roomInit");
        p.saveEvent = Assets.Event("roomSave");
        p.resetEvent = Assets.Event("roomReset");
        p.playerResetEvent = Assets.Event("playerReset");
        p.tickEvent = Assets.Event("tick");
        p.playSong = Assets.Event("song");
        p.playMoveSound = Assets.Event("move");
        p.playMoveWaterSound = Assets.Event("moveWater");
        p.playJumpWaterSound = Assets.Event("jumpWater");
        p.playFailSound = Assets.Event("fail");
        p.playDeathSound = Assets.Event("deathSound");
        p.playAttackSound = Assets.Event("attack");
        // Fills every public Sprite field with a blank named after the field, and every public
        // Gradient field with a new named gradient.
        foreach (var field in typeof(PlayerController).GetFields())
        {
            if (field.FieldType == typeof(Sprite))
            {
                field.SetValue(p, Assets.Blank(field.Name));
            }
            else if (field.FieldType == typeof(Gradient))
            {
                field.SetValue(p, new Gradient { name = field.Name });
            }
        }
        // heroGroundDown is one of the sprites filled by the loop, so this line must come after
        // it.
        p.gfx.sprite = p.heroGroundDown;
        return p;
    }

    /// <summary>
    /// Reads the current terrain and entity maps, so Maps must have run.
    /// </summary>
    static EntityController Controller()
    {
        return Add<EntityController>("entityController", e =>
        {
            e.terrain = terrain;
            e.entities = entities;
            e.playerHasControl = Assets.playerHasControl;
            e.screenX = Assets.screenX;
            e.screenY = Assets.screenY;
            e.screenWidth = Assets.screenWidth;
            e.screenHeight = Assets.screenHeight;
            e.initEvent = Assets.Event("roomInit");
            e.saveEvent = Assets.Event("roomSave");
            e.resetEvent = Assets.Event("roomReset");
            e.tickEvent = Assets.Event("tick");
            e.deathEvent = Assets.Event("death");
            e.playerResetEvent = Assets.Event("playerReset");
        });
    }

    static RoomAnalytics Analytics(string roomName)
    {
        // Also stored in the static analytics field.
        return analytics = Add<RoomAnalytics>("analytics", a =>
        {
            a.roomName = roomName;
            a.roomInitEvent = Assets.Event("roomInit");
            a.playerDeathEvent = Assets.Event("death");
            a.gameCloseEvent = Assets.Event("gameClose");
            a.quitGameEvent = Assets.Event("quitGame");
            a.voteUpEvent = Assets.Event("voteUp");
            a.voteDownEvent = Assets.Event("voteDown");
            a.saveEvent = Assets.Event("levelSave");
            a.loadEvent = Assets.Event("levelLoad");
            a.publishEvent = Assets.Event("publish");
            a.testEvent = Assets.Event("test");
            a.editEvent = Assets.Event("edit");
            a.screenX = Assets.screenX;
            a.screenY = Assets.screenY;
            a.screenWidth = Assets.screenWidth;
            a.screenHeight = Assets.screenHeight;
            a.versionFile = VersionFile();
        });
    }

    static void Loader(GameEvent loadEvent, int sceneIndex, GameEvent quitEvent = null)
    {
        Add<SceneEventLoader>("loader", l => { l.loadEvent = loadEvent; l.sceneIndex = sceneIndex; l.quitEvent = quitEvent; });
    }

    /// <summary>
    /// Every scene builder but Shared ends with this call: a SceneLoad for the shared index, and a
    /// loader with no load event, index 0 and the quitGame event.
    /// </summary>
    static void Common()
    {
        Add<SceneLoad>("sceneLoad", s => s.sceneIndex = SHARED);
        Loader(null, 0, Assets.Event("quitGame"));
    }

    /// <summary>The main game: the world painted at z 0 from rows; TileMapFixer raises it at Start.</summary>
    static void Game(string[] rows)
    {
        editor = null;
        menuManager = null;
        // Width comes from the first row and height from the row count. The default world is 32 by
        // 9, two rooms across.
        int width = rows[0].Length, height = rows.Length;
        Maps(width, height, true);
        // Used when no '@' appears; if several appear, the last one wins.
        Vector2Int start = new Vector2Int(1, 1);
        for (int r = 0; r < height; r++)
        {
            for (int x = 0; x < width; x++)
            {
                // Row 0 is the top, so with 9 rows r = 0 gives y = 8.
                int y = height - 1 - r;
                char c = rows[r][x];
                if (c == '@')
                {
                    start = new Vector2Int(x, y);
                }
                TileBase tile = null;
                // Scans the whole legend for the character. The characters shared by several tiles
                // are skipped, so those cells get floor only. '@' and unknown characters match
                // nothing and likewise give floor.
                foreach (var pair in Assets.legend)
                {
                    if (pair.Value == c && c != ':' && c != '%' && c != 'K' && c != 'Q')
                    {
                        tile = pair.Key;
                    }
                }
                bool isTerrain = tile is WorldTile || tile is ButtonTile || tile is DoorTile;
                // Every cell gets terrain. Entity characters get floor beneath them; for example,
                // 'k' gives floor terrain plus a key entity.
                terrain.SetTile(new Vector3Int(x, y, 0), isTerrain ? tile : Assets.floor);
                if (tile != null && !isTerrain)
                {
                    entities.SetTile(new Vector3Int(x, y, 0), tile);
                }
            }
        }
        Add<ProgressTracker>("progress", p => { p.score = Assets.score; p.relicCount = Assets.relicCount; p.keyCount = Assets.keyCount; });
        Add<ScoreTracker>("scoreTracker", s =>
        {
            s.roomInitEvent = Assets.Event("roomInit");
            s.score = Assets.score;
            s.screenX = Assets.screenX;
            s.screenY = Assets.screenY;
        });
        entityController = Controller();
        hero = Hero(start);
        // ShowNumber pads the score to at least five digits, matching the "00000" start text.
        texts.score = Add<Text>("scoreText", t => t.text = "00000");
        texts.score.gameObject.AddComponent<ShowNumber>().textUI = texts.score;
        texts.score.GetComponent<ShowNumber>().number = Assets.score;
        texts.score.GetComponent<ShowNumber>().minLength = 5;
        // One bare object serves as the icon prefab for both relics and keys.
        GameObject icon = new GameObject("icon");
        texts.relics = Add<ConditionalIcon>("relicIcons", i => { i.variable = Assets.relicCount; i.iconPrefab = icon; });
        texts.keys = Add<ConditionalIcon>("keyIcons", i => { i.variable = Assets.keyCount; i.iconPrefab = icon; });
        Analytics("main_game");
        Common();
    }

    /// <summary>
    /// Closes the menu by default; show names another menu to open, and a null event name leaves
    /// the option without an event.
    /// </summary>
    static MenuController.MenuOption Option(string text, Transform menu, string eventName = null, MenuController show = null, bool close = true)
    {
        return new MenuController.MenuOption
        {
            buttonText = TMP(text, menu),
            optionEvent = eventName == null ? null : Assets.Event(eventName),
            showMenu = show,
            closeMenu = close
        };
    }

    static MenuController Menu(string name) => Add<MenuController>(name);

    /// <summary>The level editor: every cell floor, as a fresh level.</summary>
    static void Editor()
    {
        // Two by two rooms, so 32 by 18 cells.
        const int worldWidth = 2, worldHeight = 2;
        int width = worldWidth * Assets.SCREEN_WIDTH, height = worldHeight * Assets.SCREEN_HEIGHT;
        Maps(width, height, false);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Painted at z equal to y, the layer Program.Cell looks up.
                terrain.SetTile(new Vector3Int(x, y, y), Assets.floor);
            }
        }
        // The array order gives each tile's index for the editor and the serializer. Index 0 of
        // the entity array is null, meaning an empty cell.
        TileBase[] terrainTiles = { Assets.floor, Assets.wall, Assets.water, Assets.button, Assets.door };
        TileBase[] entityTiles = { null, Assets.block, Assets.key, Assets.bomb, Assets.relic, Assets.blueSlime, Assets.greenSlime, Assets.redSlime };
        entityController = Controller();
        PlayerController player = Hero(new Vector2Int(1, 1));
        // The player is disabled while editing, so Program.Cell prints the cursor and not '@' at
        // the player's position.
        player.enabled = false;
        texts.status = Add<Text>("statusBar");
        editor = Add<EditController>("cursor", e =>
        {
            e.terrain = terrain;
            e.entities = entities;
            e.playerCam = Assets.camera;
            e.player = player;
            e.playerPlacer = Add<SpriteRenderer>("placer", null, player.transform);
            e.selectorGFX = e.gameObject.AddComponent<SpriteRenderer>();
            e.statusBar = texts.status;
            e.initRoom = Assets.Event("roomInit");
            e.worldWidth = worldWidth;
            e.worldHeight = worldHeight;
            e.screenWidth = Assets.screenWidth;
            e.screenHeight = Assets.screenHeight;
            e.screenX = Assets.screenX;
            e.screenY = Assets.screenY;
            e.playMoveSound = Assets.Event("cursor");
            e.playModeSound = Assets.Event("mode");
            e.playChangeTileSound = Assets.Event("changeTile");
            e.playPlacePlayerSound = Assets.Event("placePlayer");
            e.playPlaceTerrainSound = Assets.Event("placeTerrain");
            e.playPlaceEntitySound = Assets.Event("placeEntity");
            e.playPlaceErrorSound = Assets.Event("placeError");
            e.terrainTiles = terrainTiles;
            e.entityTiles = entityTiles;
        });
        hero = player;

        // Their order in the manager's array below makes the play-mode menu index 2, the value
        // given to serialization as playModeMenuIndex.
        MenuController main = Menu("mainMenu"), alert = Menu("alertMenu"), play = Menu("playModeMenu");
        main.options = new[] {
            Option("Test", main.transform, "test"),
            Option("Edit", main.transform, "edit"),
            Option("Save", main.transform, "levelSave", alert),
            Option("Load", main.transform, "levelLoad", alert),
            Option("Publish", main.transform, "publish", alert),
            Option("Quit", main.transform, "gameClose"),
        };
        alert.options = new[] { Option("OK", alert.transform) };
        play.options = new[] {
            Option("Vote up", play.transform, "voteUp"),
            Option("Vote down", play.transform, "voteDown"),
            Option("Save", play.transform, "levelSave", alert),
            Option("Quit", play.transform, "gameClose"),
        };
        texts.levelName = TMP("levelName");
        texts.alertTitle = TMP("alertTitle", alert.transform);
        texts.alertMessage = TMP("alertMessage", alert.transform);

        RoomAnalytics roomAnalytics = Analytics("level_editor");
        // The editor's analytics start disabled; serialization and the voter still hold them.
        roomAnalytics.enabled = false;
        // Created before serialization but wired after it, because each refers to the other.
        playMode = Add<PlayModeManager>("playMode");
        menuManager = Add<MenuManager>("menuManager", m =>
        {
            m.menus = new[] { main, alert, play };
            m.highlightColor = new Color(1, 1, 0);
            m.disabledHighlightColor = new Color(0.5f, 0.5f, 0.5f);
        });
        serialization = Add<WorldSerialization>("serialization", w =>
        {
            w.saveEvent = Assets.Event("levelSave");
            w.loadEvent = Assets.Event("levelLoad");
            w.publishEvent = Assets.Event("publish");
            w.player = player.transform;
            w.terrain = terrain;
            w.entities = entities;
            w.terrainTiles = terrainTiles;
            w.entityTiles = entityTiles;
            // Three bits hold the values 0 to 7: enough for the 5 terrain tiles, and exactly the 8
            // entity entries.
            w.terrainBits = 3;
            w.entityBits = 3;
            w.screenWidth = Assets.screenWidth;
            w.screenHeight = Assets.screenHeight;
            w.worldWidth = worldWidth;
            w.worldHeight = worldHeight;
            w.levelName = texts.levelName;
            w.alertTitle = texts.alertTitle;
            w.alertMessage = texts.alertMessage;
            w.mainMenu = main;
            w.alertMenu = alert;
            w.roomAnalytics = roomAnalytics;
            w.menuManager = menuManager;
            w.playModeManager = playMode;
            w.playModeMenuIndex = 2;
            w.editController = editor;
        });
        playMode.testEvent = Assets.Event("test");
        playMode.editEvent = Assets.Event("edit");
        playMode.roomInitEvent = Assets.Event("roomInit");
        playMode.roomSaveEvent = Assets.Event("roomSave");
        playMode.worldSerialization = serialization;
        playMode.editController = editor;
        playMode.player = player;
        Add<LevelVoter>("voter", v => { v.upVoteEvent = Assets.Event("voteUp"); v.downVoteEvent = Assets.Event("voteDown"); v.apiAccess = roomAnalytics; });
        Common();
    }

    /// <summary>The title: menu, shared levels, a scrolling autotiled background.</summary>
    static void Title()
    {
        editor = null;
        hero = null;
        terrain = entities = null;
        background = Add<Tilemap>("background");
        // A ring of wang tiles, flipped so that the first string is the top row.
        string[] shape = { "..######..", ".########.", "###....###", ".########.", "..######.." };
        for (int r = 0; r < shape.Length; r++)
        {
            for (int x = 0; x < shape[r].Length; x++)
            {
                if (shape[r][x] == '#')
                {
                    background.SetTile(new Vector3Int(x, shape.Length - 1 - r, 0), Assets.wang);
                }
            }
        }
        PixelSnap scroller = Add<PixelSnap>("backgroundCamera");
        Add<TitleCameraScroll>("scroll", s => { s.mover = scroller; s.startPos = new Vector3(0, 0, -10); s.endPos = new Vector3(10, 0, -10); });
        Add<UIBob>("logo", b => { b.xAmount = 0; b.yAmount = 4; b.period = 2; }).gameObject.AddComponent<RectTransform>();
        Text version = Add<Text>("version");
        version.gameObject.AddComponent<ShowTextFile>().textUI = version;
        version.GetComponent<ShowTextFile>().textFile = VersionFile();
        StartupScale scale = Add<StartupScale>("scaled");
        scale.xScale = new IntReference { constantValue = 2 };
        scale.yScale = new IntReference { constantValue = 2 };
        // The z scale follows the screenWidth variable, while x and y use the constant 2.
        scale.zScale = new IntReference { useConstant = false, variable = Assets.screenWidth };

        MenuController title = Menu("titleMenu");
        // "Shared levels" keeps the title menu open, with its event going to the level selector.
        title.options = new[] {
            Option("Play", title.transform, "play"),
            Option("Shared levels", title.transform, "openShared", null, false),
            Option("Level editor", title.transform, "openEditor"),
            Option("Quit", title.transform, "gameClose"),
        };
        menuManager = Add<MenuManager>("menuManager", m =>
        {
            m.menus = new[] { title };
            m.keepOpen = true;
            m.highlightColor = new Color(1, 1, 0);
        });
        RoomAnalytics roomAnalytics = Analytics("title");
        texts.mainFader = Add<CanvasGroup>("levels");
        texts.prevFader = Add<CanvasGroup>("prev");
        texts.nextFader = Add<CanvasGroup>("next");
        selector = Add<PublishedLevelSelector>("selector", s =>
        {
            s.mainFader = texts.mainFader;
            s.prevFader = texts.prevFader;
            s.nextFader = texts.nextFader;
            // Each text is given to both the selector and texts, so Screen prints the same objects
            // the selector updates.
            s.prevTitle = texts.prevTitle = TMP("prevTitle");
            s.prevRating = texts.prevRating = TMP("prevRating");
            s.selectedTitle = texts.selectedTitle = TMP("selectedTitle");
            s.selectedRating = texts.selectedRating = TMP("selectedRating");
            s.nextTitle = texts.nextTitle = TMP("nextTitle");
            s.nextRating = texts.nextRating = TMP("nextRating");
            s.openEvent = Assets.Event("openShared");
            s.startLevel = Assets.Event("startLevel");
            s.menu = menuManager;
            s.roomAnalytics = roomAnalytics;
        });
        // Starting a shared level and opening the editor both load the editor scene; play loads
        // the game scene.
        Loader(Assets.Event("startLevel"), EDITOR);
        Loader(Assets.Event("play"), GAME);
        Loader(Assets.Event("openEditor"), EDITOR);
        Common();
    }
}
