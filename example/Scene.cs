// The start: does the engine's part for the game's one scene. It builds the scene in code (the
// scene file is not written, sprites are blank placeholders), wakes and starts the scripts, runs
// 60 frames a second of game time and reads commands from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public static class Scene
{
    /// <summary>
    /// One frame of game time, 1/60 s. Wait divides by it, so Wait(1) runs 60 frames and Wait(0.8f)
    /// runs 48.
    /// </summary>
    const float frameTime = 1f / 60;
    /// <summary>
    /// The scripts in the order Script made them. Call walks this list, so that order is the order
    /// of every Awake, Start and Update round. Build clears it so that a rebuilt scene never calls
    /// the scripts of the one before.
    /// </summary>
    static readonly List<MonoBehaviour> _scripts = new List<MonoBehaviour>();

    /// <summary>
    /// Makes a named GameObject, hangs its transform under parent (null keeps it at the root) and
    /// returns a new component of type T on it.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        return gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Each script gets its own object named after its type and is registered for Call. A script
    /// made without this method would get no Awake, Start or Update.
    /// </summary>
    static T Script<T>() where T : MonoBehaviour, new()
    {
        T script = Add<T>(typeof(T).Name);
        _scripts.Add(script);
        return script;
    }

    /// <summary>
    /// Builds eight symbols under holder, each an Image with an Animator, named half plus slot and
    /// drawn with sprites[x], so sprites needs at least eight entries. Slots 0 to 3 form the first
    /// row at firstRowY and slots 4 to 7 the next row, rowStep away.
    /// </summary>
    static Transform[] Symbols(Transform holder, string half, float firstRowY, float rowStep, Sprite[] sprites)
    {
        Transform[] symbols = new Transform[8];
        for (int x = 0; x < 8; x++)
        {
            Image image = Add<Image>(half + x, holder);
            image.gameObject.AddComponent<Animator>();
            image.sprite = sprites[x];
            // Column x % 4 and row x / 4: top slot 5 lands at (180 + 240, 1320 + 240) = (420,
            // 1560), and bottom slot 5 at (420, 600 - 240) = (420, 360).
            image.transform.position = new Vector3(180 + 240 * (x % 4), firstRowY + rowStep * (x / 4), 0);
            symbols[x] = image.transform;
        }
        return symbols;
    }

    /// <summary>
    /// Builds the scene anew and calls Awake (ReferenceManager first, GameManager last), then Start.
    /// </summary>
    public static void Build(bool touch)
    {
        // Every static the scripts read is reset here, so each Build starts from the same clock,
        // input and selection whatever ran before.
        _scripts.Clear();
        Time.time = 0;
        Screen.height = 1920;
        // Decides whether Pointer also reports touches besides the mouse.
        Application.isMobilePlatform = touch;
        Input.touches = new Touch[0];
        Input.mouseDown = Input.mouseHeld = Input.mouseUp = false;
        EventSystem.current.SetSelectedGameObject(null);
        Camera.main = Add<Camera>("Main Camera");

        ReferenceManager references = Script<ReferenceManager>();
        SpriteManager sprites = Script<SpriteManager>();
        // Sixteen blank sprites, icon0 to icon15, told apart only by name and by reference.
        sprites.iconSprites = Enumerable.Range(0, 16).Select(x => new Sprite { name = "icon" + x }).ToArray();
        sprites.heartOutlined = new Sprite { name = "heartOutlined" };
        Transform canvas = Add<Transform>("Canvas");
        references.topSymbolHolderTransform = Add<Transform>("Top Symbols", canvas);
        references.bottomSymbolHolderTransform = Add<Transform>("Bottom Symbols", canvas);
        // Top slot 1 and bottom slot 1 share a sprite: the first match.
        Sprite[] bottomSprites = sprites.iconSprites.Skip(8).ToArray();
        // The bottom list becomes icon8, icon1, icon10 to icon15, so icon1 is the only sprite both
        // lists start with.
        bottomSprites[1] = sprites.iconSprites[1];
        references.topSymbolTransforms = Symbols(references.topSymbolHolderTransform, "top", 1320, 240, sprites.iconSprites);
        references.bottomSymbolTransforms = Symbols(references.bottomSymbolHolderTransform, "bottom", 600, -240, bottomSprites);
        // All four arrays are built from the same transforms in slot order, so index x in each
        // refers to one symbol.
        references.topSymbolImages = references.topSymbolTransforms.Select(t => t.GetComponent<Image>()).ToArray();
        references.bottomSymbolImages = references.bottomSymbolTransforms.Select(t => t.GetComponent<Image>()).ToArray();
        references.topSymbolAnimators = references.topSymbolTransforms.Select(t => t.GetComponent<Animator>()).ToArray();
        references.bottomSymbolAnimators = references.bottomSymbolTransforms.Select(t => t.GetComponent<Animator>()).ToArray();
        // Five hearts, all hidden here. Which of them show is left to the scripts.
        references.healthIcons = Enumerable.Range(0, 5).Select(x => Add<Image>("Heart" + x, canvas).gameObject).ToArray();
        foreach (GameObject heart in references.healthIcons)
        {
            heart.SetActive(false);
        }
        references.inAppPurchaseHolder = new GameObject("Purchase Holder");
        references.scoreText = Add<Text>("Score", canvas);
        references.highScoreText = Add<Text>("Best", canvas);
        references.timerBackground = Add<Image>("Timer Background", canvas);
        references.timerForeground = Add<Image>("Timer Foreground", canvas);
        references.handTouchAnimator = Add<Animator>("Hand", canvas);
        references.scoreAnimator = Add<Animator>("Score Panel", canvas);
        references.bestRankAnimator = Add<Animator>("Best Rank", canvas);
        references.currentRankAnimator = Add<Animator>("Current Rank", canvas);
        references.nextRankAnimator = Add<Animator>("Next Rank", canvas);

        AudioManager audio = Script<AudioManager>();
        audio.backgroundMusic = Add<AudioSource>("Music");
        audio.newHighScoreSound = Add<AudioSource>("High Score Sound");
        audio.matchSound = Add<AudioSource>("Match Sound");
        Script<AdManager>();
        LeaderboardManager leaderboard = Script<LeaderboardManager>();
        // The key under which this leaderboard's scores are kept in Social.boards.
        leaderboard.leaderboardId = "highscores";
        leaderboard.bestRankText = Add<Text>("Best Rank Text", canvas);
        leaderboard.currentRankText = Add<Text>("Current Rank Text", canvas);
        leaderboard.nextRankText = Add<Text>("Next Rank Text", canvas);
        Controller controller = Script<Controller>();
        controller.xDiff = 60;
        controller.yDiff = 60;
        controller.symbolReturnSpeed = 10;
        GameManager game = Script<GameManager>();
        game.backgroundColors = new[] { new Color(0.2f, 0.4f, 0.6f), new Color(0.6f, 0.2f, 0.4f), new Color(0.4f, 0.6f, 0.2f) };

        // Every script's Awake runs before any Start, so Start can read the Instance fields each
        // Awake sets.
        Call("Awake");
        Call("Start");
    }

    /// <summary>
    /// Calls a script method by name on every script that has one, as Unity does.
    /// </summary>
    public static void Call(string method)
    {
        foreach (MonoBehaviour script in _scripts)
        {
            // Finds an instance method of that name, public or not, on the script's own type and
            // calls it with no arguments. A script without one is skipped by the null check.
            script.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(script, null);
        }
    }

    public static void Frame()
    {
        // A fixed step: both clocks advance by one sixtieth, then one Update round runs against
        // whatever input is set at that moment.
        Time.deltaTime = Time.unscaledDeltaTime = frameTime;
        Time.time += frameTime;
        Call("Update");
    }

    public static void Wait(float seconds)
    {
        // The frame count is rounded to the nearest whole frame, so a wait shorter than half a
        // frame runs none.
        for (int frame = 0; frame < Math.Round(seconds / frameTime); frame++)
        {
            Frame();
        }
    }

    static void Pointer(Vector3 position, TouchPhase phase)
    {
        Input.mousePosition = position;
        // Began sets down and held, Moved sets held only and Ended sets up only. These hold for
        // the single frame run below.
        Input.mouseDown = phase == TouchPhase.Began;
        Input.mouseHeld = phase != TouchPhase.Ended;
        Input.mouseUp = phase == TouchPhase.Ended;
        // Off mobile no touch is reported, so the scripts then see the pointer only through the
        // mouse.
        Input.touches = Application.isMobilePlatform ? new[] { new Touch { position = position, phase = phase } } : new Touch[0];
        Frame();
    }

    /// <summary>
    /// Presses at the first point, selecting the symbol whose 160 px square holds it, moves over
    /// five frames to the second point and releases there.
    /// </summary>
    public static void Drag(float x1, float y1, float x2, float y2)
    {
        Vector3 start = new Vector3(x1, y1, 0);
        Vector3 end = new Vector3(x2, y2, 0);
        // Top symbols are searched before bottom ones. Inactive symbols and those whose Animator
        // has fastHide set can't be picked, and a press on nothing clears the selection.
        Transform pressed = ReferenceManager.Instance.topSymbolTransforms.Concat(ReferenceManager.Instance.bottomSymbolTransforms)
            .FirstOrDefault(t => t.gameObject.activeSelf && !t.GetComponent<Animator>().GetBool("fastHide")
                && Mathf.Abs(t.position.x - x1) <= 80 && Mathf.Abs(t.position.y - y1) <= 80);
        EventSystem.current.SetSelectedGameObject(pressed == null ? null : pressed.gameObject);
        Pointer(start, TouchPhase.Began);
        // Five Moved frames, each a fifth of the way further. A drag from (430, 1330) to (700,
        // 1000) passes (484, 1264) first and reaches the end on the fifth, so one drag runs seven
        // frames.
        for (int step = 1; step <= 5; step++)
        {
            Pointer(Vector3.Lerp(start, end, step / 5f), TouchPhase.Moved);
        }
        Pointer(end, TouchPhase.Ended);
        // Clears the release after its frame, so later frames from Wait don't see the pointer let
        // go a second time.
        Input.touches = new Touch[0];
        Input.mouseUp = false;
    }

    public static string Show()
    {
        ReferenceManager references = ReferenceManager.Instance;
        GameObject[] hearts = references.healthIcons.Where(h => h.activeSelf).ToArray();
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("score: " + references.scoreText.text);
        // Line breaks in the texts become spaces to keep each entry on one line: "Best\n4" shows
        // as "best: Best 4".
        screen.AppendLine("best: " + references.highScoreText.text.Replace("\n", " "));
        // The count of shown hearts, then one word for each telling whether it draws the outlined
        // heart sprite.
        screen.AppendLine("lives: " + hearts.Length + string.Concat(hearts.Select(h => h.GetComponent<Image>().sprite == SpriteManager.Instance.heartOutlined ? " outlined" : " heart")));
        screen.AppendLine("timer: " + references.timerForeground.fillAmount.ToString("0.00"));
        screen.AppendLine("game over: " + GameManager.Instance.gameOver);
        screen.AppendLine("background: " + Camera.main.backgroundColor);
        screen.AppendLine("ranks: " + string.Join(" | ", new[] { LeaderboardManager.Instance.bestRankText, LeaderboardManager.Instance.currentRankText, LeaderboardManager.Instance.nextRankText }.Select(t => t.text.Replace("\n", " "))));
        for (int x = 0; x < 16; x++)
        {
            // x from 0 to 7 reads top slot x, and 8 to 15 reads bottom slot x - 8. Inactive
            // symbols are left out and hidden ones are marked.
            Transform symbol = x < 8 ? references.topSymbolTransforms[x] : references.bottomSymbolTransforms[x - 8];
            if (symbol.gameObject.activeSelf)
            {
                screen.AppendLine((x < 8 ? "top " : "bottom ") + x % 8 + ": " + symbol.GetComponent<Image>().sprite.name + " at " + symbol.position + (symbol.GetComponent<Animator>().GetBool("fastHide") ? " hidden" : ""));
            }
        }
        screen.Append(references.handTouchAnimator.GetBool("show") ? "hand: at " + references.handTouchAnimator.transform.position : "hand: hidden");
        return screen.ToString();
    }

    /// <summary>
    /// Runs one command line; false once the command is quit.
    /// </summary>
    public static bool Command(string line)
    {
        // Empty words are dropped, so repeated spaces don't matter. Every word after the first
        // becomes a number, and words that don't parse are read as 0.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string argument = words.ElementAtOrDefault(1);
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, out float n) ? n : 0).ToArray();
        switch (words.FirstOrDefault())
        {
            case "show":
                Console.WriteLine(Show());
                break;
            // The guards count the words after the command, so drag needs exactly four and wait
            // exactly one. Any other count falls to the help line.
            case "drag" when numbers.Length == 4:
                Drag(numbers[0], numbers[1], numbers[2], numbers[3]);
                break;
            case "wait" when numbers.Length == 1:
                Wait(numbers[0]);
                break;
            case "ad" when argument == "rewarded":
                // The rewarded ad is asked of the AdManager script made in Build, and the health
                // ad through a static call.
                _scripts.OfType<AdManager>().First().ShowRewardedAd();
                break;
            case "ad" when argument == "health":
                AdManager.ShowHealthAd();
                break;
            // The outcome name is matched ignoring case and kept for every ad shown after it. An
            // unknown name gives the help line.
            case "adresult" when Enum.TryParse(argument, true, out ShowResult result):
                Advertisement.result = result;
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: show, drag X1 Y1 X2 Y2, wait S, ad rewarded|health, adresult finished|skipped|failed, quit");
                break;
        }
        return true;
    }

    static void Main(string[] args)
    {
        // The flag may stand anywhere among the arguments.
        Build(args.Contains("--touch"));
        string line;
        // Reads until input ends or quit returns false. An empty line finds no command and prints
        // the help.
        while ((line = Console.ReadLine()) != null && Command(line))
        {
        }
        // One OnDisable round before exit, which the tests show writes the lives to
        // playerprefs.txt.
        Call("OnDisable");
    }
}
