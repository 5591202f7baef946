/*
 * Drives the engine from the console. Main picks a scene from the first argument and an optional
 * world file from the second, starts the scenes and prints the first screen. It then echoes each
 * input line, runs it through Step and prints again. Steps either change state directly or press
 * keys, and both kinds advance time through Run, which steps the engine frame by frame at 60
 * frames per second. Screen renders text from the objects Scenes recorded; soundsSeen and
 * clipboardSeen carry over between calls so that each print shows only sounds and clipboard text
 * that are new since the last one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

/// <summary>
/// The start: loads a scene, then reads one step a line from standard input (buttons or keys
/// pressed together, `wait SECONDS`, `clipboard TEXT`, `name TEXT`, `quit`), runs frames for about
/// half a second of real time, and prints what the screen would show.
/// </summary>
public static class Program
{
    /// <summary>
    /// One frame at 60 frames per second. Run sleeps (int)(FRAME × 1000) = 16 ms per frame, so real
    /// time runs slightly behind game time.
    /// </summary>
    const float FRAME = 1f / 60f;
    /// <summary>
    /// Number of entries in the audio source's played list that have already been printed.
    /// </summary>
    static int soundsSeen;
    /// <summary>
    /// Last clipboard text printed or set by a step; starts empty, so only a non-empty copy is
    /// reported.
    /// </summary>
    static string clipboardSeen = "";

    /// <summary>
    /// Returns 2 for an unknown scene name, and 0 otherwise.
    /// </summary>
    public static int Main(string[] args)
    {
        int scene = Scenes.TITLE;
        if (args.Length > 0)
        {
            // The position in this array doubles as the build index, because the order matches
            // TITLE 0, GAME 1 and EDITOR 2; an unknown name gives −1. Matching ignores case.
            scene = Array.IndexOf(new[] { "title", "game", "editor" }, args[0].ToLowerInvariant());
            if (scene < 0)
            {
                Console.Error.WriteLine("usage: example [title|game|editor] [WORLD_FILE for game]");
                return 2;
            }
        }
        if (args.Length > 1)
        {
            // Empty lines are dropped. Game takes its width from the first row and indexes every
            // row up to that width, so each row must be at least that long.
            Scenes.gameWorld = File.ReadAllLines(args[1]).Where(l => l.Length > 0).ToArray();
        }
        // Registering first is needed because Start loads scenes by build index.
        Scenes.Register();
        Scenes.Start(scene);
        Run(0.5f);
        Console.WriteLine(Screen());
        string line;
        // Stops at end of input, or once the game has requested quit.
        while ((line = Console.ReadLine()) != null && !Application.quitRequested)
        {
            Console.WriteLine("> " + line);
            // A false result ends the loop without another print.
            if (!Step(line.Trim()))
            {
                break;
            }
            Console.WriteLine(Screen());
        }
        Engine.Quit();
        return 0;
    }

    /// <summary>One typed step; false ends the program.</summary>
    public static bool Step(string line)
    {
        // Splits into at most two parts, so the rest keeps its inner spaces: "name My Level" gives
        // the rest "My Level".
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1] : "";
        // An empty line matches no case and falls through to a press of no keys followed by half a
        // second of frames.
        switch (words.Length == 0 ? "" : words[0].ToLowerInvariant())
        {
            case "quit":
                return false;
            case "wait":
                // Parsed with the invariant culture, so "1.5" means one and a half seconds in
                // every locale. Text that is not a number throws.
                Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                return !Application.quitRequested;
            case "clipboard":
                GUIUtility.systemCopyBuffer = rest;
                // Recording the text here keeps the next Screen call from reporting it as a
                // clipboard change.
                clipboardSeen = rest;
                return true;
            case "name":
                // levelName is assigned only when the editor scene is built.
                Scenes.texts.levelName.text = rest;
                return true;
        }
        // Every word on the line is pressed together. For example, "Up 2" presses Up and Alpha2 in
        // the same step.
        Input.Press(line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Key));
        Run(0.5f);
        return !Application.quitRequested;
    }

    /// <summary>Typed names to button or key names: digits are the number keys.</summary>
    static string Key(string word)
    {
        // "3" becomes "Alpha3". Longer digit strings such as "10" pass through unchanged.
        return word.Length == 1 && char.IsDigit(word[0]) ? "Alpha" + word : word;
    }

    /// <summary>Runs frames in real time for the given seconds.</summary>
    public static void Run(float seconds)
    {
        // Adds FRAME to t each pass, so half a second is about 30 frames. It stops early once quit
        // is requested.
        for (float t = 0; t < seconds && !Application.quitRequested; t += FRAME)
        {
            Engine.RunFrame(FRAME);
            Thread.Sleep((int)(FRAME * 1000));
        }
    }

    /// <summary>
    /// A missing component, or one whose object is inactive, counts as not on screen.
    /// </summary>
    static bool Live(Component c) => c != null && c.gameObject.activeInHierarchy;

    /// <summary>What the screen would show now.</summary>
    public static string Screen()
    {
        // Sections are printed in a fixed order: room, score line, editor status, level name,
        // menus, level selector, new sounds and clipboard change. Trailing whitespace is trimmed.
        StringBuilder s = new StringBuilder();
        if (Live(Scenes.terrain))
        {
            Room(s);
        }
        if (Live(Scenes.texts.score))
        {
            s.AppendLine("score " + Scenes.texts.score.text + "  relics " + Icons(Scenes.texts.relics) + "  keys " + Icons(Scenes.texts.keys));
        }
        if (Live(Scenes.editor) && Scenes.editor.enabled)
        {
            s.AppendLine("status: " + Scenes.texts.status.text);
        }
        if (Live(Scenes.texts.levelName) && Scenes.texts.levelName.text != "")
        {
            s.AppendLine("level name: " + Scenes.texts.levelName.text);
        }
        foreach (MenuController menu in Engine.Live<MenuController>())
        {
            // The selected option is shown in brackets and disabled options are marked.
            s.AppendLine("menu " + menu.name + ": " + string.Join("  ", menu.options.Select((o, i) =>
                (i == menu.selection ? "[" + o.buttonText.name + "]" : o.buttonText.name) + (o.disabled ? "(disabled)" : ""))));
            if (menu.name == "alertMenu")
            {
                s.AppendLine("alert: " + Scenes.texts.alertTitle.text + " | " + Scenes.texts.alertMessage.text);
            }
        }
        // The level list is shown only while its main fader is visible. The previous and next
        // entries are shown only while their own faders are.
        if (Live(Scenes.selector) && Scenes.texts.mainFader.alpha > 0)
        {
            var t = Scenes.texts;
            if (t.prevFader.alpha > 0) { s.AppendLine("  " + Shown(t.prevTitle.text + " " + t.prevRating.text)); }
            s.AppendLine("> " + Shown(t.selectedTitle.text + " " + t.selectedRating.text));
            if (t.nextFader.alpha > 0) { s.AppendLine("  " + Shown(t.nextTitle.text + " " + t.nextRating.text)); }
        }
        AudioSource audio = Engine.Live<AudioSource>().FirstOrDefault();
        if (audio != null)
        {
            // If the played list is shorter than the count already seen, printing restarts from
            // zero so that the new entries are not skipped. For example, seen 5 and list now 2
            // prints both.
            if (audio.played.Count < soundsSeen) { soundsSeen = 0; }
            var fresh = audio.played.Skip(soundsSeen).Select(c => c.name).ToList();
            soundsSeen = audio.played.Count;
            if (fresh.Count > 0) { s.AppendLine("sounds: " + string.Join(", ", fresh)); }
        }
        // Reports text copied by the game once, then remembers it.
        if (GUIUtility.systemCopyBuffer != clipboardSeen)
        {
            clipboardSeen = GUIUtility.systemCopyBuffer;
            s.AppendLine("clipboard: " + clipboardSeen);
        }
        return s.ToString().TrimEnd();
    }

    /// <summary>Rich text as it shows: without its tags.</summary>
    static string Shown(string richText) => System.Text.RegularExpressions.Regex.Replace(richText, "<[^>]*>", "");

    static int Icons(ConditionalIcon icons)
    {
        // Reads the non-public instance field "icons" by reflection and counts its entries; this
        // depends on ConditionalIcon keeping that field as a collection.
        return ((System.Collections.ICollection)typeof(ConditionalIcon).GetField("icons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(icons)).Count;
    }

    static void Room(StringBuilder s)
    {
        // The room the camera shows: it sits at the room's centre.
        int w = Assets.SCREEN_WIDTH, h = Assets.SCREEN_HEIGHT;
        // Floor division gives the room the camera is in. For example, camera x 24 with a width of
        // 16 gives room 1, and x −1 gives floor(−0.0625) = −1.
        int rx = (int)Math.Floor(Assets.camera.value.position.x / w), ry = (int)Math.Floor(Assets.camera.value.position.y / h);
        s.AppendLine("room (" + rx + ", " + ry + ")");
        // Rows are printed from the top (highest y) down, so the output reads like the screen.
        for (int y = h - 1; y >= 0; y--)
        {
            for (int x = 0; x < w; x++)
            {
                s.Append(Cell(new Vector2Int(rx * w + x, ry * h + y)));
            }
            s.AppendLine();
        }
    }

    /// <summary>One cell by the legend: cursor, hero, entity, then terrain.</summary>
    public static char Cell(Vector2Int p)
    {
        // Lookups use z equal to y, the layer the editor paints at and the hero is placed at. The
        // game's tiles, painted at z 0, are found only after they are raised to that layer.
        Vector3Int cell = new Vector3Int(p.x, p.y, p.y);
        EditController editor = Scenes.editor;
        // Priority order: the active cursor, then the enabled hero, then an entity, then terrain.
        if (Live(editor) && editor.enabled && Pos(editor.transform) == p)
        {
            return '+';
        }
        PlayerController hero = Scenes.hero;
        if (Live(hero) && hero.enabled && Pos(hero.transform) == p)
        {
            // Prints 'x' when the hero's graphic is hidden.
            return hero.gfx.enabled ? '@' : 'x';
        }
        TileBase entity = Scenes.entities.GetTile(cell);
        if (entity != null)
        {
            string sprite = Scenes.entities.GetSprite(cell)?.name ?? "";
            // The suffixes match the sprite names built in Assets.Bomb.
            if (entity is BombTile && (sprite.EndsWith("_lit") || sprite.EndsWith("_pulse")))
            {
                return 'O';
            }
            // Tiles missing from the legend print as '?'.
            return Assets.legend.TryGetValue(entity, out char e) ? e : '?';
        }
        TileBase terrain = Scenes.terrain.GetTile(cell);
        if (terrain == null)
        {
            return ' ';
        }
        // Door and button state shows only through the sprite name, so these names must match the
        // blanks made in Assets.
        string shown = Scenes.terrain.GetSprite(cell)?.name;
        if (shown == "door_open") { return '/'; }
        if (shown == "button_pressed") { return '='; }
        return Assets.legend.TryGetValue(terrain, out char t) ? t : '?';
    }

    /// <summary>
    /// Rounds the transform's x and y to the nearest cell.
    /// </summary>
    public static Vector2Int Pos(Transform t) => new Vector2Int(Mathf.RoundToInt(t.position.x), Mathf.RoundToInt(t.position.y));
}
