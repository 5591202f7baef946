/*
 * Keeps as many icons under this object as the integer variable's value, checked every frame.
 * Extras are destroyed from the end, and new ones are laid out in a row, so with spacing 25 they
 * sit at x -10, 15, 40 and so on.
 */
using System.Collections.Generic;
using HitchLib;
using UnityEngine;

public class ConditionalIcon : MonoBehaviour
{
    public IntVariable variable;
    public GameObject iconPrefab;
    public int spacing = 25;

    List<GameObject> icons = new List<GameObject>();

    // Update is called once per frame
    void Update() {
        while (icons.Count > variable.value) {
            Destroy(icons[variable.value]);
            icons.RemoveAt(variable.value);
        }
        while (icons.Count < variable.value) {
            GameObject icon = Instantiate(iconPrefab, transform);
            icon.transform.localPosition = new Vector3(-10 + icons.Count * spacing, 15, 0);
            icons.Add(icon);
        }
    }
}
