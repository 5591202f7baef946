/*
 * Drives the main game scene through the Play helpers: it presses inputs, then reads tiles with
 * Play.Cell, the hero position, and shared counters such as Assets.score and Assets.relicCount.
 * Each test starts its own scene from a text room layout, so statics such as RelicTile.gemsGot and
 * ScoreTracker.visitedRooms are checked only after the presses that fill them. The last test plays
 * a world, restarts it with Play.Restart, and checks that score, relics, keys, visited rooms and
 * removed tiles come back from saved progress.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Slime, relics, score and saved progress in the main game.</summary>
public class ProgressTests
{
    [Fact]
    public void SlimeGrowsOneStepATickAndKillsTheHeroItReaches()
    {
        Play.Start(Scenes.GAME, Play.Room("@B#", "", "b"));
        // Starts at UNKNOWN so the check after the second press can show the death has not fired
        // yet; the listener copies PlayerController.deathType at the moment the death event is
        // raised.
        PlayerController.DeathType seen = PlayerController.DeathType.UNKNOWN;
        PublishedLevelSelector.MethodEvent death = new PublishedLevelSelector.MethodEvent(() => seen = PlayerController.deathType);
        Assets.Event("death").RegisterListener(death);
        Play.Press("Right");
        // The cells next to the slime at (1, 5) read ':' after one tick and 'b' after the next,
        // while (3, 5), two steps out, stays '.' until the third tick.
        Assert.Equal(new[] { ':', ':', 'b', '.' }, new[] { Play.Cell(1, 6), Play.Cell(2, 5), Play.Cell(1, 5), Play.Cell(3, 5) });
        Play.Press("Right");
        Assert.Equal(new[] { 'b', 'b', '.' }, new[] { Play.Cell(1, 6), Play.Cell(2, 5), Play.Cell(3, 5) });
        Assert.Equal(PlayerController.DeathType.UNKNOWN, seen);
        Play.Press("Right");
        // Removed before the asserts, so the listener on the shared "death" event is gone even if
        // an assert throws.
        Assets.Event("death").UnregisterListener(death);
        Assert.Equal(PlayerController.DeathType.BLUE_SLIME, seen);
        Assert.Equal(':', Play.Cell(3, 5));
    }

    [Fact]
    public void SlimeNeverGrowsAcrossTheRoomEdge()
    {
        Play.Start(Scenes.GAME, Play.TwoRooms(Play.Room("@"), Play.Room()));
        // Slime is put at x = 15 after the start; the room is 16 cells wide, so it may spread to x
        // = 14 but must not reach x = 16 in the second room.
        Scenes.entities.SetTile(new Vector3Int(15, 4, 4), Assets.greenSlime);
        Play.Press("Down");
        Assert.Equal(':', Play.Cell(14, 4));
        Assert.Equal('.', Play.Cell(16, 4));
    }

    [Fact]
    public void SlimedEntitiesGrowSlimeAndABumpCleansThem()
    {
        Play.Start(Scenes.GAME, Play.Room("@"));
        // The block sits right of the hero and the key at (5, 5); one press slimes the cell beside
        // the key, and bumping the block turns it to 'B' with breakSlime played while the hero
        // stays at (1, 7).
        Scenes.entities.SetTile(new Vector3Int(2, 7, 7), Assets.redBlock);
        Scenes.entities.SetTile(new Vector3Int(5, 5, 5), Assets.greenKey);
        Play.Press("Right");
        Assert.Equal(':', Play.Cell(6, 5));
        Assert.Equal('B', Play.Cell(2, 7));
        Assert.Equal(new Vector2Int(1, 7), Play.Hero);
        Assert.Contains("breakSlime", Play.Sounds());
    }

    [Fact]
    public void SlimeSpreadsOverSlimeableEntitiesAndAClosingDoorCrushesIt()
    {
        Play.Start(Scenes.GAME, Play.Room("@_|", "..b", "..o"));
        Play.Press("Right");
        // After one press the slime covers (3, 7), where the door stands, and (3, 5) reads 'Q';
        // pressing Left brings the door tile '|' back over the slime.
        Assert.Equal(':', Play.Cell(3, 7));
        Assert.Equal('Q', Play.Cell(3, 5));
        Play.Press("Left");
        Assert.Equal('|', Play.Cell(3, 7));
    }

    [Fact]
    public void RelicIsCollectedAndStaysGone()
    {
        Play.Start(Scenes.GAME, Play.Room("@*"));
        Play.Press("Right");
        // Collecting the relic adds one to the count and records its cell in RelicTile.gemsGot;
        // after Reset the cell stays floor, so the room comes back without the relic.
        Assert.Equal(1, Assets.relicCount.value);
        Assert.Contains(new Vector2Int(2, 7), RelicTile.gemsGot);
        Assert.Contains("getRelic", Play.Sounds());
        Play.Press("Reset");
        Assert.Equal('.', Play.Cell(2, 7));
    }

    [Fact]
    public void FirstEntryToARoomScoresOnce()
    {
        string[] left = Play.Room(), right = Play.Room();
        // The hero starts at x = 14, so two presses cross into the right room, which begins at x =
        // 16.
        left[4] = "#.............@.";
        Play.Start(Scenes.GAME, Play.TwoRooms(left, right));
        Play.Press("Right");
        Play.Press("Right");
        Assert.Equal(100, Assets.score.value);
        Play.Press("Left");
        Play.Press("Left");
        Play.Press("Right");
        Play.Press("Right");
        // Re-entering leaves the score at 100 because room (1, 0) is already in
        // ScoreTracker.visitedRooms.
        Assert.Equal(100, Assets.score.value);
        Assert.Contains(new ScoreTracker.IntPair(1, 0), ScoreTracker.visitedRooms);
    }

    [Fact]
    public void ProgressIsSavedAndLoadedBackOnTheNextRun()
    {
        string[] left = Play.Room("@*"), right = Play.Room();
        left[4] = "#.............k.";
        string[] world = Play.TwoRooms(left, right);
        Play.Start(Scenes.GAME, world);
        Play.Press("Right");
        // After the relic is taken, the hero is moved by hand to (13, 4); three presses then walk
        // it over x = 14, where the row places a key, and into the right room.
        Scenes.hero.transform.position = new Vector3(13, 4, 4);
        Play.Press("Right");
        Play.Press("Right");
        Play.Press("Right");
        // Sixty frames let the score text show 100, written as five zero-padded digits.
        Play.Frames(60);
        Assert.Equal("00100", Scenes.texts.score.text);
        // Restart reloads the same world, so every value below must come from the saved progress
        // and not from this run.
        Play.Restart(Scenes.GAME, world);
        Play.Frames(60);
        Assert.Equal(100, Assets.score.value);
        Assert.Equal(1, Assets.relicCount.value);
        Assert.Equal(0, Assets.keyCount.value);
        Assert.Equal('.', Play.Cell(2, 7));
        Assert.Contains(new ScoreTracker.IntPair(1, 0), ScoreTracker.visitedRooms);
        Assert.Equal("00100", Scenes.texts.score.text);
        Assert.Equal("score 00100  relics 1  keys 0", Program.Screen().Split('\n').First(l => l.StartsWith("score")).Trim());
    }
}
