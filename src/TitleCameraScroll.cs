/*
 * Moves mover from startPos to endPos over moveTime seconds, jumping back to startPos before each
 * repeat.
 */
using UnityEngine;
using System.Collections;
using HitchLib;

public class TitleCameraScroll : MonoBehaviour
{
    public float moveTime = 5.0f;
    public PixelSnap mover;
    public Vector3 startPos, endPos;

    IEnumerator Start()
    {
        while (true)
        {
            yield return Tweening.Generic<Vector3>(v => { mover.position = v; }, startPos, endPos, moveTime);
        }
    }
}
