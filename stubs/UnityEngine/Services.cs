// Stand-in for Unity's UI, event system, ads, analytics and leaderboard services: a plain
// replacement with only the members that the game's scripts, its start and its tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public float fillAmount;
    }

    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.EventSystems
{
    // The start selects the symbol under a press, as Unity's event system does for a button.
    public class EventSystem
    {
        public static EventSystem current = new EventSystem();
        public GameObject currentSelectedGameObject;
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    // No ad is shown: Show answers at once with the outcome that the start or a test set.
    public static class Advertisement
    {
        public static bool isInitialized;
        public static ShowResult result = ShowResult.Finished;
        public static void Initialize(string gameId, bool testMode) { isInitialized = true; }
        public static bool IsReady(string placementId) { return isInitialized; }

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ad " + placementId + ": " + result);
            options.resultCallback(result);
        }
    }
}

namespace UnityEngine.Analytics
{
    // Events are printed, not sent.
    public static class Analytics
    {
        public static void CustomEvent(string eventName) { CustomEvent(eventName, new Dictionary<string, object>()); }

        public static void CustomEvent(string eventName, IDictionary<string, object> eventData)
        {
            Console.WriteLine("Analytics: " + eventName + string.Concat(eventData.Select(p => " " + p.Key + "=" + p.Value)));
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IScore
    {
        string userID { get; }
        long value { get; }
    }

    public class Score : IScore
    {
        public string userID { get; set; }
        public long value { get; set; }
    }
}

namespace UnityEngine
{
    // One in-memory board a leaderboard id; the local player keeps its best score on it.
    public static class Social
    {
        public static readonly Dictionary<string, List<IScore>> boards = new Dictionary<string, List<IScore>>();

        static List<IScore> Board(string board)
        {
            if (!boards.ContainsKey(board)) boards[board] = new List<IScore>();
            return boards[board];
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            List<IScore> scores = Board(board);
            IScore own = scores.FirstOrDefault(s => s.userID == "local");
            if (own == null || own.value < score)
            {
                scores.Remove(own);
                scores.Add(new Score { userID = "local", value = score });
            }
            callback(true);
        }

        public static void LoadScores(string board, Action<IScore[]> callback) { callback(Board(board).ToArray()); }
    }
}
