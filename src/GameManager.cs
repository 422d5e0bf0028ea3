/*
 * Runs the round loop of a symbol-matching game: each round deals distinct icon sprites to a top
 * and a bottom row, copies one bottom sprite onto one top slot, and gives the player roundTime
 * seconds to drag that pair together. Update is a state machine over creatingList,
 * _showingSymbols, gameOver and the timer; NewList hides the rows, and 0.9 seconds later Update
 * reveals them, adds a point and calls GenerateList. Lives, the high score and the no-ads flag
 * live in PlayerPrefs. Start ends in GameOver, so play begins through Restart, which Controller
 * calls on a match once deathTimer runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class GameManager : MonoBehaviour {

    public static GameManager Instance;
    public bool isMobile;
    [HideInInspector]
    public bool gameOver;
    /// <summary>
    /// Set to 1 second at game over and counted down in Update; Controller refuses a restart match
    /// until it reaches zero.
    /// </summary>
    [HideInInspector]
    public float deathTimer;

    /// <summary>
    /// Indices into SpriteManager.iconSprites for the current round, all distinct.
    /// </summary>
    List<int> randomList;
    bool _match;
    bool _noAds;

    int _score;
    int _highScore;
    int _lives;

    float _timer;

    /// <summary>
    /// Number of symbols currently active across both rows; EnableSymbols moves it to _numSymbols.
    /// </summary>
    int _symbolsEnabled;
    int _halfDifference;
    int _halfSymbols;
    /// <summary>
    /// Seconds per round, and the divisor that maps _timer to the timer images' fill amount.
    /// </summary>
    const float roundTime = 10;
    int _numSymbols;
    public int NumSymbols { get { return _numSymbols; } }
    int _totalSymbols;
    /// <summary>
    /// Slots holding this round's matching pair; HideSymbols and ShowSymbols skip them, and the
    /// tutorial hand moves between them.
    /// </summary>
    int _topMatchIndex;
    int _bottomMatchIndex;

    /// <summary>
    /// True from NewList until Update reveals the next list; Controller ignores input meanwhile.
    /// </summary>
    [HideInInspector]
    public bool creatingList;
    private bool _hidingSymbols;
    private bool _showingSymbols;
    /// <summary>
    /// Time.time deadlines for the hide and show phases.
    /// </summary>
    float _hideTimer;
    float _showTimer;

    public float handMoveSpeed;
    private bool _tutorialShown;
    /// <summary>
    /// _tutorialTimer is when the hand next appears; _tutorialWaitTimer is when it starts moving
    /// after appearing.
    /// </summary>
    private float _tutorialTimer;
    private float _tutorialWaitTimer;
    const float tutorialTime = 5;
    
    public Color[] backgroundColors;

    void Awake()
    {
        Instance = this;
        randomList = new List<int>();
        // Assumes 16 symbols start active, so the first EnableSymbols call disables down to 6.
        _symbolsEnabled = 16;
        _numSymbols = 6;
        _totalSymbols = ReferenceManager.Instance.topSymbolTransforms.Length + ReferenceManager.Instance.bottomSymbolTransforms.Length;
        _topMatchIndex = 1;
        _bottomMatchIndex = 1;
        _noAds = false;
        // With the no-ads flag set, CheckAds stores 1 life, so the stored value read below is also
        // 1.
        CheckAds();
        // GetInt gives 0 when no high score has been stored.
        _highScore = PlayerPrefs.GetInt("highscore");
        ReferenceManager.Instance.scoreText.text = _score.ToString();
        ReferenceManager.Instance.highScoreText.text = "Best\n" + _highScore;
        ReferenceManager.Instance.timerBackground.fillAmount = 0f;
        ReferenceManager.Instance.timerForeground.fillAmount = 0f;

        if (Application.isMobilePlatform)
        {
            isMobile = true;
        }
        Application.targetFrameRate = 60;

        // A first run with no stored value starts with 3 lives.
        if (PlayerPrefs.HasKey("lives"))
        {
            _lives = PlayerPrefs.GetInt("lives");
        }
        else
        {
            _lives = 3;
        }
        SetLives(_lives);
        _tutorialShown = false;
        _tutorialTimer = Time.time + tutorialTime;
    }

    public void CheckAds()
    {
        if (PlayerPrefs.HasKey("noAds") && PlayerPrefs.GetInt("noAds") == 1)
        {
            _noAds = true;
            SetLives(1);
            ReferenceManager.Instance.healthIcons[0].GetComponent<Image>().sprite = SpriteManager.Instance.heartOutlined;
            ReferenceManager.Instance.inAppPurchaseHolder.SetActive(false);
        }
    }
    
    /// <summary>
    /// Stores the count and activates the first amount heart icons; icons at or beyond amount keep
    /// their current state, and amount must not exceed healthIcons.Length.
    /// </summary>
    public void SetLives(int amount)
    {
        _lives = amount;
        PlayerPrefs.SetInt("lives", _lives);
        for (int x = 0; x < _lives; x++)
        {
            ReferenceManager.Instance.healthIcons[x].SetActive(true);
        }
    }

    /// <summary>
    /// Hides the icon at the new count, e.g. going from 3 to 2 lives hides icon 2; _lives must be
    /// above zero, which Restart checks.
    /// </summary>
    void MinusLife()
    {
        _lives -= 1;
        PlayerPrefs.SetInt("lives", _lives);
        ReferenceManager.Instance.healthIcons[_lives].SetActive(false);
    }
    
    /// <summary>
    /// The game opens on the game-over screen, so the first round starts through Restart.
    /// </summary>
    void Start()
    {
        GameOver();
    }

    /// <summary>
    /// Flushes PlayerPrefs writes, such as lives changed during play, when the component is
    /// disabled.
    /// </summary>
    void OnDisable()
    {
        PlayerPrefs.Save();
    }

    void Update()
    {
        // ShowSymbols runs before GenerateList, so it skips the previous round's match indices,
        // the same slots HideSymbols left visible.
        if (creatingList)
        {
            if (_hidingSymbols)
            {
                if (Time.time > _hideTimer)
                {
                    AudioManager.Instance.backgroundMusic.Play();
                    _showTimer = Time.time + 0.3f;
                    _showingSymbols = true;
                    ShowSymbols();
                    creatingList = false;
                    AddScore();
                    GenerateList();
                }
            }
        }
        else if (_showingSymbols)
        {
            if (Time.time > _showTimer)
            {
                _timer = roundTime;
                _showingSymbols = false;
            }
            _timer = Mathf.Lerp(_timer, roundTime, roundTime * Time.deltaTime);
        }
        else if (!gameOver)
        {
            _timer -= Time.unscaledDeltaTime;
            if (_timer <= 0)
            {
                GameOver();
            }
        }
        else
        {
            if(deathTimer > 0)
            {
                deathTimer -= Time.deltaTime;
            }
            // Every 7.5 seconds (5 × 1.5) the hand reappears on the top match slot, waits 0.7
            // seconds (5 × 0.14), then moves at half the slot distance per second, so it reaches
            // the bottom slot about 2 seconds later.
            if(Time.time > _tutorialTimer)
            {
                _tutorialTimer = Time.time + tutorialTime*1.5f;
                _tutorialWaitTimer = Time.time + tutorialTime*0.14f;
                ReferenceManager.Instance.handTouchAnimator.transform.position = ReferenceManager.Instance.topSymbolPositions[_topMatchIndex];
                ReferenceManager.Instance.handTouchAnimator.SetBool("show", true);
                handMoveSpeed = Vector3.Distance(ReferenceManager.Instance.topSymbolPositions[_topMatchIndex], 
                    ReferenceManager.Instance.bottomSymbolPositions[_bottomMatchIndex])/2f;
            }
            else if(Time.time > _tutorialWaitTimer)
            {
                // Once the hand is within 0.5 units of the bottom slot it is hidden until the next
                // cycle.
                if (Vector3.Distance(ReferenceManager.Instance.handTouchAnimator.transform.position, 
                    ReferenceManager.Instance.bottomSymbolPositions[_bottomMatchIndex]) < 0.5f)
                {
                    ReferenceManager.Instance.handTouchAnimator.SetBool("show", false);
                }
                else
                {
                    ReferenceManager.Instance.handTouchAnimator.transform.position = Vector3.MoveTowards(ReferenceManager.Instance.handTouchAnimator.transform.position,
                    ReferenceManager.Instance.bottomSymbolPositions[_bottomMatchIndex], handMoveSpeed*Time.deltaTime);
                }
            }
        }

        // Fill runs from 1 at a full round to 0 at timeout; 4 seconds left gives 0.4.
        ReferenceManager.Instance.timerBackground.fillAmount = _timer / roundTime;
        ReferenceManager.Instance.timerForeground.fillAmount = _timer / roundTime;
    }

    /// <summary>
    /// Stops music, hides all but the match pair and sets a 0.9-second deadline for Update to
    /// reveal the next list.
    /// </summary>
    public void NewList()
    {
        AudioManager.Instance.backgroundMusic.Stop();
        creatingList = true;
        _hidingSymbols = true;
        HideSymbols();
        _hideTimer = Time.time + 0.9f;
    }

    /// <summary>
    /// Both rows are indexed by the top row's length, so the bottom arrays must be at least that
    /// long; clearing Controller's drag stops a later release from being matched.
    /// </summary>
    public void ResetSymbolPositions()
    {
        for (int x = 0; x < ReferenceManager.Instance.topSymbolTransforms.Length; x++)
        {
            ReferenceManager.Instance.topSymbolTransforms[x].position = ReferenceManager.Instance.topSymbolPositions[x];
            ReferenceManager.Instance.bottomSymbolTransforms[x].position = ReferenceManager.Instance.bottomSymbolPositions[x];
        }
        Controller.Instance.symbolTransform = null;
    }
    
    void GenerateList()
    {
        // Positions are reset and the active count set before sprites are dealt.
        ResetSymbolPositions();
        SetSymbolNumber();
        EnableSymbols();

        //Reset list
        randomList.Clear();
        // Draws until _numSymbols distinct indices exist, so iconSprites must hold at least
        // _numSymbols sprites or this loop never ends.
        while(randomList.Count < _numSymbols)
        {
            int y = Random.Range(0, SpriteManager.Instance.iconSprites.Length);
            _match = false;
            foreach(int x in randomList)
            {
                if(x == y)
                {
                    _match = true;
                }
            }
            if (!_match)
            {
                randomList.Add(y);
            }
        }
        //Assign top and bottom sprites from generated list
        for (int x = 0; x < randomList.Count; x++)
        {
            // The first half fills the top row in order and the second fills the bottom row in
            // reverse; with 6 symbols, entries 3, 4 and 5 go to bottom slots 2, 1 and 0. Rotate
            // adds to the current rotation, so angles accumulate across rounds.
            if (x < _numSymbols/2)
            {
                ReferenceManager.Instance.topSymbolImages[x].sprite = SpriteManager.Instance.iconSprites[randomList[x]];
                ReferenceManager.Instance.topSymbolTransforms[x].Rotate(new Vector3(0, 0, Random.Range(0, 360)));
            }
            else
            {
                ReferenceManager.Instance.bottomSymbolImages[_numSymbols-1-x].sprite = SpriteManager.Instance.iconSprites[randomList[x]];
                ReferenceManager.Instance.bottomSymbolTransforms[_numSymbols-1 - x].Rotate(new Vector3(0, 0, Random.Range(0, 360)));
            }
        }

        //Give a random top symbol the sprite of a random bottom symbol
        _topMatchIndex = Random.Range(0, _numSymbols/2);
        // Both indices lie in 0 to _numSymbols/2 - 1; overwriting the top slot's sprite leaves
        // exactly one cross-row pair with equal sprites, since all dealt sprites are distinct.
        _bottomMatchIndex = Random.Range(0, _numSymbols/2);
        ReferenceManager.Instance.topSymbolImages[_topMatchIndex].sprite = ReferenceManager.Instance.bottomSymbolImages[_bottomMatchIndex].sprite;
    }

    /// <summary>
    /// Grows the board at scores 0, 3 and 6 to 6, 12 and 16 symbols; other scores keep the current
    /// count. Every third score picks the next background colour cyclically; score 9 with 4 colours
    /// uses index 3.
    /// </summary>
    void SetSymbolNumber()
    {
        switch (_score)
        {
            case 0:
                _numSymbols = 6;
                break;
            case 3:
                _numSymbols = 12;
                break;
            case 6:
                _numSymbols = 16;
                break;
            default:
                break;
        }
        if(_score%3 == 0)
        {
            Camera.main.backgroundColor = backgroundColors[(_score/3) % backgroundColors.Length];
        }
    }

    /// <summary>
    /// Switches slots on or off at the high end of each row so each row keeps indices 0 up to
    /// _numSymbols/2 - 1 active. Going from 16 to 6, midPoint is 11: x from 16 down to 12 turns off
    /// bottom slots 7 to 3, and x from 11 down to 7 turns off top slots 7 to 3. The loop bounds and
    /// midPoint are fixed before _symbolsEnabled changes.
    /// </summary>
    void EnableSymbols()
    {
        //INCREASE DIFFICULTY BY ENABLING ISOLATED SYMBOLS
        _halfDifference = Mathf.Abs(_symbolsEnabled - _numSymbols) / 2; //16-12 / 2 = 2
        _halfSymbols = _symbolsEnabled / 2;
        int midPoint = (_symbolsEnabled + _numSymbols) / 2;

        if(_numSymbols < _symbolsEnabled) //REMOVAL
        {
            for (int x = _symbolsEnabled; x > _numSymbols; x--)
            {
                if (x <= midPoint)
                {
                    Debug.Log("Removing top array " + (x + _halfDifference - _halfSymbols-1));
                    ReferenceManager.Instance.topSymbolTransforms[x + _halfDifference - _halfSymbols-1].gameObject.SetActive(false);
                }
                else
                {
                    Debug.Log("Removing bottom array " + (x - _halfSymbols-1));
                    ReferenceManager.Instance.bottomSymbolTransforms[x - _halfSymbols-1].gameObject.SetActive(false);
                }

                _symbolsEnabled -= 1;
            }
        }
        else if(_numSymbols > _symbolsEnabled) //ADDITION
        {
            // Going from 6 to 12, midPoint is 9: x 6 to 8 turns on top slots 3 to 5, and x 9 to 11
            // turns on bottom slots 3 to 5.
            for (int x = _symbolsEnabled; x < _numSymbols; x++)
            {
                Debug.Log("mid point = " + midPoint);
                if (x < midPoint)
                {
                    Debug.Log("Adding top array " + (x-_halfSymbols));
                    ReferenceManager.Instance.topSymbolTransforms[x - _halfSymbols].gameObject.SetActive(true);
                }
                else
                {
                    Debug.Log("Adding bottom array " + (x - _halfSymbols- _halfDifference));
                    ReferenceManager.Instance.bottomSymbolTransforms[x - _halfSymbols - _halfDifference].gameObject.SetActive(true);
                }

                _symbolsEnabled += 1;
            }
        }
    }

    public void AddScore()
    {
        _score += 1;
        ReferenceManager.Instance.scoreText.text = _score.ToString();
    }

    /// <summary>
    /// Either posts a new high score, saved at once, or requests the current rank, then slides in
    /// the rank panels and hides all but the match pair. A 1-second deathTimer holds off
    /// Controller's restart, and the tutorial hand is scheduled 5 seconds later.
    /// </summary>
    void GameOver()
    {
        gameOver = true;
        AudioManager.Instance.backgroundMusic.Stop();
        Analytics.CustomEvent("gameOver", new Dictionary<string, object>
            {
                { "score", _score }
            });

        if (_score > _highScore)
        {
            LeaderboardManager.Instance.startPostHighScore(_score);
            _highScore = _score;
            PlayerPrefs.SetInt("highscore", _highScore);
            PlayerPrefs.Save();
            ReferenceManager.Instance.highScoreText.text = "Best\n" + _highScore;
            AudioManager.Instance.newHighScoreSound.Play();
        }
        else
        {
            LeaderboardManager.Instance.startGetCurrentRank(_score);
        }
        ReferenceManager.Instance.scoreAnimator.SetBool("gameOver", true);
        ReferenceManager.Instance.bestRankAnimator.SetBool("gameOver", true);
        ReferenceManager.Instance.currentRankAnimator.SetBool("gameOver", true);
        ReferenceManager.Instance.nextRankAnimator.SetBool("gameOver", true);
        
        // A symbol still being dragged is returned to its grab position.
        if(Controller.Instance.symbolTransform != null)
        {
            Controller.Instance.symbolTransform.position = Controller.Instance.originalButtonPos;
            Controller.Instance.symbolTransform = null;
        }
        ResetSymbolPositions();
        HideSymbols();

        deathTimer = 1;
        _tutorialTimer = Time.time + tutorialTime;
    }


    /// <summary>
    /// CheckAds runs first so a purchase made on the game-over screen applies now. With lives left,
    /// a life is spent unless ads are off, the score resets and a round starts at full time. With
    /// none, one life is granted and a health ad shown, whose callback sets lives to 5, 3 or 1.
    /// </summary>
    public void Restart()
    {
        ReferenceManager.Instance.handTouchAnimator.SetBool("show", false);
        CheckAds();
        if (_lives > 0)
        {
            if (!_noAds)
            {
                MinusLife();
            }
            _score = 0;
            ReferenceManager.Instance.scoreText.text = _score.ToString();
            gameOver = false;

            //show buttons and hide high score
            ReferenceManager.Instance.scoreAnimator.SetBool("gameOver", false);
            ReferenceManager.Instance.bestRankAnimator.SetBool("gameOver", false);
            ReferenceManager.Instance.currentRankAnimator.SetBool("gameOver", false);
            ReferenceManager.Instance.nextRankAnimator.SetBool("gameOver", false);

            // From the second restart on, the hand animator's tutorial flag is turned off.
            if (!_tutorialShown)
            {
                _tutorialShown = true;
            }
            else
            {
                ReferenceManager.Instance.handTouchAnimator.SetBool("tutorial", false);
            }

            AudioManager.Instance.backgroundMusic.Play();
            ShowSymbols();
            GenerateList();
            _timer = roundTime;
        }
        else
        {
            SetLives(1);
            ResetSymbolPositions();
            AdManager.ShowQuickHealthAd();
        }
    }

    /// <summary>
    /// Sets fastHide on each slot except the match pair; both loops are bounded by
    /// topSymbolAnimators.Length, so the bottom row needs at least as many animators.
    /// </summary>
    void HideSymbols()
    {
        for (int x=0; x<ReferenceManager.Instance.topSymbolAnimators.Length; x++)
        {
            if(x == _topMatchIndex)
            {
                continue;
            }
            ReferenceManager.Instance.topSymbolAnimators[x].SetBool("fastHide", true);
        }

        for (int x = 0; x < ReferenceManager.Instance.topSymbolAnimators.Length; x++)
        {
            if (x == _bottomMatchIndex)
            {
                continue;
            }
            ReferenceManager.Instance.bottomSymbolAnimators[x].SetBool("fastHide", true);
        }
    }

    /// <summary>
    /// Like HideSymbols, but the match pair is hidden too.
    /// </summary>
    void HideAllSymbols()
    {
        for (int x = 0; x < ReferenceManager.Instance.topSymbolAnimators.Length; x++)
        {
            ReferenceManager.Instance.topSymbolAnimators[x].SetBool("fastHide", true);
        }

        for (int x = 0; x < ReferenceManager.Instance.topSymbolAnimators.Length; x++)
        {
            ReferenceManager.Instance.bottomSymbolAnimators[x].SetBool("fastHide", true);
        }
    }

    /// <summary>
    /// Clears fastHide on each slot except the match pair, reversing HideSymbols.
    /// </summary>
    void ShowSymbols()
    {
        for (int x = 0; x < ReferenceManager.Instance.topSymbolAnimators.Length; x++)
        {
            if (x == _topMatchIndex)
            {
                continue;
            }
            ReferenceManager.Instance.topSymbolAnimators[x].SetBool("fastHide", false);
        }

        for (int x = 0; x < ReferenceManager.Instance.topSymbolAnimators.Length; x++)
        {
            if (x == _bottomMatchIndex)
            {
                continue;
            }
            ReferenceManager.Instance.bottomSymbolAnimators[x].SetBool("fastHide", false);
        }
    }

    /// <summary>
    /// Clears fastHide on every slot, including the match pair.
    /// </summary>
    void ShowAllSymbols()
    {
        for (int x = 0; x < ReferenceManager.Instance.topSymbolAnimators.Length; x++)
        {
            ReferenceManager.Instance.topSymbolAnimators[x].SetBool("fastHide", false);
        }

        for (int x = 0; x < ReferenceManager.Instance.topSymbolAnimators.Length; x++)
        {
            ReferenceManager.Instance.bottomSymbolAnimators[x].SetBool("fastHide", false);
        }
    }
}
