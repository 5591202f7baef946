/*
 * Holds inspector-set screen size variables, the world width and height, and a grid toggle with
 * its colour.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using HitchLib;

public class PlayMask : MonoBehaviour
{
    public bool showWorldGrid = false;
    public IntVariable screenWidth;
    public IntVariable screenHeight;
    public int worldWidth;
    public int worldHeight;
    public ColorEnum gridColor;
    
    void Awake()
    {
    }
}
