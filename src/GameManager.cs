/*
 * Runs one driving session in a Unity scene, with only the newest instance reachable through
 * Instance: it fills object pools, lays road pieces and moves the game through its states, raising
 * GameStateChanged on each change. Start copies inspector tuning into read-only properties, builds
 * the pools, lays the first empty road pieces and then enters Playing, which starts the score
 * coroutines and music. Other scripts request road pieces, vehicles, coins and burning effects;
 * most come from pools searched for an inactive object and grown by instantiating when none is
 * free. Mode, control style and environment are static and are read in Start, so they must be set
 * before the scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using BeltezaGames;

/// <summary>
/// Only the GameState property setter in this class changes the stored state, and only that setter
/// raises GameStateChanged.
/// </summary>
public enum GameState
{
    Prepare, Playing, Pause, Revive, GameOver, MainMenu
}

public enum GameMode
{
    ONE_WAY, TWO_WAY, FREE_RIDE
}

public enum ControlMode
{
    CONTROLBTN, TILT
}

public class GameManager : MonoBehaviour
{
    public const string MOUNTAIN_VIEW_PPK = "MOUNTAIN_VIEW";
    public const string CITY_VIEW_PPK = "CITY_VIEW";
    public const string BEST_DISTANCE_PPK = "TOP_DISTANCE";
    public const string PREVIOUS_BEST_SCORE_PPK = "PREVIOUS_BEST_SCORE";

    /// <summary>
    /// Starts with an empty handler, so the event can be invoked even when nobody has subscribed.
    /// </summary>
    public static event System.Action<GameState> GameStateChanged = (GameState a) => { };

    [Header("Gameplay References")]
    [SerializeField] private Material lightGroundMaterial;
    [SerializeField] private Material darkGroundMaterial;
    [SerializeField] private GameObject streetPathPrefab;
    [SerializeField] private GameObject coinPrefab;
    [SerializeField] private ParticleSystem carBurningPrefab;
    [SerializeField] private GameObject[] vehiclePrefabs;
    [SerializeField] private EnvironmentStruct[] environments;
    /// <summary>
    /// Pools of reusable objects: an entry counts as free while its GameObject is inactive in the
    /// hierarchy, and callers activate it after positioning.
    /// </summary>
    private List<StreetPathController> listStreetPathControl = new List<StreetPathController>();
    private List<VehicleController> listVehicleControl = new List<VehicleController>();
    private List<ItemController> listCoinControl = new List<ItemController>();
    private List<GameObject> listLeftGround = new List<GameObject>();
    private List<GameObject> listRightGround = new List<GameObject>();
    private List<ParticleSystem> listCarBurningParticle = new List<ParticleSystem>();
    /// <summary>
    /// World position where the next road piece goes; each CreateNextStreetPath call advances it by
    /// one piece length along z.
    /// </summary>
    private Vector3 nextStreetPathPos = Vector3.zero;
    /// <summary>
    /// Starts as GameOver so the first assignment in Start differs and raises GameStateChanged.
    /// </summary>
    private GameState gameState = GameState.GameOver;

    [Header("Gameplay Config")]
    [SerializeField] private float reviveWaitTime = 4f;
    [SerializeField] private float firstPathZPos = -5f;
    [SerializeField] private int firstEmptyPath = 5;
    [SerializeField] private int delayTimeForBonusScore = 3;
    [SerializeField] private float minVehicleSpeed = 15f;
    [SerializeField] private float maxVehicleSpeed = 25f;
    [SerializeField] private float vehicleTurningSpeed = 30f;
    [SerializeField] private float vehicleRotatingSpeed = 1.2f;
    /// <summary>
    /// These probabilities are compared against Random.value, so 0 disables the event and 1 makes
    /// it happen every time.
    /// </summary>
    [SerializeField][Range(0f, 1f)] private float vehicleFrequency = 0.5f;
    [SerializeField][Range(0f, 1f)] private float reverseVehicleFrequency = 0.15f;
    [SerializeField][Range(0f, 1f)] private float oneWayCoinFrequency = 0.2f;
    [SerializeField][Range(0f, 1f)] private float twoWayCoinFrequency = 0.4f;
    [SerializeField][Range(0f, 1f)] private float freeRideCoinFrequency = 0.05f;
    [SerializeField] private Color brokenVehicleColor = Color.black;

    public static GameManager Instance { get; private set; }
    public static GameMode GameMode { get; private set; }
    public static ControlMode ControlMode { get; private set; }
    public GameState GameState
    {
        get
        {
            return gameState;
        }
        private set
        {
            // The event fires only on a real change, so assigning the current state again notifies
            // no one.
            if (value != gameState)
            {
                gameState = value;
                GameStateChanged(gameState);
            }
        }
    }
    public Vector3 StreetPathSize { get; private set; }
    public Color BrokenVehicleColor { get; private set; }
    public float ReviveWaitTime { get; private set; }
    public float VehicleFrequency { get; private set; }
    public float ReverseVehicleFrequency { get; private set; }
    public float CoinFrequency { get; private set; }
    /// <summary>
    /// Score added per second by CountingScore; only CountingBonusScore changes it.
    /// </summary>
    public int BonusScoreCount { get; private set; }
    public bool IsRevived { get; private set; }

    /// <summary>
    /// When a second manager wakes, the older one is destroyed at once. Its OnDestroy clears
    /// Instance, and the next line then installs the new one, so the assignment must come after the
    /// destroy.
    /// </summary>
    private void Awake()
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

    private void OnDestroy()
    {
        // Clears only if this is still the registered instance, so a replaced manager cannot wipe
        // out its successor.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// The setup order matters: StreetPathSize and the ground pools must exist before
    /// CreateNextStreetPath runs, and PlayingGame comes last so scoring begins only once the road
    /// is laid.
    /// </summary>
    private void Start()
    {
        Application.targetFrameRate = 60;
        // Score is reset for every new scene load; the statics below keep mode, controls and
        // environment between loads.
        ScoreManager.Instance.Reset();
        GameState = GameState.Prepare;
        gameState = GameState.Prepare;
        ReviveWaitTime = reviveWaitTime;
        VehicleFrequency = vehicleFrequency;
        ReverseVehicleFrequency = reverseVehicleFrequency;
        BrokenVehicleColor = brokenVehicleColor;
        // Any mode other than ONE_WAY and TWO_WAY, including FREE_RIDE, uses the free-ride coin
        // rate.
        if (GameMode == GameMode.ONE_WAY)
        {
            CoinFrequency = oneWayCoinFrequency;
        }
        else if (GameMode == GameMode.TWO_WAY)
        {
            CoinFrequency = twoWayCoinFrequency;
        }
        else
        {
            CoinFrequency = freeRideCoinFrequency;
        }
        IsRevived = false;
        nextStreetPathPos = new Vector3(0f, 0f, firstPathZPos);
        // The piece length comes from the prefab's MeshRenderer bounds; only its z size is used to
        // space consecutive pieces.
        StreetPathSize = streetPathPrefab.GetComponent<MeshRenderer>().bounds.size;
        // The vehicle pool is filled once here with one instance per prefab, and CreateVehicle
        // never grows it.
        foreach (var vehiclePrefab in vehiclePrefabs) // Create all vehicle
        {
            var vehicleControl = Instantiate(vehiclePrefab, Vector3.zero, Quaternion.identity).GetComponent<VehicleController>();
            listVehicleControl.Add(vehicleControl);
            vehicleControl.gameObject.SetActive(false);
        }
        // These write colours onto the shared material assets, so every ground object using them
        // changes colour at once.
        lightGroundMaterial.color = environments[EnvironmentIndex].LightGroundColor;
        darkGroundMaterial.color = environments[EnvironmentIndex].DarkGroundColor;
        foreach (var o in environments[EnvironmentIndex].LeftGroundPrefabs) // Create all left ground
        {
            var ground = Instantiate(o, Vector3.zero, Quaternion.identity);
            ground.SetActive(false);
            listLeftGround.Add(ground);
        }
        foreach (var o in environments[EnvironmentIndex].RightGroundPrefabs) // Create all right ground
        {
            var ground = Instantiate(o, Vector3.zero, Quaternion.identity);
            ground.SetActive(false);
            listRightGround.Add(ground);
        }
        // The first pieces are laid without calling CreateObjects, so the run opens on clear road.
        for (int i = 0; i < firstEmptyPath; i++) // Create first street path by waiting
        {
            CreateNextStreetPath(true);
        }
        PlayingGame();
    }

    /// <summary>
    /// Runs both at first start and after a revive. On a revive, the coroutines from the first
    /// start keep running, so starting them again would make them count twice.
    /// </summary>
    public void PlayingGame()
    {
        GameState = GameState.Playing;
        gameState = GameState.Playing;
        if (IsRevived) // a revived run goes on with the counting it started
        {
            ResumeBackgroundMusic(0.5f);
        }
        else
        {
            StartCoroutine(CountingScore());
            // FREE_RIDE gets no bonus counting, so BonusScoreCount keeps whatever value it had.
            if (GameMode != GameMode.FREE_RIDE)
            {
                StartCoroutine(CountingBonusScore());
            }
            StartBackgroundMusic(0.5f);
        }
    }

    public void PauseGame()
    {
        GameState = GameState.Pause;
        gameState = GameState.Pause;
        PauseBackgroundMusic(0f);
    }

    public void UnPauseGame()
    {
        GameState = GameState.Playing;
        gameState = GameState.Playing;
        ResumeBackgroundMusic(0.5f);
    }

    /// <summary>
    /// Enters the Revive state and fades out the music; SetContinueGame later returns to Playing
    /// and resumes it.
    /// </summary>
    public void Revive()
    {
        GameState = GameState.Revive;
        gameState = GameState.Revive;
        PauseBackgroundMusic(0.5f);
    }

    public void GameOver()
    {
        GameState = GameState.GameOver;
        gameState = GameState.GameOver;
        StopBackgroundMusic(0f);
    }

    public void LoadScene(string sceneName, float delay)
    {
        StartCoroutine(LoadingScene(sceneName, delay));
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so a zero timeScale would hold the load back.
    /// </summary>
    IEnumerator LoadingScene(string sceneName, float delay)
    {
        yield return new WaitForSeconds(delay);
        SceneManager.LoadScene(sceneName);
    }

    void StartBackgroundMusic(float delay)
    {
        StartCoroutine(PlayBackgroundMusic(delay));
    }

    /// <summary>
    /// Environment 0 uses the country track and 1 the mountain track, while any other index falls
    /// to the city track. A missing clip simply leaves the music silent.
    /// </summary>
    IEnumerator PlayBackgroundMusic(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (EnvironmentIndex == 0)
        {
            if (SoundManager.Instance.background_country != null)
            {
                SoundManager.Instance.PlayMusic(SoundManager.Instance.background_country, true);
            }
        }
        else if (EnvironmentIndex == 1)
        {
            if (SoundManager.Instance.background_mountain != null)
            {
                SoundManager.Instance.PlayMusic(SoundManager.Instance.background_mountain, true);
            }
        }
        else
        {
            if (SoundManager.Instance.background_city != null)
            {
                SoundManager.Instance.PlayMusic(SoundManager.Instance.background_city, true);
            }
        }
    }

    void StopBackgroundMusic(float delay)
    {
        StartCoroutine(StopBGMusic(delay));
    }

    IEnumerator StopBGMusic(float delay)
    {
        yield return new WaitForSeconds(delay);
        // The music is stopped only for index 0, 1 or 2 when that environment's clip is assigned;
        // the same test guards pausing and resuming below.
        if ((EnvironmentIndex == 0 && SoundManager.Instance.background_country != null) ||
            (EnvironmentIndex == 1 && SoundManager.Instance.background_mountain != null) ||
            (EnvironmentIndex == 2 && SoundManager.Instance.background_city != null))
        {
            SoundManager.Instance.StopMusic();
        }
    }

    void PauseBackgroundMusic(float delay)
    {
        StartCoroutine(PauseBGMusic(delay));
    }

    IEnumerator PauseBGMusic(float delay)
    {
        yield return new WaitForSeconds(delay);
        if ((EnvironmentIndex == 0 && SoundManager.Instance.background_country != null) ||
            (EnvironmentIndex == 1 && SoundManager.Instance.background_mountain != null) ||
            (EnvironmentIndex == 2 && SoundManager.Instance.background_city != null))
        {
            SoundManager.Instance.PauseMusic();
        }
    }

    void ResumeBackgroundMusic(float delay)
    {
        StartCoroutine(ResumeBGMusic(delay));
    }

    IEnumerator ResumeBGMusic(float delay)
    {
        yield return new WaitForSeconds(delay);
        if ((EnvironmentIndex == 0 && SoundManager.Instance.background_country != null) ||
            (EnvironmentIndex == 1 && SoundManager.Instance.background_mountain != null) ||
            (EnvironmentIndex == 2 && SoundManager.Instance.background_city != null))
        {
            SoundManager.Instance.ResumeMusic();
        }
    }

    /// <summary>
    /// Adds BonusScoreCount to the score once per second while the player is Living. It waits frame
    /// by frame while paused or while the player is in any other state, and it runs until the
    /// manager is destroyed.
    /// </summary>
    IEnumerator CountingScore()
    {
        while (true)
        {
            while (gameState == GameState.Pause)
            {
                yield return null;
            }
            if (PlayerController.Instance.PlayerState == PlayerState.Living)
            {
                yield return new WaitForSeconds(1f);
                ScoreManager.Instance.AddScore(BonusScoreCount);
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Grows the per-second score while the speed-up button is held. With the count at 1, holding
    /// the button raises it to 2 at once. If the button is still held after delayTimeForBonusScore
    /// seconds (3 by default), it becomes 3, and so on. Releasing the button ends the wait early,
    /// and the next frame resets the count to 1.
    /// </summary>
    IEnumerator CountingBonusScore()
    {
        while (true)
        {
            while (gameState == GameState.Pause)
            {
                yield return null;
            }
            if (PlayerController.Instance.PlayerState == PlayerState.Living)
            {
                if (GameplayUIManager.Instance.IsClickingSpeedUpBtn)
                {
                    SoundManager.Instance.PlaySound(SoundManager.Instance.scored, true, 1f);
                    GameplayUIManager.Instance.ScaleCoverImg();
                    BonusScoreCount++;
                    // The countdown uses Time.deltaTime after each yielded frame, so it follows
                    // scaled game time.
                    float timeLeft = delayTimeForBonusScore;
                    while (timeLeft > 0f)
                    {
                        yield return null;
                        timeLeft -= Time.deltaTime;
                        if (GameplayUIManager.Instance.IsClickingSpeedUpBtn == false)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    BonusScoreCount = 1;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Returns the first inactive road piece, or instantiates a new one left inactive so the caller
    /// can position it before enabling it.
    /// </summary>
    StreetPathController GetStreetPathControl()
    {
        // The caller must activate the returned piece; otherwise the next call hands back the same
        // object.
        foreach (var streetControl in listStreetPathControl) // First check is there any inactive street path
        {
            if (streetControl.gameObject.activeInHierarchy == false)
            {
                return streetControl;
            }
        }
        var newStreetControl = Instantiate(streetPathPrefab, Vector3.zero,
            Quaternion.identity).GetComponent<StreetPathController>();
        newStreetControl.gameObject.SetActive(false);
        listStreetPathControl.Add(newStreetControl);
        return newStreetControl;
    }

    ItemController GetCoinControl()
    {
        foreach (var coinControl in listCoinControl) // First check is there any inactive coin
        {
            if (coinControl.gameObject.activeInHierarchy == false)
            {
                return coinControl;
            }
        }
        var newCoinControl = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity).GetComponent<ItemController>();
        newCoinControl.gameObject.SetActive(false);
        listCoinControl.Add(newCoinControl);
        return newCoinControl;
    }

    GameObject GetLeftGround()
    {
        // Collects every free ground piece and picks one at random, so the scenery varies instead
        // of always reusing the first free entry.
        List<GameObject> listInactiveGround = new List<GameObject>();
        foreach (var ground in listLeftGround)
        {
            if (ground.activeInHierarchy == false)
            {
                listInactiveGround.Add(ground);
            }
        }
        if (listInactiveGround.Count > 0)
        {
            var index = Random.Range(0, listInactiveGround.Count);
            return listInactiveGround[index];
        }
        else
        {
            // When none is free, a random prefab from the current environment is instantiated and
            // added to the pool for later reuse.
            var index = Random.Range(0, environments[EnvironmentIndex].LeftGroundPrefabs.Count);
            var ground = Instantiate(environments[EnvironmentIndex].LeftGroundPrefabs[index], Vector3.zero, Quaternion.identity);
            ground.SetActive(false);
            listLeftGround.Add(ground);
            return ground;
        }
    }

    GameObject GetRightGround()
    {
        List<GameObject> listInactiveGround = new List<GameObject>();
        foreach (var ground in listRightGround)
        {
            if (ground.activeInHierarchy == false)
            {
                listInactiveGround.Add(ground);
            }
        }
        if (listInactiveGround.Count > 0)
        {
            var index = Random.Range(0, listInactiveGround.Count);
            return listInactiveGround[index];
        }
        else
        {
            var index = Random.Range(0, environments[EnvironmentIndex].RightGroundPrefabs.Count);
            var ground = Instantiate(environments[EnvironmentIndex].RightGroundPrefabs[index], Vector3.zero, Quaternion.identity);
            ground.SetActive(false);
            listRightGround.Add(ground);
            return ground;
        }
    }

    /// <summary>
    /// Because freedom is judged by activeInHierarchy, a particle parented under an inactive object
    /// also counts as free and is taken back and reparented.
    /// </summary>
    ParticleSystem GetCarBurningParticle()
    {
        foreach (var particle in listCarBurningParticle) // First check is there any inactive particle
        {
            if (particle.gameObject.activeInHierarchy == false)
            {
                return particle;
            }
        }
        var newParticle = Instantiate(carBurningPrefab.gameObject, Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
        newParticle.gameObject.SetActive(false);
        listCarBurningParticle.Add(newParticle);
        return newParticle;
    }

    /// <summary>
    /// Reads the saved screenshot file into a new texture. LoadImage resizes the texture to the
    /// image's own size, so the screen dimensions given here are only initial values. A missing
    /// file makes ReadAllBytes throw.
    /// </summary>
    public Texture LoadedScrenshot()
    {
        var bytes = System.IO.File.ReadAllBytes(ShareManager.Instance.ScreenshotPath);
        Texture2D newTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
        newTexture.LoadImage(bytes);
        return newTexture;
    }

    /// <summary>
    /// IsRevived must be set before PlayingGame so that it resumes the music rather than starting
    /// new score coroutines.
    /// </summary>
    public void SetContinueGame()
    {
        IsRevived = true;
        PlayingGame();
    }

    public float GetVehicleTurningSpeed()
    {
        return vehicleTurningSpeed;
    }

    public float GetVehicleRotatingSpeed()
    {
        return vehicleRotatingSpeed;
    }

    /// <summary>
    /// Float Random.Range includes both ends, so speeds fall between minVehicleSpeed and
    /// maxVehicleSpeed, both included.
    /// </summary>
    public float GetRandomVehicleSpeed()
    {
        return Random.Range(minVehicleSpeed, maxVehicleSpeed);
    }

    /// <summary>
    /// Places one road piece with ground on each side at nextStreetPathPos, then moves that
    /// position forward by the piece length. For example, with firstPathZPos -5 and a 10-unit
    /// piece, the five opening pieces sit at z -5, 5, 15, 25 and 35, and the next goes at 45.
    /// </summary>
    public void CreateNextStreetPath(bool isEmptyPath)
    {
        var newStreetControl = GetStreetPathControl();
        newStreetControl.transform.position = nextStreetPathPos;
        newStreetControl.gameObject.SetActive(true);
        var newLeftGround = GetLeftGround();
        // Ground positions come from the piece after it has been moved, so the piece must be
        // placed before these are read.
        newLeftGround.transform.position = newStreetControl.GetLeftPosition();
        newLeftGround.SetActive(true);
        var newRightGround = GetRightGround();
        newRightGround.transform.position = newStreetControl.GetRightPosition();
        newRightGround.SetActive(true);
        if (!isEmptyPath)
        {
            // Non-empty pieces fill themselves with content through
            // StreetPathController.CreateObjects.
            newStreetControl.CreateObjects();
        }
        nextStreetPathPos = newStreetControl.transform.position + Vector3.forward * StreetPathSize.z;
    }

    /// <summary>
    /// Activates a random inactive vehicle at pos. Because this pool is never grown, at least one
    /// vehicle must be inactive when this is called.
    /// </summary>
    public void CreateVehicle(Vector3 pos)
    {
        List<VehicleController> listInactivatedVehicle = new List<VehicleController>();
        foreach (var vehicle in listVehicleControl) // Add all unused vehicle to the list
        {
            if (vehicle.gameObject.activeInHierarchy == false)
            {
                listInactivatedVehicle.Add(vehicle);
            }
        }
        var index = Random.Range(0, listInactivatedVehicle.Count);
        listInactivatedVehicle[index].transform.position = pos;
        // Only TWO_WAY mode can produce oncoming vehicles; they are turned 180 degrees about y and
        // switched into reverse behaviour.
        if (Random.value <= reverseVehicleFrequency && GameMode == GameMode.TWO_WAY)
        {
            listInactivatedVehicle[index].transform.eulerAngles = new Vector3(0f, 180f, 0f);
            listInactivatedVehicle[index].EnableReverseVehicle();
        }
        listInactivatedVehicle[index].gameObject.SetActive(true);
        listInactivatedVehicle.Clear();
    }

    public void CreateCoin(Vector3 pos)
    {
        var coin = GetCoinControl();
        coin.transform.position = pos;
        coin.gameObject.SetActive(true);
    }

    /// <summary>
    /// The effect is parented to the given transform, so it follows that object, and it returns to
    /// the pool when it or that parent is deactivated.
    /// </summary>
    public GameObject PlayCarBurningParticle(Vector3 pos, Transform parent)
    {
        var particle = GetCarBurningParticle();
        particle.transform.position = pos;
        particle.transform.SetParent(parent);
        particle.gameObject.SetActive(true);
        particle.Play();
        return particle.gameObject;
    }

    public static void SetGameMode(GameMode mode)
    {
        GameMode = mode;
    }

    public static void SetControlMode(ControlMode mode)
    {
        ControlMode = mode;
    }

    /// <summary>
    /// Static so the choice survives scene loads; Start and the music coroutines read it to pick
    /// the environment and its track.
    /// </summary>
    static int EnvironmentIndex = 0;
    public static void SetEnvironmentIndex(int index)
    {
        EnvironmentIndex = index;
    }
}
