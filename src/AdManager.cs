/*
 * Shows Unity Ads placements and turns their results into log output or a new life count for
 * GameManager. Awake initializes the ads service; each Show method checks that its placement is
 * ready and otherwise does nothing, passing a result callback. The two static health methods share
 * HandleHealthResult, so a finished, skipped or failed ad sets lives to 5, 3 or 1, with analytics
 * events recorded for the first two. ShowRewardedAd routes to HandleShowResult instead, which only
 * logs.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

public class AdManager : MonoBehaviour {
    void Awake()
    {
        // The second argument turns test mode off, so live ads are requested.
        Advertisement.Initialize("YOUR_GAME_ID", false);
    }
    
    public void ShowRewardedAd()
    {
        Debug.Log("Show ad called");
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
    }
    
    public static void ShowQuickHealthAd()
    {
        // The event is recorded before the readiness check, so it is sent even when no ad is
        // shown.
        Analytics.CustomEvent("adWatched");
        if (Advertisement.IsReady("video"))
        {
            var options = new ShowOptions { resultCallback = HandleHealthResult };
            Advertisement.Show("video", options);
        }
    }
    
    public static void ShowHealthAd()
    {
        Debug.Log("Health ad being called");
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleHealthResult };
            Advertisement.Show("rewardedVideo", options);
        }
    }

    void HandleShowResult (ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    /// <summary>
    /// Static so the static Show methods can pass it as a callback; it relies on
    /// GameManager.Instance being set.
    /// </summary>
    static void HandleHealthResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                GameManager.Instance.SetLives(5);
                Analytics.CustomEvent("adFinished");
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                GameManager.Instance.SetLives(3);
                Analytics.CustomEvent("adSkipped");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                GameManager.Instance.SetLives(1);
                break;
        }
    }
}
