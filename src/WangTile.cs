/*
 * Picks each tilemap cell's sprite from which of its eight neighbours hold a WangTile of the same
 * tileGroup, building each look from four corner quarters. GetTileData packs those neighbours into
 * an 8-bit mask. It maps the mask through the static atlasLookup table that OnEnable fills and
 * returns that entry of the per-instance atlas. The first non-preview GetTileData builds that
 * atlas through UpdateAtlas, which calls MakeSprite once per index to stitch four corner layers
 * into a new texture. Because UpdateAtlas only reads atlasLookup, OnEnable must have filled the
 * table before then. RefreshTile makes matching neighbours recompute their masks whenever a cell
 * changes.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[System.Serializable]
public class WangTile : TileBase {
    /// <summary>
    /// Side of one corner layer in pixels. A composed sprite is twice this wide and uses that
    /// doubled width as pixels per unit.
    /// </summary>
    static int SPRITE_WIDTH = 16;
    /// <summary>
    /// Maps each 8-bit neighbour mask to an atlas index. Being static, it is shared by every
    /// WangTile instance, and each non-preview OnEnable rewrites it with the same values.
    /// </summary>
    static int[] atlasLookup = new int[256];
    
    /// <summary>
    /// Edge offsets in cells, with y pointing up. In GetTileData they set mask bits 128 (top), 64
    /// (left), 32 (right) and 16 (bottom).
    /// </summary>
    static Vector3Int offsetT = new Vector3Int(0, 1, 0);
    static Vector3Int offsetL = new Vector3Int(-1, 0, 0);
    static Vector3Int offsetR = new Vector3Int(1, 0, 0);
    static Vector3Int offsetB = new Vector3Int(0, -1, 0);
    
    /// <summary>
    /// Diagonal offsets for bits 8, 4, 2 and 1. A diagonal only changes the look when both edges
    /// beside it also match.
    /// </summary>
    static Vector3Int offsetTL = new Vector3Int(-1, 1, 0);
    static Vector3Int offsetTR = new Vector3Int(1, 1, 0);
    static Vector3Int offsetBL = new Vector3Int(-1, -1, 0); 
    static Vector3Int offsetBR = new Vector3Int(1, -1, 0);

    /// <summary>
    /// Cells join only when their tileGroup strings are equal, so two tiles that both leave it null
    /// also join.
    /// </summary>
    public string tileGroup;
    /// <summary>
    /// When set, GetTileData shows defaultSprite and OnEnable leaves atlasLookup untouched.
    /// </summary>
    public bool previewMode;

    public Sprite defaultSprite;
    /// <summary>
    /// Twenty corner layers, five per quarter. MakeSprite picks one per quarter from that corner's
    /// two edge bits and, when both are set, its diagonal bit; a layer left unassigned leaves its
    /// quarter transparent.
    /// </summary>
    public Sprite topLeft_TLC_n;
    public Sprite topLeft_TL_C;
    public Sprite topLeft_T_L;
    public Sprite topLeft_L_T;
    public Sprite topLeft_n_TL;
    public Sprite topRight_TRC_n;
    public Sprite topRight_TR_C;
    public Sprite topRight_T_R;
    public Sprite topRight_R_T;
    public Sprite topRight_n_TR;
    public Sprite bottomLeft_BLC_n;
    public Sprite bottomLeft_BL_C;
    public Sprite bottomLeft_B_L;
    public Sprite bottomLeft_L_B;
    public Sprite bottomLeft_n_BL;
    public Sprite bottomRight_BRC_n;
    public Sprite bottomRight_BR_C;
    public Sprite bottomRight_B_R;
    public Sprite bottomRight_R_B;
    public Sprite bottomRight_n_BR;

    /// <summary>
    /// A set flag gives the cell a grid-shaped collider; otherwise it gets no collider.
    /// </summary>
    public bool isSolid;

    /// <summary>
    /// Keeps the atlas from being rebuilt after the first non-preview GetTileData, so later edits
    /// to the layer fields do not reach this instance's sprites.
    /// </summary>
    private bool atlasInitialized = false;
    /// <summary>
    /// Indexed by atlasLookup values 0 to 46, one sprite per distinct look.
    /// </summary>
    private Sprite[] atlas;

    /// <summary>
    /// Gives masks that should look alike a shared index, with distinct looks getting consecutive
    /// indices in mask order. For each edge pattern, all 16 diagonal variants first share one
    /// index. Then only the diagonal bits of that pattern's enclosed corners split the block into
    /// further indices.
    /// </summary>
    private void OnEnable() {
        // non-Wang tile in preview mode uses a default sprite -- no atlas needed
        if (!previewMode) {
            // Next unused index. Tracing the blocks: masks 0 to 191 use indices 0 to 20, so block
            // 192 (top plus left) starts at 21, block 224 at 27, block 240 at 31, and the count
            // ends at 47.
            int atlasIndex = 0;

            // i steps through the 16 edge patterns (0, 16, ..., 240). j walks the same slots i to
            // i+15, so every mask gets the block's base index before a corner branch overwrites
            // part of it.
            for (int i = 0, j = 0; i <= 240; i += 16) {
                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;

                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;

                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;

                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;
                atlasLookup[j++] = atlasIndex;

                // Each flag tests a pair of edges, meaning that corner is enclosed, named as in
                // MakeSprite: tlc = T+L (top-left), trc = T+R (top-right), blc = L+B (bottom-left),
                // brc = R+B (bottom-right). Only then does that corner's diagonal bit (8, 4, 2, 1)
                // matter.
                bool tlc = (i & 192) == 192;
                bool trc = (i & 160) == 160;
                bool blc = (i & 80) == 80;
                bool brc = (i & 48) == 48;

                // With one enclosed corner, masks that also have that corner's diagonal bit get
                // the next index. For example, top plus left with a top-left neighbour is mask
                // 200, which maps to 22, while mask 192 keeps 21.
                if (tlc && !trc && !blc && !brc) {
                    atlasLookup[i + 8 ] = atlasIndex + 1;
                    atlasLookup[i + 9]  = atlasIndex + 1;
                    atlasLookup[i + 10] = atlasIndex + 1;
                    atlasLookup[i + 11] = atlasIndex + 1;
                    atlasLookup[i + 12] = atlasIndex + 1;
                    atlasLookup[i + 13] = atlasIndex + 1;
                    atlasLookup[i + 14] = atlasIndex + 1;
                    atlasLookup[i + 15] = atlasIndex + 1;

                    atlasIndex += 1;
                } else if (!tlc && trc && !blc && !brc) {
                    atlasLookup[i + 4]  = atlasIndex + 1;
                    atlasLookup[i + 5]  = atlasIndex + 1;
                    atlasLookup[i + 6]  = atlasIndex + 1;
                    atlasLookup[i + 7]  = atlasIndex + 1;
                    atlasLookup[i + 12] = atlasIndex + 1;
                    atlasLookup[i + 13] = atlasIndex + 1;
                    atlasLookup[i + 14] = atlasIndex + 1;
                    atlasLookup[i + 15] = atlasIndex + 1;

                    atlasIndex += 1;
                } else if (!tlc && !trc && blc && !brc) {
                    atlasLookup[i + 2]  = atlasIndex + 1;
                    atlasLookup[i + 3]  = atlasIndex + 1;
                    atlasLookup[i + 6]  = atlasIndex + 1;
                    atlasLookup[i + 7]  = atlasIndex + 1;
                    atlasLookup[i + 10] = atlasIndex + 1;
                    atlasLookup[i + 11] = atlasIndex + 1;
                    atlasLookup[i + 14] = atlasIndex + 1;
                    atlasLookup[i + 15] = atlasIndex + 1;

                    atlasIndex += 1;
                } else if (!tlc && !trc && !blc && brc) {
                    atlasLookup[i + 1]  = atlasIndex + 1;
                    atlasLookup[i + 3]  = atlasIndex + 1;
                    atlasLookup[i + 5]  = atlasIndex + 1;
                    atlasLookup[i + 7]  = atlasIndex + 1;
                    atlasLookup[i + 9]  = atlasIndex + 1;
                    atlasLookup[i + 11] = atlasIndex + 1;
                    atlasLookup[i + 13] = atlasIndex + 1;
                    atlasLookup[i + 15] = atlasIndex + 1;

                    atlasIndex += 1;
                } else if (tlc && trc && !blc && !brc) {
                    // With two enclosed corners, the higher diagonal bit adds 2 and the lower adds
                    // 1, giving four looks. For example, mask 236 (top, left, right and both top
                    // diagonals) maps to 27 + 3 = 30, while 226 keeps 27 because its bottom-left
                    // bit is not part of an enclosed corner.
                    atlasLookup[i + 4]  = atlasIndex + 1;
                    atlasLookup[i + 5]  = atlasIndex + 1;
                    atlasLookup[i + 6]  = atlasIndex + 1;
                    atlasLookup[i + 7]  = atlasIndex + 1;

                    atlasLookup[i + 8]  = atlasIndex + 2;
                    atlasLookup[i + 9]  = atlasIndex + 2;
                    atlasLookup[i + 10] = atlasIndex + 2;
                    atlasLookup[i + 11] = atlasIndex + 2;

                    atlasLookup[i + 12] = atlasIndex + 3;
                    atlasLookup[i + 13] = atlasIndex + 3;
                    atlasLookup[i + 14] = atlasIndex + 3;
                    atlasLookup[i + 15] = atlasIndex + 3;

                    atlasIndex += 3;
                } else if (tlc && !trc && blc && !brc) {
                    atlasLookup[i + 2]  = atlasIndex + 1;
                    atlasLookup[i + 3]  = atlasIndex + 1;
                    atlasLookup[i + 6]  = atlasIndex + 1;
                    atlasLookup[i + 7]  = atlasIndex + 1;

                    atlasLookup[i + 8]  = atlasIndex + 2;
                    atlasLookup[i + 9]  = atlasIndex + 2;
                    atlasLookup[i + 10] = atlasIndex + 3;
                    atlasLookup[i + 11] = atlasIndex + 3;

                    atlasLookup[i + 12] = atlasIndex + 2;
                    atlasLookup[i + 13] = atlasIndex + 2;
                    atlasLookup[i + 14] = atlasIndex + 3;
                    atlasLookup[i + 15] = atlasIndex + 3;

                    atlasIndex += 3;
                } else if (tlc && !trc && !blc && brc) {
                    atlasLookup[i + 1]  = atlasIndex + 1;
                    atlasLookup[i + 3]  = atlasIndex + 1;
                    atlasLookup[i + 5]  = atlasIndex + 1;
                    atlasLookup[i + 7]  = atlasIndex + 1;

                    atlasLookup[i + 8]  = atlasIndex + 2;
                    atlasLookup[i + 9]  = atlasIndex + 3;
                    atlasLookup[i + 10] = atlasIndex + 2;
                    atlasLookup[i + 11] = atlasIndex + 3;

                    atlasLookup[i + 12] = atlasIndex + 2;
                    atlasLookup[i + 13] = atlasIndex + 3;
                    atlasLookup[i + 14] = atlasIndex + 2;
                    atlasLookup[i + 15] = atlasIndex + 3;

                    atlasIndex += 3;
                } else if (!tlc && trc && blc && !brc) {
                    atlasLookup[i + 2]  = atlasIndex + 1;
                    atlasLookup[i + 3]  = atlasIndex + 1;

                    atlasLookup[i + 4]  = atlasIndex + 2;
                    atlasLookup[i + 5]  = atlasIndex + 2;

                    atlasLookup[i + 6]  = atlasIndex + 3;
                    atlasLookup[i + 7]  = atlasIndex + 3;

                    atlasLookup[i + 10] = atlasIndex + 1;
                    atlasLookup[i + 11] = atlasIndex + 1;

                    atlasLookup[i + 12] = atlasIndex + 2;
                    atlasLookup[i + 13] = atlasIndex + 2;

                    atlasLookup[i + 14] = atlasIndex + 3;
                    atlasLookup[i + 15] = atlasIndex + 3;

                    atlasIndex += 3;
                } else if (!tlc && trc && !blc && brc) {
                    atlasLookup[i + 1]  = atlasIndex + 1;
                    atlasLookup[i + 3]  = atlasIndex + 1;

                    atlasLookup[i + 4]  = atlasIndex + 2;
                    atlasLookup[i + 5]  = atlasIndex + 3;

                    atlasLookup[i + 6]  = atlasIndex + 2;
                    atlasLookup[i + 7]  = atlasIndex + 3;

                    atlasLookup[i + 9]  = atlasIndex + 1;
                    atlasLookup[i + 11] = atlasIndex + 1;

                    atlasLookup[i + 12] = atlasIndex + 2;
                    atlasLookup[i + 13] = atlasIndex + 3;

                    atlasLookup[i + 14] = atlasIndex + 2;
                    atlasLookup[i + 15] = atlasIndex + 3;

                    atlasIndex += 3;
                } else if (!tlc && !trc && blc && brc) {
                    atlasLookup[i + 1] = atlasIndex + 1;

                    atlasLookup[i + 2] = atlasIndex + 2;

                    atlasLookup[i + 3] = atlasIndex + 3;

                    atlasLookup[i + 5] = atlasIndex + 1;

                    atlasLookup[i + 6] = atlasIndex + 2;

                    atlasLookup[i + 7] = atlasIndex + 3;

                    atlasLookup[i + 9] = atlasIndex + 1;

                    atlasLookup[i + 10] = atlasIndex + 2;

                    atlasLookup[i + 11] = atlasIndex + 3;

                    atlasLookup[i + 13] = atlasIndex + 1;

                    atlasLookup[i + 14] = atlasIndex + 2;

                    atlasLookup[i + 15] = atlasIndex + 3;

                    atlasIndex += 3;
                } else if (tlc && trc && blc && !brc) {
                    atlasLookup[i + 2]  = atlasIndex + 1;
                    atlasLookup[i + 3]  = atlasIndex + 1;

                    atlasLookup[i + 4]  = atlasIndex + 2;
                    atlasLookup[i + 5]  = atlasIndex + 2;

                    atlasLookup[i + 6]  = atlasIndex + 3;
                    atlasLookup[i + 7]  = atlasIndex + 3;

                    atlasLookup[i + 8]  = atlasIndex + 4;
                    atlasLookup[i + 9]  = atlasIndex + 4;

                    atlasLookup[i + 10] = atlasIndex + 5;
                    atlasLookup[i + 11] = atlasIndex + 5;

                    atlasLookup[i + 12] = atlasIndex + 3;
                    atlasLookup[i + 13] = atlasIndex + 3;

                    atlasLookup[i + 14] = atlasIndex + 7;
                    atlasLookup[i + 15] = atlasIndex + 7;

                    atlasIndex += 7;
                } else if (tlc && trc && !blc && brc) {
                    atlasLookup[i + 1]  = atlasIndex + 1;
                    atlasLookup[i + 3]  = atlasIndex + 1;

                    atlasLookup[i + 4]  = atlasIndex + 2;
                    atlasLookup[i + 5]  = atlasIndex + 3;

                    atlasLookup[i + 6]  = atlasIndex + 2;
                    atlasLookup[i + 7]  = atlasIndex + 3;

                    atlasLookup[i + 8]  = atlasIndex + 4;
                    atlasLookup[i + 9]  = atlasIndex + 5;

                    atlasLookup[i + 10] = atlasIndex + 4;
                    atlasLookup[i + 11] = atlasIndex + 5;

                    atlasLookup[i + 12] = atlasIndex + 6;
                    atlasLookup[i + 13] = atlasIndex + 7;

                    atlasLookup[i + 14] = atlasIndex + 6;
                    atlasLookup[i + 15] = atlasIndex + 7;

                    atlasIndex += 7;
                } else if (tlc && !trc && blc && brc) {
                    atlasLookup[i + 1] = atlasIndex + 1;

                    atlasLookup[i + 2] = atlasIndex + 2;

                    atlasLookup[i + 3] = atlasIndex + 3;

                    atlasLookup[i + 5] = atlasIndex + 1;

                    atlasLookup[i + 6] = atlasIndex + 2;

                    atlasLookup[i + 7] = atlasIndex + 3;

                    atlasLookup[i + 8] = atlasIndex + 4;

                    atlasLookup[i + 9] = atlasIndex + 5;

                    atlasLookup[i + 10] = atlasIndex + 6;

                    atlasLookup[i + 11] = atlasIndex + 7;

                    atlasLookup[i + 12] = atlasIndex + 4;

                    atlasLookup[i + 13] = atlasIndex + 5;

                    atlasLookup[i + 14] = atlasIndex + 6;

                    atlasLookup[i + 15] = atlasIndex + 7;

                    atlasIndex += 7;
                } else if (!tlc && trc && blc && brc) {
                    atlasLookup[i + 1] = atlasIndex + 1;

                    atlasLookup[i + 2] = atlasIndex + 2;

                    atlasLookup[i + 3] = atlasIndex + 3;

                    atlasLookup[i + 4] = atlasIndex + 4;

                    atlasLookup[i + 5] = atlasIndex + 5;

                    atlasLookup[i + 6] = atlasIndex + 6;

                    atlasLookup[i + 7] = atlasIndex + 7;

                    atlasLookup[i + 9] = atlasIndex + 1;

                    atlasLookup[i + 10] = atlasIndex + 2;

                    atlasLookup[i + 11] = atlasIndex + 3;

                    atlasLookup[i + 12] = atlasIndex + 4;

                    atlasLookup[i + 13] = atlasIndex + 5;

                    atlasLookup[i + 14] = atlasIndex + 6;

                    atlasLookup[i + 15] = atlasIndex + 7;

                    atlasIndex += 7;
                } else if (tlc && trc && blc && brc) {
                    // With all four edges matched, every diagonal combination is its own look, so
                    // mask 240 + d maps to 31 + d, reaching 46 for mask 255.
                    atlasLookup[i + 1] = atlasIndex + 1;

                    atlasLookup[i + 2] = atlasIndex + 2;

                    atlasLookup[i + 3] = atlasIndex + 3;

                    atlasLookup[i + 4] = atlasIndex + 4;

                    atlasLookup[i + 5] = atlasIndex + 5;

                    atlasLookup[i + 6] = atlasIndex + 6;

                    atlasLookup[i + 7] = atlasIndex + 7;

                    atlasLookup[i + 8] = atlasIndex + 8;

                    atlasLookup[i + 9] = atlasIndex + 9;

                    atlasLookup[i + 10] = atlasIndex + 10;

                    atlasLookup[i + 11] = atlasIndex + 11;

                    atlasLookup[i + 12] = atlasIndex + 12;

                    atlasLookup[i + 13] = atlasIndex + 13;

                    atlasLookup[i + 14] = atlasIndex + 14;

                    atlasLookup[i + 15] = atlasIndex + 15;

                    atlasIndex += 15;
                }

                // Steps past this block's highest index so the next edge pattern starts on a fresh
                // one.
                atlasIndex += 1;
            }
        }
    }

    /// <summary>
    /// Refreshes this cell and each of the eight cells around it that holds a matching tile, since
    /// their masks include this cell. Non-matching cells are skipped because their look does not
    /// depend on it.
    /// </summary>
    public override void RefreshTile (Vector3Int location, ITilemap tileMap) {
        for (int yd = -1; yd <= 1; yd++) {
            for (int xd = -1; xd <= 1; xd++) {
                Vector3Int position = new Vector3Int(location.x + xd, location.y + yd, location.z);

                if (TileMatch(tileMap, position)) {
                    tileMap.RefreshTile(position);
                }
            }
        }
    }

    public override void GetTileData (Vector3Int location, ITilemap tileMap, ref TileData tileData) {
        tileData.transform = Matrix4x4.identity;
        tileData.color = Color.white;
        // Only solid tiles get a collider, and it is one whole grid cell.
        tileData.colliderType = (isSolid ? Tile.ColliderType.Grid : Tile.ColliderType.None);

        // tile in atlas may still be used in preview mode, but we can use
        // default sprite rather than build atlas if no atlas will be used
        if (previewMode) {
            tileData.sprite = defaultSprite;
        } else {
            // Built once, on the first call that needs it, from whatever atlasLookup holds at that
            // moment.
            if (!atlasInitialized) {
                UpdateAtlas();

                atlasInitialized = true;
            }

            // Example mask: matching tiles above, to the left and to the top-left give 128 + 64 +
            // 8 = 200.
            int adjacents = 0;

            if (TileMatch(tileMap, location + offsetT))
                adjacents |= 128;
            if (TileMatch(tileMap, location + offsetL))
                adjacents |= 64;
            if (TileMatch(tileMap, location + offsetR))
                adjacents |= 32;
            if (TileMatch(tileMap, location + offsetB))
                adjacents |= 16;

            if (TileMatch(tileMap, location + offsetTL))
                adjacents |= 8;
            if (TileMatch(tileMap, location + offsetTR))
                adjacents |= 4;
            if (TileMatch(tileMap, location + offsetBL))
                adjacents |= 2;
            if (TileMatch(tileMap, location + offsetBR))
                adjacents |= 1;

            // Relies on atlasLookup having been filled by some instance with previewMode off. If
            // every entry were still 0, only atlas[0] would be made and every mask would show it.
            tileData.sprite = atlas[atlasLookup[adjacents]];
        }
    }

    /// <summary>
    /// Makes one sprite per look by rendering the first mask found for each index. An index can
    /// reappear later in the scan, from another mask that differs only in ignored diagonal bits,
    /// so the sprite already made is kept.
    /// </summary>
    private void UpdateAtlas () {
        int atlasIndex = 0;
        // Its size matches the count of indices OnEnable hands out.
        atlas = new Sprite[47];

        int i = 0;
        while (i < 256) {
            atlasIndex = atlasLookup[i];
            // In block 208, index 23 covers masks 208 to 209 and again 212 to 213. The second run
            // finds atlas[23] already made, so MakeSprite is not called for it again.
            if (atlas[atlasIndex] == null) {
                atlas[atlasIndex] = MakeSprite(i);
            }

            // Skips the run of following masks that share this index. Starting at mask 0, the run
            // covers 0 to 15, so the next sprite is made for mask 16.
            while (i < 256 && atlasLookup[i] == atlasIndex) {
                i++;
            }
        }
    }

    /// <summary>
    /// Returns false for an empty cell, because GetTile yields null there and null is not a
    /// WangTile.
    /// </summary>
    bool TileMatch (ITilemap tileMap, Vector3Int position) {
        TileBase tile = tileMap.GetTile(position);

        return tile is WangTile && ((WangTile)tile).tileGroup == tileGroup;
    }

    Sprite MakeSprite (int adjacents) {
        // Each value keeps only the two edge bits beside one corner: 192 is top and left, 160 is
        // top and right, 80 is left and bottom, 48 is right and bottom.
        int tlc = adjacents & 192;
        int trc = adjacents & 160;
        int blc = adjacents & 80;
        int brc = adjacents & 48;

        Sprite topLeftLayer = null;
        Sprite topRightLayer = null;
        Sprite bottomLeftLayer = null;
        Sprite bottomRightLayer = null;

        // If both edges are set, the diagonal bit picks between two layers. If one edge is set,
        // the choice depends on which one; if neither is, the fourth layer is used. For mask 200,
        // tlc is 192 and bit 8 is set, so the layer is topLeft_TLC_n.
        if (tlc == 192) {
            if ((adjacents & 8) > 0) {
                topLeftLayer = topLeft_TLC_n;
            } else {
                topLeftLayer = topLeft_TL_C;
            }
        } else if (tlc == 128) {
            topLeftLayer = topLeft_T_L;
        } else if (tlc == 64) {
            topLeftLayer = topLeft_L_T;
        } else {
            topLeftLayer = topLeft_n_TL;
        }

        if (trc == 160) {
            if ((adjacents & 4) > 0) {
                topRightLayer = topRight_TRC_n;
            } else {
                topRightLayer = topRight_TR_C;
            }
        } else if (trc == 128) {
            topRightLayer = topRight_T_R;
        } else if (trc == 32) {
            topRightLayer = topRight_R_T;
        } else {
            topRightLayer = topRight_n_TR;
        }

        // On the bottom side, a value of 16 means only the bottom edge matches, and 64 or 32 means
        // only the side edge matches.
        if (blc == 80) {
            if ((adjacents & 2) > 0) {
                bottomLeftLayer = bottomLeft_BLC_n;
            } else {
                bottomLeftLayer = bottomLeft_BL_C;
            }
        }
        else if (blc == 16) {
            bottomLeftLayer = bottomLeft_B_L;
        }
        else if (blc == 64) {
            bottomLeftLayer = bottomLeft_L_B;
        }
        else {
            bottomLeftLayer = bottomLeft_n_BL;
        }

        if (brc == 48) {
            if ((adjacents & 1) > 0) {
                bottomRightLayer = bottomRight_BRC_n;
            } else {
                bottomRightLayer = bottomRight_BR_C;
            }
        }
        else if (brc == 16) {
            bottomRightLayer = bottomRight_B_R;
        }
        else if (brc == 32) {
            bottomRightLayer = bottomRight_R_B;
        }
        else {
            bottomRightLayer = bottomRight_n_BR;
        }

        int spriteWidth = SPRITE_WIDTH;
        // Point filtering and clamping keep the stitched quarters pixel-sharp and stop sampling
        // from wrapping round the texture's edges.
        Texture2D newTilesetTexture = new Texture2D(2 * spriteWidth, 2 * spriteWidth, TextureFormat.RGBA32, false, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };

        Color trans = Color.clear;
        // Every pixel is filled with transparent first, so a quarter whose layer is null stays
        // see-through.
        Color[] resetColor = new Color[newTilesetTexture.width * newTilesetTexture.height];
        
        for (int p = 0; p < resetColor.Length; p++)
        {
            resetColor[p] = trans;
        }

        newTilesetTexture.SetPixels(resetColor);

        if (topLeftLayer != null)
        {
            // Texture y runs up from the bottom, so y = spriteWidth is the top half. GetPixels
            // needs the layer's source texture to be readable. SetPixels writes a
            // spriteWidth-square block from the array, so a layer rect of SPRITE_WIDTH by
            // SPRITE_WIDTH fills the quarter exactly.
            newTilesetTexture.SetPixels(0, spriteWidth, spriteWidth, spriteWidth, topLeftLayer.texture.GetPixels((int)topLeftLayer.textureRect.xMin, (int)topLeftLayer.textureRect.yMin, (int)topLeftLayer.textureRect.size.x, (int)topLeftLayer.textureRect.size.y));
        }

        if (topRightLayer != null)
        {
            newTilesetTexture.SetPixels(spriteWidth, spriteWidth, spriteWidth, spriteWidth, topRightLayer.texture.GetPixels((int)topRightLayer.textureRect.xMin, (int)topRightLayer.textureRect.yMin, (int)topRightLayer.textureRect.size.x, (int)topRightLayer.textureRect.size.y));
        }

        if (bottomLeftLayer != null)
        {
            newTilesetTexture.SetPixels(0, 0, spriteWidth, spriteWidth, bottomLeftLayer.texture.GetPixels((int)bottomLeftLayer.textureRect.xMin, (int)bottomLeftLayer.textureRect.yMin, (int)bottomLeftLayer.textureRect.size.x, (int)bottomLeftLayer.textureRect.size.y));
        }

        if (bottomRightLayer != null)
        {
            newTilesetTexture.SetPixels(spriteWidth, 0, spriteWidth, spriteWidth, bottomRightLayer.texture.GetPixels((int)bottomRightLayer.textureRect.xMin, (int)bottomRightLayer.textureRect.yMin, (int)bottomRightLayer.textureRect.size.x, (int)bottomRightLayer.textureRect.size.y));
        }
        // Uploads the pixel changes made with SetPixels so the sprite shows them.
        newTilesetTexture.Apply();

        // Setting pixels per unit equal to the texture width makes the sprite one unit across,
        // with its pivot at the centre of the cell.
        Sprite newSprite = Sprite.Create(newTilesetTexture, new Rect(0, 0, 2 * spriteWidth, 2 * spriteWidth), new Vector2(0.5f, 0.5f), 2 * spriteWidth);

        return newSprite;
    }
}
