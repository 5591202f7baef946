/*
 * On Awake, publishes this object's PixelSnap component into a shared variable.
 */
using UnityEngine;

[RequireComponent(typeof(PixelSnap))]
public class PixelSnapStash : MonoBehaviour
{
    public PixelSnapVariable variable;

    private void Awake() {
        variable.value = GetComponent<PixelSnap>();
    }
}
