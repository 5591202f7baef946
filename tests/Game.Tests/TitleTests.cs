/*
 * Exercises the title scene: its startup pieces, the shared-level browser fed by Play.server,
 * opening and voting on a shared level, and WangTile's autotiled walls. Publish puts a level
 * straight on the server through Answer, using TestLevel, which serializes a small layout built in
 * the editor scene. Loaded looks at build indexes across all loaded scenes, since the title and
 * game each run beside a second scene. The browser wraps titles in noparse tags and shows ratings
 * as colored +up and -down counts.
 */
using System.Collections.Specialized;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>The title: its menu and pieces, shared levels (browse, play, vote), autotiling.</summary>
public class TitleTests
{
    static string Publish(string title)
    {
        // The list stays locked while the answer is given and Last() is read, so the returned id
        // is the level just added as long as other writers take the same lock.
        lock (Play.server.levels)
        {
            Play.server.Answer(new NameValueCollection { { "publish_title", title }, { "publish_data", TestLevel() } });
            return Play.server.levels.Last().id;
        }
    }

    /// <summary>A level saved from the editor: floor everywhere, a block, the start at (2, 1).</summary>
    static string TestLevel()
    {
        Play.Start(Scenes.EDITOR);
        Scenes.entities.SetTile(new Vector3Int(4, 1, 1), Assets.block);
        Scenes.hero.transform.position = new Vector3(2, 1, 1);
        string level = "";
        // Serialize fills level by ref and returns whether it succeeded.
        Assert.True(Scenes.serialization.Serialize(ref level));
        return level;
    }

    static bool Loaded(int index) => Enumerable.Range(0, SceneManager.sceneCount).Any(i => SceneManager.GetSceneAt(i).buildIndex == index);

    [Fact]
    public void TitleShowsItsPiecesAndPlayLoadsTheGame()
    {
        Play.Start(Scenes.TITLE);
        Assert.True(MenuManager.getMenuOpen);
        // The title runs with one more scene; after Play, the count is still two, with the game
        // and shared scenes in their place.
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.Equal("v1.0", Engine.Live<UnityEngine.UI.Text>().First(t => t.name == "version").text);
        Assert.Equal(new Vector3(2, 2, 16), Engine.Live<StartupScale>().First().transform.localScale);
        PixelSnap scroller = Engine.Live<PixelSnap>().First(p => p.name == "backgroundCamera");
        RectTransform logo = (RectTransform)Engine.Live<UIBob>().First().transform;
        // After 150 frames the background scrolls right and the logo bobs; 150 frames later its x
        // is below the earlier reading, so the scroll has turned back.
        Play.Frames(150);
        float x = scroller.position.x;
        Vector2 bob = logo.anchoredPosition;
        Play.Frames(30);
        Assert.True(scroller.position.x > x);
        Assert.NotEqual(bob.y, logo.anchoredPosition.y);
        Play.Frames(150);
        Assert.True(scroller.position.x < x);
        Play.Press("PlaceTile");
        Assert.True(Loaded(Scenes.GAME) && Loaded(Scenes.SHARED) && !Loaded(Scenes.TITLE));
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.True(Scenes.hero.enabled);
    }

    [Fact]
    public void SharedLevelsAreListedSteppedThroughAndClosed()
    {
        Publish("First, with commas");
        Publish("Second");
        // Two down votes on Second make its rating read +0 and -2 below.
        Play.server.levels.Last().down = 2;
        Play.Start(Scenes.TITLE);
        Play.Press("Down");
        Play.Press("PlaceTile");
        // mainFader at full alpha marks the browser as shown; Escape drops it back to 0.
        Play.Until(() => Scenes.texts.mainFader.alpha == 1);
        Assert.False(MenuManager.getMenuOpen);
        // Other tests publish to the same server, so the list is stepped until the wanted title
        // comes up rather than read by position.
        while (Scenes.texts.selectedTitle.text != "<noparse>First, with commas</noparse>") { Play.Press("Down"); }
        Play.Press("Down");
        Assert.Equal("<noparse>Second</noparse>", Scenes.texts.selectedTitle.text);
        Assert.Equal("<color=#0f0>+0</color>  <color=#f00>-2</color>", Scenes.texts.selectedRating.text);
        Assert.Equal("<noparse>First, with commas</noparse>", Scenes.texts.prevTitle.text);
        // nextFader at 0 means no entry is shown after Second.
        Assert.Equal(0f, Scenes.texts.nextFader.alpha);
        Play.Press("Escape");
        Assert.Equal(0f, Scenes.texts.mainFader.alpha);
        Assert.True(MenuManager.getMenuOpen);
    }

