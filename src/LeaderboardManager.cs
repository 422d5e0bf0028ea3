using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// Posts scores to the leaderboard and shows where a score ranks on it.
/// </summary>
public class LeaderboardManager : MonoBehaviour {

    public static LeaderboardManager Instance;
    public string leaderboardId;
    public Text bestRankText;
    public Text currentRankText;
    public Text nextRankText;

    void Awake()
    {
        Instance = this;
    }

    public void startPostHighScore(int score)
    {
        Social.ReportScore(score, leaderboardId, success =>
        {
            Debug.Log("Score posted: " + success);
            startGetCurrentRank(score);
        });
    }

    /// <summary>
    /// A rank is 1 plus the scores above it; next is the lowest score above this one, the one to
    /// beat for a place higher.
    /// </summary>
    public void startGetCurrentRank(int score)
    {
        Social.LoadScores(leaderboardId, scores =>
        {
            // GameOver saves a new best only after posting it, so the higher of the two is the best.
            int best = System.Math.Max(PlayerPrefs.GetInt("highscore"), score);
            bestRankText.text = "Best rank\n" + Rank(scores, best);
            currentRankText.text = "Rank\n" + Rank(scores, score);
            IScore[] above = scores.Where(s => s.value > score).ToArray();
            nextRankText.text = above.Length == 0 ? "" : "Beat\n" + above.Min(s => s.value);
        });
    }

    static int Rank(IScore[] scores, int score)
    {
        return 1 + scores.Count(s => s.value > score);
    }
}
