/*
 * Unity tile asset for bombs that the player can light, kick, slime and extinguish. Each bomb's
 * countdown is kept in static arrays shared by every BombTile asset and indexed by screen-local
 * position, not in the tilemap. GetTileData and GetTileAnimationData read those counters to choose
 * sprites. TickTile counts lit bombs down on the bomb pass and calls DoExplode at zero, which
 * lights nearby bombs and clears other entities. TryInteraction, DoorCollide and TryMove move a
 * bomb by swapping tile assets and carrying its counter to the new index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HitchLib;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(menuName = "Tiles/Bomb Tile")]
public class BombTile : Tile, IWorldTile, ITileTickAnimation, ISlimeable {

    /// <summary>
    /// Unit offsets that DoorCollide combines into its candidate cells.
    /// </summary>
    private static readonly Vector2Int LEFT = new Vector2Int(-1, 0);
    private static readonly Vector2Int RIGHT = new Vector2Int(1, 0);
    private static readonly Vector2Int TOP = new Vector2Int(0, 1);
    private static readonly Vector2Int BOTTOM = new Vector2Int(0, -1);

    // Screen variables for indexing
    public IntVariable screenWidth;
    public IntVariable screenHeight;
    public IntVariable screenX;
    public IntVariable screenY;

    // Events
    public GameEvent deathEvent;

    // Variables for bomb logic
    public TilemapVariable terrainMap;
    public TilemapVariable entityMap;
    public GameEvent playBurnSound;
    public GameEvent playExtinguishSound;
    public GameEvent playExplodeSound;
    public GameEvent playSlimeSound;
    public GameEvent playKickSound;
    public Gradient explodeColors;
    public Gradient trailColors;

    // Sprites for the bombs
    public Sprite normalSprite;
    public Sprite triggeredSprite;
    public Sprite pulseSprite;
    /// <summary>
    /// Sprites actually drawn. FrameAnimation briefly points realTriggeredSprite at the pulse
    /// sprite, so the public fields keep the configured art.
    /// </summary>
    private Sprite realNormalSprite;
    private Sprite realTriggeredSprite;
    /// <summary>
    /// Lighting sets the counter to explodeTime + 1, so with 3 the bomb explodes on the fourth bomb
    /// pass. explodeSize is the Manhattan radius of the blast.
    /// </summary>
    public int explodeTime = 3;
    public int explodeSize = 2;

    // Bomb flags
    public bool isWaterBomb;

    // Slime fields
    public SlimeTile slimeTile;
    /// <summary>
    /// Variants swapped in with SetTile: noSlimeBomb is the plain bomb, the colored ones carry
    /// slime, and waterBomb is the extinguished bomb.
    /// </summary>
    public BombTile noSlimeBomb;
    public BombTile blueSlimeBomb;
    public BombTile greenSlimeBomb;
    public BombTile redSlimeBomb;
    public BombTile waterBomb;

    /// <summary>
    /// Counters per screen-local cell, shared by all BombTile assets: -1 means unlit and a positive
    /// value is turns left. countdownsSaved holds the copy for ResetTile. Cells at the same spot on
    /// different screens share a slot.
    /// </summary>
    private static int[] countdownsSaved;
    private static int[] countdowns;

    /// <summary>
    /// Each enabled BombTile asset reallocates the shared arrays and marks every cell unlit, so any
    /// counters already running are lost.
    /// </summary>
    private void OnEnable() {
        countdowns = new int[screenWidth * screenHeight];
        countdownsSaved = new int[screenWidth * screenHeight];
        realNormalSprite = normalSprite;
        realTriggeredSprite = triggeredSprite;
        for (int i = 0; i < countdowns.Length; i++) {
            countdowns[i] = -1;
        }
    }

    public EntityCollision GetEntityCollision(Vector2Int tilePos) {
        return EntityCollision.SOLID;
    }

    public SlimeCollision GetSlimeCollision(Vector2Int tilePos) {
        return SlimeCollision.BLOCKING;
    }

    public TileMaterial GetMaterial(Vector2Int tilePos) {
        return TileMaterial.NORMAL;
    }

    /// <summary>
    /// The slime layer is initialised first. The counter is then cleared and the cell refreshed, so
    /// GetTileData draws the unlit sprite.
    /// </summary>
    public void InitTile(Tilemap tilemap, Vector2Int tilePos) {
        if (slimeTile != null) {
            slimeTile.InitTile(tilemap, tilePos);
        }
        int index = GetIndex(tilePos);
        if (index >= 0) {
            countdowns[index] = -1;
            tilemap.RefreshTile(Vec2To3(tilePos));
        }
    }

    /// <summary>
    /// SaveTile and ResetTile copy one cell's counter to and from the saved array, so a restore
    /// brings a lit bomb back with its remaining turns.
    /// </summary>
    public void SaveTile(Tilemap tilemap, Vector2Int tilePos) {
        int index = GetIndex(tilePos);
        if (index > 0) {
            countdownsSaved[index] = countdowns[index];
        }
    }

    public void ResetTile(Tilemap tilemap, Vector2Int tilePos) {
        int index = GetIndex(tilePos);
        if (index > 0) {
            countdowns[index] = countdownsSaved[index];
        }
    }

    /// <summary>
    /// The slime layer ticks on every pass; the countdown only moves on the bomb pass.
    /// </summary>
    public void TickTile(Tilemap tilemap, Vector2Int tilePos, int updatePass) {
        if (slimeTile != null) {
            slimeTile.TickTile(tilemap, tilePos, updatePass);
        }
        if (updatePass == EntityController.BOMB_PASS) {
            int index = GetIndex(tilePos);
            if (index > 0 && countdowns[index] > 0) {
                // We need to refresh the texture one turn before explosion
                if (countdowns[index] == 1) {
                    tilemap.RefreshTile(Vec2To3(tilePos));
                }
                // Trace with a counter of 4: passes take it to 3, 2 and 1 with burn effects. The
                // pass at 1 reaches 0, marks the cell -1 and explodes, so the source cell reads as
                // unlit during DoExplode.
                if (--countdowns[index] <= 0) {
                    countdowns[index] = -1;
                    DoExplode(tilemap, tilePos);
                } else {
                    // Show the burn!
                    playBurnSound.Raise();
                    ParticleController.Emit(tilePos, 5, explodeColors);
                }
            }
        }
    }

    /// <summary>
    /// Cells with index -1 or 0 return FAILURE; otherwise the result is ATTACK. Order matters:
    /// slime is scraped off first, then an unlit normal bomb is lit, and only a lit bomb or a water
    /// bomb is kicked.
    /// </summary>
    public InteractionResult TryInteraction(Tilemap tilemap, Vector2Int playerPos, Vector2Int tilePos) {
        int index = GetIndex(tilePos);
        if (index > 0) {
            // Slime must be removed!
            if (slimeTile != null) {
                slimeTile.TryInteraction(tilemap, playerPos, tilePos);
                tilemap.SetTile(Vec2To3(tilePos), noSlimeBomb);	
                return InteractionResult.ATTACK;
            }
            // trigger the exploder!
            if (countdowns[index] < 0 && !isWaterBomb) {
                countdowns[index] = explodeTime + 1;
                return InteractionResult.ATTACK;
            } 
            // the player pow's it into the next square
            else {
                // The counter travels with the kicked bomb. The source cell is emptied and reset
                // to -1 before any new cell is written.
                int oldCounter = countdowns[index];
                countdowns[index] = -1;
                tilemap.SetTile(Vec2To3(tilePos), null);
                // dif is the step from player to bomb. For example, player (3,5) and bomb (4,5)
                // give (1,0), so the bomb slides right.
                Vector2Int dif = tilePos - playerPos;
                if (dif.x != 0 || dif.y != 0) {
                    Vector2Int target = tilePos + dif;		// The bomb operates differently from the basic slime here!
                    ParticleController.Emit(tilePos, 15, trailColors);	// it BURNS the trail as it goes!
                    // The slide stops at the first cell that is blocked or lies on the next
                    // screen. Moving right, target.x % screenWidth reaching 0 means it crossed
                    // into the next screen; moving left, (target.x + 1) % screenWidth reaching 0
                    // means the same. Rows work the same way with screenHeight.
                    while (GetOpen(target) && 
                        ((dif.x < 0 && (target.x + 1) % screenWidth > 0) ||
                        (dif.x > 0 && (target.x) % screenWidth > 0) ||
                        (dif.y < 0 && (target.y + 1) % screenHeight > 0) ||
                        (dif.y > 0 && (target.y) % screenHeight > 0))) {
                        ParticleController.Emit(target, 15, trailColors);
                        target += dif;
                    }
                    ParticleController.Emit(target, 15, trailColors);

                    // If the stopping cell holds slime, the bomb replaces it as the matching slime
                    // bomb and keeps its counter. Otherwise it stops on the last open cell.
                    IWorldTile targetTile = tilemap.GetTile(Vec2To3(target)) as IWorldTile;
                    if (targetTile != null && targetTile is SlimeTile) {
                        playSlimeSound.Raise();
                        tilemap.SetTile(Vec2To3(target), GetSlimeTile(((SlimeTile)targetTile).slimeColor));
                        ((SlimeTile)targetTile).InitTile(tilemap, target);
                        countdowns[GetIndex(target)] = oldCounter;
                    } else {
                        // Stepping back gives the last open cell. On water the bomb becomes the
                        // unlit water bomb. Anywhere else it becomes the plain bomb with its old
                        // counter, so a water bomb kicked off water turns into a normal unlit
                        // bomb.
                        target -= dif;
                        targetTile = terrainMap.value.GetTile(Vec2To3(target)) as IWorldTile;
                        if (targetTile != null && targetTile.GetMaterial(target) == TileMaterial.WATER) {
                            playExtinguishSound.Raise();
                            tilemap.SetTile(Vec2To3(target), waterBomb);
                            countdowns[GetIndex(target)] = -1;
                        } else {
                            playKickSound.Raise();
                            tilemap.SetTile(Vec2To3(target), noSlimeBomb);
                            countdowns[GetIndex(target)] = oldCounter;
                        }
                    }
                }
                return InteractionResult.ATTACK;
            }
        } else return InteractionResult.FAILURE;
    }

    /// <summary>
    /// Pushes the bomb out of a door's way. It first tries the adjacent cells up, right, down,
    /// left, then the eight cells two steps away, clockwise from straight up. A candidate is
    /// skipped if it crosses the screen edge: with screenHeight 12 and y 11, (y + 1) % 12 is 0, so
    /// up is skipped. If every TryMove fails, the bomb stays put.
    /// </summary>
    public void DoorCollide(Tilemap tilemap, Vector2Int tilePos) {
        int sourceIndex = GetIndex(tilePos);
        int oldCounter = countdowns[sourceIndex];
        // Try to move at all, favoring awway from doors
        if ((tilePos.y + 1) % screenHeight > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + TOP)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if ((tilePos.x + 1) % screenWidth > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + RIGHT)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if (tilePos.y % screenHeight > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + BOTTOM)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if (tilePos.x % screenWidth > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + LEFT)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
        // Try to move at all, favoring towards doors
        else if ((tilePos.y + 1) % screenHeight > 0 && (tilePos.y + 2) % screenHeight > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + TOP + TOP)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if ((tilePos.y + 1) % screenHeight > 0 && (tilePos.x + 1) % screenWidth > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + TOP + RIGHT)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if ((tilePos.x + 1) % screenWidth > 0 && (tilePos.x + 2) % screenWidth > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + RIGHT + RIGHT)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if (tilePos.y % screenHeight > 0 && (tilePos.x + 1) % screenWidth > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + BOTTOM + RIGHT)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if (tilePos.y % screenHeight > 0 && (tilePos.y - 1) % screenHeight > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + BOTTOM + BOTTOM)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if (tilePos.y % screenHeight > 0 && tilePos.x % screenWidth > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + BOTTOM + LEFT)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if (tilePos.x % screenWidth > 0 && (tilePos.x - 1) % screenWidth > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + LEFT + LEFT)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        } else if ((tilePos.y + 1) % screenHeight > 0 && tilePos.x % screenWidth > 0 && TryMove(tilemap, sourceIndex, oldCounter, tilePos + TOP + LEFT)) {
            tilemap.SetTile(Vec2To3(tilePos), null);
        }
    }

    public void PlayerCollide(Tilemap tilemap, Vector2Int tilePos) {
        // Do nothing
    }

    // Special animation to pulse
    public IEnumerator FrameAnimation() {
        realTriggeredSprite = pulseSprite;
        RefreshScreen();
        yield return new WaitForSeconds(0.2f);
        realTriggeredSprite = triggeredSprite;
        RefreshScreen();
    }

    // We store the info here rather than on the tilemap as sprites serialize weird. So this info is preserved on scene load.
    public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) {
        // The sprite comes from the shared counter: the unlit sprite below zero, the lit one
        // otherwise. Cells whose index is not positive keep the sprite set by the base Tile.
        base.GetTileData(position, tilemap, ref tileData);
        int index = GetIndex(Vec3To2(position));
        if (index > 0) {
            if (countdowns[index] < 0) {
                tileData.sprite = realNormalSprite;
            } else {
                tileData.sprite = realTriggeredSprite;
            }
        }
    }

    // This is meant to alert you that the bomb is about to go off!
    public override bool GetTileAnimationData(Vector3Int position, ITilemap tilemap, ref TileAnimationData tileAnimationData) {
        int index = GetIndex(Vec3To2(position));
        if (index > 0) {
            // Only a bomb one pass from exploding flickers between the lit and pulse sprites at
            // speed 10; every other bomb reports no animation.
            if (countdowns[index] == 1) {
                tileAnimationData.animationSpeed = 10f;
                tileAnimationData.animatedSprites = new Sprite[] {triggeredSprite, pulseSprite};
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Any other color falls through to the plain bomb.
    /// </summary>
    public TileBase GetSlimeTile(SlimeColor slime) {
        if (slime == SlimeColor.BLUE) {
            return blueSlimeBomb;
        }
        if (slime == SlimeColor.GREEN) {
            return greenSlimeBomb;
        }
        if (slime == SlimeColor.RED) {
            return redSlimeBomb;
        }
        return noSlimeBomb;
    }

    // Try to move to target tile
    private bool TryMove(Tilemap tilemap, int sourceIndex, int oldCounter, Vector2Int targetPos) {
        Vector3Int target = Vec2To3(targetPos);
        if (tilemap.GetTile(target) == null) {
            IWorldTile targetTile = terrainMap.value.GetTile(target) as IWorldTile;
            if (targetTile != null && targetTile.GetEntityCollision(targetPos) == EntityCollision.OPEN) {
                if (targetTile is DoorTile && !((DoorTile)targetTile).DoorOpen(targetPos)) {
                    return false;
                }
                countdowns[sourceIndex] = -1;
                if (targetTile.GetMaterial(targetPos) == TileMaterial.WATER) {
                    playExtinguishSound.Raise();
                    tilemap.SetTile(target, waterBomb);
                    countdowns[GetIndex(targetPos)] = -1;
                }
                else {
                    tilemap.SetTile(target, noSlimeBomb);
                    countdowns[GetIndex(targetPos)] = oldCounter;
                }
                return true;
            }
        }
        return false;
    }

    // Just confirming the position is an open one!
    private bool GetOpen(Vector2Int pos) {
        IWorldTile worldTile;
        worldTile = terrainMap.value.GetTile(Vec2To3(pos)) as IWorldTile;
        if (worldTile != null && worldTile.GetEntityCollision(pos) == EntityCollision.SOLID) return false;
        worldTile = entityMap.value.GetTile(Vec2To3(pos)) as IWorldTile;
        if (worldTile == null || worldTile.GetEntityCollision(pos) == EntityCollision.OPEN) return true;
        return false;
    }
    

    // Util to convert from vecs
    private Vector3Int Vec2To3(Vector2Int vec) {
        return new Vector3Int(vec.x, vec.y, vec.y);
    }

    private Vector2Int Vec3To2(Vector3Int vec) {
        return new Vector2Int(vec.x, vec.y);
    }

    /******************** EXPLODING ***********************/
    // Actual method that blows up the bomb she's a beaut

    private void DoExplode(Tilemap tilemap, Vector2Int tilePos) {
        playExplodeSound.Raise();
        tilemap.SetTile(Vec2To3(tilePos), null);
        for (int y = -explodeSize; y <= explodeSize; y++) {
            for (int x = -explodeSize; x <= explodeSize; x++) {
                if (Math.Abs(y) + Math.Abs(x) <= explodeSize) {
                    Vector2Int target = tilePos + new Vector2Int(x, y);

                    IWorldTile targetTile = terrainMap.value.GetTile(Vec2To3(target)) as IWorldTile;
                    IWorldTile entityTile = entityMap.value.GetTile(Vec2To3(target)) as IWorldTile;

                    if (targetTile != null && targetTile.GetEntityCollision(target) == EntityCollision.OPEN) {
                        ParticleController.Emit(target, 50, explodeColors);
                    }

                    if (entityTile is BombTile) {
                        // A bomb at a higher index than the source gets 2 turns; one at a lower or
                        // equal index gets 1.
                        if (GetIndex(target) > GetIndex(tilePos)) {
                            countdowns[GetIndex(target)] = 2;
                        }
                        else {
                            countdowns[GetIndex(target)] = 1;
                        }
                        tilemap.RefreshTile(Vec2To3(target));
                    }
                    else if (!(entityTile is PushBlockTile) && !(entityTile is WorldTile)) {
                        tilemap.SetTile(Vec2To3(target), null);
                    }
                
                    // check if player died
                    if (PlayerController.getPlayerPos == target && (targetTile == null || targetTile.GetMaterial(target) != TileMaterial.WATER)) {
                        PlayerController.deathType = PlayerController.DeathType.BOMB;
                        deathEvent.Raise();
                    }	
                }
            }
        }
    }

    /// <summary>
    /// Turns screenX and screenY into the tile origin of the current screen, then refreshes every
    /// entity cell in it. For example, screen (2,1) with 16 by 12 tiles starts at (32,12).
    /// </summary>
    private void RefreshScreen() {
        int screenIndX = screenX * screenWidth;
        int screenIndY = screenY * screenHeight;
        for (int y = 0; y < screenHeight; y++) {
            for (int x = 0; x < screenWidth; x++) {
                entityMap.value.RefreshTile(Vec2To3(new Vector2Int(screenIndX + x, screenIndY + y)));
            }
        }
    }

    // Gets the target index in the bomb mapping.
    private int GetIndex(Vector2Int position) {
        if (position.x > 0 && position.y > 0) {
            return (position.x % screenWidth + screenWidth * (position.y % screenHeight));
        }
        else return -1;
    }
}
