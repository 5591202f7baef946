/*
 * Puts its own Tilemap into a shared TilemapVariable on Awake.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[RequireComponent(typeof(Tilemap))]
public class TilemapStash : MonoBehaviour
{
    public TilemapVariable variable;

    void Awake()
    {
        variable.value = GetComponent<Tilemap>();
    }
}
