/*
 * Copies the text asset's contents into the UI text once, on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowTextFile : MonoBehaviour
{
	public TextAsset textFile;
	public Text textUI;

    private void Awake() {
		textUI.text = textFile.text;
	}
}
