using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

/// <summary>
/// Asset holding a shared Tilemap, so tile assets can reach the maps of the loaded scene.
/// </summary>
[CreateAssetMenu(menuName = "Variable/Tilemap")]
public class TilemapVariable : AssetVariable<Tilemap>{}
