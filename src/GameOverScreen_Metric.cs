/*
 * Shows one metric row on the game-over screen: a title, the value and percentage text, zero to
 * three stars laid out around the center, the next star target on the right and a new-high-score
 * marker. Awake stores the base positions of the two side panels. Show keeps their y and z and
 * moves them outward to fit the stars shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverScreen_Metric : MonoBehaviour
{
    public Transform leftSide;
    public Transform rightSide;
    Vector3 leftSideBasePos;
    Vector3 rightSideBasePos;

    public Text titleText;
    public Text leftText;
    public Text rightText;

    public GameObject newHighScore;
    public Transform star1;
    public Transform star2;
    public Transform star3;
    public GameObject noStars;

    public GameObject[] nextStars;

	void Awake()
    {
        leftSideBasePos = leftSide.position;
        rightSideBasePos = rightSide.position;
    }

    public void Show(string name, int? value, float percentage, int numStars, bool showNewHighScore, bool showNextStars = false, float nextStarsPercentage = 0f, int numNextStars = 0)
    {
        titleText.text = name;

        string resultString = string.Empty;
        if (value != null)
        {
            // For value 1234 and percentage 0.5 the left text reads "1,234 - 50%". The n0 format
            // rounds the percentage to a whole number.
            resultString = string.Format("{0:n0}", (int)value) + " - ";
        }
        leftText.text = resultString + string.Format("{0:n0}", (percentage * 100)) + "%";

        float lastPosX = 0;
        float starWidth = star1.GetComponent<RectTransform>().sizeDelta.x;
        Vector3 pos = star1.position;
        // Stars are placed on world x. One star sits at 0; two sit at plus and minus a third of a
        // star width; three sit at 0 and at plus and minus two thirds. lastPosX holds the width
        // the group takes, and any numStars above 2 takes the three-star branch.
        if (numStars == 0)
        {
            noStars.SetActive(true);
            star1.gameObject.SetActive(false);
            star2.gameObject.SetActive(false);
            star3.gameObject.SetActive(false);
            lastPosX = noStars.GetComponent<RectTransform>().sizeDelta.x;
        }
        else if (numStars == 1)
        {
            noStars.SetActive(false);
            star1.gameObject.SetActive(true);
            star2.gameObject.SetActive(false);
            star3.gameObject.SetActive(false);
            lastPosX = starWidth;
            pos.x = 0;
            star1.position = pos;
        }
        else if (numStars == 2)
        {
            noStars.SetActive(false);
            star1.gameObject.SetActive(true);
            star2.gameObject.SetActive(true);
            star3.gameObject.SetActive(false);
            lastPosX = starWidth * 2;
            pos.x = starWidth / 3;
            star1.position = pos;
            pos.x *= -1;
            star2.position = pos;

        }
        else
        {
            noStars.SetActive(false);
            star1.gameObject.SetActive(true);
            star2.gameObject.SetActive(true);
            star3.gameObject.SetActive(true);
            lastPosX = starWidth * 3;
            pos.x = 0;
            star1.position = pos;
            pos.x = starWidth * 2 / 3f;
            star2.position = pos;
            pos.x = -starWidth * 2 / 3f;
            star3.position = pos;
        }

        // The side panels sit half the group width on either side of x 0. For example, a 100-wide
        // star with three stars gives lastPosX 300 and sides at -150 and 150.
        leftSideBasePos.x = -lastPosX / 2f;
        rightSideBasePos.x = lastPosX / 2f;
        leftSide.position = leftSideBasePos;
        rightSide.position = rightSideBasePos;


        if(showNextStars)
        {
            rightSide.gameObject.SetActive(true);
            rightText.text = "Get " + string.Format("{0:n0}", (nextStarsPercentage * 100)) + "% for";

            // Turns on the first numNextStars icons and turns off the rest.
            for (int i = 0; i < nextStars.Length; i++)
            {
                if (i < numNextStars)
                {
                    nextStars[i].SetActive(true);
                }
                else
                {
                    nextStars[i].SetActive(false);
                }
            }
        }
        else
        {
            rightSide.gameObject.SetActive(false);
        }

        newHighScore.SetActive(showNewHighScore);
    }
}
