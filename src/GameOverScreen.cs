/*
 * Ends a run. Show opens the panel, pauses the game by setting the time scale to 0, compares the
 * points with the stored points high score, records and saves a better one, and fills the score
 * texts. HandleMetric grades a metric into zero to three stars, keeps the best stars and value in
 * the save data, and passes the result to a GameOverScreen_Metric to display.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverScreen : MonoBehaviour
{
    public GameObject mainGroup;

    public Text scoreText;
    public Text highScoreText;

    public void Show(int points)
    {
        mainGroup.SetActive(true);
        Time.timeScale = 0;

        int highScore;
        if (!SaveGameManager.Data.metricsScores.TryGetValue(GameManager.PointsMetricName, out highScore))
        {
            // With no stored score the bar is 10000: 9,000 points shows "High Score: 10,000",
            // while 12,000 points becomes the new stored high score.
            highScore = 10000;
        }

        bool newHighScore = false;
        if (highScore < points)
        {
            newHighScore = true;
            SaveGameManager.Data.metricsScores[GameManager.PointsMetricName] = points;
        }

        scoreText.text = points.ToString("N0");
        if (newHighScore)
        {
            highScoreText.text = "NEW HIGH SCORE!";
        }
        else
        {
            highScoreText.text = "High Score: " + highScore.ToString("N0");
        }

        SaveGameManager.Save();
    }

    static void HandleMetric(string metricDisplayName, GameOverScreen_Metric metric, int? absoluteValue, float percentage, float star1Val, float star2Val, string metricSaveName)
    {
        bool newHighScore = false;
        int numStars = 0;
        // Stars come from the highest threshold reached. For example, star1Val 0.5 and star2Val
        // 0.8 with percentage 0.6 give one star and a next target of 0.8 for two stars. A
        // percentage of 1 or more gives three stars and no next target.
        if (percentage >= 1f)
        {
            numStars = 3;
        }
        else if (percentage >= star2Val)
        {
            numStars = 2;
        }
        else if (percentage >= star1Val)
        {
            numStars = 1;
        }

        bool showNextStars = false;
        float nextStarPercentage = 1f;
        int nextStarsNum = 3;
        if (numStars == 0)
        {
            showNextStars = true;
            nextStarPercentage = star1Val;
            nextStarsNum = 1;
        }
        else if (numStars == 1)
        {
            showNextStars = true;
            nextStarPercentage = star2Val;
            nextStarsNum = 2;
        }
        else if (numStars == 2)
        {
            showNextStars = true;
            nextStarPercentage = 1f;
            nextStarsNum = 3;
        }


        int maxStars;
        if(!SaveGameManager.Data.metricsStars.TryGetValue(metricSaveName, out maxStars))
        {
            maxStars = 0;
        }
        if(maxStars < numStars)
        {
            SaveGameManager.Data.metricsStars[metricSaveName] = numStars;
        }

        if(absoluteValue != null)
        {
            int maxValue;
            if (!SaveGameManager.Data.metricsScores.TryGetValue(metricSaveName, out maxValue))
            {
                // int.MinValue makes any first recorded value count as a new high score.
                maxValue = int.MinValue;
            }

            if (absoluteValue != null && maxValue < (int)absoluteValue)
            {
                newHighScore = true;
                SaveGameManager.Data.metricsScores[metricSaveName] = (int)absoluteValue;
            }
        }
        metric.Show(metricDisplayName, absoluteValue, percentage, numStars, newHighScore, showNextStars, nextStarPercentage, nextStarsNum);
    }

    public void OnDoneClicked()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

}
