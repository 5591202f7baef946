/*
 * Starts the game scene, usually on a small room built from strings, presses keys and checks the
 * hero's cell, the characters of map cells, shared counters and the sounds played. In Play.Room
 * the first string is row 7 and each next string one row lower, with a string's first character at
 * x 1: "o@", "kB", "o" puts bombs at (1,7) and (1,5), the hero at (2,7), a key at (1,6) and a
 * block at (2,6). Cells read back in the same characters, with 'O' a lit bomb, 'w' a water bomb
 * and '/' an open door.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The main game scene: walking, rooms, blocks, keys, bombs, buttons, doors, death, sound.</summary>
public class GameTests
{
    [Fact]
    public void WalkOpenFloorFailOnWallsAndSwim()
    {
        Play.Start(Scenes.GAME, Play.Room("@~"));
        Play.Press("Up");
        Assert.Equal(new Vector2Int(1, 7), Play.Hero);
        Assert.Contains("fail", Play.Sounds());
        Play.Press("Right");
        Assert.Equal(new Vector2Int(2, 7), Play.Hero);
        Assert.Equal(Scenes.hero.heroWaterRight, Scenes.hero.gfx.sprite);
        Assert.Contains("jumpWater", Play.Sounds());
        Play.Press("Right");
        Assert.Equal(Scenes.hero.heroGroundRight, Scenes.hero.gfx.sprite);
    }

    [Fact]
    public void SteppingIntoAnotherRoomPansAndMakesTheArrivalTheResetPoint()
    {
        Play.Start(Scenes.GAME);
        // Expands to 13 Rights, then Up, 3 Rights, Down and 2 Rights: twenty steps ending at
        // (16,4) in the second screen across.
        foreach (char key in new string('R', 13) + "URRRDRR")
        {
            Play.Press(key == 'R' ? "Right" : key == 'U' ? "Up" : "Down");
        }
        Assert.Equal(new Vector2Int(16, 4), Play.Hero);
        Assert.Equal(1, Assets.screenX.value);
        Assert.Equal(new Vector3(24, 4.5f, -10), Assets.camera.value.position);
        // After one more step, Reset returns to the arrival cell, not to the level's start.
        Play.Press("Right");
        Play.Press("Reset");
        Assert.Equal(new Vector2Int(16, 4), Play.Hero);
    }

    [Fact]
    public void PushedBlockMovesWithinItsRoomOntoDryFloorOnly()
    {
        Play.Start(Scenes.GAME, Play.Room("@B.B~"));
        // Pushing moves only the block: it goes from (2,7) to (3,7) and the hero stays at (1,7).
        Play.Press("Right");
        Assert.Equal('B', Play.Cell(3, 7));
        Assert.Equal(new Vector2Int(1, 7), Play.Hero);
        Play.Press("Right");
        Play.Press("Right");
        Assert.Equal('B', Play.Cell(3, 7));
        Assert.Equal('B', Play.Cell(4, 7));
        Assert.Equal(2, Play.Sounds().Count(s => s == "push"));
    }

    [Fact]
    public void WalkingIntoAKeyCollectsIt()
    {
        Play.Start(Scenes.GAME, Play.Room("@k"));
        Play.Press("Right");
        Assert.Equal(1, Assets.keyCount.value);
        Assert.Equal(new Vector2Int(2, 7), Play.Hero);
        Assert.Contains("getKey", Play.Sounds());
    }

    [Fact]
    public void LitBombExplodesAfterItsTimeClearingEntitiesAndLightingTheNextBomb()
    {
        Play.Start(Scenes.GAME, Play.Room("o@", "kB", "o"));
        // Left lights the bomb at (1,7) without moving the hero; it is still lit after two moves
        // and goes off on the third.
        Play.Press("Left");
        Assert.Equal('O', Play.Cell(1, 7));
        Play.Press("Right");
        Play.Press("Right");
        Assert.Equal('O', Play.Cell(1, 7));
        Play.Press("Right");
        // The blast clears the bomb and the key at (1,6), leaves the block at (2,6) and lights the
        // bomb at (1,5), which goes off one move later.
        Assert.Equal(new[] { '.', '.', 'B', 'O' }, new[] { Play.Cell(1, 7), Play.Cell(1, 6), Play.Cell(2, 6), Play.Cell(1, 5) });
        Assert.Contains("explode", Play.Sounds());
        Play.Press("Right");
        Assert.Equal('.', Play.Cell(1, 5));
    }

    [Fact]
    public void BombKillsAHeroInRangeAndTheRoomComesBack()
    {
        Play.Start(Scenes.GAME, Play.Room("@o.k"));
        // Right lights the bomb at (2,7); the third move after, Down, sets it off with the hero
        // diagonal to it at (1,6) and clears the key two cells away.
        Play.Press("Right");
        Play.Press("Down");
        Play.Press("Up");
        Play.Press("Down");
        Assert.Equal('.', Play.Cell(4, 7));
        Assert.False(Scenes.hero.gfx.enabled);
        Assert.False(Assets.playerHasControl.value);
        // After 60 frames control returns and the room is rebuilt: key back, bomb unlit, hero at
        // his start (1,7).
        Play.Frames(60);
        Assert.True(Assets.playerHasControl.value);
        Assert.True(Scenes.hero.gfx.enabled);
        Assert.Equal('k', Play.Cell(4, 7));
        Assert.Equal('o', Play.Cell(2, 7));
        Assert.Equal(new Vector2Int(1, 7), Play.Hero);
    }

    [Fact]
    public void KickedBombSlidesToAnObstacleAndTurnsToAWaterBombInWater()
    {
        Play.Start(Scenes.GAME, Play.Room("@o....#", ".o...~#"));
        // The first Right lights the bomb and the second kicks it; it slides to (6,7), stopping
        // before the wall.
        Play.Press("Right");
        Play.Press("Right");
        Assert.Equal('O', Play.Cell(6, 7));
        Play.Press("Down");
        Play.Press("Right");
        Play.Press("Right");
        Assert.Equal('w', Play.Cell(6, 6));
        Assert.Contains("extinguish", Play.Sounds());
    }

    [Fact]
    public void ButtonOpensTheDoorAndAClosingDoorPushesOutItsEntity()
    {
        Play.Start(Scenes.GAME, Play.Room("@_B|"));
        Assert.Equal('|', Play.Cell(4, 7));
        // The hero on the button holds the door open, so the pushed block enters the door cell,
        // which then reads as the entity.
        Play.Press("Right");
        Assert.Equal('/', Play.Cell(4, 7));
        Play.Press("Right");
        Assert.Equal('B', Play.Cell(4, 7));
        Play.Press("Left");
        Assert.Equal('|', Play.Cell(4, 7));
        Assert.Equal('B', Play.Cell(5, 7));
    }

    [Fact]
    public void ADoorClosingOnTheHeroKillsHim()
    {
        Play.Start(Scenes.GAME, Play.Room("@_|"));
        PlayerController.DeathType seen = PlayerController.DeathType.UNKNOWN;
        PublishedLevelSelector.MethodEvent death = new PublishedLevelSelector.MethodEvent(() => seen = PlayerController.deathType);
        Assets.Event("death").RegisterListener(death);
        // The first Right steps onto the button; the second walks into the open door, leaving the
        // button so the door shuts on the hero.
        Play.Press("Right");
        Play.Press("Right");
        Assets.Event("death").UnregisterListener(death);
        Assert.Equal(PlayerController.DeathType.DOOR, seen);
        Assert.False(Scenes.hero.gfx.enabled);
    }

    [Fact]
    public void ResetButtonPutsTheRoomAndTheHeroBack()
    {
        Play.Start(Scenes.GAME, Play.Room("@B"));
        Play.Press("Right");
        Play.Press("Down");
        Play.Press("Reset");
        Assert.Equal('B', Play.Cell(2, 7));
        Assert.Equal('.', Play.Cell(3, 7));
        Assert.Equal(new Vector2Int(1, 7), Play.Hero);
    }

    [Fact]
    public void FourThenTwoSwapsEverySoundToItsSecretClipAndBack()
    {
        Play.Start(Scenes.GAME, Play.Room("@"));
        Play.Press("Alpha4");
        Play.Press("Alpha2");
        Play.ClearSounds();
        Play.Press("Right");
        Assert.Equal(new[] { "secret_move", "secret_song" }, Play.Sounds());
        Play.Press("Keypad4");
        Play.Press("Keypad2");
        Play.ClearSounds();
        Play.Press("Left");
        Assert.Equal(new[] { "move", "song" }, Play.Sounds());

        // The event assets outlive a scene; the sound system destroyed with it leaves them.
        Play.Restart(Scenes.GAME, Play.Room("@"));
        Play.Press("Right");
        Assert.Equal(new[] { "move", "song" }, Play.Sounds());

        // With no clip for the new mode the code still swaps, and nothing plays.
        SoundSystem sounds = Engine.Live<SoundSystem>().First();
        // Setting secretSound inside Select and storing the new array works whether each effect is
        // a class changed in place or a struct copy.
        sounds.soundEffects = sounds.soundEffects.Select(e => { e.secretSound = null; return e; }).ToArray();
        Play.Press("Alpha4");
        Play.ClearSounds();
        // Run on another task with a five-second limit, so a swap that never returns fails the
        // test instead of hanging it.
        Assert.True(System.Threading.Tasks.Task.Run(() => Play.Press("Alpha2")).Wait(5000));
        Assert.Empty(Play.Sounds());
    }
}
