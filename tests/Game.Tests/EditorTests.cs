/*
 * Drives the level editor scene through key presses and menu picks, then checks the cursor, the
 * terrain and entity tilemaps, the menus, the play-test switch and clipboard save and load. Each
 * test starts the scene itself and reads results back from scene objects, shared assets and the
 * sounds played. Cells are written with z equal to y throughout, as the Terrain helper does.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>The level editor: editing, menus, play-test, clipboard save and load.</summary>
public class EditorTests
{
    /// <summary>
    /// Only menus active in the hierarchy are found; null means none is active.
    /// </summary>
    static MenuController Open() => Engine.Live<MenuController>().FirstOrDefault();

    /// <summary>
    /// Rounds the editor's world position to the cell under the cursor, e.g. (1.6, 0.4) gives (2,
    /// 0).
    /// </summary>
    static Vector2Int Cursor => new Vector2Int(Mathf.RoundToInt(Scenes.editor.transform.position.x), Mathf.RoundToInt(Scenes.editor.transform.position.y));

    static TileBase Terrain(int x, int y) => Scenes.terrain.GetTile(new Vector3Int(x, y, y));

    [Fact]
    public void CursorMovesPlacesTilesAndRefusesEntitiesOnTheRoomEdge()
    {
        Play.Start(Scenes.EDITOR);
        // The cursor starts at (0,0), so Left cannot take it further.
        Play.Press("Left");
        Assert.Equal(new Vector2Int(0, 0), Cursor);
        Play.Press("Right");
        Play.Press("Up");
        Play.Press("PlaceTile");
        Assert.Equal(new Vector3(1, 1, 1), Scenes.hero.transform.position);
        Play.Press("Mode");
        Play.Press("NextTile");
        Assert.Equal("MODE(e) | Terrain(z,x): 2/5: wall", Scenes.texts.status.text);
        Play.Press("PlaceTile");
        Play.Press("Right");
        Assert.Equal(Assets.wall, Terrain(1, 1));
        Play.Press("Mode");
        // A second Mode press reaches the entity tiles, where NextTile selects the block.
        Play.Press("NextTile");
        Play.Press("PlaceTile");
        Play.Press("Down");
        // Row 0 is the room's edge, so placing the block at (2,0) is refused with the placeError
        // sound.
        Play.Press("PlaceTile");
        Play.Press("Up");
        Play.Press("Up");
        Assert.Equal(Assets.block, Scenes.entities.GetTile(new Vector3Int(2, 1, 1)));
        Assert.Null(Scenes.entities.GetTile(new Vector3Int(2, 0, 0)));
        Assert.Contains("placeError", Play.Sounds());
        // Held for 60 frames, Up keeps moving the cursor past row 10 into the screen above, so
        // screenY becomes 1 and the camera centres there.
        Input.Hold("Up");
        Play.Frames(60);
        Input.Release("Up");
        Play.Frames(1);
        Assert.True(Cursor.y > 10);
        Assert.Equal(1, Assets.screenY.value);
        Assert.Equal(new Vector3(8, 13.5f, -10), Assets.camera.value.position);
    }

    [Fact]
    public void MenusOpenMoveAndPickButNotADisabledOption()
    {
        Play.Start(Scenes.EDITOR);
        // While the menu is open the arrow keys move its highlight and leave the cursor at (0,0).
        Play.Press("Escape");
        Assert.True(MenuManager.getMenuOpen);
        Play.Press("Right");
        Assert.Equal(new Vector2Int(0, 0), Cursor);
        Play.Press("Down");
        Play.Press("Down");
        Assert.Equal(Scenes.menuManager.highlightColor, Open().options[2].buttonText.color);
        // Disabled before the alert opens, its first option is highlighted in the disabled colour
        // and picking it does nothing, so alertMenu stays open.
        Scenes.serialization.alertMenu.options[0].disabled = true;
        Play.Press("PlaceTile");
        Assert.Equal("alertMenu", Open().name);
        Assert.Equal(Scenes.menuManager.disabledHighlightColor, Open().options[0].buttonText.color);
        Play.Press("PlaceTile");
        Assert.Equal("alertMenu", Open().name);
        // Re-enabling the same option object lets the next pick close the alert.
        Open().options[0].disabled = false;
        Play.Press("PlaceTile");
        Assert.Null(Open());
        Play.Press("Escape");
        Play.Press("Escape");
        Assert.False(MenuManager.getMenuOpen);
    }

    [Fact]
    public void PlayTestPlaysTheWorldAndEditPutsItBack()
    {
        Play.Start(Scenes.EDITOR);
        Play.Press("Mode");
        Play.Press("Mode");
        Play.Press("NextTile");
        Play.Press("Right");
        Play.Press("Right");
        Play.Press("Up");
        Play.Press("PlaceTile");
        Play.Pick("Test");
        Assert.True(Scenes.hero.enabled);
        Assert.False(Scenes.editor.enabled);
        // The hero stands at (1,1), so Right pushes the block from (2,1) to (3,1).
        Play.Press("Right");
        Assert.Equal('B', Play.Cell(3, 1));
        Play.Pick("Edit");
        Assert.False(Scenes.hero.enabled);
        Assert.True(Scenes.editor.enabled);
        Assert.Equal(Assets.block, Scenes.entities.GetTile(new Vector3Int(2, 1, 1)));
        Assert.Null(Scenes.entities.GetTile(new Vector3Int(3, 1, 1)));
        Assert.Equal(new Vector3(1, 1, 1), Scenes.hero.transform.position);
        // With the playMode component disabled, picking Test no longer enables the hero.
        Scenes.playMode.enabled = false;
        Play.Pick("Test");
        Assert.False(Scenes.hero.enabled);
    }

    [Fact]
    public void SaveAndLoadALevelThroughTheClipboard()
    {
        Play.Start(Scenes.EDITOR);
        Vector3Int[] cells = { new Vector3Int(5, 3, 3), new Vector3Int(31, 17, 17), new Vector3Int(17, 10, 10) };
        Scenes.terrain.SetTile(cells[0], Assets.door);
        Scenes.terrain.SetTile(cells[1], Assets.water);
        Scenes.entities.SetTile(cells[2], Assets.redSlime);
        Scenes.entities.SetTile(cells[0], Assets.relic);
        Scenes.hero.transform.position = new Vector3(20, 12, 12);
        Play.Pick("Save");
        string level = GUIUtility.systemCopyBuffer;
        Assert.Equal("The level has been saved to your clipboard.", Scenes.texts.alertMessage.text);
        // The decoded size depends on the screen dimensions alone: 3*W*H*4*2 bits are rounded up
        // to whole bytes by (+7)/8, then 2 bytes are added; e.g. 10 bits would give (10+7)/8 = 2
        // bytes.
        Assert.Equal((3 * Assets.SCREEN_WIDTH * Assets.SCREEN_HEIGHT * 4 * 2 + 7) / 8 + 2, System.Convert.FromBase64String(level).Length);
        Play.Press("PlaceTile");

        Scenes.terrain.SetTile(cells[1], Assets.floor);
        Scenes.entities.SetTile(cells[2], null);
        Scenes.hero.transform.position = new Vector3(1, 1, 1);
        Play.Pick("Load");
        Assert.Equal("The level has been loaded from your clipboard.", Scenes.texts.alertMessage.text);
        Assert.Equal(new Vector3(20, 12, 12), Scenes.hero.transform.position);
        Assert.Equal(Assets.door, Scenes.terrain.GetTile(cells[0]));
        Assert.Equal(Assets.water, Scenes.terrain.GetTile(cells[1]));
        Assert.Equal(Assets.redSlime, Scenes.entities.GetTile(cells[2]));
        Assert.Equal(Assets.relic, Scenes.entities.GetTile(cells[0]));
        Assert.Equal(Assets.floor, Scenes.terrain.GetTile(new Vector3Int(6, 3, 3)));
        Play.Press("PlaceTile");

        // Text that is not a saved level leaves the world as it was, with water still at (31,17).
        GUIUtility.systemCopyBuffer = "not a level";
        Play.Pick("Load");
        Assert.Equal("There was an error loading the level from your clipboard.", Scenes.texts.alertMessage.text);
        Assert.Equal(Assets.water, Scenes.terrain.GetTile(cells[1]));
        Play.Press("PlaceTile");

        // One empty terrain cell makes Save fail, and the clipboard keeps its earlier text.
        Scenes.terrain.SetTile(cells[1], null);
        Play.Pick("Save");
        Assert.Equal("There was an error saving the level.", Scenes.texts.alertMessage.text);
        Assert.Equal("not a level", GUIUtility.systemCopyBuffer);

        // A shared level that can't be read opens the editor as usual; Save copies what is built.
        PublishedLevelSelector.currentLevelData = "not a level either";
        Scenes.Start(Scenes.EDITOR);
        Play.Frames(3);
        Assert.True(Scenes.editor.enabled);
        Play.Pick("Save");
        // Same length as the first save, since the encoded size does not depend on the tiles.
        Assert.Equal(level.Length, GUIUtility.systemCopyBuffer.Length);
    }
}
