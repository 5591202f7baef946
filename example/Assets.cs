/*
 * Builds every shared asset once, in the static constructor: integer and boolean variables, camera
 * and tilemap holders, and the floor, wall, water, door, slime, block, key, bomb, button, relic
 * and wang tiles, each with a blank sprite and references to the shared variables and events.
 * Events and clips are made on first request by name and cached, so every caller asking for one
 * name gets the same object; this is how tiles, controllers and the sound system are tied
 * together. Each tile made here is entered in the legend with its print character. Program reads
 * that legend to draw cells, and Scenes reads it to paint worlds from rows. Slimes are built
 * before the blocks, keys and bombs that refer to them, and each colour family is cross-linked
 * only after all of its members exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

/// <summary>
/// The project's assets, made once as Unity would load them: shared events and variables, tiles,
/// and blank placeholder sprites and clips named after what they are.
/// </summary>
public static class Assets
{
    /// <summary>
    /// Room size in cells. The screenWidth and screenHeight variables start from these values.
    /// Program and Scenes use them to split the world into rooms; for example, a 32-wide world is
    /// two rooms across.
    /// </summary>
    public const int SCREEN_WIDTH = 16, SCREEN_HEIGHT = 9;

    /// <summary>
    /// Cache keyed by name, so Event returns one GameEvent per name and a raiser and a listener
    /// wired in different builders share it.
    /// </summary>
    static readonly Dictionary<string, GameEvent> events = new Dictionary<string, GameEvent>();
    /// <summary>
    /// Same cache scheme for clips. Scenes also asks for "secret_" plus each sound name, so every
    /// sound name yields two cached clips.
    /// </summary>
    static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    /// <summary>
    /// One object each, handed by reference to tiles and controllers, so a value written through
    /// one holder is read by all the others.
    /// </summary>
    public static IntVariable screenX, screenY, screenWidth, screenHeight, score, relicCount, keyCount;
    public static BoolVariable playerHasControl, buttonState;
    public static PixelSnapVariable camera;
    public static TilemapVariable terrainMap, entityMap;
    /// <summary>
    /// One gradient, shared by the slime break colours, the block trail colours and the bomb
    /// explode and trail colours.
    /// </summary>
    public static Gradient colors = new Gradient { name = "colors" };

    public static WorldTile floor, wall, water;
    public static ButtonTile button;
    public static DoorTile door;
    public static PushBlockTile block, blueBlock, greenBlock, redBlock;
    public static KeyTile key, blueKey, greenKey, redKey;
    public static BombTile bomb, blueBomb, greenBomb, redBomb, waterBomb;
    public static SlimeTile blueSlime, greenSlime, redSlime, blueBud, greenBud, redBud;
    public static RelicTile relic;
    public static WangTile wang;

    /// <summary>Print and row legend: tile to character.</summary>
    public static readonly Dictionary<TileBase, char> legend = new Dictionary<TileBase, char>();

    /// <summary>
    /// Looks the name up and, on a miss, creates a named GameEvent and stores it before returning
    /// it. Later calls with the same name hit the cache. An empty string is just another key; a
    /// null name throws from the dictionary.
    /// </summary>
    public static GameEvent Event(string name)
    {
        if (!events.TryGetValue(name, out GameEvent e))
        {
            e = ScriptableObject.CreateInstance<GameEvent>(x => x.name = name);
            events[name] = e;
        }
        return e;
    }

    /// <summary>
    /// Same get-or-create scheme as Event, keyed by clip name.
    /// </summary>
    public static AudioClip Clip(string name)
    {
        if (!clips.TryGetValue(name, out AudioClip c))
        {
            c = new AudioClip { name = name };
            clips[name] = c;
        }
        return c;
    }

    /// <summary>Every sound event with its clip, as the shared scene's SoundSystem plays them.</summary>
    public static readonly string[] sounds = {
        "song", "move", "moveWater", "jumpWater", "fail", "deathSound", "attack", "push", "getKey", "getRelic",
        "burn", "extinguish", "explode", "slime", "kick", "button", "breakSlime", "cursor", "mode",
        "changeTile", "placePlayer", "placeTerrain", "placeEntity", "placeError"
    };

    /// <summary>A blank placeholder sprite, filled with one colour so pieces can be told apart.</summary>
    public static Sprite Blank(string name, Color fill = default)
    {
        // 16 by 16 pixels; the colour array below has 16 × 16 = 256 entries, one for each pixel,
        // as SetPixels expects.
        Texture2D texture = new Texture2D(16, 16) { name = name };
        Color[] pixels = new Color[256];
        // With the default fill (all zero components), the sprite is fully transparent.
        Array.Fill(pixels, fill);
        texture.SetPixels(pixels);
        // The rect covers the whole texture, the pivot is its centre, and 16 pixels per unit make
        // the sprite one world unit, or one cell, across.
        return Sprite.Create(texture, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16);
    }

    /// <summary>
    /// Sets the asset's name before running the caller's init, both inside the creation callback.
    /// </summary>
    static T Asset<T>(string name, Action<T> init) where T : ScriptableObject, new()
    {
        return ScriptableObject.CreateInstance<T>(x => { x.name = name; init(x); });
    }

    static IntVariable Int(string name, int value) => Asset<IntVariable>(name, x => x.value = value);

    /// <summary>
    /// Runs once, before the first use of any Assets member. The steps are ordered so that every
    /// asset a tile refers to already exists when the tile is built.
    /// </summary>
    static Assets()
    {
        screenX = Int("screenX", 0);
        screenY = Int("screenY", 0);
        screenWidth = Int("screenWidth", SCREEN_WIDTH);
        screenHeight = Int("screenHeight", SCREEN_HEIGHT);
        score = Int("score", 0);
        relicCount = Int("relicCount", 0);
        keyCount = Int("keyCount", 0);
        // The empty init leaves these holders at their default values.
        playerHasControl = Asset<BoolVariable>("playerHasControl", x => { });
        buttonState = Asset<BoolVariable>("buttonState", x => { });
        camera = Asset<PixelSnapVariable>("camera", x => { });
        terrainMap = Asset<TilemapVariable>("terrainMap", x => { });
        entityMap = Asset<TilemapVariable>("entityMap", x => { });

        // Floor is open to entities and fillable by slime. Wall is solid and blocks slime. Water
        // is open to entities but blocks slime, and carries the water material.
        floor = World("floor", EntityCollision.OPEN, SlimeCollision.FILLABLE, TileMaterial.NORMAL, '.');
        wall = World("wall", EntityCollision.SOLID, SlimeCollision.BLOCKING, TileMaterial.NORMAL, '#');
        water = World("water", EntityCollision.OPEN, SlimeCollision.BLOCKING, TileMaterial.WATER, '~');
        // Not made through a helper, so its legend entry is added by hand below.
        door = Asset<DoorTile>("door", x =>
        {
            x.sprite = Blank("door_closed");
            x.openSprite = Blank("door_open");
            x.buttonState = buttonState;
            x.entityMap = entityMap;
            x.deathEvent = Event("death");
        });
        legend[door] = '|';

        // The three buds share ':', so that character maps to three tiles and cannot pick one;
        // Scenes.Game skips it when painting rows.
        blueSlime = Slime("blue_slime", SlimeColor.BLUE, false, 'b');
        greenSlime = Slime("green_slime", SlimeColor.GREEN, false, 'g');
        redSlime = Slime("red_slime", SlimeColor.RED, false, 'r');
        blueBud = Slime("blue_bud", SlimeColor.BLUE, true, ':');
        greenBud = Slime("green_bud", SlimeColor.GREEN, true, ':');
        redBud = Slime("red_bud", SlimeColor.RED, true, ':');
        // Links each colour pair both ways. For example, blueSlime.budSlime and blueBud.budSlime
        // are both blueBud, and both fullSlime fields are blueSlime.
        foreach (var (full, bud) in new[] { (blueSlime, blueBud), (greenSlime, greenBud), (redSlime, redBud) })
        {
            full.fullSlime = bud.fullSlime = full;
            full.budSlime = bud.budSlime = bud;
        }

        // The plain block carries no slime. The three coloured blocks share '%', which Scenes.Game
        // skips for the same reason as ':'.
        block = Block("push_block", null, 'B');
        blueBlock = Block("blue_push_block", blueSlime, '%');
        greenBlock = Block("green_push_block", greenSlime, '%');
        redBlock = Block("red_push_block", redSlime, '%');
        // Every block variant holds references to all four variants, itself included.
        foreach (PushBlockTile b in new[] { block, blueBlock, greenBlock, redBlock })
        {
            b.noSlimeBlock = block; b.blueSlimeBlock = blueBlock; b.greenSlimeBlock = greenBlock; b.redSlimeBlock = redBlock;
        }

        key = Key("key", null, 'k');
        blueKey = Key("blue_key", blueSlime, 'K');
        greenKey = Key("green_key", greenSlime, 'K');
        redKey = Key("red_key", redSlime, 'K');
        foreach (KeyTile k in new[] { key, blueKey, greenKey, redKey })
        {
            k.noSlimeKey = key; k.blueSlimeKey = blueKey; k.greenSlimeKey = greenKey; k.redSlimeKey = redKey;
        }

        // The water bomb has no slime and its own character 'w'. The coloured bombs share 'Q',
        // which Game skips.
        bomb = Bomb("bomb", null, false, 'o');
        blueBomb = Bomb("blue_bomb", blueSlime, false, 'Q');
        greenBomb = Bomb("green_bomb", greenSlime, false, 'Q');
        redBomb = Bomb("red_bomb", redSlime, false, 'Q');
        waterBomb = Bomb("water_bomb", null, true, 'w');
        // Five-way links, so each bomb refers to the plain, coloured and water variants.
        foreach (BombTile b in new[] { bomb, blueBomb, greenBomb, redBomb, waterBomb })
        {
            b.noSlimeBomb = bomb; b.blueSlimeBomb = blueBomb; b.greenSlimeBomb = greenBomb; b.redSlimeBomb = redBomb; b.waterBomb = waterBomb;
        }

        // Presses when the player stands on it (triggerOnPlayer) or when one of the entity tiles
        // listed in triggerEntities does. That list holds the plain and coloured blocks, the plain
        // bomb and the water bomb.
        button = Asset<ButtonTile>("button", x =>
        {
            x.sprite = Blank("button");
            x.activeSprite = Blank("button_pressed");
            x.entities = entityMap;
            x.buttonType = ButtonTile.ButtonType.ANY_TRIGGERED;
            x.screenWidth = screenWidth;
            x.screenHeight = screenHeight;
            x.playButtonSound = Event("button");
            x.buttonState = buttonState;
            x.triggerOnPlayer = true;
            x.triggerEntities = new List<TileBase> { block, blueBlock, greenBlock, redBlock, bomb, waterBomb };
        });
        legend[button] = '_';

        relic = Asset<RelicTile>("relic", x =>
        {
            x.sprite = Blank("relic");
            x.playGetSound = Event("getRelic");
            x.relicCount = relicCount;
        });
        legend[relic] = '*';

        // Only the field set to "background" and the sprites set here are configured on the wang
        // tile. It gets no legend entry.
        wang = Asset<WangTile>("wang", x =>
        {
            x.tileGroup = "background";
            x.defaultSprite = Blank("wang_default");
            int n = 0;
            // GetFields with no flags returns public fields. Only Sprite fields whose names
            // contain an underscore are filled, so a defaultSprite field, having no underscore,
            // keeps the blank set above.
            foreach (var field in typeof(WangTile).GetFields())
            {
                if (field.FieldType == typeof(Sprite) && field.Name.Contains("_"))
                {
                    n++;
                    // n counts the filled fields from 1, giving each a distinct colour. For
                    // example, the third field gets red 3/20 = 0.15, green 1 − 0.15 = 0.85 and
                    // blue 0.5.
                    field.SetValue(x, Blank("wang_" + field.Name, new Color(n / 20f, 1 - n / 20f, 0.5f, 1)));
                }
            }
        });
    }

    /// <summary>
    /// Shared pattern of every helper: create a named tile with a blank sprite of the same name,
    /// configure it, and then record its print character in the legend.
    /// </summary>
    static WorldTile World(string name, EntityCollision e, SlimeCollision s, TileMaterial m, char c)
    {
        WorldTile tile = Asset<WorldTile>(name, x => { x.sprite = Blank(name); x.entityCollision = e; x.slimeCollision = s; x.tileMaterial = m; });
        legend[tile] = c;
        return tile;
    }

    /// <summary>
    /// isBud separates a bud from a full slime. Both kinds get the same shared screen, terrain,
    /// event and colour references.
    /// </summary>
    static SlimeTile Slime(string name, SlimeColor color, bool bud, char c)
    {
        SlimeTile tile = Asset<SlimeTile>(name, x =>
        {
            x.sprite = Blank(name);
            x.isBud = bud;
            x.slimeColor = color;
            x.screenWidth = screenWidth;
            x.screenHeight = screenHeight;
            x.terrainMap = terrainMap;
            x.deathEvent = Event("death");
            x.playSlimeSound = Event("slime");
            x.playBreakSound = Event("breakSlime");
            x.breakColors = colors;
        });
        legend[tile] = c;
        return tile;
    }

    /// <summary>
    /// A null slime makes the plain block; otherwise the block carries that colour's full slime
    /// tile.
    /// </summary>
    static PushBlockTile Block(string name, SlimeTile slime, char c)
    {
        PushBlockTile tile = Asset<PushBlockTile>(name, x =>
        {
            x.sprite = Blank(name);
            x.screenWidth = screenWidth;
            x.screenHeight = screenHeight;
            x.terrainMap = terrainMap;
            x.entityMap = entityMap;
            x.playPushSound = Event("push");
            x.trailColors = colors;
            x.slimeTile = slime;
        });
        legend[tile] = c;
        return tile;
    }

    /// <summary>
    /// Keys count into the shared keyCount variable, which the game scene's key icons also read.
    /// </summary>
    static KeyTile Key(string name, SlimeTile slime, char c)
    {
        KeyTile tile = Asset<KeyTile>(name, x =>
        {
            x.sprite = Blank(name);
            x.playGetSound = Event("getKey");
            x.keyCount = keyCount;
            x.screenWidth = screenWidth;
            x.screenHeight = screenHeight;
            x.terrainMap = terrainMap;
            x.slimeTile = slime;
        });
        legend[tile] = c;
        return tile;
    }

    /// <summary>
    /// The lit and pulse sprites are named with the "_lit" and "_pulse" suffixes, which
    /// Program.Cell checks to print a triggered bomb as 'O'; renaming them changes the printout.
    /// </summary>
    static BombTile Bomb(string name, SlimeTile slime, bool wet, char c)
    {
        BombTile tile = Asset<BombTile>(name, x =>
        {
            // normalSprite and the starting sprite are the same blank object.
            x.normalSprite = x.sprite = Blank(name);
            x.triggeredSprite = Blank(name + "_lit");
            x.pulseSprite = Blank(name + "_pulse");
            x.screenWidth = screenWidth;
            x.screenHeight = screenHeight;
            x.screenX = screenX;
            x.screenY = screenY;
            x.deathEvent = Event("death");
            x.terrainMap = terrainMap;
            x.entityMap = entityMap;
            x.playBurnSound = Event("burn");
            x.playExtinguishSound = Event("extinguish");
            x.playExplodeSound = Event("explode");
            x.playSlimeSound = Event("slime");
            x.playKickSound = Event("kick");
            x.explodeColors = colors;
            x.trailColors = colors;
            x.isWaterBomb = wet;
            x.slimeTile = slime;
        });
        legend[tile] = c;
        return tile;
    }
}
