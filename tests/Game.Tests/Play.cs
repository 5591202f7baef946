using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using GameStats;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the example's scenes as the start does: the stats stand-in runs in-process on a free
/// loopback port, PlayerPrefs go to a temporary file, frames run with typed input.
/// </summary>
static class Play
{
    public static StatsServer server;
    public static int port;
    /// <summary>The requests the server stand-in took, one line each.</summary>
    public static StringWriter requests = new StringWriter();
    static TextWriter log = TextWriter.Synchronized(requests);
    public static string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId + ".json");

    [ModuleInitializer]
    internal static void Init()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new StatsServer(port, log);
        server.Start();
        Environment.SetEnvironmentVariable("STATS_API_URL", "http://127.0.0.1:" + port + "/");
        Environment.SetEnvironmentVariable("PLAYER_PREFS", prefs);
        Scenes.Register();
    }

    /// <summary>A scene with the shared one, from a clean save; game rows are top row first.</summary>
    public static void Start(int scene, params string[] rows)
    {
        File.Delete(prefs);
        Restart(scene, rows);
    }

    /// <summary>The scene again, keeping what PlayerPrefs hold.</summary>
    public static void Restart(int scene, params string[] rows)
    {
        Application.quitRequested = false;
        MenuManager.getMenuOpen = false;
        PublishedLevelSelector.currentLevelData = null;
        PublishedLevelSelector.currentLevelUUID = null;
        Scenes.gameWorld = rows.Length > 0 ? rows : null;
        Scenes.Start(scene);
        Frames(3);
    }

    public static void Frames(int count, float deltaTime = 1f / 60f)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame(deltaTime);
        }
    }

    /// <summary>Presses the buttons or keys for one frame, then lets the move play out.</summary>
    public static void Press(params string[] names)
    {
        Input.Press(names);
        Frames(45);
    }

    /// <summary>Runs frames in real time until the condition holds (network replies need it).</summary>
    public static void Until(Func<bool> condition, float deltaTime = 1f / 60f)
    {
        DateTime end = DateTime.Now.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Engine.RunFrame(deltaTime);
            Thread.Sleep(2);
        }
    }

    /// <summary>The analytics events the server recorded with this name.</summary>
    public static System.Collections.Specialized.NameValueCollection[] Events(string name)
    {
        lock (server.levels)
        {
            return server.events.Where(e => e["event"] == name).ToArray();
        }
    }

    static MenuController Open() => Engine.Live<MenuController>().FirstOrDefault();

    /// <summary>Opens the default menu if none is, then picks the named option.</summary>
    public static void Pick(string option)
    {
        if (Open() == null)
        {
            Play.Press("Escape");
        }
        while (Open().options[Open().selection].buttonText.name != option)
        {
            Play.Press("Down");
        }
        Play.Press("PlaceTile");
    }

    public static char Cell(int x, int y) => Program.Cell(new Vector2Int(x, y));

    public static Vector2Int Hero => Program.Pos(Scenes.hero.transform);

    public static string[] Sounds()
    {
        return Engine.Live<AudioSource>().First().played.Select(c => c.name).ToArray();
    }

    /// <summary>Two rooms side by side, joined by an open cell in the middle row.</summary>
    public static string[] TwoRooms(string[] left, string[] right)
    {
        string[] rows = new string[Assets.SCREEN_HEIGHT];
        for (int i = 0; i < Assets.SCREEN_HEIGHT; i++)
        {
            rows[i] = left[i] + right[i];
        }
        rows[4] = rows[4].Substring(0, 15) + ".." + rows[4].Substring(17);
        return rows;
    }

    public static void ClearSounds() => Engine.Live<AudioSource>().First().played.Clear();

    /// <summary>A one-room world: rows of 16, top first, walls round the edge.</summary>
    public static string[] Room(params string[] inner)
    {
        string[] rows = new string[Assets.SCREEN_HEIGHT];
        rows[0] = rows[8] = new string('#', Assets.SCREEN_WIDTH);
        for (int i = 0; i < 7; i++)
        {
            rows[i + 1] = "#" + (i < inner.Length ? inner[i] : "").PadRight(14, '.') + "#";
        }
        return rows;
    }
}
