using UnityEngine;

/// <summary>
/// Moves its transform to a position snapped to whole pixels, keeping the exact position for
/// further moves.
/// </summary>
public class PixelSnap : MonoBehaviour
{
    public float pixelsPerUnit = 16.0f;

    private Vector3 exactPosition;

    public Vector3 position
    {
        get { return exactPosition; }
        set
        {
            exactPosition = value;
            transform.position = new Vector3(Snap(value.x), Snap(value.y), Snap(value.z));
        }
    }

    private float Snap(float f)
    {
        return Mathf.RoundToInt(f * pixelsPerUnit) / pixelsPerUnit;
    }
}
