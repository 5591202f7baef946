// Stand-in for the Unity engine: tilemaps that keep their tiles and, per cell, the sprite the
// tile's GetTileData gives when it is set or refreshed. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Tilemaps {
    public struct TileData {
        public Sprite sprite;
        public Color color;
        public Matrix4x4 transform;
        public Tile.ColliderType colliderType;
    }

    public struct TileAnimationData {
        public Sprite[] animatedSprites;
        public float animationSpeed;
    }

    public class TileBase : ScriptableObject {
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) { }
        public virtual void RefreshTile(Vector3Int position, ITilemap tilemap) { tilemap.RefreshTile(position); }
        public virtual bool GetTileAnimationData(Vector3Int position, ITilemap tilemap, ref TileAnimationData tileAnimationData) => false;
    }

    public class Tile : TileBase {
        public enum ColliderType { None, Sprite, Grid }
        public Sprite sprite;
        public Color color = Color.white;
        /// <summary>
        /// Defaults to None here, while Unity's Tile starts with Sprite.
        /// </summary>
        public ColliderType colliderType;

        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) {
            tileData.sprite = sprite;
            tileData.color = color;
            tileData.colliderType = colliderType;
        }
    }

    /// <summary>The view of a tilemap handed to tiles.</summary>
    public class ITilemap {
        readonly Tilemap map;
        internal ITilemap(Tilemap map) { this.map = map; }
        public TileBase GetTile(Vector3Int position) => map.GetTile(position);
        public void RefreshTile(Vector3Int position) => map.Redraw(position);
    }

    public class Tilemap : Component {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        readonly Dictionary<Vector3Int, Sprite> sprites = new Dictionary<Vector3Int, Sprite>();
        readonly ITilemap view;
        readonly HashSet<Vector3Int> pending = new HashSet<Vector3Int>();

        internal void DrawPending() {
            foreach (Vector3Int position in new List<Vector3Int>(pending)) { pending.Remove(position); Redraw(position); }
        }

        public Tilemap() { view = new ITilemap(this); }

        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out TileBase t) ? t : null;

        public void SetTile(Vector3Int position, TileBase tile) {
            TileBase old = GetTile(position);
            if (tile == null) { tiles.Remove(position); } else { tiles[position] = tile; }
            if (old != null && old != tile) { old.RefreshTile(position, view); }
            if (tile != null) { tile.RefreshTile(position, view); } else { Redraw(position); }
        }

        public void RefreshTile(Vector3Int position) {
            TileBase tile = GetTile(position);
            if (tile != null) { tile.RefreshTile(position, view); } else { Redraw(position); }
        }

        internal void Redraw(Vector3Int position) {
            // A map not yet in a live scene is drawn when its scene is (scene tiles are painted before load).
            if (gameObject == null || !gameObject.activeInHierarchy) { pending.Add(position); return; }
            TileBase tile = GetTile(position);
            sprites.Remove(position);
            if (tile == null) { return; }
            TileData data = new TileData { color = Color.white };
            tile.GetTileData(position, view, ref data);
            if (data.sprite != null) { sprites[position] = data.sprite; }
        }

        /// <summary>Host: the sprite a cell shows, or null.</summary>
        public Sprite GetSprite(Vector3Int position) => sprites.TryGetValue(position, out Sprite s) ? s : null;
    }
}
