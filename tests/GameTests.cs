/*
 * Drives the scene through Scene's Build, Wait, Drag and Show as a player would, and checks the
 * game's state through ReferenceManager, GameManager, PlayerPrefs and Social. The constructor
 * wipes the stored values, the prefs file, the leaderboards and the ad outcome, and each test then
 * builds the scene again, so no state carries over. Timing rests on Wait's 60 frames a second.
 * Positions come from the fixed layout: (420, 1320) is top slot 1 and (420, 600) is bottom slot 1,
 * the pair that starts out matching.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using Xunit;

// The scripts keep their state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's own scene: each thing the game does, then the rules those rest on.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit makes a fresh instance for every test, so this runs before each one. DeleteAll empties
    /// the values in memory and the file is deleted too, so a test that reads playerprefs.txt sees
    /// only what it saved itself.
    /// </summary>
    public GameTests()
    {
        PlayerPrefs.DeleteAll();
        File.Delete("playerprefs.txt");
        Social.boards.Clear();
        // Back to the outcome Show uses by default, since some tests set others.
        Advertisement.result = ShowResult.Finished;
    }

    static ReferenceManager References { get { return ReferenceManager.Instance; } }

    /// <summary>
    /// Indices of the shown symbols in ascending order, e.g. {0, 1, 2} with three shown.
    /// </summary>
    static int[] Active(Transform[] symbols)
    {
        return Enumerable.Range(0, symbols.Length).Where(x => symbols[x].gameObject.activeSelf).ToArray();
    }

    /// <summary>
    /// Opens the scene and, once the death second has run out, matches the pair left on screen.
    /// </summary>
    static void StartRound()
    {
        // The scene opens in game over. Once the second runs out, dragging top slot 1 at (420,
        // 1320) onto bottom slot 1 at (420, 600), both icon1, starts play.
        Scene.Build(false);
        Scene.Wait(1);
        Scene.Drag(420, 1320, 420, 600);
    }

    /// <summary>
    /// Drags the one top symbol that shares its sprite with an active bottom symbol onto its twin.
    /// </summary>
    static void DragMatch()
    {
        int[] top = Active(References.topSymbolTransforms);
        int[] bottom = Active(References.bottomSymbolTransforms);
        // Pairs each shown top index with each shown bottom index drawn with the same sprite
        // object. Assert.Single fails if the lists share no sprite or more than one.
        var pairs = top.SelectMany(t => bottom.Where(b => References.topSymbolImages[t].sprite == References.bottomSymbolImages[b].sprite), (t, b) => (t, b)).ToArray();
        Assert.Single(pairs);
        Vector3 from = References.topSymbolTransforms[pairs[0].t].position;
        Vector3 to = References.bottomSymbolTransforms[pairs[0].b].position;
        // Starting and ending on exact home centres puts the press well inside Drag's 80 px square
        // around each symbol.
        Scene.Drag(from.x, from.y, to.x, to.y);
    }

    static string Output(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Debug.Log and the analytics events both write to Console, so their text is caught here.
        // The finally restores the real writer even if action throws.
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void StartOpensInGameOverWithSavedBestAndThreeLives()
    {
        PlayerPrefs.SetInt("highscore", 4);
        Scene.Build(false);

        string screen = Scene.Show();
        Assert.Contains("score: 0\nbest: Best 4\nlives: 3 heart heart heart\n", screen);
        Assert.Contains("game over: True", screen);
        Assert.Contains("ranks: Best rank 1 | Rank 1 | ", screen);
        // At the start every other symbol is marked hidden, so only the matching pair shows.
        Assert.Equal(new[] { "top 1: icon1 at (420, 1320)", "bottom 1: icon1 at (420, 600)" },
            screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("top") || l.StartsWith("bottom")).Where(l => !l.EndsWith("hidden")));
    }

    [Fact]
    public void MatchAfterGameOverRestartsOnceTheDeathTimerRunsOut()
    {
        Scene.Build(false);
        // A match within the first second of game over leaves the game over and returns the symbol
        // home at once.
        Scene.Drag(420, 1320, 420, 600);
        Assert.True(GameManager.Instance.gameOver);
        Assert.Equal(References.topSymbolPositions[1], References.topSymbolTransforms[1].position);
        // The put back symbol is let go of: a press on empty space then moves nothing.
        Scene.Drag(100, 960, 300, 800);
        Assert.Equal(References.topSymbolPositions[1], References.topSymbolTransforms[1].position);

        Scene.Wait(1);
        Scene.Drag(420, 1320, 420, 600);
        // After the second has passed, lives go from 3 to 2, each list shows three symbols and the
        // timer is full.
        Assert.False(GameManager.Instance.gameOver);
        Assert.Equal(2, PlayerPrefs.GetInt("lives"));
        Assert.Equal("0", References.scoreText.text);
        Assert.Equal(3, Active(References.topSymbolTransforms).Length);
        Assert.Equal(3, Active(References.bottomSymbolTransforms).Length);
        Assert.Equal(1f, References.timerForeground.fillAmount, 2);
        Assert.True(AudioManager.Instance.backgroundMusic.isPlaying);
    }

    [Fact]
    public void RestartWithNoLifeLeftShowsTheQuickHealthAdAndStaysOver()
    {
        // With the ad not ready, only the granted life is left.
        PlayerPrefs.SetInt("lives", 0);
        Scene.Build(false);
        Advertisement.isInitialized = false;
        Scene.Wait(1);
        Scene.Drag(420, 1320, 420, 600);
        Assert.True(GameManager.Instance.gameOver);
        Assert.Equal(1, PlayerPrefs.GetInt("lives"));

        // After the rebuild the health ad is shown, and with Finished it refills to five lives
        // while the round stays over.
        PlayerPrefs.SetInt("lives", 0);
        Scene.Build(false);
        Scene.Wait(1);
        string output = Output(() => Scene.Drag(420, 1320, 420, 600));
        Assert.True(GameManager.Instance.gameOver);
        Assert.Contains("Analytics: adWatched", output);
        Assert.Contains("Analytics: adFinished", output);
        Assert.Equal(5, PlayerPrefs.GetInt("lives"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DragFollowsThePointerAndAWrongDropEasesBackHome(bool touch)
    {
        Scene.Build(touch);
        // The press is 10 px off top slot 1's centre, inside its square. (700, 1000) is on no
        // bottom symbol, so the drag ends with no match.
        Scene.Drag(430, 1330, 700, 1000);
        Assert.True(Controller.Instance.selectingTop);
        Assert.True(References.topSymbolTransforms[1].position.x > 600);

        // One second lets the symbol ease back to its home.
        Scene.Wait(1);
        Assert.Equal(References.topSymbolPositions[1], References.topSymbolTransforms[1].position);

        // (100, 960) is 80 px from column 0 across but 360 px from the nearest row, so the press
        // selects nothing and no symbol moves.
        Scene.Drag(100, 960, 300, 800);
        Assert.Null(Controller.Instance.symbolTransform);
        Assert.Equal(References.topSymbolPositions, References.topSymbolTransforms.Select(t => t.position));
        Assert.Equal(References.bottomSymbolPositions, References.bottomSymbolTransforms.Select(t => t.position));
    }

    [Fact]
    public void MatchInPlayScoresAfterTheHideAndBuildsANewList()
    {
        StartRound();
        DragMatch();
        Assert.True(GameManager.Instance.creatingList);
        // Right after the match, only two of the sixteen animators lack fastHide.
        Assert.Equal(2, References.topSymbolAnimators.Concat(References.bottomSymbolAnimators).Count(a => !a.GetBool("fastHide")));

        // The score lands between 48 and 60 frames after the drop, once the hide has played.
        Scene.Wait(0.8f);
        Assert.Equal("0", References.scoreText.text);
        Scene.Wait(0.2f);
        Assert.Equal("1", References.scoreText.text);
        Assert.False(GameManager.Instance.creatingList);
        Assert.DoesNotContain(References.topSymbolAnimators, a => a.GetBool("fastHide"));
        Assert.Equal(References.topSymbolPositions, References.topSymbolTransforms.Select(t => t.position));
    }

    [Fact]
    public void CountdownEndsTheRoundSavesANewBestAndPutsAHeldSymbolBack()
    {
        StartRound();
        Scene.Wait(5);
        // After five seconds, half of the timer's fill is gone.
        Assert.Equal(0.5f, References.timerForeground.fillAmount, 2);
        DragMatch();
        Scene.Wait(1.2f);
        // A match refills the timer.
        Assert.Equal(1f, References.timerForeground.fillAmount, 2);

        // Steps frame by frame into the last moments of the countdown, so the round ends while top
        // slot 0 is held, and that symbol goes back home.
        while (References.timerForeground.fillAmount > 0.004f)
        {
            Scene.Frame();
        }
        Vector3 from = References.topSymbolTransforms[0].position;
        Scene.Drag(from.x, from.y, from.x + 200, from.y - 200);
        Assert.True(GameManager.Instance.gameOver);
        Assert.Equal(References.topSymbolPositions[0], References.topSymbolTransforms[0].position);
        // The new best of 1 is saved to the file, shown, posted to the board and sounded.
        Assert.Contains("highscore=1", File.ReadAllText("playerprefs.txt"));
        Assert.Equal("Best\n1", References.highScoreText.text);
        Assert.Equal(1, Social.boards["highscores"].Single().value);
        Assert.True(AudioManager.Instance.newHighScoreSound.isPlaying);

        // A round that does not beat the best only looks up the rank.
        AudioManager.Instance.newHighScoreSound.Stop();
        // This DragMatch only restarts play, and Wait(11) runs the round out at 0. The posted 1 is
        // above it, giving rank 1 + 1 = 2, and the board keeps its one entry.
        Scene.Wait(1);
        DragMatch();
        Scene.Wait(11);
        Assert.Equal("Rank\n2", LeaderboardManager.Instance.currentRankText.text);
        Assert.Single(Social.boards["highscores"]);
        Assert.False(AudioManager.Instance.newHighScoreSound.isPlaying);
    }

    [Fact]
    public void LeaderboardRanksCountTheScoresAbove()
    {
        Scene.Build(false);
        // The board holds 10, 5, 5 and 2. With best 6, only 10 is above, so the best rank is 2.
        // For 4, the scores 10, 5 and 5 are above, so the rank is 4, and the lowest of them, 5, is
        // the one to beat.
        Social.boards["highscores"].AddRange(new[] { 10, 5, 5, 2 }.Select(v => new Score { userID = "other", value = v }));
        LeaderboardManager leaderboard = LeaderboardManager.Instance;

        PlayerPrefs.SetInt("highscore", 6);
        leaderboard.startGetCurrentRank(4);
        Assert.Equal(new[] { "Best rank\n2", "Rank\n4", "Beat\n5" }, new[] { leaderboard.bestRankText.text, leaderboard.currentRankText.text, leaderboard.nextRankText.text });

        // Posting 11 raises the local entry to 11, which also becomes the best over the saved 6.
        // Nothing is above it, so both ranks are 1 and no score is left to beat.
        leaderboard.startPostHighScore(11);
        Assert.Contains(Social.boards["highscores"], s => s.userID == "local" && s.value == 11);
        Assert.Equal(new[] { "Best rank\n1", "Rank\n1", "" }, new[] { leaderboard.bestRankText.text, leaderboard.currentRankText.text, leaderboard.nextRankText.text });
    }

    [Fact]
    public void TutorialHandSlidesFromTheTopMatchToTheBottomMatch()
    {
        Scene.Build(false);
        // Counted from the build: no hand at 4.9 s, shown at top slot 1 by 5.5 s, partway down by
        // 6.7 s, hidden on bottom slot 1 by 8.5 s and back at the top by 13 s.
        Scene.Wait(4.9f);
        Assert.False(References.handTouchAnimator.GetBool("show"));
        Scene.Wait(0.6f);
        Assert.True(References.handTouchAnimator.GetBool("show"));
        Assert.Equal(References.topSymbolPositions[1], References.handTouchAnimator.transform.position);

        Scene.Wait(1.2f);
        // Between the top row at 1320 and the bottom row at 600.
        Assert.InRange(References.handTouchAnimator.transform.position.y, 900, 1100);
        Scene.Wait(1.8f);
        Assert.False(References.handTouchAnimator.GetBool("show"));
        Assert.True(Vector3.Distance(References.bottomSymbolPositions[1], References.handTouchAnimator.transform.position) < 0.5f);

        Scene.Wait(4.5f);
        Assert.True(References.handTouchAnimator.GetBool("show"));
        Assert.Equal(References.topSymbolPositions[1], References.handTouchAnimator.transform.position);
    }

    [Fact]
    public void LivesAreKeptAcrossStartsAndRefilledByOutcome()
    {
        StartRound();
        // StartRound spent a life, taking lives from 3 to 2. OnDisable saves that, and the rebuilt
        // scene shows two hearts.
        Scene.Call("OnDisable");
        Assert.Contains("lives=2", File.ReadAllText("playerprefs.txt"));
        Scene.Build(false);
        Assert.Contains("lives: 2 heart heart\n", Scene.Show());

        // Lives go from 2 to 3 on Skipped, to 5 on Finished and to 1 on Failed, and an ad that is
        // not ready leaves them at 1.
        Advertisement.result = ShowResult.Skipped;
        AdManager.ShowHealthAd();
        Assert.Equal(3, PlayerPrefs.GetInt("lives"));
        Assert.Equal(3, References.healthIcons.Count(h => h.activeSelf));
        Advertisement.result = ShowResult.Finished;
        AdManager.ShowHealthAd();
        Assert.Equal(5, References.healthIcons.Count(h => h.activeSelf));
        Advertisement.result = ShowResult.Failed;
        AdManager.ShowHealthAd();
        Assert.Equal(1, PlayerPrefs.GetInt("lives"));

        Advertisement.isInitialized = false;
        Advertisement.result = ShowResult.Finished;
        AdManager.ShowHealthAd();
        Assert.Equal(1, PlayerPrefs.GetInt("lives"));
    }

    [Fact]
    public void RewardedAdButtonShowsTheAdAndLogsTheOutcome()
    {
        Scene.Build(false);
        Advertisement.result = ShowResult.Skipped;
        // The command reaches the rewarded ad on the AdManager script, and the outcome's message
        // reaches the console.
        Assert.Contains("The ad was skipped before reaching the end.", Output(() => Scene.Command("ad rewarded")));
    }

    [Fact]
    public void NoAdsKeepsOneLifeThatIsNeverSpent()
    {
        // With noAds a single outlined heart shows, the purchase holder is hidden and a restart
        // does not spend that life.
        PlayerPrefs.SetInt("noAds", 1);
        Scene.Build(false);
        Assert.Contains("lives: 1 outlined\n", Scene.Show());
        Assert.False(References.inAppPurchaseHolder.activeSelf);

        Scene.Wait(1);
        Scene.Drag(420, 1320, 420, 600);
        Assert.False(GameManager.Instance.gameOver);
        Assert.Equal(1, PlayerPrefs.GetInt("lives"));
        Assert.True(References.healthIcons[0].activeSelf);
    }

    [Fact]
    public void AnalyticsEventsReachTheService()
    {
        string output = Output(() =>
        {
            Scene.Build(false);
            Advertisement.result = ShowResult.Skipped;
            AdManager.ShowHealthAd();
        });
        // The scene opens in game over, so building alone sends gameOver with score 0.
        Assert.Contains("Analytics: gameOver score=0", output);
        Assert.Contains("Analytics: adSkipped", output);
    }

    [Fact]
    public void SymbolCountFollowsTheScoreWithOneSharedSpriteInEachList()
    {
        StartRound();
        for (int score = 1; score <= 6; score++)
        {
            DragMatch();
            Scene.Wait(1);
            // Slots shown: three while the score is under 3, six while it is under 6, then all
            // eight. A score of 4 shows slots 0 to 5 and uses background 4 / 3 = 1.
            int[] slots = Enumerable.Range(0, score < 3 ? 3 : score < 6 ? 6 : 8).ToArray();
            Assert.Equal(slots, Active(References.topSymbolTransforms));
            Assert.Equal(slots, Active(References.bottomSymbolTransforms));
            Assert.Equal(GameManager.Instance.backgroundColors[score / 3], Camera.main.backgroundColor);
        }
        // Eleven seconds run the round out, one more lets the death second pass, and the next
        // match starts again with three symbols in each list.
        Scene.Wait(11);
        Scene.Wait(1);
        DragMatch();
        Assert.Equal(new[] { 0, 1, 2 }, Active(References.topSymbolTransforms));
        Assert.Equal(new[] { 0, 1, 2 }, Active(References.bottomSymbolTransforms));
    }
}
