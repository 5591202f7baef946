/*
 * Sets this object's local scale from three integer references when it wakes.
 */
using HitchLib;
using UnityEngine;

public class StartupScale : MonoBehaviour
{
    public IntReference xScale;
    public IntReference yScale;
    public IntReference zScale;

    void Awake() {
		transform.localScale = new Vector3(xScale, yScale, zScale);
    }
}
