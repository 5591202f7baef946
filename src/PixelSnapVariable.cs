/*
 * Lets a PixelSnap asset variable be created from the Variable/PixelSnap asset menu.
 */
using UnityEngine;
using HitchLib;

[CreateAssetMenu(menuName = "Variable/PixelSnap")]
public class PixelSnapVariable : AssetVariable<PixelSnap>{}