    [Fact]
    public void AnEmptyListOrABadLineIsLeftOut()
    {
        var kept = Play.server.levels.ToList();
        // With the list empty, opening the browser leaves mainFader at 0 and the title menu
        // controller comes back.
        Play.server.levels.Clear();
        try
        {
            Play.Start(Scenes.TITLE);
            Play.Press("Down");
            Play.Press("PlaceTile");
            Play.Until(() => Engine.Live<MenuController>().Any());
            Assert.Equal(0f, Scenes.texts.mainFader.alpha);
            // A title holding a newline with empty data is added; only the part before the newline
            // is listed, and nextFader at 0 shows the rest was not taken as a second entry.
            Play.server.levels.Add(new GameStats.StatsServer.Level { id = "7", title = "Cut\nin two, here", data = "" });
            Play.Press("Down");
            Play.Press("PlaceTile");
            Play.Until(() => Scenes.texts.mainFader.alpha == 1);
            Assert.Equal("<noparse>Cut</noparse>", Scenes.texts.selectedTitle.text);
            Assert.Equal(0f, Scenes.texts.nextFader.alpha);
        }
        finally
        {
            // The saved levels go back even if an assert fails, since other tests publish to and
            // read the same list.
            Play.server.levels.Clear();
            Play.server.levels.AddRange(kept);
        }
    }

    [Fact]
    public void ASharedLevelOpensInPlayModeAndTakesVotes()
    {
        string id = Publish("Vote on me");
        Play.Start(Scenes.TITLE);
        Play.Press("Down");
        Play.Press("PlaceTile");
        Play.Until(() => Scenes.texts.mainFader.alpha == 1);
        while (Scenes.texts.selectedTitle.text != "<noparse>Vote on me</noparse>") { Play.Press("Down"); }
        Play.Press("PlaceTile");
        Play.Until(() => Loaded(Scenes.EDITOR));
        // A few frames let the editor scene settle: the hero must run while the editor and play
        // mode stay off.
        Play.Frames(3);
        Assert.True(Scenes.hero.enabled);
        Assert.False(Scenes.editor.enabled);
        Assert.False(Scenes.playMode.enabled);
        // roomName holds the published id, so the votes below go to this level.
        Assert.Equal(id, Scenes.analytics.roomName);
        Assert.Equal(new Vector2Int(2, 1), Play.Hero);
        Play.Press("Right");
        Play.Press("Right");
        // Starting at (2, 1), the first press steps to (3, 1) and the second pushes the block from
        // x = 4 to x = 5.
        Assert.Equal('B', Play.Cell(5, 1));
        Play.Pick("Vote up");
        Play.Pick("Vote down");
        Play.Pick("Vote up");
        // The picks up, down, up give up = 2 and down = 1 on the server, so each pick sends its
        // own vote.
        Play.Until(() => Play.server.levels.First(l => l.id == id).up == 2 && Play.server.levels.First(l => l.id == id).down == 1);
        Assert.Equal("playModeMenu", Scenes.menuManager.menus[Scenes.menuManager.defaultMenu].name);
    }

    [Fact]
    public void WangTileBuildsFortySevenLooksFromTheCornerPiecesItsNeighboursCallFor()
    {
        Play.Start(Scenes.TITLE);
        // atlas is private, so reflection reads it from the Assets.wang instance.
        Sprite[] atlas = (Sprite[])typeof(WangTile).GetField("atlas", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Assets.wang);
        // Forty-seven distinct sprites, and 47 distinct red-channel contents over each 32 by 32
        // sprite, so no two looks are drawn the same.
        Assert.Equal(47, atlas.Where(s => s != null).Distinct().Count());
        Assert.Equal(47, atlas.Select(s => string.Join(",", s.texture.GetPixels(0, 0, 32, 32).Select(c => c.r))).Distinct().Count());
        // (2, 2) is the inner corner at the left of the hollow row: wall above, left and below.
        Sprite shown = Scenes.background.GetSprite(new Vector3Int(2, 2, 0));
        // Each corner piece is read by its first pixel, and each quadrant of the shown 32-pixel
        // tile by the first pixel of its 16 by 16 block; texture pixels count from the bottom
        // left, so (0, 16) is the top-left quadrant.
        Color Piece(Sprite piece) => piece.texture.GetPixels(0, 0, 1, 1)[0];
        Color Quadrant(int x, int y) => shown.texture.GetPixels(x, y, 16, 16)[0];
        Assert.Equal(Piece(Assets.wang.topLeft_TLC_n), Quadrant(0, 16));
        Assert.Equal(Piece(Assets.wang.topRight_T_R), Quadrant(16, 16));
        Assert.Equal(Piece(Assets.wang.bottomLeft_BLC_n), Quadrant(0, 0));
        Assert.Equal(Piece(Assets.wang.bottomRight_B_R), Quadrant(16, 0));
    }
}
