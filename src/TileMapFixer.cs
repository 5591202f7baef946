/*
 * Moves each tile in a rectangle of the attached Tilemap between layer z 0 and layer z equal to
 * its row, the layout PushBlockTile uses. Fixing runs at Start and from the context menu, and
 * Unfix moves tiles back.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class TileMapFixer : MonoBehaviour
{
    public int worldMinX = 0;
    public int worldMaxX = 1000;
    public int worldMinY = 0;
    public int worldMaxY = 1000;

    [ContextMenu("Fix Tilemap")]
    void Start()
    {
        Tilemap tilemap = GetComponent<Tilemap>();
        // The ranges include the minimum and exclude the maximum, so the defaults cover 1000 by
        // 1000 cells.
        for(int y = worldMinY; y < worldMaxY; y++)
        {
            for(int x = worldMinX; x < worldMaxX; x++)
            {
                var tile = tilemap.GetTile(new Vector3Int(x,y,0));
                // The clear comes before the write because in row 0 both refer to the same cell;
                // the tile is removed and then put back.
                tilemap.SetTile(new Vector3Int(x,y,0), null);
                tilemap.SetTile(new Vector3Int(x,y,y), tile);
            }
        }
    }

    [ContextMenu("Unfix Tilemap")]
    void Unfix()
    {
        Tilemap tilemap = GetComponent<Tilemap>();
        for(int y = worldMinY; y < worldMaxY; y++)
        {
            for(int x = worldMinX; x < worldMaxX; x++)
            {
                var tile = tilemap.GetTile(new Vector3Int(x,y,0));
                var high = tilemap.GetTile(new Vector3Int(x,y,y));
                tilemap.SetTile(new Vector3Int(x,y,y), null);
                // When both layers hold a tile, the z 0 tile is kept and the other is dropped.
                if(tile != null)
                {
                    tilemap.SetTile(new Vector3Int(x,y,0), tile);
                }
                else
                {
                    tilemap.SetTile(new Vector3Int(x,y,0), high);
                }
            }
        }
    }
}
