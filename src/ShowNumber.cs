/*
 * Counts the displayed number toward the integer variable over several frames and pads it with
 * zeros to minLength digits.
 */
using HitchLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowNumber : MonoBehaviour
{
	public IntVariable number;
	public Text textUI;
	public int minLength = 1;

	private int trackNumber = 0;

	// Update is called once per frame
	void Update()
	{
		if (trackNumber != number) {
			trackNumber = MoveTowards(trackNumber, number);

			string newText = trackNumber.ToString();
			if (newText.Length < minLength) {
				// The D format pads with leading zeros, so 7 with minLength 3 shows 007.
				newText = trackNumber.ToString("D" + minLength);
			}

			textUI.text = newText;
		}
	}

	// Move towards new number
	private int MoveTowards(int oldNum, int newNum) {
		// Moves a quarter of the gap, truncated, then one more step, never past the target. From 0
		// to 100 this gives 25, then 26. From 99 to 100, truncation gives 99 and the extra step
		// reaches 100, so the count never stalls.
		int ret = (int) (0.75f*oldNum + 0.25f*newNum);
		if (ret < newNum) {
			if (++ret > newNum) {
				ret = newNum;
			}
		}
		else if (ret > newNum) {
			if (--ret < newNum) {
				ret = newNum;
			}
		}
		return ret;
	}
}
