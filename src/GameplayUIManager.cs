/*
 * Drives the in-game HUD, the revive panel, the game-over summary and the coin reward popup from
 * one singleton behaviour. Each frame, Update reads live values from the game, score, coin and
 * player managers and writes them into text fields, but only for the current state. State-change
 * events from GameManager start the game-over or revive slide-in animations, which run as
 * coroutines on this object. Button handlers set hold flags that other code polls, or pause,
 * restart and leave the scene through a Loading scene. A restart counter in PlayerPrefs and a
 * reward callback together put an ad between repeated restarts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BeltezaGames;

public class GameplayUIManager : MonoBehaviour
{
    public static GameplayUIManager Instance { private set; get; }

    [Header("Gameplay UI")]
    [SerializeField] private GameObject gameplayUI;
    [SerializeField] private GameObject pauseBtn;
    [SerializeField] private GameObject unPauseBtn;
    [SerializeField] private Text currentScoreTxt_Gameplay;
    [SerializeField] private GameObject scoreBonusUI;
    [SerializeField] private Text scoreBonusTxt;
    [SerializeField] private Text totalCoinTxt_Gameplay;
    [SerializeField] private Text speedTxt;
    [SerializeField] private Text currentDistanceTxt;
    [SerializeField] private RectTransform scoreBonusUI_CoverImg;

    [SerializeField] private GameObject turnLeftBtn;
    [SerializeField] private GameObject turnRightBtn;

    /// <summary>
    /// These hold flags are true between a button's Down and Up handlers. Other code can read them
    /// each frame.
    /// </summary>
    public bool IsClickingSpeedUpBtn { private set; get; }
    public bool IsClickingSpeedDownBtn { private set; get; }
    public bool IsClickingTurnLeftBtn { private set; get; }
    public bool IsClickingTurnRightBtn { private set; get; }



    [Header("Revive UI")]
    [SerializeField] private RectTransform reviveUIRect;
    [SerializeField] private Text reviveCountDownTxt;
    
    [Header("GameOver UI")]
    [SerializeField] private GameObject gameOverUI;
    [SerializeField] private RectTransform topBarRect;
    [SerializeField] private RectTransform inforUIRect;
    [SerializeField] private RectTransform bottomBarRect;
    [SerializeField] private Text bestDistanceTxt;
    [SerializeField] private Text totalCoinTxt_GameOver;
    [SerializeField] private Text currentScoreTxt_GameOver;
    [SerializeField] private Text bestScoreTxt;
    [SerializeField] private GameObject newBest;
    [SerializeField] private Text collectedCoinsTxt;

    [Header("Reward UI")]
    [SerializeField] private GameObject rewardUI;
    [SerializeField] private Text earnedCoinsTxt;
    [SerializeField] private GameObject closeBtn;

    /// <summary>
    /// The subscribe here and the unsubscribe in OnDisable are a pair, so a disabled or destroyed
    /// manager no longer receives state changes.
    /// </summary>
    void OnEnable()
    {
        GameManager.GameStateChanged += GameManager_GameStateChanged;
    }

    void OnDisable()
    {
        GameManager.GameStateChanged -= GameManager_GameStateChanged;
    }

    private void GameManager_GameStateChanged(GameState obj)
    {
        if (obj == GameState.GameOver)
        {
            ShowGameOverUI();
        }
        else if (obj == GameState.Revive) 
        {
            ReviveUIShow();
        }
    }

    /// <summary>
    /// The newest instance always wins. An older instance's whole GameObject is destroyed, and
    /// Instance then points at this one.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            DestroyImmediate(Instance.gameObject);
            Instance = this;
        }
    }


    /// <summary>
    /// Only the current instance clears the static reference, so a replaced instance being
    /// destroyed leaves the newer one in place.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // Use this for initialization
    void Start ()
    {
        // The ad manager calls this method back when a reward is granted, and that callback is the
        // only way a restart goes ahead once the restart limit is reached.
        GoogleMgr.OnRewardReceive = RestartAfterReward;
        gameplayUI.SetActive(true);
        gameOverUI.SetActive(false);
        rewardUI.SetActive(false);

        unPauseBtn.SetActive(false);

        // In tilt mode the on-screen turn buttons are hidden, so their hold flags stay false.
        if (GameManager.ControlMode == ControlMode.TILT)
        {
            turnLeftBtn.SetActive(false);
            turnRightBtn.SetActive(false);
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Only the panel for the current state is refreshed. Other states, such as a paused game,
        // leave the texts as they are.
        if (GameManager.Instance.GameState == GameState.Playing) 
        {
            currentScoreTxt_Gameplay.text = BeltezaGames.ScoreManager.Instance.Score.ToString();
            // The bonus multiplier shows only while the speed-up button is held.
            if (IsClickingSpeedUpBtn)
            {
                scoreBonusUI.SetActive(true);
                scoreBonusTxt.text = "X" + GameManager.Instance.BonusScoreCount.ToString();
            }
            else 
            {
                scoreBonusUI.SetActive(false);
            }
            totalCoinTxt_Gameplay.text = BeltezaGames.CoinManager.Instance.Coins.ToString();
            speedTxt.text = Mathf.RoundToInt(PlayerController.Instance.CurrentMovingForwardSpeed).ToString() + " Km/H";
            
            // Distances under 1000 are shown as whole metres, so a z of 999.6 reads "1000 M". From
            // 1000 up they are shown as kilometres with two decimals, so 1234.5 reads "1.23 KM".
            if (PlayerController.Instance.transform.position.z < 1000f)
            {
                currentDistanceTxt.text = Mathf.RoundToInt(PlayerController.Instance.transform.position.z).ToString() + " M";
            }
            else 
            {
                float kmUnit = PlayerController.Instance.transform.position.z / 1000f;
                currentDistanceTxt.text = string.Format("{0:0.00}", kmUnit) + " KM";
            }
        }
        else if (GameManager.Instance.GameState == GameState.GameOver) 
        {
            // Because this runs every frame, the game-over coin total rises live while
            // CountEarnedCoins adds coins one at a time.
            totalCoinTxt_GameOver.text = CoinManager.Instance.Coins.ToString();
            // The best distance is read from the "TOP_DISTANCE" key and formatted with the same
            // metre and kilometre rule as the live distance.
            float bestDistance = PlayerPrefs.GetFloat(GameManager.BEST_DISTANCE_PPK);
            if (bestDistance < 1000f)
            {
                bestDistanceTxt.text = Mathf.RoundToInt(bestDistance).ToString() + " M";
            }
            else 
            {
                float km = bestDistance / 1000f;
                bestDistanceTxt.text = string.Format("{0:0.00}", km) + " KM";
            }

            currentScoreTxt_GameOver.text = ScoreManager.Instance.Score.ToString();
            bestScoreTxt.text = ScoreManager.Instance.BestScore.ToString();

            collectedCoinsTxt.text = "COINS COLLECTED: " + CoinManager.Instance.CoinsCollected.ToString();
        }
	}

    public void PlayButtonSound()
    {
        SoundManager.Instance.PlaySound(SoundManager.Instance.button, true);
    }

    public void SpeedUpBtn_Down()
    {
        IsClickingSpeedUpBtn = true;
    }

    public void SpeedUpBtn_Up() 
    {
        IsClickingSpeedUpBtn = false;
    }

    public void SpeedDownBtn_Down() 
    {
        IsClickingSpeedDownBtn = true;
    }

    public void SpeedDownBtn_Up() 
    {
        IsClickingSpeedDownBtn = false;
    }

    public void TurnLeftBtn_Down()
    {
        IsClickingTurnLeftBtn = true;
    }

    public void TurnLeftBtn_Up() 
    {
        IsClickingTurnLeftBtn = false;
    }

    public void TurnRightBtn_Down() 
    {
        IsClickingTurnRightBtn = true;
    }

    public void TurnRightBtn_Up() 
    {
        IsClickingTurnRightBtn = false;
    }

    public void PauseBtn()
    {
        // Swapping the two buttons keeps exactly one of pause and unpause visible. An interstitial
        // ad is requested on every pause.
        pauseBtn.SetActive(false);
        unPauseBtn.SetActive(true);
        GameManager.Instance.PauseGame();
        GoogleMgr.Instance.ShowAd(GoogleMgr.AdType.Interstial);
        
    }

    public void UnPauseBtn()
    {
        pauseBtn.SetActive(true);
        unPauseBtn.SetActive(false);
        GameManager.Instance.UnPauseGame();
    }

    public void RestartBtn(float delay)
    {
        // "dt" counts restarts. With t at 0 to 4, t is incremented and the scene reloads. Once t
        // reaches 5, a rewarded ad is shown instead and nothing is reloaded here.
        int t = PlayerPrefs.GetInt("dt", 0);
        if (t >= 5)
        {
            GoogleMgr.Instance.ShowAd(GoogleMgr.AdType.RewardAd);
        }
        else
        {
            t++;
            PlayerPrefs.SetInt("dt", t);
            // Every scene change sets the target on SceneLoader first and then loads "Loading",
            // which goes on to that target.
            SceneLoader.SetTargetScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            GameManager.Instance.LoadScene("Loading", 0f);
        }
    }

    /// <summary>
    /// This is the reward callback. It resets the restart counter to 0, so the next five restarts
    /// reload without an ad, and it reloads the current scene.
    /// </summary>
    void RestartAfterReward() 
    {
        PlayerPrefs.SetInt("dt", 0);
        SceneLoader.SetTargetScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        GameManager.Instance.LoadScene("Loading", 0f);
    }

    public void NativeShareBtn() 
    {
        ShareManager.Instance.NativeShare();
    }

    public void HomeBtn()
    {
        // A banner ad is requested before the Home scene is loaded through "Loading".
        GoogleMgr.Instance.ShowAd(GoogleMgr.AdType.Banner);
        SceneLoader.SetTargetScene("Home");
        GameManager.Instance.LoadScene("Loading", 0f);
    }

    public void ReviveBtn() 
    {
        reviveUIRect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hiding the revive panel makes ReviveCountDown stop at its next check, so GameOver is called
    /// only once here.
    /// </summary>
    public void SkipBtn() 
    {
        reviveUIRect.gameObject.SetActive(false);
        GameManager.Instance.GameOver();
    }

    public void DoubleCoinsBtn() 
    {
        RewardCoins(CoinManager.Instance.CoinsCollected, 0.5f);
    }

    public void CloseBtn()
    {
        rewardUI.SetActive(false);
    }
    
    /// <summary>
    /// The close button stays hidden until CountEarnedCoins has finished counting.
    /// </summary>
    public void RewardCoins(int coins, float delay) 
    {
        rewardUI.SetActive(true);
        closeBtn.SetActive(false);
        StartCoroutine(CountEarnedCoins(coins, delay));
    }

    public void ScaleCoverImg()
    {
        StartCoroutine(ScalingCoverImg());
    }

    private void ShowGameOverUI() 
    {
        gameplayUI.SetActive(false);
        gameOverUI.SetActive(true);
        TopBarShow();
        BottomBarShow();
        InforUIShow();

        // The badge shows only when the stored previous best is lower than the current best.
        // Storing the new value means the same record shows the badge only once.
        if (PlayerPrefs.GetInt(GameManager.PREVIOUS_BEST_SCORE_PPK, 0) < ScoreManager.Instance.BestScore)
        {
            PlayerPrefs.SetInt(GameManager.PREVIOUS_BEST_SCORE_PPK, ScoreManager.Instance.BestScore);
            newBest.SetActive(true);
        }
        else 
        {
            newBest.SetActive(false);
        }
    }

    private void TopBarShow() 
    {
        // The top bar slides down from 200 to 0 and the bottom bar slides up from -200. The info
        // panel slides in from x = 1000. Each slide takes one second.
        Vector2 startPos = new Vector2(topBarRect.anchoredPosition.x, 200f);
        Vector2 endPos = new Vector2(topBarRect.anchoredPosition.x, 0f);

        StartCoroutine(MovingRect(topBarRect, startPos, endPos, 1f));
    }

    private void BottomBarShow() 
    {   
        Vector2 startPos = new Vector2(bottomBarRect.anchoredPosition.x, -200f);
        Vector2 endPos = new Vector2(bottomBarRect.anchoredPosition.x, 0f);

        StartCoroutine(MovingRect(bottomBarRect, startPos, endPos, 1f));
    }

    private void InforUIShow() 
    {
        Vector2 startPos = new Vector2(1000f, inforUIRect.anchoredPosition.y);
        Vector2 endPos = new Vector2(0f, inforUIRect.anchoredPosition.y);

        StartCoroutine(MovingRect(inforUIRect, startPos, endPos, 1f));
    }

    private void ReviveUIShow() 
    {
        Vector2 startPos = new Vector2(reviveUIRect.anchoredPosition.x, 660f);
        Vector2 endPos = new Vector2(reviveUIRect.anchoredPosition.x, 0f);

        StartCoroutine(MovingRect(reviveUIRect, startPos, endPos, 1f));

        // The countdown begins after one second, which matches the length of the slide-in.
        StartCoroutine(ReviveCountDown(1f));
    }

    private IEnumerator ReviveCountDown(float delay) 
    {
        yield return new WaitForSeconds(delay);

        // The shown value steps down by one each second. With a wait time of 5 it shows 5, 4, 3,
        // 2, 1, then hides the panel and ends the game.
        float secondsLeft = GameManager.Instance.ReviveWaitTime;
        while (secondsLeft > 0)
        {
            // Once the panel has been hidden by the revive or skip buttons, the coroutine exits
            // without calling GameOver.
            if (!reviveUIRect.gameObject.activeInHierarchy)
            {
                yield break;
            }

            reviveCountDownTxt.text = secondsLeft.ToString();
            secondsLeft--;
            yield return new WaitForSeconds(1f);
        }

        reviveUIRect.gameObject.SetActive(false);
        GameManager.Instance.GameOver();
    }

    private IEnumerator MovingRect(RectTransform rect, Vector2 startPos, Vector2 endPos, float movingTime) 
    {
        // If the rect already sits at endPos, nothing happens, so a second call does not snap the
        // panel back to its start position.
        if (!rect.anchoredPosition.Equals(endPos))
        {
            rect.anchoredPosition = startPos;

            float t = 0f;
            while (t < movingTime)
            {
                t += Time.deltaTime;
                // On the last frame t can pass movingTime. Vector2.Lerp clamps its factor to the
                // range 0 to 1, so any eased value above 1 stops at endPos.
                float factor = EasyType.MatchedLerpType(LerpType.EaseInOutQuart, t / movingTime);
                rect.anchoredPosition = Vector2.Lerp(startPos, endPos, factor);
                yield return null;
            }
        }


    }

    /// <summary>
    /// The cover image pulses up to 1.1 times its size over 0.15 seconds, then back to 1 over
    /// another 0.15 seconds, for about 0.3 seconds in total.
    /// </summary>
    private IEnumerator ScalingCoverImg() 
    {
        Vector2 startScale = Vector2.one;
        Vector2 endScale = startScale * 1.1f;

        scoreBonusUI_CoverImg.localScale = startScale;

        float t = 0f;
        while (t < 0.15f)
        {
            t += Time.deltaTime;
            float factor = EasyType.MatchedLerpType(LerpType.EaseInOutQuart, t / 0.15f);
            scoreBonusUI_CoverImg.localScale = Vector2.Lerp(startScale, endScale, factor);
            yield return null;
        }

        t = 0f;
        while (t < 0.15f)
        {
            t += Time.deltaTime;
            float factor = EasyType.MatchedLerpType(LerpType.EaseInOutQuart, t / 0.15f);
            scoreBonusUI_CoverImg.localScale = Vector2.Lerp(endScale, startScale, factor);
            yield return null;
        }

    }

    private IEnumerator CountEarnedCoins(int coins, float delay) 
    {
        // The counter shows 0 during the delay. Each step then adds one coin to the real balance
        // and plays a sound, 0.07 seconds apart, so 50 coins take about 3.5 seconds.
        earnedCoinsTxt.text = 0.ToString();
        yield return new WaitForSeconds(delay);
        int countedCoins = 0;
        // When coins is zero or negative, the loop is skipped and the close button appears
        // straight after the delay.
        while (countedCoins < coins)
        {
            countedCoins++;
            earnedCoinsTxt.text = countedCoins.ToString();
            CoinManager.Instance.AddCoins(1);
            SoundManager.Instance.PlaySound(SoundManager.Instance.coinCount, true);
            yield return new WaitForSeconds(0.07f);
        }

        closeBtn.SetActive(true);

        SoundManager.Instance.PlaySound(SoundManager.Instance.rewardedCoins, true);
    }
}
