/*
 * Shows a name and a score with group separators (12345 becomes "12,345" in en-US). It activates
 * the first numStars star objects and hides the rest.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuHighScore : MonoBehaviour {
	public Text nameText;
	public Text scoreText;
	
	public GameObject[] starImages;
	
	public void DisplayStars(string name, int score, int numStars) {
		nameText.text = name;
		scoreText.text = score.ToString("N0");
		for(int r = 0; r < starImages.Length; r++) {
			if(r < numStars) {
				starImages[r].SetActive(true);
			} else {
				starImages[r].SetActive(false);
			}
		}
	}
}
